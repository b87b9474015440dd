/// <summary>
/// Serializable space mechanic at a board position; the roamer variant adds a roamer type.
/// </summary>
[System.Serializable]
public class LevelSpaceMechanic
{
    public BoardPosition pos;
    public MechanicType type;
    public int detail;
    
    public LevelSpaceMechanic()
    {
    }
}

[System.Serializable]
public class LevelRoamerMechanic : LevelSpaceMechanic
{
    public RoamerType roamerType;

    public LevelRoamerMechanic() : base() {
    }
}
