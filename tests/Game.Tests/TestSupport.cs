using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using SoltaVex.Services.Localization;
using SoltaVex.Services.Mentor;
using SoltaVex.Services.VideoAds;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>What every test starts with: a fresh engine, fresh persistent data, the repo's Assets.</summary>
    public static class TestSupport
    {
        public static readonly string RepoRoot = FindRoot();

        public static string Begin()
        {
            Engine.Reset();
            string persistent = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(persistent);
            Application.persistentDataPath = persistent;
            Application.temporaryCachePath = Path.Combine(persistent, "cache");
            Application.dataPath = Path.Combine(RepoRoot, "Assets");
            Application.streamingAssetsPath = null;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            return persistent;
        }

        /// <summary>
        /// Each start of the app is a new process: the statics src fills (singletons, campaign and settings caches, Main's events)
        /// start empty. The build-included catalogue is read again from the Resources under dataPath (none there: nothing included).
        /// </summary>
        public static void FreshProcess()
        {
            foreach (var type in new[] { typeof(ContentManager), typeof(PersistentStore), typeof(PlayerProgress), typeof(Inventory), typeof(FacebookService),
                typeof(TimeController), typeof(DailyRewardManager), typeof(LeaderboardManager), typeof(UISettings), typeof(VideoAds), typeof(Mentor),
                typeof(LocalizationManager), typeof(NativePurchaseManager) })
                Set(type, "_instance", null);
            foreach (var cache in new[] { "_coreCampaignCache", "_specialCampaignCache", "_weeklyCampaignCache", "_editorCampaignCache" })
                Set(typeof(Campaign), cache, null);
            Set(typeof(GameSettings), "_mainCache", null);
            JSONSettingsProxy.ClearLoadedSettings();
            var catalogue = File.Exists(Path.Combine(Application.dataPath, "Resources", "streamingAssetsCatalogue.txt")) ? null : Activator.CreateInstance(typeof(StreamingAssetsCatalogue));
            if (catalogue != null) Set(catalogue, "_files", new string[0]);
            Set(typeof(StreamingAssetsCatalogue), "_mainCache", catalogue);
            foreach (var e in new[] { "onApplicatePause", "onApplicateResume", "onApplicateQuit" })
                Set(typeof(Main), e, null);
            Set(typeof(NativeBlocker), "_count", 0);
        }

        /// <summary>Progress and inventory tracked by a local save file (persistent save.dat), as Main.LoadPlayerProgress sets them up.</summary>
        public static void Saves()
        {
            PlayerProgress.instance.Initialize();
            Inventory.instance.Initialize();
            PersistentStore.instance.Initialize(new LocalPersistenceService(Path.Combine(Application.persistentDataPath, "save.dat")));
            PersistentStore.instance.RegisterObject("progress", PlayerProgress.instance);
            PersistentStore.instance.RegisterObject("inventory", Inventory.instance);
        }

        /// <summary>Waits for the save file holding key (written off the main thread) and reads it into target.</summary>
        public static T Saved<T>(string savePath, string key, T target)
        {
            for (int i = 0; i < 500; i++, Thread.Sleep(10))
            {
                if (!File.Exists(savePath)) continue;
                string text;
                try { text = File.ReadAllText(savePath); } catch (IOException) { continue; }
                string raw = text;
                SaveFormat format;
                if (!JSONCompressor.Decompress(out format, ref text, null) || !text.Contains("\"" + key + "\"")) continue;
                // Each WriteAll writes on a pool thread: wait for the last one.
                Thread.Sleep(100);
                if (File.ReadAllText(savePath) != raw) continue;
                var service = new LocalPersistenceService(savePath);
                service.ReadStore();
                service.ReadObject(key, target);
                return target;
            }
            throw new TimeoutException("no save with " + key);
        }

        /// <summary>A downloaded content file (under persistent content/data), listed in the local manifest.</summary>
        public static void Content(ContentManifest local, string relativePath, string json)
        {
            string path = Path.Combine(Application.persistentDataPath, "content", "data", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
            local.AddRawGameData(relativePath, path, 1);
            ContentManager.instance.WriteContentManifest(ContentManifestType.Local, local);
        }

        /// <summary>A downloaded bundle holding a world's WorldBundle asset, listed in the local manifest.</summary>
        public static void Bundle(ContentManifest local, string name, int timestamp, string worldBundleJson)
        {
            string path = Path.Combine(Application.persistentDataPath, "content", "bundles", name);
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, "WorldBundle.json"), worldBundleJson);
            local.UpdateBundle(name, path, timestamp);
            ContentManager.instance.WriteContentManifest(ContentManifestType.Local, local);
        }

        /// <summary>Sets a field of a src object (a [SerializeField] a scene or prefab would set) or a static (type given).</summary>
        public static void Set(object target, string field, object value)
        {
            Type t = target as Type ?? target.GetType();
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target is Type ? null : target, value); return; }
            }
            throw new MissingFieldException(target.ToString(), field);
        }

        public static T Get<T>(object target, string field)
        {
            Type t = target as Type ?? target.GetType();
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(target is Type ? null : target);
            }
            throw new MissingFieldException(target.ToString(), field);
        }

        static string FindRoot()
        {
            foreach (var a in typeof(TestSupport).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
                if (a.Key == "RepoRoot") return Path.GetFullPath(a.Value);
            throw new DirectoryNotFoundException("RepoRoot");
        }
    }

    /// <summary>Vectors equal within a distance.</summary>
    internal class VecEq : IEqualityComparer<Vector2>, IEqualityComparer<Vector3>
    {
        readonly float _tolerance;
        public VecEq(float tolerance) { _tolerance = tolerance; }
        public bool Equals(Vector2 a, Vector2 b) { return (a - b).magnitude <= _tolerance; }
        public bool Equals(Vector3 a, Vector3 b) { return (a - b).magnitude <= _tolerance; }
        public int GetHashCode(Vector2 v) { return 0; }
        public int GetHashCode(Vector3 v) { return 0; }
    }
}
