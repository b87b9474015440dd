using System;
using System.IO;
using System.Reflection;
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
}
