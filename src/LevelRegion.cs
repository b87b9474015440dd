/*
 * Serializable board region: a type, a color, an index and the spaces it covers; the flow variant
 * adds directions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class LevelRegion
{
    public RegionType type;
    public Color color;
    /// <summary>
    /// Stays -1 until something assigns it.
    /// </summary>
    public int index = -1;

    public List<BoardPosition> spaces = new List<BoardPosition>();

    /// <summary>
    /// Null when the region has no spaces.
    /// </summary>
    public BoardPosition first { get { return spaces.Count > 0 ? spaces[0] : null; } }

    public LevelRegion()
    {
    }

    public bool Contains(BoardPosition pos) {
        return spaces.Contains(pos);
    }
}

[System.Serializable]
public class FlowRegion : LevelRegion
{
    public List<Direction> flows = new List<Direction>();

    public FlowRegion() : base() {

    }
}
