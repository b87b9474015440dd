using SoltaVex.Services;
using SoltaVex.Services.Debugging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SoltaVex.Core
{
    /// <summary>
    /// Process-wide manager for the content sources and for the bundles they download and load.
    /// Initialize must finish before any other member is used, because the source array and both
    /// tracking collections are created there.
    /// </summary>
    public class AssetManager
    {
        /// <summary>
        /// Singleton instance of AssetManager
        /// </summary>
        public static AssetManager Instance
        {
            // Created on first access. The private constructor keeps this the only instance.
            get
            {
                if (_instance == null)
                {
                    _instance = new AssetManager();
                }
                return _instance;
            }
        }
        /// <summary>
        /// AssetManager's singleton reference
        /// </summary>
        private static AssetManager _instance;

        private AssetSourceBase[] _assetSources;
        private List<string> _downloadedBundles;
        private Dictionary<string, AssetBundle> _loadedBundles;

        /// <summary>
        /// True only when every source has a manifest. Before Initialize the source array is null;
        /// in that case this logs an error and still returns true.
        /// </summary>
        public bool isReady
        {
            get
            {
                if (_assetSources != null)
                {
                    // An empty source array counts as ready.
                    for (int assetSource = 0; assetSource < _assetSources.Length; assetSource++)
                    {
                        if (!_assetSources[assetSource].isReady)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    SoltaVex.Services.Debugging.Debug.LogError("[AssetManager] 'isReady' was called before 'Initialize'");
                    return true;
                }
            }
        }

        /// <summary>
        /// Constructor for AssetManager. Use Instance to access the singleton.
        /// </summary>
        private AssetManager() {}

        /// <summary>
        /// Initialize AssetManager. Call This as soon as possible.
        /// </summary>
        /// <returns></returns>
        public IEnumerator Initialize(Action<bool> onComplete, Action<Exception> onError)
        {
            // The build config supplies the Resources path of the data asset. Only a missing data
            // asset is reported through the callbacks.
            BuildConfig config = Resources.Load<BuildConfig>(BuildConfig.CONFIG_NAME);
            AssetManagerData data = Resources.Load<AssetManagerData>(config.AssetManagerDataPath);

            // When the data asset is missing, onError runs first and then onComplete(false). The
            // coroutine stops before any collection is created, so both lists stay null.
            if (data == null)
            {
                if (onError != null)
                {
                    onError(new NullReferenceException("[AssetManager] AssetManagerData file could not be found"));
                }
                if (onComplete != null)
                {
                    onComplete(false);
                }
                yield break;
            }

            // The checklist has one entry per generator, and several generators may point at the
            // same source. Distinct keeps each source once, so it is initialized and queried only
            // once. Example: three generators mapped to two sources give a two-element array.
            _assetSources = data.checklist.Values.Distinct().ToArray();

            // Every call creates fresh collections, so calling Initialize again drops all earlier
            // download and load records.
            _loadedBundles = new Dictionary<string, AssetBundle>();
            _downloadedBundles = new List<string>();

            bool failed = false;
            // Every source gets its Initialize call even after an earlier one throws. onError may
            // therefore fire once per failing source.
            for (int assetSource = 0; assetSource < _assetSources.Length; assetSource++)
            {
                try
                {
                    _assetSources[assetSource].Initialize();
                }
                catch (Exception ex)
                {
                    if (onError != null)
                    {
                        onError(ex);
                    }
                    failed = true;
                }
            }
            // If any source failed, this reports false once and stops before any manifest is
            // loaded.
            if (failed)
            {
                if (onComplete != null)
                {
                    onComplete(false);
                }
                yield break;
            }
            // Waits until all manifests have been attempted. The value passed on is the final
            // isReady.
            yield return LoadManifests(complete =>
            {
                if (onComplete != null)
                {
                    onComplete(complete);
                }
            }, onError);
        }

        #region Manifest
        /// <summary>
        /// Loads the manifest from each loaded asset downloader
        /// </summary>
        /// <returns></returns>
        public Coroutine LoadManifests(Action<bool> onComplete, Action<Exception> onError)
        {
            // Starts the coroutine through TaskManager. The caller may yield on the returned
            // Coroutine to wait for it.
            return TaskManager.CreateTask(LoadManifestsCoroutine(onComplete, onError)).Start();
        }

        /// <summary>
        /// Loads the manifest from each loaded asset downloader. Coroutine version
        /// </summary>
        /// <returns></returns>
        public IEnumerator LoadManifestsCoroutine(Action<bool> onComplete, Action<Exception> onError)
        {
            // Sources that already have a manifest are skipped, so calling this again retries only
            // the missing ones. Manifests load one after another.
            for (int i = 0; i < _assetSources.Length; i++)
            {
                if (!_assetSources[i].isReady)
                {
                    // Each successful manifest load appends the local bundles of all sources, not
                    // just this one. With two successful sources, the first source's bundles are
                    // appended twice, so the list can hold duplicates.
                    Action<bool> onLoaded = loaded =>
                    {
                        if (loaded)
                        {
                            for (int assetSource = 0; assetSource < _assetSources.Length; assetSource++)
                            {
                                _downloadedBundles.AddRange(_assetSources[assetSource].GetLocallyAvaiableBundles());
                            }
                        }
                    };
                    yield return TaskManager.CreateTask(_assetSources[i].LoadManifest(onLoaded, onError)).Start();
                }
            }
            if (onComplete != null)
            {
                // Reports the overall readiness rather than per-source results. It is false if any
                // source still lacks a manifest.
                onComplete(isReady);
            }
        }
        #endregion

        #region Loading
        /// <summary>
        /// Loads all AssetBundles from all assetSources.
        /// </summary>
        /// <param name="onLoadComplete">Called when loading is complete</param>
        /// <param name="onError">Called when any errors are encountered for single bundles, but the "LoadAllAssets" has not failed and is continueing</param>
        /// <returns></returns>
        public IEnumerator LoadAllAssets(Action onLoadComplete, Action<Exception> onError)
        {
            // Bundles load strictly one at a time, source by source. Every source's manifest must
            // be loaded first, because it is read here without a null check.
            for (int i = 0; i < _assetSources.Length; i++)
            {
                string[] assetBundles = _assetSources[i].manifest.GetAllAssetBundles();
                foreach (string bundle in assetBundles)
                {
                    // Skips bundles already loaded, including ones that came back in an earlier
                    // bundle's load result during this loop.
                    if (!IsBundleLoaded(bundle))
                    {
                        yield return TaskManager.CreateTask(LoadBundleCoroutine(bundle, null, onError)).Start();
                    }
                }
            }
            // Experiment assets load after all regular bundles and before completion is reported.
            yield return TaskManager.CreateTask(ABTestManager.instance.LoadAllAssets()).Start();
            if (onLoadComplete != null)
            {
                onLoadComplete();
            }
        }
        #endregion

        #region Downloading
        /// <summary>
        /// Downloads AssetBundles from all AssetSources.
        /// </summary>
        /// <param name="onDownloadComplete">Called when loading is complete</param>
        /// <param name="onError">Called when any errors are encountered for single bundles, but the "DownloadAllAssets" has not failed and is continueing</param>
        /// <returns></returns>
        public Coroutine DownloadAllAssets(Action onDownloadComplete, Action<Exception> onError)
        {
            return TaskManager.CreateTask(DownloadAllAssetsCoroutine(onDownloadComplete, onError)).Start();
        }
        
        /// <summary>
        /// Downloads AssetBundles from all AssetSources. Coroutine Version.
        /// </summary>
        /// <param name="onLoadComplete">Called when loading is complete</param>
        /// <param name="onError">Called when any errors are encountered for single bundles, but the "LoadAllAssets" has not failed and is continueing</param>
        /// <returns></returns>
        public IEnumerator DownloadAllAssetsCoroutine(Action onDownloadComplete, Action<Exception> onError)
        {
            // The check runs before each download, so bundles recorded by an earlier download in
            // this loop are not fetched again.
            for (int i = 0; i < _assetSources.Length; i++)
            {
                string[] assetBundles = _assetSources[i].manifest.GetAllAssetBundles();
                foreach (string bundle in assetBundles)
                {
                    if (!IsBundleDownloaded(bundle))
                    {
                        yield return TaskManager.CreateTask(DownloadBundleCoroutine(bundle, null, onError)).Start();
                    }
                }
            }
            if (onDownloadComplete != null)
            {
                onDownloadComplete();
            }
        }
        #endregion

        #region Information
        /// <summary>
        /// Returns array of strings of all the locally avaialable AssetBundles from the assetsource
        /// </summary>
        /// <returns></returns>
        public string[] GetAllDownloadedBundles()
        {
            // Returns a copy, so callers cannot change the tracked list. It may contain repeated
            // names.
            return _downloadedBundles.ToArray();
        }
        #endregion

        #region State
        /// <summary>
        /// Returns whether or the passed in bundle was successfully downloaded
        /// </summary>
        /// <param name="bundleName"></param>
        /// <returns></returns>
        public bool IsBundleDownloaded(string bundleName)
        {
            // Exact, case-sensitive match against a list that may hold duplicates.
            return _downloadedBundles.Contains(bundleName);
        }

        /// <summary>
        /// Checks whether or not the bundle has been loaded
        /// </summary>
        /// <param name="bundleName"></param>
        /// <returns></returns>
        public bool IsBundleLoaded(string bundleName)
        {
            // Keys are the AssetBundle.name values that sources reported when loading, so the
            // lookup name must match that exactly.
            return _loadedBundles.ContainsKey(bundleName);
        }
        #endregion

        #region Assets
        /// <summary>
        /// Returns all names of assets within a bundle
        /// </summary>
        /// <param name="bundleName">Bundle name</param>
        /// <param name="onError">Called when there is an error</param>
        /// <returns></returns>
        public string[] GetAllAssetNames(string bundleName, Action<Exception> onError)
        {
            if (IsBundleLoaded(bundleName))
            {
                return _loadedBundles[bundleName].GetAllAssetNames();
            }
            if (onError != null)
            {
                onError(new NullReferenceException(string.Format("[AssetManager] Attempted to get asset names of a bundle: {0} that is not loaded", bundleName)));
            }
            return new string[0];
        }

        /// <summary>
        /// Gets the specified asset
        /// </summary>
        /// <param name="assetName">Asset name</param>
        /// /// <param name="onError">Called when there is an error</param>
        /// <returns></returns>
        public UnityEngine.Object GetAsset(string assetName, Action<Exception> onError)
        {
            // The experiment lookup runs before the name is checked, even for a null or empty
            // name. An experiment asset always takes precedence over bundle contents.
            UnityEngine.Object abtestAsset = ABTestManager.instance.LoadFromABTest(assetName);
            if (!string.IsNullOrEmpty(assetName))
            {
                if (abtestAsset == null)
                {
                    foreach (AssetBundle bundle in _loadedBundles.Values)
                    {
                        // A bundle matches when any of its asset paths contains the name, compared
                        // case-insensitively. LoadAsset still receives the name as given. Example:
                        // "hero" matches "assets/ui/hero_icon.png". The bundle tried first follows
                        // dictionary enumeration order.
                        if (!string.IsNullOrEmpty(Array.Find(bundle.GetAllAssetNames(), str => { return str.ToLower().Contains(assetName.ToLower()); })))
                        {
                            UnityEngine.Object asset = bundle.LoadAsset(assetName);
                            if (asset != null)
                            {
                                return asset;
                            }
                        }
                    }
                    // Reached only when no bundle returned the asset. The method then returns the null
                    // experiment result.
                    if (onError != null)
                    {
                        onError(new KeyNotFoundException(string.Format("[AssetManager]{0} could not be found in any loaded bundles", assetName)));
                    }
                }
            }
            else if (onError != null)
            {
                // A blank name still returns whatever the experiment lookup produced.
                onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
            }
            return abtestAsset;
        }

        /// <summary>
        /// Gets the specified asset
        /// </summary>
        /// <param name="assetName">Asset name</param>
        /// /// <param name="onError">Called when there is an error</param>
        /// <returns></returns>
        public T GetAsset<T>(string assetName, Action<Exception> onError) where T : UnityEngine.Object
        {
            T abtestAsset = ABTestManager.instance.LoadFromABTest<T>(assetName);
            if (!string.IsNullOrEmpty(assetName))
            {
                if (abtestAsset == null)
                {
                    // Unlike the non-generic overload, this tolerates a call before Initialize and
                    // reports the asset as not found.
                    if (_loadedBundles != null)
                    {
                        foreach (AssetBundle bundle in _loadedBundles.Values)
                        {
                            if (!string.IsNullOrEmpty(Array.Find(bundle.GetAllAssetNames(), str => { return str.ToLower().Contains(assetName.ToLower()); })))
                            {
                                T asset = bundle.LoadAsset<T>(assetName);
                                if (asset != null)
                                {
                                    return asset;
                                }
                            }
                        }
                    }
                    if (onError != null)
                    {
                        onError(new KeyNotFoundException(string.Format("[AssetManager]{0} could not be found in any loaded bundles", assetName)));
                    }
                }
            }
            else if (onError != null)
            {
                onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
            }
			return abtestAsset;
        }

        /// <summary>
        /// Gets the specified asset
        /// </summary>
        /// <param name="assetName">Asset name</param>
        /// <param name="onError">Called when there is an error</param>
        /// <typeparam name="T">Object type to return</typeparam>
        /// <returns></returns>
        public Coroutine GetAssetAsync<T>(string assetName, Action<T> onComplete, Action<Exception> onError) where T : UnityEngine.Object
        {
            return TaskManager.CreateTask(GetAssetAsyncCoroutine(assetName, onComplete, onError)).Start();
        }

        /// <summary>
        /// Gets the specified asset
        /// </summary>
        /// <param name="assetName">Asset name</param>
        /// <param name="onComplete">Called when loading is complete when the asset is loaded.</param>
        /// <param name="onError">Called when there is an error</param>
        /// <typeparam name="T">Object type to return</typeparam>
        /// <returns></returns>
        public IEnumerator GetAssetAsyncCoroutine<T>(string assetName, Action<T> onComplete, Action<Exception> onError) where T : UnityEngine.Object
        {
            // The experiment request wins. Otherwise an async load starts on the first bundle
            // whose asset paths contain the name.
            AssetBundleRequest req = ABTestManager.instance.LoadFromABTestAsync<T>(assetName);
            if (!string.IsNullOrEmpty(assetName))
            {
                if (req == null)
                {
                    foreach (AssetBundle bundle in _loadedBundles.Values)
                    {
                        if (!string.IsNullOrEmpty(Array.Find(bundle.GetAllAssetNames(), str => { return str.ToLower().Contains(assetName.ToLower()); })))
                        {
                            req = bundle.LoadAssetAsync<T>(assetName);
                            break;
                        }
                    }
                }
				if (req != null)
				{
					yield return req;
					if (onComplete != null)
					{
						// The "as T" cast yields null when the loaded object is not a T, and
						// onComplete still runs with that null.
						onComplete(req.asset as T);
					}
				}
				else if (onError != null)
				{
					onError(new KeyNotFoundException(string.Format("[AssetManager]{0} could not be found in any loaded bundles", assetName)));
				}
            }
            else if (onError != null)
            {
                onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
            }
        }
        
        /// <summary>
        /// Gets the specified asset from a specific bundle
        /// </summary>
        /// <param name="bundleName">Asset bundle name</param>
        /// <param name="assetName">Asset name</param>
        /// <param name="onError">Called when there is an error</param>
        /// <returns></returns>
        public UnityEngine.Object GetAssetFromBundle(string bundleName, string assetName, Action<Exception> onError)
        {
            // The experiment lookup ignores bundleName, so a variant with this asset name takes
            // precedence over the named bundle.
            UnityEngine.Object abtestAsset = ABTestManager.instance.LoadFromABTest(assetName);
            if (!string.IsNullOrEmpty(assetName))
            {
                if (abtestAsset == null)
                {
                    if (IsBundleLoaded(bundleName))
                    {
                        return _loadedBundles[bundleName].LoadAsset(assetName);
                    }
                    else
                    {
                        if (onError != null)
                        {
                            onError(new KeyNotFoundException("[AssetManager] An attempt to get asset: " + assetName + " from a bundle " + bundleName + " was made while the bundle was not loaded"));
                        }
                        return null;
                    }
                }
            }
            else if (onError != null)
            {
                onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
            }
			return abtestAsset;

        }

        /// <summary>
        /// Gets the specified asset from a specific bundle
        /// </summary>
        /// <param name="bundleName">Asset bundle name</param>
        /// <param name="assetName">Asset name</param>
        /// /// <param name="onError">Called when there is an error</param>
        /// <returns></returns>
        public T GetAssetFromBundle<T>(string bundleName, string assetName, Action<Exception> onError) where T : UnityEngine.Object
        {
            T abtestAsset = ABTestManager.instance.LoadFromABTest<T>(assetName);
            if (!string.IsNullOrEmpty(assetName))
            {
                if (abtestAsset == null)
                {
                    if (IsBundleLoaded(bundleName))
                    {
                        return _loadedBundles[bundleName].LoadAsset<T>(assetName);
                    }
                    else
                    {
                        if (onError != null)
                        {
                            onError(new KeyNotFoundException("[AssetManager] An attempt to get asset: " + assetName + " from a bundle " + bundleName + " was made while the bundle was not loaded"));
                        }
                        return null;
                    }
                }
            }
            else if (onError != null)
            {
                onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
            }
			return abtestAsset;
        }

        /// <summary>
        /// Gets the specified asset from a specific bundle.
        /// </summary>
        /// <param name="bundleName">Asset bundle name</param>
        /// <param name="assetName">Asset name</param>
        /// <param name="onComplete">Called when loading is complete when the asset is loaded.</param>
        /// <param name="onError">Called when there is an error</param>
        /// <typeparam name="T">Object type to return</typeparam>
        /// <returns></returns>
        public Coroutine GetAssetFromBundleAsync<T>(string bundleName, string assetName, Action<T> onComplete, Action<Exception> onError) where T : UnityEngine.Object
        {
            return TaskManager.CreateTask(GetAssetFromBundleAsyncCoroutine(bundleName, assetName, onComplete, onError)).Start();
        }

        /// <summary>
        /// Gets the specified asset from a specific bundle.
        /// </summary>
        /// <param name="bundleName">Asset bundle name</param>
        /// <param name="assetName">Asset name</param>
        /// <param name="onComplete">Called when loading is complete when the asset is loaded.</param>
        /// <param name="onError">Called when there is an error</param>
        /// <typeparam name="T">Object type to return</typeparam>
        /// <returns></returns>
        public IEnumerator GetAssetFromBundleAsyncCoroutine<T>(string bundleName, string assetName, Action<T> onComplete, Action<Exception> onError) where T : UnityEngine.Object
        {
            AssetBundleRequest req = ABTestManager.instance.LoadFromABTestAsync<T>(assetName);
            if (!string.IsNullOrEmpty(assetName))
            {
                // The named bundle is used only when it is loaded. An asset name the loaded bundle
                // lacks still produces a request, and onComplete then gets null.
                if (req == null && IsBundleLoaded(bundleName))
                {
                    // This loads by name filtered to type T, so a sub-asset of that type is found.
                    req = _loadedBundles[bundleName].LoadAssetAsync<T>(assetName);
                }
                if (req != null)
                {
                    yield return req;
                    if (onComplete != null)
                    {
                        onComplete(req.asset as T);
                    }
                }
                else if (onError != null)
                {
                    onError(new KeyNotFoundException("[AssetManager] An attempt to get asset: " + assetName + " from a bundle " + bundleName + " was made while the bundle was not loaded"));
                }
            }
            else if (onError != null)
            {
                onError(new KeyNotFoundException("[AssetManager] assetName was blank"));
            }
        }


        /// <summary>
        /// Gets the specified asset with all subasssets from the specified bundle
        /// </summary>
        /// <param name="bundleName">Name of the bundle</param>
        /// <param name="assetName">Name of the asset</param>
        /// <param name="onError"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T[] GetAssetWithSubAssetsFromBundle<T>(string bundleName, string assetName, Action<Exception> onError) where T : UnityEngine.Object
        {
            // No experiment lookup here; this always reads the named bundle.
            if (IsBundleLoaded(bundleName))
            {
                return _loadedBundles[bundleName].LoadAssetWithSubAssets<T>(assetName);
            }
            else
            {
                if (onError != null)
                {
                    onError(new KeyNotFoundException("[AssetManager] An attempt to get asset: " + assetName + " from a bundle " + bundleName + " was made while the bundle was not loaded"));
                }
                return null;
            }
        }

        /// <summary>
        /// Downloads the bundle from the url
        /// </summary>
        /// <param name="url">url to download from</param>
        /// <param name="onDownloadFinished">Called when the bundle dowbload is complete (passes as a parameter the downloaded bundle</param>
        /// <param name="onError">Called when an error has occured. An error occurs when the download fails</param>
        /// <returns></returns>
        public IEnumerator DownloadBundleFromURL(string url, Action<AssetBundle> onDownloadFinished, Action<Exception> onError)
        {
            // The bundle is taken from www before the using block disposes it. The result is not
            // added to the download or load records.
            using (WWW www = new WWW(url))
            {
                yield return www;
                // On error, only onError runs. onDownloadFinished is required, because it is
                // called without a null check.
                if (!string.IsNullOrEmpty(www.error))
                {
                    if (onError != null)
                    {
                        onError(new System.IO.IOException("OnlineAssetSource] Bundle at url " + url + "could not be downloaded. Error: " + www.error));
                    }
                    yield break;
                }

                onDownloadFinished(www.assetBundle);
            }
        }
        #endregion

        #region Bundles
        /// <summary>
        /// Downloads the specified bundle
        /// </summary>
        /// <param name="bundleName">Name of the bundle to be downloaded</param>
        /// <param name="onError">Called when there is an error. Not called when an asset with the same name has already been downloaded</param>
        /// <returns></returns>
        public Coroutine DownloadBundle(string bundleName, Action onDownloadFinished, Action<Exception> onError)
        {
            // For an already downloaded bundle, the callback runs before this returns, and null
            // comes back instead of a Coroutine.
            if (IsBundleDownloaded(bundleName))
            {
                if (onDownloadFinished != null)
                {
                    onDownloadFinished();
                }
                return null;
            }
            return TaskManager.CreateTask(DownloadBundleCoroutine(bundleName, onDownloadFinished, onError)).Start();
        }

        /// <summary>
        /// Downloads the specified bundle. Coroutine version.
        /// </summary>
        /// <param name="bundleName">Name of the bundle to be downloaded</param>
        /// <param name="onError">Called when there is an error. Not called when an asset with the same name has already been downloaded</param>
        /// <returns></returns>
        private IEnumerator DownloadBundleCoroutine(string bundleName, Action onDownloadFinished, Action<Exception> onError)
        {
            // Uses the first source whose manifest lists the bundle. If no source lists it, source
            // is null and the next call throws.
            AssetSourceBase source = Array.Find(_assetSources, assetSource =>
            {
                return Array.IndexOf(assetSource.manifest.GetAllAssetBundles(), bundleName) > -1;
            });

            // Every name the source reports is recorded, including any dependencies it downloaded
            // alongside.
            Action<List<string>> finished = _downloadedBundles.AddRange;

            yield return TaskManager.CreateTask(source.DownloadBundle(bundleName, finished, onError)).Start();

            // Runs whether or not the source reported an error, so success can only be told from
            // onError not firing.
            if (onDownloadFinished != null)
            {
                onDownloadFinished();
            }
        }

        /// <summary>
        /// Loads all downloaded but unloaded bundles 
        /// </summary>
        /// <param name="onComplete">Callback called when all bundles have been loaded. Gives a list of successfully loaded bundles and a list of exceptions if there were any. Exceptions are possible even if there are successfully loaded bundles</param>
        public Coroutine LoadAllDownloadedBundles(Action<IList<string>, IList<Exception>> onComplete)
        {
            return TaskManager.CreateTask(LoadAllDownloadedBundlesCoroutine(onComplete)).Start();
        }

        /// <summary>
        /// Loads all downloaded but unloaded bundles 
        /// </summary>
        /// <param name="onComplete">Callback called when all bundles have been loaded. Gives a list of successfully loaded bundles and a list of exceptions if there were any. Exceptions are possible even if there are successfully loaded bundles</param>
        public IEnumerator LoadAllDownloadedBundlesCoroutine(Action<IList<string>, IList<Exception>> onComplete)
        {
            List<Exception> failed = new List<Exception>();
            List<string> completed = new List<string>();
            // Iterates the live list across yields. Adding to _downloadedBundles while this runs
            // makes the enumerator throw on its next step.
            foreach (string bundle in _downloadedBundles)
            {
                // A foreach variable is fresh in each iteration, so every callback records its own
                // bundle name.
                Action onBundleLoaded = () => { completed.Add(bundle); };
                // Bundles that are already loaded complete at once and are counted as completed.
                yield return LoadBundle(bundle, onBundleLoaded, failed.Add);
            }
            // onComplete is required; it is called without a null check.
            onComplete(completed, failed);
        }

        /// <summary>
        /// Loads the bundle if it has been downloaded already
        /// </summary>
        public Coroutine LoadBundle(string bundleName, Action onLoadFinished, Action<Exception> onError)
        {
            // For an already loaded bundle, the callback runs before this returns, and null comes
            // back instead of a Coroutine.
            if (IsBundleLoaded(bundleName))
            {
                if (onLoadFinished != null)
                {
                    onLoadFinished();
                }
                return null;
            }
            return TaskManager.CreateTask(LoadBundleCoroutine(bundleName, onLoadFinished, onError)).Start();
        }

        private IEnumerator LoadBundleCoroutine(string bundleName, Action onLoadFinished, Action<Exception> onError)
        {
            AssetSourceBase source = Array.Find(_assetSources, assetSource =>
            {
                return Array.IndexOf(assetSource.manifest.GetAllAssetBundles(), bundleName) > -1;
            });

            // Every returned bundle is stored under its own name. Dictionary.Add throws if that
            // name is already present, for example a dependency loaded by an earlier call.
            Action<List<AssetBundle>> finished = bundles =>
            {
                foreach (AssetBundle bundle in bundles)
                {
                    _loadedBundles.Add(bundle.name, bundle);
                }
            };

            // onLoadFinished below runs even when the source reported an error.
            yield return TaskManager.CreateTask(source.LoadBundle(bundleName, finished, onError)).Start();

            if (onLoadFinished != null)
            {
                onLoadFinished();
            }
        }

        /// <summary>
        /// Unloads all assets within a bundle
        /// </summary>
        /// <param name="bundleName">Bundle name</param>
        /// <param name="removeReferences">Removes objects that reference the bundle content</param>
        public void UnloadBundleAssets(string bundleName, bool removeReferences = true)
        {
            // Unload(true) also destroys objects already loaded from the bundle, so any references
            // to them stop working. False keeps those objects but cuts them off from the bundle.
            // Unknown names are ignored.
            if (_loadedBundles.ContainsKey(bundleName))
            {
                _loadedBundles[bundleName].Unload(removeReferences);
                _loadedBundles.Remove(bundleName);
            }
        }
        #endregion

        #region Link Shaders
        /// <summary>
        /// The AssetBundle generation process can cause your shader to fail upon loading. This resets the shaders to the client's
        /// </summary>
        /// <param name="gameObject"></param>
        public void LinkShaders(GameObject gameObject)
        {
            // Inactive children are not included. Changing a shared material affects every
            // renderer that uses it.
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                foreach (Material material in renderers[i].sharedMaterials)
                {
                    // Replaces the shader with the player's shader of the same name. Shader.Find
                    // returns null when no such shader is in the build.
                    material.shader = Shader.Find(material.shader.name);
                }
            }
        }

        /// <summary>
        /// The AssetBundle generation process can cause your shader to fail upon loading. This resets the shaders to the client's
        /// </summary>
        /// <param name="gameObject"></param>
        public void LinkImageShaders(GameObject gameObject)
        {
            Image[] images = gameObject.GetComponentsInChildren<Image>();
            for (int i = 0; i < images.Length; i++)
            {
                // An Image without its own material returns the default UI material here, so that
                // shared material is the one changed.
                images[i].material.shader = Shader.Find(images[i].material.shader.name);
            }
        }
        #endregion
    }
}
