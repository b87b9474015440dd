using System.Collections;
using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// Serves the assets of the A/B test variants the player is in, ahead of the regular bundles.
    /// The game holds no test bundles, so there is nothing to load, a lookup finds nothing and the
    /// regular bundles are used.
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

        private ABTestManager() {}

        public IEnumerator LoadAllAssets()
        {
            yield break;
        }

        public Object LoadFromABTest(string assetName)
        {
            return null;
        }

        public T LoadFromABTest<T>(string assetName) where T : Object
        {
            return null;
        }

        public AssetBundleRequest LoadFromABTestAsync<T>(string assetName) where T : Object
        {
            return null;
        }
    }
}
