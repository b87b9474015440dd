/// <summary>
/// Serializable item placement: a board position and the value placed there.
/// </summary>
[System.Serializable]
public class LevelItemSetting
{
    public BoardPosition pos;
    public int value;
}
