/*
 * Maps string IDs to Unity assets set up as a serialized entry list. The dictionary is built
 * lazily on first access through _assetLookup and reused afterwards, so later changes to the entry
 * list are not seen. Exact-ID lookups and prefix or suffix searches all read that one cached
 * dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Object = UnityEngine.Object;

[CreateAssetMenu]
public class AssetLookup : ScriptableObject {

	#region Asset Entry

	[Serializable]
	class AssetEntry {

		public string lookupID {
			get {
				return _lookupID;
			}
		}

		public Object asset {
			get {
				return _asset;
			}
		}

		[SerializeField]
		string _lookupID;

		[SerializeField]
		Object _asset;

	}

	#endregion

	#region Public

	public bool ContainsAssetWithID (string lookupID) {
		return _assetLookup.ContainsKey (lookupID);
	}

	public T GetAsset<T> (string lookupID) where T : Object {
		// An unknown ID yields null, and a stored asset of another type makes the cast throw.
		var asset = _assetLookup.ContainsKey (lookupID) ? _assetLookup[lookupID].asset : null;
		return (T)asset;
	}

	public Object GetAsset (string lookupID) {
		return GetAsset<Object> (lookupID);
	}

	/// <summary>
	/// Gets the list of asset IDs that start with the prefix.
	/// </summary>
	/// <returns>The asset identifiers starting with.</returns>
	/// <param name="prefix">Prefix.</param>
	public List<string> GetAssetIDsStartingWith (string prefix) {
		// Logging _assetLookup runs its getter, which fills the cache before its keys are
		// filtered.
		if (_assetLookupCache == null) {
			Debug.Log (_assetLookup);
		}
		return _assetLookupCache.Keys.Where (delegate (string key) {
			return key.StartsWith (prefix);
		}).ToList ();
	}

	public List<string> GetAssetIDsEndingWith (string suffix) {
		if (_assetLookupCache == null) {
			Debug.Log (_assetLookup);
		}
		return _assetLookupCache.Keys.Where (delegate (string key) {
			return key.EndsWith (suffix);
		}).ToList ();
	}

	#endregion

	#region Lookup

	Dictionary<string, AssetEntry> _assetLookupCache;

	Dictionary<string, AssetEntry> _assetLookup{
		get {
			// Built once, and duplicate lookup IDs make ToDictionary throw the first time it runs.
			return _assetLookupCache ??
				(_assetLookupCache = _assetEntries.ToDictionary (delegate (AssetEntry entry) {
					return entry.lookupID;
				}, delegate (AssetEntry entry) {
					return entry;
				}));
		}
	}

	[SerializeField]
	List<AssetEntry> _assetEntries;


	#endregion
}
