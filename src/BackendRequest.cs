using UnityEngine;


/// <summary>
/// Request for backend
/// </summary>
public abstract class BackendRequest
{
    /// <summary>
    /// Relative service path from server url
    /// </summary>
    public abstract string serviceRoute { get; }

    /// <summary>
    /// Get Or Post
    /// </summary>
    public abstract BackendRequestHTTPMethod httpMethod { get; }
    
    /// <summary>
    /// The key signs every request, both as the HMAC key and as text appended to the signed data.
    /// It defaults to the current environment's key, and a request type can override it.
    /// </summary>
    public virtual string secretKey
    {
        get { return Main.instance.backendSettings.currentEnvironment.secretKey; }
    }
}
