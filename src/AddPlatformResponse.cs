/// <summary>
/// Backend reply to adding a platform, flagging whether a remap needs confirmation.
/// </summary>
public class AddPlatformResponse : PlayerResponse
{
    public bool needsRemapConfirmation;
    public string otherUserData;
}
