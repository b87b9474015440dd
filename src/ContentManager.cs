using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps the game's downloadable content: the baked game data (unbaked into raw text files) and the
/// asset bundles. The Local manifest says what is on the device, the Remote one what the server
/// offers; content included with the build (StreamingAssets, listed in the StreamingAssetsCatalogue)
/// counts as local at ContentSettings.buildIncludedContentTimestamp until a download replaces it.
/// </summary>
public class ContentManager
{
    private const string ContentFolder = "content";
    private const string RawGameDataFolder = "data";
    private const string BundlesFolder = "bundles";
    private const string BakedGameDataContentId = "bakedGameData";

    private static ContentManager _instance;
    public static ContentManager instance { get { return _instance ?? (_instance = new ContentManager()); } }

    private ContentManifest _localManifestCache;
    private ContentManifest _remoteManifestCache;

    #region Paths

    private static string contentRoot { get { return Path.Combine(Application.persistentDataPath, ContentFolder); } }

    private static string GetManifestPath(ContentManifestType type)
    {
        return Path.Combine(contentRoot, type.ToString().ToLowerInvariant() + "ContentManifest.json");
    }

    /// <summary>
    /// Build-included bundles sit in StreamingAssets under bundles/&lt;bundleName&gt;.
    /// </summary>
    private static string GetBuildIncludedBundlePath(string bundleName)
    {
        return BundlesFolder + "/" + bundleName;
    }

    #endregion

    #region Manifests

    private ContentManifest _localManifest
    {
        get
        {
            // Nothing downloaded yet: the device holds just what the build includes.
            return _localManifestCache ?? (_localManifestCache = ReadManifest(ContentManifestType.Local)
                ?? new ContentManifest(new ContentManifest.BakedGameDataInfo
                {
                    path = Application.streamingAssetsPath,
                    timestamp = Main.instance.contentSettings.buildIncludedContentTimestamp
                }));
        }
    }

    private ContentManifest _remoteManifest
    {
        get { return _remoteManifestCache ?? (_remoteManifestCache = ReadManifest(ContentManifestType.Remote) ?? new ContentManifest()); }
    }

