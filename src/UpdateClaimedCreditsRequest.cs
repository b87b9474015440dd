/*
 * POST request telling the backend which credit IDs the player has claimed, sent with the
 * identifier and session key from PlayerRequest.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Request object for the UpdateClaimedCredits service.
/// </summary>
public class UpdateClaimedCreditsRequest : PlayerRequest
{
    [SerializeField]
    private List<int> claimedCreditIDs;

    public UpdateClaimedCreditsRequest(BackendUserIdentifier identifier, string sessionKey, IEnumerable<int> claimedCreditIDs) : base(identifier, sessionKey)
    {
        // The IDs are copied into a list so the serializer can write them, and later changes to
        // the caller's sequence have no effect.
        this.claimedCreditIDs = new List<int>(claimedCreditIDs);
    }

    public override string serviceRoute { get { return Main.instance.backendSettings.currentEnvironment.updateClaimedCreditsRoute; } }
    public override BackendRequestHTTPMethod httpMethod { get { return BackendRequestHTTPMethod.Post; } }
}
