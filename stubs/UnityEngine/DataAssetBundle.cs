// Stand-in for the Unity engine (UnityEngine): AssetBundle, in a plain stand-in format.
// A bundle is a zip file, or a folder, of asset files in the format Resources reads (see DataResources.cs):
//   <assetName>.json  a JSON object read with JsonUtility into the requested type, or the type named by an optional
//                     "$type" field (full type name, searched in every loaded assembly); a JSON string in an
//                     Object-typed field names another asset of the same bundle (or else a Resources path)
//   <assetName>.txt / .bytes (and any .json asked for as TextAsset)  a TextAsset
// Entries may sit in subfolders. GetAllAssetNames gives the entry paths in lower case ("worlds/world1.json"); LoadAsset(name)
// takes such a path (with or without extension) or the bare asset name, ignoring case. The bundle's name is the file or folder
// name less a ".zip" extension (LoadFromFile) or the last part of the URL (WWW.assetBundle). An AssetBundleManifest is an
// entry "AssetBundleManifest.json": {"$type":"UnityEngine.AssetBundleManifest","assetBundles":["a","b"]}.
// Loads are synchronous; the *Async forms return operations that are already done.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> Loaded = new List<AssetBundle>();
        readonly Dictionary<string, byte[]> _entries;
        readonly Dictionary<string, List<Object>> _assets = new Dictionary<string, List<Object>>();

        AssetBundle(string bundleName, Dictionary<string, byte[]> entries) { name = bundleName; _entries = entries; }

        public static AssetBundle LoadFromFile(string path)
        {
            var bundleName = Path.GetFileName(path.TrimEnd('/', '\\'));
            if (bundleName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) bundleName = bundleName.Substring(0, bundleName.Length - 4);
            if (Directory.Exists(path))
                return Register(bundleName, Directory.GetFiles(path, "*", SearchOption.AllDirectories)
                    .ToDictionary(f => Path.GetRelativePath(path, f).Replace('\\', '/'), File.ReadAllBytes));
            if (File.Exists(path)) return LoadFromMemory(File.ReadAllBytes(path), bundleName);
            Debug.LogError("Unable to open archive file: " + path);
            return null;
        }

        internal static AssetBundle LoadFromMemory(byte[] binary, string bundleName)
        {
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                    return Register(bundleName, zip.Entries.Where(e => e.Name != "").ToDictionary(e => e.FullName, e =>
                    {
                        using (var s = e.Open()) { var ms = new MemoryStream(); s.CopyTo(ms); return ms.ToArray(); }
                    }));
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle '" + bundleName + "'.");
                return null;
            }
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(LoadFromFile(path)); }

        static AssetBundle Register(string bundleName, Dictionary<string, byte[]> entries)
        {
            if (bundleName != "" && Loaded.Any(b => b.name == bundleName))
            {
                Debug.LogError("The AssetBundle '" + bundleName + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle(bundleName, entries);
            Loaded.Add(bundle);
            return bundle;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in Loaded.ToArray()) b.Unload(unloadAllObjects); }

        public string[] GetAllAssetNames() { return _entries.Keys.Select(k => k.ToLowerInvariant()).ToArray(); }
        public bool Contains(string name) { return Find(name) != null; }

        string Find(string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) return null;
            var eq = StringComparison.OrdinalIgnoreCase;
            return _entries.Keys.FirstOrDefault(k => string.Equals(k, assetName, eq))
                ?? _entries.Keys.FirstOrDefault(k => string.Equals(Path.ChangeExtension(k, null), assetName, eq))
                ?? _entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), assetName, eq));
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        public Object LoadAsset(string name, Type type)
        {
            var key = Find(name);
            return key == null ? null : Load(key, type);
        }

        // Assets here have no sub-assets: the asset alone.
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { var a = LoadAsset<T>(name); return a == null ? new T[0] : new[] { a }; }

        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public Object[] LoadAllAssets(Type type) { return _entries.Keys.Where(AssetFormat.IsAsset).Select(k => Load(k, type)).Where(a => a != null).ToArray(); }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { var a = LoadAsset(name, type); return new AssetBundleRequest(a, a == null ? new Object[0] : new[] { a }); }
        public AssetBundleRequest LoadAllAssetsAsync() { return LoadAllAssetsAsync(typeof(Object)); }
        public AssetBundleRequest LoadAllAssetsAsync(Type type) { var all = LoadAllAssets(type); return new AssetBundleRequest(all.FirstOrDefault(), all); }

        Object Load(string key, Type type)
        {
            if (!Loaded.Contains(this)) throw new InvalidOperationException("The AssetBundle '" + name + "' has been unloaded.");
            if (!_assets.TryGetValue(key, out var loaded)) _assets[key] = loaded = new List<Object>();
            loaded.RemoveAll(a => a == null);
            var asset = loaded.FirstOrDefault(type.IsInstanceOfType);
            if (asset == null && (asset = AssetFormat.Read(key, _entries[key], type, (path, t) => Contains(path) ? LoadAsset(path, t) : null)) != null)
                loaded.Add(asset);
            return asset;
        }

        // true also destroys the assets loaded from the bundle; false leaves them in use.
        public void Unload(bool unloadAllLoadedObjects)
        {
            Loaded.Remove(this);
            if (unloadAllLoadedObjects)
                foreach (var asset in _assets.Values.SelectMany(a => a)) DestroyImmediate(asset);
            _assets.Clear();
        }
    }

    public class AssetBundleManifest : Object
    {
        [SerializeField] string[] assetBundles = new string[0];
        public string[] GetAllAssetBundles() { return (string[])assetBundles.Clone(); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; progress = 1f; isDone = true; }
        public AssetBundle assetBundle { get; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset, Object[] allAssets) { this.asset = asset; this.allAssets = allAssets; progress = 1f; isDone = true; }
        public Object asset { get; }
        public Object[] allAssets { get; }
    }
}
