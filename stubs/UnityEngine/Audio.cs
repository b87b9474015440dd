// Stand-in for the Unity engine (UnityEngine audio and UnityEngine.Audio): clips, sources, listener and mixer as plain holders.
// No sound is made. A source counts as playing for its clip's length in simulated unscaled time (Time.realtimeSinceStartup).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Length of a clip that has no sample data (art is missing), in seconds.</summary>
        public static float defaultLength = 1f;

        [SerializeField] private float m_Length = -1f;
        [SerializeField] private int m_Frequency = 44100;
        [SerializeField] private int m_Channels = 2;

        public float length { get { return m_Length >= 0f ? m_Length : defaultLength; } }
        public int frequency { get { return m_Frequency; } }
        public int channels { get { return m_Channels; } }
        public int samples { get { return Mathf.RoundToInt(length * m_Frequency); } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f, m_Channels = channels, m_Frequency = frequency };
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public int priority = 128;
        public AudioMixerGroup outputAudioMixerGroup;

        // Playback position is (clock - m_Start) * pitch while playing, m_Paused when paused or stopped.
        [NonSerialized] private bool m_Playing, m_IsPaused;
        [NonSerialized] private float m_Start, m_Position;
        [NonSerialized] private readonly List<float> m_OneShotEnds = new List<float>();

        private static float Clock { get { return Time.realtimeSinceStartup; } }
        private float ClipLength { get { return m_Clip != null ? m_Clip.length : 0f; } }

        public AudioClip clip { get { return m_Clip; } set { if (m_Clip != value) { Stop(); m_Clip = value; } } }

        /// <summary>The playback position in seconds; a clip that is not looping stops at its end.</summary>
        public float time
        {
            get { Refresh(); return m_Playing && !m_IsPaused ? Position() : m_Position; }
            set { float t = Mathf.Clamp(value, 0f, ClipLength); m_Position = t; m_Start = Clock - (pitch != 0f ? t / Mathf.Abs(pitch) : 0f); }
        }

        public bool isPlaying
        {
            get { Refresh(); m_OneShotEnds.RemoveAll(e => e <= Clock); return (m_Playing && !m_IsPaused) || m_OneShotEnds.Count > 0; }
        }

        private float Position()
        {
            float p = (Clock - m_Start) * Mathf.Abs(pitch);
            float len = ClipLength;
            return loop && len > 0f ? p % len : p;
        }

        private void Refresh()
        {
            if (m_Playing && !m_IsPaused && !loop && Position() >= ClipLength) { m_Playing = false; m_Position = 0f; }
        }

        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return;
            m_Playing = true;
            m_IsPaused = false;
            time = m_Position;
        }

        public void PlayDelayed(float delay) { Play(); m_Start += delay; }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            m_OneShotEnds.Add(Clock + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.0001f));
        }

        public void Stop() { m_Playing = false; m_IsPaused = false; m_Position = 0f; m_OneShotEnds.Clear(); }

        public void Pause() { if (!isPlaying || m_IsPaused) return; m_Position = Position(); m_IsPaused = true; }

        public void UnPause() { if (!m_IsPaused) return; m_IsPaused = false; time = m_Position; }

        private void OnEnable() { if (playOnAwake && m_Clip != null) { m_Position = 0f; Play(); } }
        private void OnDisable() { Stop(); }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;
        /// <summary>Makes this the mixer's snapshot; there is no sound, so the blend ends at once.</summary>
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.m_Snapshot = this; }
    }

    public enum AudioMixerUpdateMode { Normal, UnscaledTime }

    /// <summary>Holds the exposed parameters set on it, its groups and snapshots.</summary>
    public class AudioMixer : Object
    {
        [NonSerialized] private readonly Dictionary<string, float> m_Exposed = new Dictionary<string, float>();
        [SerializeField] private List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        [SerializeField] private List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();
        [NonSerialized] internal AudioMixerSnapshot m_Snapshot;
        public AudioMixerGroup outputAudioMixerGroup;
        public AudioMixerUpdateMode updateMode;

        public bool SetFloat(string name, float value) { m_Exposed[name] = value; return true; }
        /// <summary>False (and 0) for a parameter never set.</summary>
        public bool GetFloat(string name, out float value) { return m_Exposed.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return m_Exposed.Remove(name); }

        /// <summary>Groups named by the last part of subPath ("Master/Music" finds "Music"), ignoring case.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var last = (subPath ?? "").Substring((subPath ?? "").LastIndexOf('/') + 1);
            return m_Groups.FindAll(g => g != null && g.name.IndexOf(last, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        }

        public AudioMixerSnapshot FindSnapshot(string name) { return m_Snapshots.Find(s => s != null && s.name == name); }

        /// <summary>Blends snapshots by weight; with nothing to hear, the heaviest one wins at once.</summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            int best = -1;
            for (int i = 0; i < snapshots.Length && i < weights.Length; i++) if (best < 0 || weights[i] > weights[best]) best = i;
            if (best >= 0) m_Snapshot = snapshots[best];
        }
    }
}
