/// <summary>
/// Response object for the UpdateClaimedCredits service.
/// </summary>
public class UpdateClaimedCreditsResponse : PlayerResponse
{
}
