/*
 * Holds fixed build constants and the Resources path of the AssetManagerData asset, which
 * AssetManager.Initialize finds by loading this config under CONFIG_NAME.
 */
using System;
using UnityEngine;

namespace SoltaVex.Core
{
    [Serializable]
    public class BuildConfig : ScriptableObject
    {
        public const string PLATFORM = "Android";
        public const string ENVIRONMENT = "PROD";

        public const string BUNDLE_FOLDER = "AssetBundles";
        public const string CONFIG_NAME = "BuildConfig";

        /// <summary>
        /// Serialized but hidden from the inspector, so in code only SetAssetManagerDataPath
        /// changes it.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private string _assetManagerDataName = string.Empty;
        public string AssetManagerDataPath
        {
            get
            {
                return _assetManagerDataName;
            }
        }

        /// <summary>
        /// Stores the name unchanged, and Initialize passes it straight to Resources.Load.
        /// </summary>
        public void SetAssetManagerDataPath(string name)
        {
            _assetManagerDataName = name;
        }
    }
}
