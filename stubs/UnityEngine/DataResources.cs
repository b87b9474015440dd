// Stand-in for the Unity engine (UnityEngine): Resources, reading plain files under Application.dataPath/Resources.
// Resources.Load(path) finds <path>.json, .txt, .bytes, .csv or .xml (path case-insensitive, like Unity's):
// - a .json file is a JSON object read with JsonUtility into a new asset of the requested type, or of the type named by an
//   optional "$type" field (full or short type name); ScriptableObjects get Awake/OnEnable after their fields are read.
//   Asked for as TextAsset (or as Object with no "$type"), a .json file is a TextAsset, as in Unity.
// - any other file is a TextAsset (text, bytes).
// The asset's name is the file name. Loaded assets are cached per file; a missing file gives null.
// A GameObject is a prefab file (see AssetFormat.Prefab); a component alone is not an asset (Load gives null).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> Cache = new Dictionary<string, List<Object>>();

        static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var file = AssetFormat.FindFile(Root, path);
            return file == null ? null : LoadFile(file, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        // Every asset of the type in the folder and its subfolders.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = AssetFormat.FindDirectory(Root, path);
            if (dir == null) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(AssetFormat.IsAsset).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => LoadFile(f, systemTypeInstance)).Where(a => a != null).ToArray();
        }

        static Object LoadFile(string file, Type type)
        {
            if (!Cache.TryGetValue(file, out var loaded)) Cache[file] = loaded = new List<Object>();
            loaded.RemoveAll(a => a == null);
            var asset = loaded.FirstOrDefault(type.IsInstanceOfType);
            if (asset == null && (asset = AssetFormat.Read(file, File.ReadAllBytes(file), type, null)) != null) loaded.Add(asset);
            return asset;
        }

        internal static void ClearCache() { Cache.Clear(); }

        // The asset is dropped from the cache; the next Load reads the file again.
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var loaded in Cache.Values) loaded.Remove(assetToUnload);
        }
    }

    // For Engine.Reset: the data statics back to the start (cached assets dropped, bundles unloaded, one unnamed scene).
    internal static class DataReset
    {
        internal static void Reset()
        {
            Resources.ClearCache();
            AssetBundle.UnloadAllAssetBundles(false);
            SceneManagement.SceneManager.ResetScenes();
        }
    }

    // The plain asset format shared by Resources and AssetBundle.
    internal static class AssetFormat
    {
        static readonly string[] Extensions = { ".json", ".txt", ".bytes", ".csv", ".xml" };
        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        internal static bool IsAsset(string file) { return Extensions.Contains(Path.GetExtension(file).ToLowerInvariant()); }

        // Finds <root>/<path>.<ext>, matching each part exactly or else ignoring case.
        internal static string FindFile(string root, string path)
        {
            var parts = (path ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            var dir = FindDirectory(root, string.Join("/", parts.Take(parts.Length - 1)));
            if (dir == null) return null;
            var files = Directory.GetFiles(dir).Where(f => IsAsset(f) && string.Equals(Path.GetFileNameWithoutExtension(f), parts.Last(), StringComparison.OrdinalIgnoreCase));
            return files.OrderBy(f => Path.GetFileNameWithoutExtension(f) == parts.Last() ? 0 : 1)
                .ThenBy(f => Array.IndexOf(Extensions, Path.GetExtension(f).ToLowerInvariant())).FirstOrDefault();
        }

        internal static string FindDirectory(string root, string path)
        {
            if (!Directory.Exists(root)) return null;
            var dir = root;
            foreach (var part in (path ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var next = Path.Combine(dir, part);
                if (!Directory.Exists(next))
                    next = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (next == null) return null;
                dir = next;
            }
            return dir;
        }

        // Reads one asset file (see the top of this file); resolve finds other assets the JSON names by path.
        internal static Object Read(string fileName, byte[] bytes, Type want, Func<string, Type, Object> resolve)
        {
            want = want ?? typeof(Object);
            var name = Path.GetFileNameWithoutExtension(fileName);
            Object asset = null;
            if (string.Equals(Path.GetExtension(fileName), ".json", StringComparison.OrdinalIgnoreCase) && want != typeof(TextAsset))
            {
                var text = new TextAsset(bytes).text;
                var typeName = (JToken.Parse(text) as JObject)?.Value<string>("$type");
                var type = typeName != null ? FindType(typeName)
                    : want.IsAbstract || want == typeof(Object) || want == typeof(ScriptableObject) ? null : want;
                if (typeName != null && type == null) Debug.LogError("Unknown asset type \"" + typeName + "\" in " + fileName);
                if (type != null && want.IsAssignableFrom(type)) asset = FromJson(type, name, text, resolve);
                else if (typeName == null && want.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(bytes);
            }
            else if (want.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(bytes);
            if (asset != null) asset.name = name;
            return asset;
        }

        static Object FromJson(Type type, string name, string json, Func<string, Type, Object> resolve)
        {
            if (type.IsAbstract || typeof(Component).IsAssignableFrom(type)) return null;
            if (type == typeof(GameObject)) return Prefab(json, resolve);
            var asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.Create(type) : (Object)Activator.CreateInstance(type, true);
            var outer = JsonUtility.resolveInBundle;
            JsonUtility.resolveInBundle = resolve;
            try { JsonUtility.FromJsonOverwrite(json, asset); }
            finally { JsonUtility.resolveInBundle = outer; }
            asset.name = name;
            if (asset is ScriptableObject so) ScriptableObject.SendLoadMessages(so);
            return asset;
        }

        // A prefab: {"$type":"UnityEngine.GameObject","components":[{"$type":"<component type>", <its fields>}, ...],
        // "children":[{"name":"<name>","components":[...]}, ...]}: one GameObject and its children, which Instantiate copies into
        // the scene. A reference "./<child name>" names that child, or its component of the field's type.
        static GameObject Prefab(string json, Func<string, Type, Object> resolve)
        {
            var root = JObject.Parse(json);
            var go = Engine.CreatePrefab("");
            var parts = new List<KeyValuePair<GameObject, JToken>> { new KeyValuePair<GameObject, JToken>(go, root) };
            foreach (var c in root["children"] as JArray ?? new JArray())
            {
                var child = new GameObject(c.Value<string>("name"));
                child.transform.SetParent(go.transform, false);
                parts.Add(new KeyValuePair<GameObject, JToken>(child, c));
            }
            Func<string, Type, Object> inPrefab = (path, t) =>
            {
                if (!path.StartsWith("./")) return resolve != null ? resolve(path, t) : null;
                var child = go.transform.Find(path.Substring(2));
                return child == null ? null : t == typeof(GameObject) ? child.gameObject : (Object)child.GetComponent(t);
            };
            parts.Reverse();   // the children's components first: the root's may refer to them
            foreach (var part in parts)
                foreach (var c in part.Value["components"] as JArray ?? new JArray())
                {
                    var type = FindType(c.Value<string>("$type") ?? "");
                    if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("Unknown component type in prefab: " + c.Value<string>("$type")); continue; }
                    var component = part.Key.AddComponent(type);
                    var outer = JsonUtility.resolveInBundle;
                    JsonUtility.resolveInBundle = inPrefab;
                    try { JsonUtility.FromJsonOverwrite(c.ToString(), component); }
                    finally { JsonUtility.resolveInBundle = outer; }
                }
            return go;
        }

        // A type by full name (or, failing that, by short name) across the loaded assemblies.
        internal static Type FindType(string name)
        {
            lock (Types)
            {
                if (Types.TryGetValue(name, out var t)) return t;
                var all = AppDomain.CurrentDomain.GetAssemblies();
                t = all.Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null)
                    ?? all.SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                        .FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x));
                if (t != null) Types[name] = t;
                return t;
            }
        }
    }
}
