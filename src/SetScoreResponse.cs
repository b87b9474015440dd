/// <summary>
/// Response object for the SetScore service.
/// </summary>
public class SetScoreResponse : PlayerResponse
{
}
