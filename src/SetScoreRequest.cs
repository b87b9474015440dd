/*
 * POST request that records one score for a level, identified by campaign name, world index and
 * level index.
 */
using UnityEngine;

using Platform = BackendUserIdentifier.Platform;

public class SetScoreRequest : PlayerRequest
{
    [SerializeField]
    private string campaignName;
    [SerializeField]
    private int worldIndex;
    [SerializeField]
    private int levelIndex;
    [SerializeField]
    private int score;

    /// <summary>
    /// level, its world reference and its campaign reference must be non-null. The indices are the
    /// reference indices, not the display numbers the analytics events send.
    /// </summary>
    public SetScoreRequest(BackendUserIdentifier identifier, string sessionKey, LevelReference level, int score) : base(identifier, sessionKey)
    {
        this.campaignName = level.worldReference.campaignReference.campaign.name;
        this.worldIndex = level.worldReference.worldIndex;
        this.levelIndex = level.levelIndex;
        this.score = score;
    }

    public override string serviceRoute { get { return Main.instance.backendSettings.currentEnvironment.setScoreRoute; } }
    public override BackendRequestHTTPMethod httpMethod { get { return BackendRequestHTTPMethod.Post; } }
}
