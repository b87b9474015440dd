/*
 * POST request that claims the daily reward, sending the player's identifier and session key plus
 * the client's chain length.
 */
using UnityEngine;

/// <summary>
/// Request object for the ClaimDailyReward service.
/// </summary>
[System.Serializable]
public class ClaimDailyRewardRequest : PlayerRequest
{
    /// <summary>
    /// [SerializeField] makes Unity's serializer include this private field.
    /// </summary>
    [SerializeField]
    private int chainLength;

    public ClaimDailyRewardRequest(BackendUserIdentifier identifier, string sessionKey, int chainLength)
        : base(identifier, sessionKey)
    {
        this.chainLength = chainLength;
    }

    public override BackendRequestHTTPMethod httpMethod { get { return BackendRequestHTTPMethod.Post; } }
    public override string serviceRoute { get { return Main.instance.backendSettings.currentEnvironment.claimDailyRewardRoute; } }
}
