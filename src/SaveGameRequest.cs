/*
 * POST request that uploads the player's save data as a string, along with the identifier and
 * session key from PlayerRequest.
 */
using UnityEngine;

/// <summary>
/// Request object for the SaveGame service.
/// </summary>
public class SaveGameRequest : PlayerRequest
{
    /// <summary>
    /// Serialized under the name userData, the same name LoadGameResponse uses.
    /// </summary>
    [SerializeField]
    private string userData;

    public SaveGameRequest(BackendUserIdentifier identifier, string sessionKey, string saveGameData) : base(identifier, sessionKey)
    {
        this.userData = saveGameData;
    }

    public override BackendRequestHTTPMethod httpMethod { get { return BackendRequestHTTPMethod.Post; } }
    public override string serviceRoute { get { return Main.instance.backendSettings.currentEnvironment.saveGameRoute; } }
}
