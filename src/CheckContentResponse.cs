using System;
using System.Collections.Generic;

/// <summary>
/// Response object for the CheckContent service.
/// </summary>
[System.Serializable]
public class CheckContentResponse : PlayerResponse
{
    /// <summary>
    /// Lists the bundles and baked data the server expects, for comparison against the local
    /// manifest.
    /// </summary>
    public bool needsUpgrade;
    public List<ContentManifest.BundleInfo> bundlesInfo;
    public ContentManifest.BakedGameDataInfo bakedGameDataInfo;
}
