using System;
using UnityEngine;

/// <summary>
/// Request object for the CheckContent service. This is a combination GetOverrides+GetURLSettings+Start sequence.
/// All game content-related checkup goes through here.
/// </summary>
[System.Serializable]
public class CheckContentRequest : PlayerRequest
{
    /// <summary>
    /// Version and platform are fixed at construction from Application.version.
    /// </summary>
    public string clientVersion;
    public string clientPlatform;

    [SerializeField]
    private string overrideContentSet;

    /// <summary>
    /// Sent with a null session key, so it can run before a session exists.
    /// </summary>
    public CheckContentRequest(BackendUserIdentifier identifier, string overrideContentSet = "") : base(identifier, null)
    {
        this.clientVersion = Application.version;
        this.clientPlatform = "Android";
        this.overrideContentSet = overrideContentSet;
    }

    public override BackendRequestHTTPMethod httpMethod { get { return BackendRequestHTTPMethod.Post; } }
    public override string serviceRoute { get { return Main.instance.backendSettings.currentEnvironment.checkContentRoute; } }
}
