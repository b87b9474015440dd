using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// Serves the assets of the A/B test variants the player is in. Each test bundle overrides the
    /// assets of the same name in the regular bundles. LoadAllAssets loads every asset of the test
    /// bundles (the game puts none in the list, so there are none yet); before that, or for a name
    /// no test bundle holds, lookups return null and the regular bundles are used.
    /// </summary>
    public class ABTestManager
    {
        private static ABTestManager _instance;
        public static ABTestManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ABTestManager();
                }
                return _instance;
            }
        }

        private readonly List<AssetBundle> _testBundles = new List<AssetBundle>();
        private readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        private readonly Dictionary<string, KeyValuePair<AssetBundle, string>> _assetPaths = new Dictionary<string, KeyValuePair<AssetBundle, string>>();

        private ABTestManager() {}

        /// <summary>
        /// Loads the test bundles' assets one at a time, keyed by each asset's name. A later bundle
        /// wins over an earlier one for the same name.
        /// </summary>
        public IEnumerator LoadAllAssets()
        {
            for (int i = 0; i < _testBundles.Count; i++)
            {
                AssetBundle bundle = _testBundles[i];
                foreach (string path in bundle.GetAllAssetNames())
                {
                    AssetBundleRequest req = bundle.LoadAssetAsync(path);
                    yield return req;
                    if (req.asset != null)
                    {
                        _assets[req.asset.name] = req.asset;
                        _assetPaths[req.asset.name] = new KeyValuePair<AssetBundle, string>(bundle, path);
                    }
                }
            }
        }

        public Object LoadFromABTest(string assetName)
        {
            Object asset;
            if (assetName != null && _assets.TryGetValue(assetName, out asset))
            {
                return asset;
            }
            return null;
        }

        public T LoadFromABTest<T>(string assetName) where T : Object
        {
            return LoadFromABTest(assetName) as T;
        }

        /// <summary>
        /// A load request from the test bundle holding the asset, or null when none holds it.
        /// </summary>
        public AssetBundleRequest LoadFromABTestAsync<T>(string assetName) where T : Object
        {
            KeyValuePair<AssetBundle, string> source;
            if (assetName != null && _assetPaths.TryGetValue(assetName, out source) && _assets[assetName] is T)
            {
                return source.Key.LoadAssetAsync(source.Value);
            }
            return null;
        }
    }
}
