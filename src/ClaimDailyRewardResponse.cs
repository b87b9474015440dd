using System;

/// <summary>
/// Response object for the ClaimDailyReward service.
/// </summary>
[System.Serializable]
public class ClaimDailyRewardResponse : PlayerResponse
{
    public int chainIndex;  // Returns current index in chain.
    public bool wasReset;   // Did the player miss a day and had their progress reset?
    public bool getReward;  // Did the player get a valid reward to claim?
}
