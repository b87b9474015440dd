// Stand-in for the Unity engine (UnityEngine.ParticleSystem): a plain particle simulation with nothing drawn.
// Nothing sets a system's settings (there are no prefabs), so each has Unity's defaults: it emits for its duration (1 s)
// 10 particles a second plus its bursts, each particle lives 1 s moving forward at 5 units a second, and the system stops
// when its last particle dies. It is a Behaviour here (a Component in Unity) so the frame loop ticks it and sends OnEnable
// (play on awake).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Behaviour
    {
        const float Duration = 1f, StartLifetime = 1f, RateOverTime = 10f, StartSpeed = 5f;
        const int MaxParticles = 1000;

        [Serializable]
        public struct Burst
        {
            [SerializeField] private float m_Time;
            [SerializeField] private short m_MinCount, m_MaxCount;

            public Burst(float time, short count) { m_Time = time; m_MinCount = m_MaxCount = count; }

            public float time { get { return m_Time; } }
            public short minCount { get { return m_MinCount; } set { m_MinCount = value; } }
            public short maxCount { get { return m_MaxCount; } set { m_MaxCount = value; } }
        }

        [Serializable]
        public struct Particle
        {
            public Vector3 position, velocity;
            public float remainingLifetime;
        }

        // Modules are handles onto the system, as in Unity.
        public struct MainModule
        {
            public int maxParticles { get { return MaxParticles; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem system) { s = system; }
            public int burstCount { get { return s.m_Bursts.Count; } set { while (s.m_Bursts.Count > value) s.m_Bursts.RemoveAt(s.m_Bursts.Count - 1); while (s.m_Bursts.Count < value) s.m_Bursts.Add(new Burst(0f, 30)); } }
            public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, s.m_Bursts.Count); s.m_Bursts.CopyTo(0, bursts, 0, n); return n; }
            public void SetBursts(Burst[] bursts) { s.m_Bursts = new List<Burst>(bursts); }
        }

        [SerializeField] private List<Burst> m_Bursts = new List<Burst>();

        // Playback state.
        [NonSerialized] private List<Particle> m_Particles = new List<Particle>();
        [NonSerialized] private List<Burst> m_BurstsLeft = new List<Burst>();
        [NonSerialized] private bool m_Playing, m_Emitting, m_Paused;
        [NonSerialized] private float m_Time, m_EmitAccum;
        [NonSerialized] private System.Random m_Rng;

        public MainModule main { get { return new MainModule(); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public float duration { get { return Duration; } }
        public float startLifetime { get { return StartLifetime; } }

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public int particleCount { get { return m_Particles.Count; } }

        private float Rand() { return (float)(m_Rng ?? (m_Rng = new System.Random(GetInstanceID()))).NextDouble(); }

        private IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            if (!withChildren || (object)gameObject == null) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        private void Restart()
        {
            m_Playing = m_Emitting = true;
            m_Time = m_EmitAccum = 0f;
            m_BurstsLeft = new List<Burst>(m_Bursts);
        }

        /// <summary>Resumes a paused system, or starts one that is not emitting from time 0.</summary>
        public void Play(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren))
            {
                if (ps.m_Paused) { ps.m_Paused = false; continue; }
                if (!ps.m_Playing || !ps.m_Emitting) ps.Restart();
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.m_Emitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Particles.Clear();
                if (ps.m_Playing && ps.m_Particles.Count == 0) ps.Finish();
            }
        }

        public void Clear(bool withChildren = true) { foreach (var ps in Family(withChildren)) ps.m_Particles.Clear(); }

        /// <summary>Runs the simulation t seconds at once (from the start if restart), then leaves the system paused, as in Unity.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (var ps in Family(withChildren))
            {
                if (restart) { ps.m_Particles.Clear(); ps.Restart(); }
                else if (!ps.m_Playing) ps.Restart();
                ps.m_Paused = false;
                ps.Advance(t);
                if (ps.m_Playing) ps.m_Paused = true;
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].remainingLifetime > 0f) m_Particles.Add(particles[i]);
        }

        private void Spawn(int count)
        {
            for (int i = 0; i < count && m_Particles.Count < MaxParticles; i++)
                m_Particles.Add(new Particle { velocity = Vector3.forward * StartSpeed, remainingLifetime = StartLifetime });
        }

        // Births over [from, to) seconds of play: the rate, and the bursts whose time has come.
        private void EmitBetween(float from, float to)
        {
            m_EmitAccum += RateOverTime * (to - from);
            int n = (int)m_EmitAccum;
            m_EmitAccum -= n;
            Spawn(n);
            foreach (var b in m_BurstsLeft.FindAll(b => b.time < to))
            {
                m_BurstsLeft.Remove(b);
                Spawn(Mathf.RoundToInt(Mathf.Lerp(b.minCount, b.maxCount, Rand())));
            }
        }

        private void Step(float dt)
        {
            if (!m_Playing || m_Paused) return;
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                var p = m_Particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) { m_Particles.RemoveAt(i); continue; }
                p.position += p.velocity * dt;
                m_Particles[i] = p;
            }
            if (m_Emitting)
            {
                float span = Mathf.Min(dt, Mathf.Max(Duration - m_Time, 0f));
                EmitBetween(m_Time, m_Time + span);
                m_Time += span;
                if (m_Time >= Duration) m_Emitting = false;
            }
            if (!m_Emitting && m_Particles.Count == 0) Finish();
        }

        private void Advance(float dt)
        {
            while (dt > 1e-6f && m_Playing && !m_Paused) { float s = Mathf.Min(dt, 0.05f); Step(s); dt -= s; }
        }

        // The last particle died after emission ended: the system stops.
        private void Finish()
        {
            m_Playing = m_Emitting = m_Paused = false;
            m_Time = 0f;
        }

        private void Update() { Advance(Time.deltaTime); }
        private void OnEnable() { Play(false); }
        private void OnDisable() { m_Particles.Clear(); m_Playing = m_Emitting = m_Paused = false; m_Time = 0f; }
    }
}
