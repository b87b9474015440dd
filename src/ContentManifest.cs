using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the installed content: loose bundles and raw data files as lists, plus one baked data
/// entry. Unity serializes the private fields.
/// </summary>
[System.Serializable]
public class ContentManifest : IContentManifest
{
    /// <summary>
    /// Struct definition for storing timestamp for loose asset bundle.
    /// </summary>
    [System.Serializable]
    public class BundleInfo
    {
        public string bundleName;
        public string path;
        public int timestamp = -1;

        public BundleInfo()
        {
        }

        /// <summary>
        /// Two bundle entries are equal when name and timestamp match. The path is not compared, so
        /// the same bundle stored at another path still counts as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var bundleInfo = obj as BundleInfo;

            if (bundleInfo == null)
            {
                return false;
            }

            return  bundleInfo.bundleName == bundleName
                && bundleInfo.timestamp == timestamp;
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals, so equal entries hash alike. A null bundleName
            // throws here.
            return bundleName.GetHashCode() * 11
                + timestamp.GetHashCode();
        }
    }

    /// <summary>
    /// Struct definition for baked game data.
    /// </summary>
    [System.Serializable]
    public class BakedGameDataInfo
    {
        public string path;
        public int timestamp = -1;

        public override bool Equals(object obj)
        {
            var bakedGameDateInfo = obj as BakedGameDataInfo;

            if (bakedGameDateInfo == null)
            {
                return false;
            }

            // Only the timestamp decides equality. The path is ignored.
            return bakedGameDateInfo.timestamp == timestamp;
        }

        public override int GetHashCode()
        {
            return timestamp.GetHashCode();
        }
    }

    [System.Serializable]
    public class RawGameDataInfo
    {
        public string relativePath;
        public string path;
        public int timestamp = -1;

        public override bool Equals(object obj)
        {
            var rawGameDataInfo = obj as RawGameDataInfo;

            if (rawGameDataInfo == null)
            {
                return false;
            }

            // Compares relativePath and timestamp. The absolute path is ignored.
            return rawGameDataInfo.relativePath == relativePath
                && rawGameDataInfo.timestamp == timestamp;
        }

        public override int GetHashCode()
        {
            // Mirrors Equals. A null relativePath throws.
            return relativePath.GetHashCode() * 13
                + timestamp.GetHashCode();
        }
    }

    [SerializeField]
    private List<BundleInfo> _bundles;

    [SerializeField]
    private List<RawGameDataInfo> _rawGameData;

    [SerializeField]
    private BakedGameDataInfo _bakedGameData;

    
    /// <summary>
    /// Constructor that takes in the baked game data, bundle infos, and the raw game data infos.
    /// </summary>
    public ContentManifest(BakedGameDataInfo bakedGameDataInfo = null, IEnumerable<BundleInfo> bundleInfo = null, IEnumerable<RawGameDataInfo> rawGameDataInfo = null)
    {
        // Null arguments become empty containers, so no other member needs null checks. The
        // default baked entry has timestamp -1.
        _bakedGameData = bakedGameDataInfo != null ? bakedGameDataInfo : new BakedGameDataInfo();
        _bundles = bundleInfo != null ? bundleInfo.ToList() : new List<BundleInfo>();
        _rawGameData = rawGameDataInfo != null ? rawGameDataInfo.ToList() : new List<RawGameDataInfo>();
    }

    /// <summary>
    /// Returns all the asset bundle information stored on the manifest.
    /// </summary>
    public IEnumerable<BundleInfo> bundles { get { return _bundles.AsEnumerable(); } }

    /// <summary>
    /// Returns all the raw game data information stored on the manifest.
    /// </summary>
    public IEnumerable<RawGameDataInfo> rawGameData { get { return _rawGameData.AsEnumerable(); } }

    /// <summary>
    /// Returns the baked game data information stored on the manifest.
    /// </summary>
    public BakedGameDataInfo bakedGameData { get { return _bakedGameData; } }

    /// <summary>
    /// Add a new loose assetbundle entry of add an existing one.
    /// </summary>
    public void UpdateBundle(string bundleName, string path, int timestamp)
    {
        // Removing first keeps at most one entry per name. An updated entry moves to the end of
        // the list.
        RemoveBundle(bundleName);
        _bundles.Add(new BundleInfo { bundleName = bundleName, path = path, timestamp = timestamp });
    }

    /// <summary>
    /// Remove a loose assetbundle entry if it exists.
    /// </summary>
    public void RemoveBundle(string bundleName)
    {
        // Removes every entry with this name. Does nothing if none exists.
        _bundles.RemoveAll(x => x.bundleName == bundleName);
    }

    /// <summary>
    /// Update the currently loaded baked game data entry.
    /// </summary>
    public void SetBakedGameData(string path, int timestamp)
    {
        // Replaces the entry rather than mutating it. An instance handed out earlier through
        // bakedGameData keeps its old values.
        _bakedGameData = new BakedGameDataInfo { path = path, timestamp = timestamp };
    }

    /// <summary>
    /// Add a new raw game data entry or updat ean existing one.
    /// </summary>
    public void AddRawGameData(string relativePath, string path, int timestamp)
    {
        // Removing first keeps at most one entry per relative path.
        RemoveRawGameData(relativePath);
        _rawGameData.Add(new RawGameDataInfo { relativePath = relativePath, path = path, timestamp = timestamp });
    }

    /// <summary>
    /// Remove a raw game data entry if it exists.
    /// </summary>
    public void RemoveRawGameData(string relativePath)
    {
        _rawGameData.RemoveAll(x => x.relativePath == relativePath);
    }
    
    /// <summary>
    /// A ContentManifest is considered equal to another ContentManifest only if
    /// all entries have the same timestamp. Meaning the bundles and RawFiles all have the
    /// same time stamps.
    /// </summary>    
    public override bool Equals(object obj)
    {
        var manifest = obj as ContentManifest;

        if (manifest == null)
        {
            return false;
        }

        // Cheap timestamp and count checks run before any sorting.
        if (this._bakedGameData.timestamp != manifest._bakedGameData.timestamp)
        {
            return false;
        }

        if (this._rawGameData.Count != manifest._rawGameData.Count)
        {
            return false;
        }

        if (this._bundles.Count != manifest._bundles.Count)
        {
            return false;
        }

        // Sorting both sides by key lets entries be compared pairwise, whatever order they were
        // added in. This reorders the lists of both manifests in place, including the argument's.
        this._rawGameData.Sort((x, y) => string.Compare(x.relativePath, y.relativePath));
        this._bundles.Sort((x, y) => string.Compare(x.bundleName, y.bundleName));
        manifest._rawGameData.Sort((x, y) => string.Compare(x.relativePath, y.relativePath));
        manifest._bundles.Sort((x, y) => string.Compare(x.bundleName, y.bundleName));
        for (int i = 0; i < this._rawGameData.Count; i++)
        {
            if (this._rawGameData[i].relativePath != manifest._rawGameData[i].relativePath
                || this._rawGameData[i].timestamp != manifest._rawGameData[i].timestamp)
            {
                return false;
            }
        }

        for (int i = 0; i < this._bundles.Count; i++)
        {
            if (this._bundles[i].bundleName != manifest._bundles[i].bundleName
                || this._bundles[i].timestamp != manifest._bundles[i].timestamp)
            {
                return false;
            }
        }


        return true;
    }

    /// <summary>
    /// HashCode used for quick lookup.
    /// </summary>
    public override int GetHashCode()
    {
        // Uses the same ordering as Equals so that equal manifests produce equal hashes. This also
        // sorts in place.
        this._rawGameData.Sort((x, y) => string.Compare(x.relativePath, y.relativePath));
        this._bundles.Sort((x, y) => string.Compare(x.bundleName, y.bundleName));

        // Each step is hash * 11 + item, starting from 23. For example, 23 * 11 + 5 = 258. Large
        // values wrap around on int overflow.
        int hash = 23;
        hash = hash * 11 + this._bakedGameData.GetHashCode();
        foreach(var file in this._rawGameData)
        {
            hash = hash * 11 + file.GetHashCode();
        }

        foreach(var bundle in this._bundles)
        {
            hash = hash * 11 + bundle.GetHashCode();
        }

        return hash;
    }
}
