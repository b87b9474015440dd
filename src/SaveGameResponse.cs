/// <summary>
/// Response object for the SaveGame service.
/// </summary>
public class SaveGameResponse : PlayerResponse
{
}
