/*
 * POST request that opens a backend session. It sends the app version, a fixed "Android" platform
 * label and an optional content-set override.
 */
using System;
using UnityEngine;

using Platform = BackendUserIdentifier.Platform;

/// <summary>
/// Request object for the StartSession service.
/// </summary>
[System.Serializable]
public class StartSessionRequest : PlayerRequest
{
    
    public string clientVersion;
    public string clientPlatform;

    [SerializeField]
    private string overrideContentSet;
    
    /// <summary>
    /// The session key goes to the base as null, and overrideContentSet defaults to an empty
    /// string.
    /// </summary>
    public StartSessionRequest(BackendUserIdentifier identifier, string overrideContentSet = "") : base(identifier, null)
    {
        // Application.version is the version string set for the build.
        this.clientVersion = Application.version;
        this.clientPlatform = "Android";
        this.overrideContentSet = overrideContentSet;
    }

    public override BackendRequestHTTPMethod httpMethod { get { return BackendRequestHTTPMethod.Post; } }
    public override string serviceRoute { get { return Main.instance.backendSettings.currentEnvironment.startSessionRoute; } }
}
