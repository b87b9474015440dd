/*
 * Identifies a backend user as a platform name plus an id on that platform, built only through the
 * static factories and compared by value on both fields.
 */
using System;
using SoltaVex.Services;
using UnityEngine;

[Serializable]
public class BackendUserIdentifier
{
    public const string FacebookPlatform = "facebook";
    public const string IOSPlatform = "ios";
    public const string AndroidPlatform = "android";

    public enum Platform { }

    [SerializeField] public string platformId;
    [SerializeField] public string platform;

    private BackendUserIdentifier() { }

    /// <summary>
    /// Tags the device's unhashed player id with the Android platform constant, whatever device is
    /// running.
    /// </summary>
    public static BackendUserIdentifier FromPlatform()
    {
        return new BackendUserIdentifier()
        {
            platformId = SoltaVex.Core.PlayerID.GetUnhashedPlayerID(),
            platform = AndroidPlatform
        };
    }

    public static BackendUserIdentifier FromFacebook(string fbuid)
    {
        return new BackendUserIdentifier()
        {
            platformId = fbuid,
			platform = FacebookPlatform
        };
    }

    /// <summary>
    /// A null platform marks a raw backend UID, which never equals an identifier with the same id
    /// under a named platform.
    /// </summary>
    public static BackendUserIdentifier FromUID(string uid)
    {
        return new BackendUserIdentifier()
        {
            platformId = uid,
            platform = null
        };
    }


    public override bool Equals(object obj)
    {
        BackendUserIdentifier other = obj as BackendUserIdentifier;
        if(other != null)
        {
            return other.platform == this.platform && other.platformId == this.platformId;
        }
        return false;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Combines both field hashes with multiplier 29, treating null as 0, which keeps it
            // consistent with Equals comparing the same two fields.
            return (this.platform != null ? this.platform.GetHashCode() : 0) * 29 + (this.platformId != null ? this.platformId.GetHashCode() : 0);
        }
    }
}
