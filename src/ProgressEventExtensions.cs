/// <summary>
/// Maps the three unlock progress events to their powerup types and returns PowerupType.Error for
/// every other event.
/// </summary>
public static class ProgressEventExtensions
{
    public static PowerupType ToPowerup(this ProgressEvent type)
    {
        switch(type)
        {
            case ProgressEvent.Unlock_Destroy:
                return PowerupType.Destroy;
            case ProgressEvent.Unlock_Swap:
                return PowerupType.Swap;
            case ProgressEvent.Unlock_Upgrade:
                return PowerupType.Upgrade;
        }
        return PowerupType.Error;
    }
}
