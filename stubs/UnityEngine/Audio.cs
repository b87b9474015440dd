// Stand-in for the Unity engine (UnityEngine audio and UnityEngine.Audio): clips, sources and mixer as plain holders.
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

        public float length { get { return m_Length >= 0f ? m_Length : defaultLength; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        public bool loop;
        public AudioMixerGroup outputAudioMixerGroup;

        // Playback position is clock - m_Start while playing, m_Position when stopped.
        [NonSerialized] private bool m_Playing;
        [NonSerialized] private float m_Start, m_Position;

        private static float Clock { get { return Time.realtimeSinceStartup; } }
        private float ClipLength { get { return m_Clip != null ? m_Clip.length : 0f; } }

        public AudioClip clip { get { return m_Clip; } set { if (m_Clip != value) { Stop(); m_Clip = value; } } }

        /// <summary>The playback position in seconds; a clip that is not looping stops at its end.</summary>
        public float time
        {
            get { Refresh(); return m_Playing ? Position() : m_Position; }
            set { float t = Mathf.Clamp(value, 0f, ClipLength); m_Position = t; m_Start = Clock - t; }
        }

        public bool isPlaying
        {
            get { Refresh(); return m_Playing; }
        }

        private float Position()
        {
            float p = Clock - m_Start;
            float len = ClipLength;
            return loop && len > 0f ? p % len : p;
        }

        private void Refresh()
        {
            if (m_Playing && !loop && Position() >= ClipLength) { m_Playing = false; m_Position = 0f; }
        }

        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return;
            m_Playing = true;
            time = m_Position;
        }

        public void Stop() { m_Playing = false; m_Position = 0f; }

        // Play On Awake, Unity's default for a source.
        private void OnEnable() { if (m_Clip != null) { m_Position = 0f; Play(); } }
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
        /// <summary>There is no sound to blend: nothing changes.</summary>
        public void TransitionTo(float timeToReach) { }
    }

    /// <summary>Holds the exposed parameters set on it.</summary>
    public class AudioMixer : Object
    {
        [NonSerialized] private readonly Dictionary<string, float> m_Exposed = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { m_Exposed[name] = value; return true; }
        /// <summary>False (and 0) for a parameter never set.</summary>
        public bool GetFloat(string name, out float value) { return m_Exposed.TryGetValue(name, out value); }
    }
}
