/// <summary>
/// Response object for the LoadGame service.
/// </summary>
[System.Serializable]
public class LoadGameResponse : PlayerResponse
{
    /// <summary>
    /// The player's save data as the server stored it.
    /// </summary>
    public string userData;
}
