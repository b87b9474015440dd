/*
 * Base for player requests, copying the caller's platform id, platform and session key into
 * private serialized fields.
 */
using UnityEngine;

/// <summary>
/// Base class for all game-specific requests.
/// </summary>
[System.Serializable]
public abstract class PlayerRequest : BackendRequest
{
    [SerializeField]
    private string platformId;
    [SerializeField]
    private string platform;
    [SerializeField]
    private string sessionKey;

    public PlayerRequest(BackendUserIdentifier identifier, string sessionKey)
    {
        // identifier must be non-null; the session key may be null, as StartSessionRequest and
        // CheckContentRequest pass.
        this.platformId = identifier.platformId;
        this.platform = identifier.platform;

        this.sessionKey = sessionKey;
    }
}
