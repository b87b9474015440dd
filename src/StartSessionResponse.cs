/*
 * Reply that opens a session, supplying the session key and user id along with content version
 * info for the client.
 */
using System;
using System.Collections.Generic;
/// <summary>
/// Response object for the StartSession service.
/// </summary>
[System.Serializable]
public class StartSessionResponse : BackendResponse
{
    public string sessionKey;
    public bool needsUpgrade;
    public string uid;
    public string rootURL;
    public List<ContentManifest.BundleInfo> bundlesInfo;
    public ContentManifest.BakedGameDataInfo bakedGameDataInfo;

    /// <summary>
    /// Stays -1 unless a value is deserialized into it.
    /// </summary>
    public int gvTimestamp = -1;
}
