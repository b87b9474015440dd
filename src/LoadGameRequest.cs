/*
 * POST request that loads the player's saved game, sending only the identifier and session key
 * held by PlayerRequest.
 */
using UnityEngine;

/// <summary>
/// Request object for the LoadGame service.
/// </summary>
[System.Serializable]
public class LoadGameRequest : PlayerRequest
{
    public LoadGameRequest(BackendUserIdentifier identifier, string sessionKey, BackendUserIdentifier loadIdentifier = null) : base(identifier, sessionKey)
    {
    }

    /// <summary>
    /// The route is read from the backend settings' current environment on each access.
    /// </summary>
    public override BackendRequestHTTPMethod httpMethod { get { return BackendRequestHTTPMethod.Post; } }
    public override string serviceRoute { get { return Main.instance.backendSettings.currentEnvironment.loadGameRoute; } }
}
