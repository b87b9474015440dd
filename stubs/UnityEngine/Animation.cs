// Stand-in for the Unity engine (UnityEngine animation): Animator, Animation and their clips and controllers as plain holders.
// There is no clip data (art): a played state or clip lasts AnimationClip.defaultLength (1 s) and does not loop; its time
// advances each frame with Time while the component is active and enabled. Clip events (AnimationEvent) of the controller's
// clip of that name are sent to the scripts on the object when the time passes them. Nothing moves.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName = "";
        public string stringParameter = "";
        public float time;

        /// <summary>Calls functionName on every script of the object, with the parameter its signature asks for (the string,
        /// this event, or the type's default: no other parameter is set here).</summary>
        internal void Fire(GameObject target)
        {
            foreach (var script in target.GetComponents<MonoBehaviour>())
            {
                MethodInfo found = null;
                for (var t = script.GetType(); found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == functionName && m.GetParameters().Length <= 1) { found = m; break; }
                if (found == null) continue;
                var ps = found.GetParameters();
                object arg = null;
                if (ps.Length == 1)
                {
                    var pt = ps[0].ParameterType;
                    arg = pt == typeof(AnimationEvent) ? this : pt == typeof(string) ? stringParameter : pt.IsValueType ? Activator.CreateInstance(pt) : null;
                }
                try { found.Invoke(script, BindingFlags.DoNotWrapExceptions, null, ps.Length == 1 ? new[] { arg } : null, null); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Fires the events of clip whose time lies in (from, to] seconds of play (from &lt; 0: from the start).</summary>
        internal static void FireBetween(AnimationClip clip, float from, float to, GameObject target)
        {
            if (clip == null || to <= from) return;
            foreach (var e in clip.m_Events.ToArray()) if ((e.time > from || (from < 0 && e.time >= 0)) && e.time <= to) e.Fire(target);
        }
    }

    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        /// <summary>Length of a clip with no data, and of an animator state with no clip, in seconds.</summary>
        public static float defaultLength = 1f;

        [SerializeField] internal List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); m_Events.Sort((a, b) => a.time.CompareTo(b.time)); }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] protected List<AnimationClip> m_Clips = new List<AnimationClip>();
        public AnimationClip[] animationClips { get { return m_Clips.ToArray(); } }
    }

    /// <summary>A controller whose clips replace another's. The game only loads these as assets (no overrides are set in code),
    /// so one plays the clips it holds, like any controller.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_FullPath;
        internal float m_NormalizedTime;

        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name; }
        public int shortNameHash { get { return m_Name; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        /// <summary>No clip loops here (there is no clip data).</summary>
        public bool loop { get { return false; } }
    }

    /// <summary>
    /// Holds parameters and the current state of each layer. Play sets the state at once (no transitions: there is no
    /// controller graph).
    /// </summary>
    public class Animator : Behaviour
    {
        private class Layer { public int state; public float time; }

        private readonly List<Layer> m_Layers = new List<Layer> { new Layer() };
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;

        private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        public static int StringToHash(string name)
        {
            int h = (int)Crc32.Of(System.Text.Encoding.UTF8.GetBytes(name ?? ""));
            lock (s_Names) s_Names[h] = name;
            return h;
        }

        private static string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex; }

        private Layer LayerAt(int index)
        {
            if (index < 0) index = 0;
            while (m_Layers.Count <= index) m_Layers.Add(new Layer());
            return m_Layers[index];
        }

        public void SetInteger(string name, int value) { m_Ints[StringToHash(name)] = value; }
        public int GetInteger(string name) { int v; return m_Ints.TryGetValue(StringToHash(name), out v) ? v : 0; }
        public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }
        public bool GetBool(string name) { bool v; return m_Bools.TryGetValue(StringToHash(name), out v) && v; }

        // ---- states ----
        private AnimationClip ClipFor(int state)
        {
            if (runtimeAnimatorController == null) return null;
            return Array.Find(runtimeAnimatorController.animationClips, c => c != null && StringToHash(c.name) == state);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

        /// <summary>Enters the state (from normalizedTime; by default from its start unless already in it).</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var l = LayerAt(layer);
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (l.state == stateNameHash) return;
                normalizedTime = 0f;
            }
            l.state = stateNameHash;
            l.time = normalizedTime * AnimationClip.defaultLength;
            if (normalizedTime == 0f && (object)gameObject != null) AnimationEvent.FireBetween(ClipFor(l.state), -1f, 0f, gameObject);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var l = LayerAt(layerIndex);
            if (l.state == 0) return default(AnimatorStateInfo);
            float len = AnimationClip.defaultLength;
            return new AnimatorStateInfo
            {
                m_Name = l.state, m_FullPath = StringToHash(GetLayerName(Math.Max(layerIndex, 0)) + "." + NameOf(l.state)),
                m_NormalizedTime = len > 0f ? l.time / len : 1f
            };
        }

        // The full path hash needs the state's name: known once hashed (played by name, or its clip's name).
        private static string NameOf(int state) { string n; lock (s_Names) return s_Names.TryGetValue(state, out n) ? n : state.ToString(); }

        // Advances every layer by the frame's time (times speed), firing clip events passed.
        private void Update()
        {
            float dt = Time.deltaTime * speed;
            if (dt <= 0f) return;
            foreach (var l in m_Layers.ToArray())
            {
                if (l.state == 0) continue;
                float from = l.time;
                l.time += dt;
                AnimationEvent.FireBetween(ClipFor(l.state), from, l.time, gameObject);
            }
        }

        // Back to no state with parameters cleared, as after a controller rebind.
        private void OnDisable()
        {
            m_Layers.Clear(); m_Layers.Add(new Layer());
            m_Ints.Clear(); m_Bools.Clear();
        }
    }

    /// <summary>Legacy clip player: a played clip (no data) plays for AnimationClip.defaultLength, then stops and rewinds.</summary>
    public class Animation : Behaviour
    {
        private class State { public string name; public float time; public bool enabled; }

        private readonly List<State> m_States = new List<State>();

        public bool isPlaying { get { return m_States.Exists(s => s.enabled); } }

        /// <summary>Starts the clip (from its start unless already playing) and stops the others.</summary>
        public bool Play(string animation)
        {
            if (!isActiveAndEnabled || animation == null) return false;
            var s = m_States.Find(x => x.name == animation);
            if (s == null) m_States.Add(s = new State { name = animation });
            foreach (var o in m_States) if (o != s) { o.enabled = false; o.time = 0f; }
            if (!s.enabled) { s.time = 0f; s.enabled = true; }
            return true;
        }

        private void Update()
        {
            foreach (var s in m_States)
            {
                if (!s.enabled) continue;
                s.time += Time.deltaTime;
                if (s.time >= AnimationClip.defaultLength) { s.enabled = false; s.time = 0f; }
            }
        }
    }

    /// <summary>CRC-32 (IEEE), used for Animator.StringToHash and PNG chunks.</summary>
    internal static class Crc32
    {
        public static uint Of(byte[] data) { return ~Update(0xFFFFFFFF, data, 0, data.Length); }
        public static uint Update(uint crc, byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            return crc;
        }
    }
}
