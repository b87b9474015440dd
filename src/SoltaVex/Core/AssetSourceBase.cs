using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// Base class the the download source for a AssetBundle. Can be a local download, 
    /// a downloaded URL, a downloaded S3 bucket, just about any sort of download implementation
    /// </summary>
    public abstract class AssetSourceBase : ScriptableObject
    {
        #region Public Properties
        public AssetBundleManifest manifest
        {
            get
            {
                return _manifest;
            }
            protected set
            {
                _manifest = value;
            }
        }
        /// <summary>
        /// A source counts as ready once a manifest is set. AssetManager loads manifests only for
        /// sources that are not ready.
        /// </summary>
        public bool isReady
        {
            get
            {
                return _manifest != null;
            }
        }
        #endregion


        #region Protected Members
        protected string _pathToBundles = string.Empty;
        /// <summary>
        /// Not serialized, so the manifest is null whenever the asset is loaded and must be fetched
        /// again at runtime. Readiness resets with it.
        /// </summary>
        [NonSerialized]
        protected AssetBundleManifest _manifest;
        #endregion

        #region Public Methods
        /// <summary>
        /// Initialized the download source. Run this as soon as possible before any other method in this class
        /// </summary>
        public abstract void Initialize();
        /// <summary>
        /// Returns all names of all AssetBundles local without having to download them
        /// </summary>
        /// <returns></returns>
        public abstract List<string> GetLocallyAvaiableBundles();
        /// <summary>
        /// Loads the manifest. Call this after initialized it and when IOError is not thrown
        /// </summary>
        /// <param name="onManifestLoaded"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        public abstract IEnumerator LoadManifest(Action<bool> onManifestLoaded, Action<Exception> onError);
        /// <summary>
        /// If the bundle is not downloaded, downloads it. Then loads that bundle. If there's an error downloading, it calls onError and skips the bundle
        /// </summary>
        /// <param name="bundle">Name of the bundle to load</param>
        /// <param name="onBundlesLoaded">Callback called when the bundle plus any dependancies are loaded. Gives a list of loadedbundles downloaded for whoever is waiting on it (AssetManager)</param>
        /// <param name="onError">Callback called when an error is encountered. Gives the specific exception</param>
        /// <returns></returns>
        public abstract IEnumerator LoadBundle(string bundleName, Action<List<AssetBundle>> onBundlesLoaded, Action<Exception> onError);
        /// <summary>
        /// Download the bundle if it isn't already downloaded
        /// </summary>
        /// <param name="bundleName"></param>
        /// <param name="onBundlesDownloaded"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        public abstract IEnumerator DownloadBundle(string bundleName, Action<List<string>> onBundlesDownloaded, Action<Exception> onError);
        /// <summary>
        /// Loads each bundle in the manifest in order and hands the full list over only after the
        /// last load. onBundlesLoaded is required, because it is called without a null check. The
        /// manifest must already be loaded.
        /// </summary>
        public virtual IEnumerator LoadAllAssets(Action<List<AssetBundle>> onBundlesLoaded, Action<Exception> onError)
        {
            List<AssetBundle> loadedBundles = new List<AssetBundle>();

            string[] assetBundles = manifest.GetAllAssetBundles();
            for (int i = 0; i < assetBundles.Length; i++)
            {
                string bundle = assetBundles[i];

                // Skips names already in the result list, which can include bundles returned by
                // earlier loads. Example: if loading "a" also returns "b", the later "b" entry is
                // not loaded again.
                if (loadedBundles.FindIndex(assetBundle => assetBundle.name == bundle) < 0)
                {
                    yield return TaskManager.CreateTask(LoadBundle(bundle, loadedBundles.AddRange, onError)).Start();
                }
            }
            onBundlesLoaded(loadedBundles);
        }
        #endregion
    }
}
