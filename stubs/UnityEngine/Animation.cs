// Stand-in for the Unity engine (UnityEngine animation): Animator, Animation and their clips and controllers as plain holders.
// There is no clip data (art): a played state or clip lasts its clip's length when the controller holds a clip of that name,
// else AnimationClip.defaultLength (1 s); its time advances each frame with Time while the component is active and enabled.
// Clip events (AnimationEvent) are sent to the scripts on the object when the time passes them. Nothing moves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationEvent
    {
        public string functionName = "";
        public string stringParameter = "";
        public int intParameter;
        public float floatParameter;
        public Object objectReferenceParameter;
        public float time;

        /// <summary>Calls functionName on every script of the object, with the parameter its signature asks for.</summary>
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
                    arg = pt == typeof(AnimationEvent) ? this : pt == typeof(string) ? stringParameter : pt == typeof(int) ? intParameter
                        : pt == typeof(float) ? floatParameter : pt.IsEnum ? Enum.ToObject(pt, intParameter) : (object)objectReferenceParameter;
                }
                try { found.Invoke(script, BindingFlags.DoNotWrapExceptions, null, ps.Length == 1 ? new[] { arg } : null, null); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Fires the events of clip whose time lies in (from, to] seconds of play (from &lt; 0: from the start), looping if asked.</summary>
        internal static void FireBetween(AnimationClip clip, float from, float to, bool loop, GameObject target)
        {
            if (clip == null || clip.m_Events.Count == 0 || to <= from) return;
            float len = clip.length;
            if (!loop || len <= 0f) { foreach (var e in clip.m_Events.ToArray()) if ((e.time > from || (from < 0 && e.time >= 0)) && e.time <= to) e.Fire(target); return; }
            for (float cycle = Mathf.Floor(Mathf.Max(from, 0f) / len) * len; cycle <= to; cycle += len)
                foreach (var e in clip.m_Events.ToArray())
                {
                    float at = cycle + e.time;
                    if ((at > from || (from < 0 && at >= 0)) && at <= to) e.Fire(target);
                }
        }
    }

    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        /// <summary>Length of a clip with no data, and of an animator state with no clip, in seconds.</summary>
        public static float defaultLength = 1f;

        [SerializeField] private float m_Length = -1f;
        [SerializeField] internal List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public float frameRate = 60f;
        public WrapMode wrapMode;
        public bool legacy;
        [SerializeField] private bool m_Loop;

        public float length { get { return m_Length >= 0f ? m_Length : defaultLength; } }
        public bool isLooping { get { return m_Loop || wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set { m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]); m_Events.Sort((a, b) => a.time.CompareTo(b.time)); }
        }
        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); m_Events.Sort((a, b) => a.time.CompareTo(b.time)); }
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] protected List<AnimationClip> m_Clips = new List<AnimationClip>();
        public virtual AnimationClip[] animationClips { get { return m_Clips.ToArray(); } }
    }

    /// <summary>A controller whose clips are replaced by others, looked up by the original clip or its name.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private List<AnimationClip> m_Originals = new List<AnimationClip>();
        [SerializeField] private List<AnimationClip> m_Overrides = new List<AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { m_Controller = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public int overridesCount { get { return m_Controller == null ? 0 : m_Controller.animationClips.Length; } }

        private AnimationClip[] Originals { get { return m_Controller == null ? new AnimationClip[0] : m_Controller.animationClips; } }

        public AnimationClip this[AnimationClip clip]
        {
            get { int i = m_Originals.IndexOf(clip); return i >= 0 && m_Overrides[i] != null ? m_Overrides[i] : clip; }
            set { int i = m_Originals.IndexOf(clip); if (i >= 0) m_Overrides[i] = value; else { m_Originals.Add(clip); m_Overrides.Add(value); } }
        }

        public AnimationClip this[string name]
        {
            get { var c = Array.Find(Originals, o => o != null && o.name == name); return c == null ? null : this[c]; }
            set { var c = Array.Find(Originals, o => o != null && o.name == name); if (c != null) this[c] = value; }
        }

        public override AnimationClip[] animationClips { get { return Array.ConvertAll(Originals, c => this[c]); } }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (var c in Originals)
            {
                int i = m_Originals.IndexOf(c);
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, i >= 0 ? m_Overrides[i] : null));
            }
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var kv in overrides) this[kv.Key] = kv.Value;
        }

        /// <summary>The clip that plays for a state: the override of the controller's clip of that name.</summary>
        internal AnimationClip ForState(int hash)
        {
            var c = Array.Find(Originals, o => o != null && Animator.StringToHash(o.name) == hash);
            return c == null ? null : this[c];
        }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_FullPath, m_Tag;
        internal float m_NormalizedTime, m_Length, m_Speed, m_SpeedMultiplier;
        internal bool m_Loop;

        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name; }
        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public int nameHash { get { return m_FullPath; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public float speedMultiplier { get { return m_SpeedMultiplier; } }
        public bool loop { get { return m_Loop; } }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;
        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    /// <summary>
    /// Holds parameters and the current state of each layer. Play and CrossFade set the state at once (no transitions: there
    /// is no controller graph); SetTrigger records the trigger until ResetTrigger.
    /// </summary>
    public class Animator : Behaviour
    {
        private class Layer { public int state; public float time; public float weight = 1f; }

        private readonly List<Layer> m_Layers = new List<Layer> { new Layer() };
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool keepAnimatorControllerStateOnDisable;
        public bool applyRootMotion;
        public bool fireEvents = true;
        public AnimatorCullingMode cullingMode;
        public AnimatorUpdateMode updateMode;

        private static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        public static int StringToHash(string name)
        {
            int h = (int)Crc32.Of(System.Text.Encoding.UTF8.GetBytes(name ?? ""));
            lock (s_Names) s_Names[h] = name;
            return h;
        }

        public bool isInitialized { get { return isActiveAndEnabled; } }
        public bool hasBoundPlayables { get { return runtimeAnimatorController != null; } }
        public int layerCount { get { return m_Layers.Count; } }
        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex; }
        public int GetLayerIndex(string layerName) { for (int i = 0; i < m_Layers.Count; i++) if (GetLayerName(i) == layerName) return i; return -1; }
        public float GetLayerWeight(int layerIndex) { return LayerAt(layerIndex).weight; }
        public void SetLayerWeight(int layerIndex, float weight) { LayerAt(layerIndex).weight = weight; }

        private Layer LayerAt(int index)
        {
            if (index < 0) index = 0;
            while (m_Layers.Count <= index) m_Layers.Add(new Layer());
            return m_Layers[index];
        }

        // ---- parameters ----
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_Triggers.Contains(id) || (m_Bools.TryGetValue(id, out v) && v); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }

        // ---- states ----
        private AnimationClip ClipFor(int state)
        {
            var ov = runtimeAnimatorController as AnimatorOverrideController;
            if (ov != null) return ov.ForState(state);
            if (runtimeAnimatorController == null) return null;
            return Array.Find(runtimeAnimatorController.animationClips, c => c != null && StringToHash(c.name) == state);
        }
        private float LengthOf(int state) { var c = ClipFor(state); return c != null ? c.length : AnimationClip.defaultLength; }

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
            l.time = normalizedTime * LengthOf(stateNameHash);
            if (fireEvents && normalizedTime == 0f && (object)gameObject != null) AnimationEvent.FireBetween(ClipFor(l.state), -1f, 0f, false, gameObject);
        }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) { PlayInFixedTime(StringToHash(stateName), layer, fixedTime); }
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            float len = LengthOf(stateNameHash);
            Play(stateNameHash, layer, float.IsNegativeInfinity(fixedTime) ? fixedTime : (len > 0f ? fixedTime / len : 0f));
        }

        // With no transition graph a cross-fade ends at once.
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateHashName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { PlayInFixedTime(stateName, layer, fixedTimeOffset); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var l = LayerAt(layerIndex);
            if (l.state == 0) return default(AnimatorStateInfo);
            var clip = ClipFor(l.state);
            float len = clip != null ? clip.length : AnimationClip.defaultLength;
            return new AnimatorStateInfo
            {
                m_Name = l.state, m_FullPath = StringToHash(GetLayerName(Math.Max(layerIndex, 0)) + "." + NameOf(l.state)),
                m_NormalizedTime = len > 0f ? l.time / len : 1f, m_Length = len, m_Speed = 1f, m_SpeedMultiplier = 1f,
                m_Loop = clip != null && clip.isLooping
            };
        }

        // The full path hash needs the state's name: known once hashed (played by name, or its clip's name).
        private static string NameOf(int state) { string n; lock (s_Names) return s_Names.TryGetValue(state, out n) ? n : state.ToString(); }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        public bool IsInTransition(int layerIndex) { return false; }

        /// <summary>True for the state the layer is in and the states of the controller's clips.</summary>
        public bool HasState(int layerIndex, int stateID) { return LayerAt(layerIndex).state == stateID || ClipFor(stateID) != null; }

        /// <summary>Advances every layer by deltaTime (times speed), firing clip events passed.</summary>
        public void Update(float deltaTime)
        {
            float dt = deltaTime * speed;
            if (dt <= 0f) return;
            foreach (var l in m_Layers.ToArray())
            {
                if (l.state == 0) continue;
                float from = l.time;
                l.time += dt;
                if (fireEvents) { var clip = ClipFor(l.state); if (clip != null) AnimationEvent.FireBetween(clip, from, l.time, clip.isLooping, gameObject); }
            }
        }

        /// <summary>Back to no state with parameters cleared, as after a controller rebind.</summary>
        public void Rebind()
        {
            m_Layers.Clear(); m_Layers.Add(new Layer());
            m_Floats.Clear(); m_Ints.Clear(); m_Bools.Clear(); m_Triggers.Clear();
        }

        private void Update() { Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime); }
        private void OnDisable() { if (!keepAnimatorControllerStateOnDisable) Rebind(); }
    }

    public sealed class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1f;
        public float time;
        public float weight = 1f;
        public bool enabled;
        public int layer;
        public WrapMode wrapMode;
        public float length { get { return clip != null ? clip.length : AnimationClip.defaultLength; } }
        public float normalizedTime { get { return length > 0f ? time / length : 1f; } set { time = value * length; } }
        internal bool Loops { get { var w = wrapMode != WrapMode.Default ? wrapMode : clip != null ? clip.wrapMode : WrapMode.Default; return w == WrapMode.Loop || w == WrapMode.PingPong || (clip != null && clip.isLooping); } }
    }

    /// <summary>Legacy clip player: a played clip plays for its length (then stops and rewinds) unless it loops or clamps forever.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        [SerializeField] private AnimationClip m_Clip;
        [SerializeField] private List<AnimationClip> m_Clips = new List<AnimationClip>();
        private readonly List<AnimationState> m_States = new List<AnimationState>();
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        public bool animatePhysics;

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }

        public AnimationState this[string name] { get { return State(name, false); } }

        private AnimationState State(string name, bool create)
        {
            var s = m_States.Find(x => x.name == name);
            if (s != null) return s;
            var c = m_Clip != null && m_Clip.name == name ? m_Clip : m_Clips.Find(x => x != null && x.name == name);
            if (c == null && !create) return null;
            // A clip with no data is a blank placeholder of the default length.
            s = new AnimationState { name = name, clip = c, wrapMode = wrapMode };
            m_States.Add(s);
            return s;
        }

        public void AddClip(AnimationClip clip, string newName) { if (clip != null) { m_Clips.Add(clip); State(newName, true).clip = clip; } }
        public void RemoveClip(string clipName) { m_States.RemoveAll(s => s.name == clipName); m_Clips.RemoveAll(c => c != null && c.name == clipName); }
        public int GetClipCount() { return m_States.Count; }

        public bool isPlaying { get { return m_States.Exists(s => s.enabled); } }
        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }

        public bool Play() { return m_Clip != null && Play(m_Clip.name); }
        public bool Play(PlayMode mode) { return Play(); }

        /// <summary>Starts the clip (from its start unless already playing) and stops the others.</summary>
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            if (!isActiveAndEnabled || animation == null) return false;
            var s = State(animation, true);
            foreach (var o in m_States) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.enabled = false; o.time = 0f; }
            if (!s.enabled) { s.time = 0f; s.enabled = true; AnimationEvent.FireBetween(s.clip, -1f, 0f, false, gameObject); }
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }

        public void Stop() { foreach (var s in m_States) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (var s in m_States) s.time = 0f; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0f; }
        public void Sample() { }

        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }

        private void Update()
        {
            foreach (var s in m_States.ToArray())
            {
                if (!s.enabled) continue;
                float from = s.time;
                s.time += Time.deltaTime * s.speed;
                bool loops = s.Loops;
                AnimationEvent.FireBetween(s.clip, from, s.time, loops, gameObject);
                var w = s.wrapMode != WrapMode.Default ? s.wrapMode : s.clip != null ? s.clip.wrapMode : WrapMode.Default;
                if (!loops && w != WrapMode.ClampForever && s.time >= s.length) { s.enabled = false; s.time = 0f; }
            }
        }

        private void OnEnable() { if (playAutomatically && m_Clip != null) Play(); }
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
