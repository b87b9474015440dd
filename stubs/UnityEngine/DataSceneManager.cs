// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement). There are no scene files: loading a scene
// by name adds an empty, loaded scene entry; scenes hold only the objects the project creates.
// - A root object belongs to the scene that was active when it was made (claimed when the active scene changes).
//   DontDestroyOnLoad objects and prefabs belong to no scene.
// - LoadScene(name) (Single) destroys at once every root object not kept by DontDestroyOnLoad, unloads the other scenes,
//   makes the new scene the only and active one, then sends OnLevelWasLoaded(buildIndex) to every script. Additive adds it.
// - LoadSceneAsync does the same on the first poll of isDone in a later frame (progress stays 0.9 until then), as a
//   coroutine waiting on it polls each frame.
// - UnloadScene destroys the scene's root objects at once; the last loaded scene cannot be unloaded.
// buildIndex is the order in which scene names were first loaded. At start one unnamed scene is loaded and active.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneManager.SceneData data;
        internal Scene(SceneManager.SceneData data) { this.data = data; }

        public string name { get { return data == null ? null : data.name; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public int handle { get { return data == null ? 0 : data.handle; } }

        public bool Equals(Scene other) { return data == other.data; }
        public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public string name;
            public int handle, buildIndex;
            public bool loaded;
        }

        static readonly List<string> BuildOrder = new List<string>();
        static readonly List<SceneData> Loaded = new List<SceneData>();
        static readonly ConditionalWeakTable<GameObject, SceneData> Owner = new ConditionalWeakTable<GameObject, SceneData>();
        static SceneData _active;
        static int _nextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { ResetScenes(); }

        // Back to the start: one unnamed scene, loaded and active.
        internal static void ResetScenes()
        {
            Loaded.Clear();
            _active = new SceneData { name = "", handle = ++_nextHandle, buildIndex = -1, loaded = true };
            Loaded.Add(_active);
        }

        public static int sceneCount { get { return Loaded.Count; } }
        public static Scene GetActiveScene() { return new Scene(_active); }
        public static Scene GetSceneAt(int index) { return new Scene(Loaded[index]); }
        public static Scene GetSceneByName(string name) { return new Scene(Loaded.FirstOrDefault(s => s.name == name)); }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.loaded) return false;
            SetActive(scene.data);
            return true;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return new SceneLoadOperation(sceneName, mode); }

        [Obsolete("Use UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName) { return Unload(GetSceneByName(sceneName).data); }

        internal static void Load(string sceneName, LoadSceneMode mode)
        {
            if (!BuildOrder.Contains(sceneName)) BuildOrder.Add(sceneName);
            var scene = new SceneData { name = sceneName, handle = ++_nextHandle, buildIndex = BuildOrder.IndexOf(sceneName), loaded = true };
            if (mode == LoadSceneMode.Single)
            {
                Claim();
                Engine.DestroySceneObjects();
                var old = Loaded.ToArray();
                Loaded.Clear();
                Loaded.Add(scene);
                foreach (var s in old) { s.loaded = false; sceneUnloaded?.Invoke(new Scene(s)); }
                SetActive(scene);
            }
            else Loaded.Add(scene);
            sceneLoaded?.Invoke(new Scene(scene), mode);
            if (mode == LoadSceneMode.Single) Engine.SendMessageToAll("OnLevelWasLoaded", scene.buildIndex);
        }

        static bool Unload(SceneData scene)
        {
            if (scene == null || !scene.loaded || Loaded.Count == 1) return false;
            foreach (var root in RootsOf(scene)) Object.DestroyImmediate(root);
            Loaded.Remove(scene);
            scene.loaded = false;
            if (_active == scene) SetActive(Loaded[0]);
            sceneUnloaded?.Invoke(new Scene(scene));
            return true;
        }

        static void SetActive(SceneData scene)
        {
            if (scene == _active) return;
            Claim();
            var old = _active;
            _active = scene;
            activeSceneChanged?.Invoke(new Scene(old), new Scene(scene));
        }

        // The live root objects of the game (not DontDestroyOnLoad, not prefabs), inactive ones included.
        // Those no scene owns yet go to the active one.
        static IEnumerable<GameObject> LiveRoots()
        {
            return Engine.AllGameObjects()
                .Where(go => go.transform.parent == null && !go._dontDestroyOnLoad && !go._isAsset);
        }

        static void Claim()
        {
            foreach (var go in LiveRoots())
                if (!Owner.TryGetValue(go, out _)) Owner.Add(go, _active);
        }

        internal static IEnumerable<GameObject> RootsOf(SceneData scene)
        {
            Claim();
            return LiveRoots().Where(go => Owner.TryGetValue(go, out var s) && s == scene).ToList();
        }

        sealed class SceneLoadOperation : AsyncOperation
        {
            readonly string _name;
            readonly LoadSceneMode _mode;
            readonly int _frame = Time.frameCount;

            public SceneLoadOperation(string name, LoadSceneMode mode) { _name = name; _mode = mode; progress = 0.9f; }

            public override bool isDone
            {
                get
                {
                    if (!base.isDone && Time.frameCount > _frame)
                    {
                        Load(_name, _mode);
                        progress = 1f;
                        base.isDone = true;
                    }
                    return base.isDone;
                }
            }
        }
    }
}
