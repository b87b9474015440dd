/*
 * Declares the content-loading contracts and the enums they use. A download queue collects
 * downloads and operations, then one Run call reports completion, error or progress. A manifest
 * tracks bundles and game data with integer timestamps, and a persistence service stores objects
 * by string key.
 */
using System;
using System.Collections.Generic;

public enum ContentManifestType
{
    None = 0,
    Local = 1,
    Remote = 2,
}

public enum LoadError
{
    ServiceException = 0,
    InvalidCompressionFormat = 1,
    InvalidDataVersion = 2,
    NoData = 3,
}

public enum MultiTaskMode
{
    ManualRun = 0,
    ImmediateRun = 1,
}

public enum TimerAccuracy
{
    S = 1,
    MS = 1000,
    NS = 1000000000,
}

public interface IContentDownloadQueue
{
    void AddDownload(string contentId, string remoteLocation, ContentDownloadQueue.OnContentDownloadedHandler onDownload);
    void AddOperation(Action complete);
    void Run(Action onAllComplete, Action<string> onError, Action<float> onProgress);
}

public interface IContentManifest
{
    IEnumerable<ContentManifest.BundleInfo> bundles { get; }
    IEnumerable<ContentManifest.RawGameDataInfo> rawGameData { get; }
    ContentManifest.BakedGameDataInfo bakedGameData { get; }
    void UpdateBundle(string bundleName, string bundlePath, int timestamp);
    void RemoveBundle(string bundleName);
    void SetBakedGameData(string path, int timestamp);
    void AddRawGameData(string relativePath, string path, int timestamp);
    void RemoveRawGameData(string relativePath);
}

public interface IPersistenceService
{
    void Write();
    void UpdateObject<T>(string key, T obj);
    /// <summary>
    /// ReadObject returns nothing and takes a target object, so the values it reads land in an
    /// instance the caller supplies.
    /// </summary>
    void ReadObject<T>(string key, T target);
    DateTime GetObjectTimestamp(string key);
}
