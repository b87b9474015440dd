/// <summary>
/// Common reply fields: refresh flag, credits, and a timestamp defaulting to -1.
/// </summary>
[System.Serializable]
public abstract class PlayerResponse : BackendResponse
{
    public bool needsRefresh;
    public BackendCredit[] credits;

    public int gvTimestamp = -1;
}
