/*
 * Defines the ScriptableObject asset that maps each bundle generator to its asset source.
 */
using System;
using UnityEngine;

namespace SoltaVex.Core
{
	[Serializable]
	public class AssetSourceChecklist : SerializableDictionary<AssetBundleGeneratorBase, AssetSourceBase>
	{
	}

	[Serializable]
	public class AssetManagerData : ScriptableObject
	{
		public const string EDITOR_MODE_KEY = "AssetManagerEditorMode";

		/// <summary>
		/// Initialize keeps only the distinct values, so a source shared by several generators is
		/// initialized once.
		/// </summary>
		public AssetSourceChecklist checklist = new AssetSourceChecklist();
	}
}
