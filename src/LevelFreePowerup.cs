/// <summary>
/// Serializable entry granting a level an amount of one powerup type.
/// </summary>
[System.Serializable]
public class LevelFreePowerup
{
    public PowerupType type;
    public int amount;
}
