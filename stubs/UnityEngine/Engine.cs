// Stand-in for the Unity engine (UnityEngine): the player loop, which Unity runs itself and which here the Player and the
// tests drive. Frame() is one frame: Start for scripts not yet started, Update, coroutines, LateUpdate, end-of-frame
// coroutines, the destroy queue, then Time advances by frameTime (scaled by Time.timeScale). An exception in a message or
// a coroutine step goes to Debug.LogException and the loop goes on. The engine's messages are sent from here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        const float DefaultFrameTime = 1f / 60f;

        static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> DestroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> Messages = new Dictionary<(Type, string, int), MethodInfo>();
        static bool _inFrame, _inEndOfFrame;
        static int _asyncWork;

        // Seconds of simulated time per frame.
        public static float frameTime { get; set; } = DefaultFrameTime;

        public static void Frame()
        {
            var clock = Stopwatch.StartNew();
            _inFrame = true;
            try
            {
                for (int i = 0; i < Behaviours.Count; i++)
                {
                    var b = Behaviours[i];
                    if (b._started || !b._awoken || !b.isActiveAndEnabled) continue;
                    b._started = true;
                    var routine = SendMessage(b, "Start") as IEnumerator;
                    if (routine != null && b is MonoBehaviour) ((MonoBehaviour)b).StartCoroutine(routine);
                }
                SendToStarted("Update");
                RunCoroutines(false);
                SendToStarted("LateUpdate");
                _inEndOfFrame = true;
                RunCoroutines(true);
                _inEndOfFrame = false;
                ProcessDestroyQueue();
                Objects.RemoveAll(o => o._destroyed);
                Behaviours.RemoveAll(b => b._destroyed);
                Coroutines.RemoveAll(c => c.done);
            }
            finally
            {
                _inFrame = _inEndOfFrame = false;
            }
            Time._time += frameTime * Time.timeScale;
            Time._unscaledTime += frameTime;
            Time._frameCount++;
            // While work runs on real threads (web requests), frames keep to real time so simulated waits match it.
            if (Volatile.Read(ref _asyncWork) > 0)
            {
                var left = TimeSpan.FromSeconds(frameTime) - clock.Elapsed;
                if (left > TimeSpan.Zero) Thread.Sleep(left);
            }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        // Runs frames until done() is true (checked before each frame); false if maxFrames ran first.
        public static bool RunUntil(Func<bool> done, int maxFrames = 100000)
        {
            for (int i = 0; !done(); i++)
            {
                if (i >= maxFrames) return false;
                Frame();
            }
            return true;
        }

        // Destroys every object at once (and any that an OnDestroy creates meanwhile) and starts the clock again.
        public static void Reset()
        {
            for (bool again = true; again; )
            {
                again = false;
                foreach (var go in Objects.ToArray())
                    if (!go._destroyed && go._transform._parent == null) { DestroyNow(go); again = true; }
            }
            Objects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            DestroyQueue.Clear();
            Time._time = Time._unscaledTime = 0;
            Time._frameCount = 0;
            Time.timeScale = 1f;
            frameTime = DefaultFrameTime;
            _inFrame = _inEndOfFrame = false;
            DataReset.Reset();
        }

        // An asset GameObject (a prefab): no messages, no frames, not found by FindObjectOfType; Instantiate makes live copies.
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go._isAsset = true;
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        // Sends a message (OnApplicationPause, OnApplicationQuit, OnLevelWasLoaded...) to every script on an active object.
        public static void SendMessageToAll(string methodName, params object[] args)
        {
            foreach (var b in Behaviours.ToArray())
                if (!b._destroyed && b._gameObject.activeInHierarchy) SendMessage(b, methodName, args);
        }

        // Destroys at once the objects of the scene: every root not kept by DontDestroyOnLoad (a scene load that replaces it).
        public static void DestroySceneObjects()
        {
            foreach (var go in Objects.ToArray())
                if (!go._destroyed && go._transform._parent == null && !go._dontDestroyOnLoad && !go._isAsset) DestroyNow(go);
        }

        // Work on a real thread (a web request) begins or ends; while any runs, frames keep to real time.
        internal static void AsyncWorkStarted() { Interlocked.Increment(ref _asyncWork); }
        internal static void AsyncWorkEnded() { Interlocked.Decrement(ref _asyncWork); }

        // ---- registry ----

        internal static void Add(GameObject go) { Objects.Add(go); }
        internal static void Add(Behaviour b) { Behaviours.Add(b); }
        internal static void Add(Coroutine c) { Coroutines.Add(c); }

        // The frame a coroutine that waits a frame (or until the end of a frame) may go on in.
        internal static int NextFrame { get { return _inFrame ? Time._frameCount + 1 : Time._frameCount; } }
        internal static int EndOfFrameFrame { get { return _inEndOfFrame ? Time._frameCount + 1 : Time._frameCount; } }

        internal static List<Coroutine> CoroutinesOf(MonoBehaviour owner)
        {
            var list = new List<Coroutine>();
            foreach (var c in Coroutines)
                if (!c.done && ReferenceEquals(c.owner, owner)) list.Add(c);
            return list;
        }

        static void StopCoroutines(Component c)
        {
            var m = c as MonoBehaviour;
            if (m != null) foreach (var co in CoroutinesOf(m)) co.Stop();
        }

        // Every live GameObject, inactive ones included.
        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var go in Objects.ToArray())
                if (!go._destroyed) yield return go;
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var go in Objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go._components)
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- messages ----

        internal static object SendMessage(object target, string name, params object[] args)
        {
            var m = FindMessage(target.GetType(), name, args == null ? 0 : args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            MethodInfo found;
            if (Messages.TryGetValue(key, out found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition) { found = m; break; }
            Messages[key] = found;
            return found;
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void SendToStarted(string message)
        {
            for (int i = 0, n = Behaviours.Count; i < n && i < Behaviours.Count; i++)
            {
                var b = Behaviours[i];
                if (b._started && b.isActiveAndEnabled) SendMessage(b, message);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            for (int i = 0, n = Coroutines.Count; i < n && i < Coroutines.Count; i++)
                if (Coroutines[i].Ready(endOfFrame)) Coroutines[i].Step();
        }

        // ---- lifecycle ----

        // Awake once, then OnEnable if enabled, for a script on an object that is (or becomes) active.
        internal static void Awaken(Behaviour b)
        {
            if (!b._awoken)
            {
                b._awoken = true;
                SendMessage(b, "Awake");
            }
            if (b._enabled && !b._destroyed && b._gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b._enabledCalled) return;
            b._enabledCalled = true;
            SendMessage(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b._enabledCalled) return;
            b._enabledCalled = false;
            SendMessage(b, "OnDisable");
        }

        // go has become active in the hierarchy: its scripts and those of its active children wake.
        internal static void Activate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                var b = c as Behaviour;
                if (b != null && !b._destroyed) Awaken(b);
            }
            foreach (var child in go._transform._children.ToArray())
                if (child._gameObject._activeSelf && go.activeInHierarchy) Activate(child._gameObject);
        }

        // go has become inactive in the hierarchy: OnDisable down the tree, coroutines stopped.
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                var b = c as Behaviour;
                if (b != null) Disable(b);
                StopCoroutines(c);
            }
            foreach (var child in go._transform._children.ToArray())
                if (child._gameObject._activeSelf) Deactivate(child._gameObject);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            DestroyQueue.Add(new KeyValuePair<Object, double>(obj, Time._time + delay));
        }

        static void ProcessDestroyQueue()
        {
            while (true)
            {
                var due = new List<Object>();
                DestroyQueue.RemoveAll(p =>
                {
                    if (p.Value > Time._time + 1e-6) return false;
                    due.Add(p.Key);
                    return true;
                });
                if (due.Count == 0) return;
                foreach (var o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed || obj._destroying) return;
            obj._destroying = true;
            var go = obj as GameObject;
            var c = obj as Component;
            if (go != null)
            {
                if (go.activeInHierarchy) Deactivate(go);
                SendDestroy(go);
                var p = go._transform._parent;
                if (p != null) p._children.Remove(go._transform);
                MarkDestroyed(go);
            }
            else if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    c._destroying = false;
                    return;
                }
                var b = c as Behaviour;
                if (b != null)
                {
                    Disable(b);
                    if (b._awoken) SendMessage(b, "OnDestroy");
                }
                StopCoroutines(c);
                c._gameObject._components.Remove(c);
                c._destroyed = true;
            }
            else
            {
                // ScriptableObjects and other assets.
                SendMessage(obj, "OnDisable");
                SendMessage(obj, "OnDestroy");
                obj._destroyed = true;
            }
        }

        static void SendDestroy(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                var b = c as Behaviour;
                if (b != null && b._awoken && !b._destroyed) SendMessage(b, "OnDestroy");
                StopCoroutines(c);
            }
            foreach (var child in go._transform._children.ToArray()) SendDestroy(child._gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go._destroyed = true;
            foreach (var c in go._components) c._destroyed = true;
            foreach (var child in go._transform._children) MarkDestroyed(child._gameObject);
        }
    }
}