    private static ContentManifest ReadManifest(ContentManifestType type)
    {
        string path = GetManifestPath(type);
        if (!File.Exists(path))
            return null;

        ContentManifest manifest = new ContentManifest();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(path), manifest);
        return manifest;
    }

    private static void SaveManifest(ContentManifestType type, IContentManifest manifest)
    {
        Directory.CreateDirectory(contentRoot);
        File.WriteAllText(GetManifestPath(type), JsonUtility.ToJson(manifest));
    }

    public ContentManifest GetContentManifest(ContentManifestType type)
    {
        switch (type)
        {
            case ContentManifestType.Local:
                return _localManifest;
            case ContentManifestType.Remote:
                return _remoteManifest;
        }
        throw new ArgumentException("No content manifest of type " + type);
    }

    public void WriteContentManifest(ContentManifestType type, ContentManifest manifest)
    {
        switch (type)
        {
            case ContentManifestType.Local:
                _localManifestCache = manifest;
                break;
            case ContentManifestType.Remote:
                _remoteManifestCache = manifest;
                break;
            default:
                throw new ArgumentException("No content manifest of type " + type);
        }
        SaveManifest(type, manifest);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Text of a game data file (levels/x.json, worlds/x.json, campaigns/core.json, settings...):
    /// the downloaded copy, else the one the build includes, else null.
    /// </summary>
    public string GetTextForFile(string relativePath)
    {
        var downloaded = _localManifest.rawGameData.FirstOrDefault(x => x.relativePath == relativePath);
        if (downloaded != null)
            return File.ReadAllText(downloaded.path);

        if (StreamingAssetsCatalogue.StreamingAssetExistsInCatalogue(relativePath))
            return File.ReadAllText(Path.Combine(Application.streamingAssetsPath, relativePath));

        Debug.LogError("Content file not found: " + relativePath);
        return null;
    }

    /// <summary>
    /// True when the server offers newer baked game data than the device has.
    /// </summary>
    public bool DoesBakedGameDataNeedDownload()
    {
        return _remoteManifest.bakedGameData.timestamp > _localManifest.bakedGameData.timestamp;
    }

    /// <summary>
    /// Downloads the baked game data (when bakedData, replacing the raw files held so far) and the
    /// named bundles as the Remote manifest lists them, then saves the Local manifest.
    /// </summary>
    public void Download(bool bakedData, IEnumerable<string> bundleNames, Action onComplete, Action<string> onError, Action<float> onProgress)
    {
        DownloadInternal(bakedData, bundleNames, onComplete, onError, onProgress, new ContentDownloadQueue(), _localManifest, _remoteManifest);
    }

    public BundleAccessRequiredAction GetRequiredActionForBundle(string bundleName)
    {
        var local = GetLocalBundleInfo(bundleName);
        var remote = _remoteManifest.bundles.FirstOrDefault(x => x.bundleName == bundleName);
        bool isOnline = Main.instance.backendManager.isAlive;

        if (remote == null)
        {
            // Not offered by the server (as far as we know while offline).
            if (local != null)
                return BundleAccessRequiredAction.None;
            return isOnline ? BundleAccessRequiredAction.WaitForUpdate : BundleAccessRequiredAction.ComeOnline;
        }

        if (local != null && local.timestamp >= remote.timestamp)
            return BundleAccessRequiredAction.None;

        // Offline an older copy still serves.
        if (!isOnline)
            return local != null ? BundleAccessRequiredAction.None : BundleAccessRequiredAction.ComeOnline;

        // The newer bundle goes with newer baked data, which is only loaded on a restart.
        return DoesBakedGameDataNeedDownload() ? BundleAccessRequiredAction.DownloadBakedContent : BundleAccessRequiredAction.Download;
    }

    /// <summary>
    /// Loads the local copy of a bundle (downloaded or build-included); null when there is none.
    /// </summary>
    public AssetBundle GetAssetBundle(string bundleName)
    {
        var local = GetLocalBundleInfo(bundleName);
        if (local == null)
        {
            Debug.LogError("Asset bundle not available: " + bundleName);
            return null;
        }

        return AssetBundle.LoadFromFile(local.path);
    }

    public void LoadAllAssetBundleAssetsAsync(string bundleName, Action<AssetBundle, UnityEngine.Object[]> onLoaded)
    {
        new Task(LoadAllAssetBundleAssetsCoroutine(bundleName, onLoaded), true);
    }

    /// <summary>
    /// Deletes every downloaded file and the Local manifest, so only the build-included content is
    /// left. The Remote manifest stays.
    /// </summary>
    public void ClearDownloadedContent()
    {
        foreach (string folder in new[] { RawGameDataFolder, BundlesFolder })
        {
            string path = Path.Combine(contentRoot, folder);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        if (File.Exists(GetManifestPath(ContentManifestType.Local)))
            File.Delete(GetManifestPath(ContentManifestType.Local));
        _localManifestCache = null;
    }

    #endregion

    #region Protected Methods

    protected void DownloadInternal(bool bakedData, IEnumerable<string> bundleNames, Action onComplete, Action<string> onError, Action<float> onProgress,
        IContentDownloadQueue contentDownloadQueue, IContentManifest localContent, IContentManifest remoteContent)
    {
        if (bakedData)
        {
            var remoteBakedData = remoteContent.bakedGameData;
            contentDownloadQueue.AddDownload(BakedGameDataContentId, remoteBakedData.path, downloadPath =>
            {
                var gameData = UnbakedGameData.Unbake(File.ReadAllText(downloadPath));
                string rawGameDataRoot = Path.Combine(contentRoot, RawGameDataFolder);

                // The new baked data replaces every raw file of the old one.
                foreach (var rawGameData in localContent.rawGameData.ToList())
                {
                    File.Delete(rawGameData.path);
                    localContent.RemoveRawGameData(rawGameData.relativePath);
                }

                foreach (var bakedFile in gameData.bakedFiles)
                {
                    string path = Path.Combine(rawGameDataRoot, bakedFile.path);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, Convert.FromBase64String(bakedFile.contentB64));
                    localContent.AddRawGameData(bakedFile.path, path, remoteBakedData.timestamp);
                }

                localContent.SetBakedGameData(rawGameDataRoot, remoteBakedData.timestamp);
            });
        }

        foreach (string bundleName in bundleNames)
        {
            var remoteBundle = remoteContent.bundles.FirstOrDefault(x => x.bundleName == bundleName);
            if (remoteBundle == null)
            {
                onError("Bundle " + bundleName + " is not in the remote content manifest.");
                return;
            }

            contentDownloadQueue.AddDownload(bundleName, remoteBundle.path, downloadPath =>
            {
                // The queue deletes its temp files after the handlers ran, so the bundle is copied out.
                string path = Path.Combine(Path.Combine(contentRoot, BundlesFolder), remoteBundle.bundleName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(downloadPath, path, true);
                localContent.UpdateBundle(remoteBundle.bundleName, path, remoteBundle.timestamp);
            });
        }

        contentDownloadQueue.AddOperation(() => SaveManifest(ContentManifestType.Local, localContent));
        contentDownloadQueue.Run(onComplete, onError, onProgress);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The device's copy of a bundle: the downloaded one, else the build-included one.
    /// </summary>
    private ContentManifest.BundleInfo GetLocalBundleInfo(string bundleName)
    {
        var downloaded = _localManifest.bundles.FirstOrDefault(x => x.bundleName == bundleName);
        if (downloaded != null)
            return downloaded;

        string buildIncludedPath = GetBuildIncludedBundlePath(bundleName);
        if (StreamingAssetsCatalogue.StreamingAssetExistsInCatalogue(buildIncludedPath))
        {
            return new ContentManifest.BundleInfo
            {
                bundleName = bundleName,
                path = Path.Combine(Application.streamingAssetsPath, buildIncludedPath),
                timestamp = Main.instance.contentSettings.buildIncludedContentTimestamp
            };
        }

        return null;
    }

    private IEnumerator LoadAllAssetBundleAssetsCoroutine(string bundleName, Action<AssetBundle, UnityEngine.Object[]> onLoaded)
    {
        var local = GetLocalBundleInfo(bundleName);
        if (local == null)
        {
            Debug.LogError("Asset bundle not available: " + bundleName);
            yield break;
        }

        var bundleRequest = AssetBundle.LoadFromFileAsync(local.path);
        yield return bundleRequest;

        var assetsRequest = bundleRequest.assetBundle.LoadAllAssetsAsync();
        yield return assetsRequest;

        onLoaded(bundleRequest.assetBundle, assetsRequest.allAssets);
    }

    #endregion
}
