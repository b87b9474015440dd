/*
 * Builds a POST request that asks the backend to attach another platform identity to the player,
 * sent alongside the player's own identifier and session key.
 */
using UnityEngine;

public class AddPlatformRequest : PlayerRequest
{
    [SerializeField]
    private BackendUserIdentifier newPlatform;

    [SerializeField]
    public RemapPlatformBehaviour remapBehaviour;

    /// <summary>
    /// remapBehaviour defaults to Confirm when the caller passes nothing, so a remap needs
    /// confirmation unless asked otherwise.
    /// </summary>
    public AddPlatformRequest(BackendUserIdentifier identifier, string sessionKey, BackendUserIdentifier newIdentifier, RemapPlatformBehaviour remapBehaviour = RemapPlatformBehaviour.Confirm)
        : base(identifier, sessionKey)
    {
        this.newPlatform = newIdentifier;
        this.remapBehaviour = remapBehaviour;
    }

    public override BackendRequestHTTPMethod httpMethod { get { return BackendRequestHTTPMethod.Post; } }
    public override string serviceRoute { get { return Main.instance.backendSettings.currentEnvironment.addPlatformRoute; } }
}
