/*
 * Serializable edge data holding a board position and an edge type; the portal variant adds an
 * exit position.
 */
using System;

[System.Serializable]
public class LevelEdgeMechanic
{
    public BoardPosition pos;
    public EdgeType type;

    public LevelEdgeMechanic() {
    }
}

[System.Serializable]
public class LevelPortalMechanic : LevelEdgeMechanic
{
    public BoardPosition exit;

    public LevelPortalMechanic() : base() {
    }
}
