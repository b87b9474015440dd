/*
 * POST request for the scores of a list of users on one level. The level is identified by campaign
 * name plus world and level indices.
 */
using System.Collections.Generic;
using UnityEngine;

using Platform = BackendUserIdentifier.Platform;

public class GetScoresRequest : PlayerRequest
{
    [SerializeField]
    private string campaignName;
    [SerializeField]
    private int worldIndex;
    [SerializeField]
    private int levelIndex;
    [SerializeField]
    private List<string> uids;

    /// <summary>
    /// level, its world reference and its campaign reference must all be non-null, because the
    /// chain is dereferenced directly.
    /// </summary>
    public GetScoresRequest(BackendUserIdentifier identifier, string sessionKey, LevelReference level, IEnumerable<string> uids) : base(identifier, sessionKey)
    {
        this.campaignName = level.worldReference.campaignReference.campaign.name;
        this.worldIndex = level.worldReference.worldIndex;
        this.levelIndex = level.levelIndex;

        // The uids are copied into a new list, so later changes to the caller's collection do not
        // alter the request.
        this.uids = new List<string>(uids);
    }

    public override string serviceRoute { get { return Main.instance.backendSettings.currentEnvironment.getScoresRoute; } }
    public override BackendRequestHTTPMethod httpMethod { get { return BackendRequestHTTPMethod.Post; } }
}
