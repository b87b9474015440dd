// Stand-in for the Unity engine (UnityEngine.ParticleSystem): a plain particle simulation with nothing drawn.
// Particles are born by rate over time and bursts, live their start lifetime and move at their start speed. A system plays
// for its duration (1 s by default), then stops emitting unless it loops, and stops when its last particle dies.
// It is a Behaviour here (a Component in Unity) so the frame loop ticks it and sends OnEnable (play on awake).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, Rectangle = 18 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public float minParticleSize, maxParticleSize = 0.5f, sortingFudge;
    }

    public class ParticleSystem : Behaviour
    {
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_ConstantMin, m_ConstantMax, m_CurveMultiplier;
            [SerializeField] private AnimationCurve m_CurveMin, m_CurveMax;

            public MinMaxCurve(float constant) : this() { m_ConstantMin = m_ConstantMax = constant; m_CurveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; m_CurveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { m_Mode = ParticleSystemCurveMode.Curve; m_CurveMultiplier = multiplier; m_CurveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { m_Mode = ParticleSystemCurveMode.TwoCurves; m_CurveMultiplier = multiplier; m_CurveMin = min; m_CurveMax = max; }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float curveMultiplier { get { return m_CurveMultiplier; } set { m_CurveMultiplier = value; } }
            public AnimationCurve curve { get { return m_CurveMax; } set { m_CurveMax = value; } }
            public AnimationCurve curveMin { get { return m_CurveMin; } set { m_CurveMin = value; } }
            public AnimationCurve curveMax { get { return m_CurveMax; } set { m_CurveMax = value; } }

            public float Evaluate(float time) { return Evaluate(time, 1f); }
            /// <summary>time is 0..1 through the curve; lerpFactor picks between the two constants or curves.</summary>
            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return m_CurveMax == null ? 0f : m_CurveMax.Evaluate(time) * m_CurveMultiplier;
                    case ParticleSystemCurveMode.TwoCurves:
                        return Mathf.Lerp(m_CurveMin == null ? 0f : m_CurveMin.Evaluate(time), m_CurveMax == null ? 0f : m_CurveMax.Evaluate(time), lerpFactor) * m_CurveMultiplier;
                    default: return m_ConstantMax;
                }
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private ParticleSystemGradientMode m_Mode;
            [SerializeField] private Color m_ColorMin, m_ColorMax;

            public MinMaxGradient(Color color) : this() { m_ColorMin = m_ColorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; }

            public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
            public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color Evaluate(float time) { return Evaluate(time, 1f); }
            public Color Evaluate(float time, float lerpFactor) { return m_Mode == ParticleSystemGradientMode.TwoColors ? Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor) : m_ColorMax; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        [Serializable]
        public struct Burst
        {
            [SerializeField] private float m_Time, m_RepeatInterval, m_Probability;
            [SerializeField] private MinMaxCurve m_Count;
            [SerializeField] private int m_CycleCount;

            public Burst(float time, short count) : this(time, new MinMaxCurve(count)) { }
            public Burst(float time, short minCount, short maxCount) : this(time, new MinMaxCurve(minCount, maxCount)) { }
            public Burst(float time, short minCount, short maxCount, int cycleCount, float repeatInterval) : this(time, new MinMaxCurve(minCount, maxCount)) { m_CycleCount = cycleCount; m_RepeatInterval = repeatInterval; }
            public Burst(float time, MinMaxCurve count) : this() { m_Time = time; m_Count = count; m_CycleCount = 1; m_RepeatInterval = 0.01f; m_Probability = 1f; }

            public float time { get { return m_Time; } set { m_Time = value; } }
            public MinMaxCurve count { get { return m_Count; } set { m_Count = value; } }
            public short minCount { get { return (short)(m_Count.mode == ParticleSystemCurveMode.TwoConstants ? m_Count.constantMin : m_Count.constant); } set { var max = maxCount; m_Count = new MinMaxCurve(value, max); } }
            public short maxCount { get { return (short)m_Count.constantMax; } set { var min = minCount; m_Count = new MinMaxCurve(min, value); } }
            public int cycleCount { get { return m_CycleCount; } set { m_CycleCount = value; } }
            public float repeatInterval { get { return m_RepeatInterval; } set { m_RepeatInterval = value; } }
            public float probability { get { return m_Probability; } set { m_Probability = value; } }
        }

        [Serializable]
        public struct Particle
        {
            public Vector3 position, velocity, angularVelocity3D, rotation3D;
            public float remainingLifetime, startLifetime, startSize, rotation, angularVelocity;
            public Color32 startColor;
            public uint randomSeed;
            public Color32 GetCurrentColor(ParticleSystem system)
            {
                var c = (Color)startColor;
                if (system.m_ColEnabled) c *= system.m_ColColor.Evaluate(startLifetime > 0f ? 1f - remainingLifetime / startLifetime : 1f);
                return c;
            }
            public float GetCurrentSize(ParticleSystem system) { return startSize; }
        }

        // Modules are handles onto the system, as in Unity: setting a property on a copy sets it on the system.
        public struct MainModule
        {
            private readonly ParticleSystem s;
            internal MainModule(ParticleSystem system) { s = system; }
            public float duration { get { return s.m_Duration; } set { s.m_Duration = value; } }
            public bool loop { get { return s.m_Looping; } set { s.m_Looping = value; } }
            public bool prewarm { get { return s.m_Prewarm; } set { s.m_Prewarm = value; } }
            public MinMaxCurve startDelay { get { return s.m_StartDelay; } set { s.m_StartDelay = value; } }
            public MinMaxCurve startLifetime { get { return s.m_StartLifetime; } set { s.m_StartLifetime = value; } }
            public float startLifetimeMultiplier { get { return s.m_StartLifetime.constant; } set { s.m_StartLifetime.constant = value; } }
            public MinMaxCurve startSpeed { get { return s.m_StartSpeed; } set { s.m_StartSpeed = value; } }
            public float startSpeedMultiplier { get { return s.m_StartSpeed.constant; } set { s.m_StartSpeed.constant = value; } }
            public MinMaxCurve startSize { get { return s.m_StartSize; } set { s.m_StartSize = value; } }
            public float startSizeMultiplier { get { return s.m_StartSize.constant; } set { s.m_StartSize.constant = value; } }
            public MinMaxCurve startRotation { get { return s.m_StartRotation; } set { s.m_StartRotation = value; } }
            public MinMaxGradient startColor { get { return s.m_StartColor; } set { s.m_StartColor = value; } }
            public MinMaxCurve gravityModifier { get { return s.m_GravityModifier; } set { s.m_GravityModifier = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return s.m_SimulationSpace; } set { s.m_SimulationSpace = value; } }
            public float simulationSpeed { get { return s.m_SimulationSpeed; } set { s.m_SimulationSpeed = value; } }
            public bool useUnscaledTime { get { return s.m_UseUnscaledTime; } set { s.m_UseUnscaledTime = value; } }
            public ParticleSystemScalingMode scalingMode { get { return s.m_ScalingMode; } set { s.m_ScalingMode = value; } }
            public bool playOnAwake { get { return s.m_PlayOnAwake; } set { s.m_PlayOnAwake = value; } }
            public int maxParticles { get { return s.m_MaxParticles; } set { s.m_MaxParticles = Math.Max(0, value); } }
            public ParticleSystemStopAction stopAction { get { return s.m_StopAction; } set { s.m_StopAction = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.m_EmissionEnabled; } set { s.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return s.m_RateOverTime; } set { s.m_RateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return s.m_RateOverTime.constant; } set { s.m_RateOverTime.constant = value; } }
            public MinMaxCurve rateOverDistance { get { return s.m_RateOverDistance; } set { s.m_RateOverDistance = value; } }
            public int burstCount { get { return s.m_Bursts.Count; } set { while (s.m_Bursts.Count > value) s.m_Bursts.RemoveAt(s.m_Bursts.Count - 1); while (s.m_Bursts.Count < value) s.m_Bursts.Add(new Burst(0f, 30)); } }
            public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, s.m_Bursts.Count); s.m_Bursts.CopyTo(0, bursts, 0, n); return n; }
            public void SetBursts(Burst[] bursts) { SetBursts(bursts, bursts.Length); }
            public void SetBursts(Burst[] bursts, int size) { s.m_Bursts = new List<Burst>(bursts); s.m_Bursts.RemoveRange(size, s.m_Bursts.Count - size); }
            public Burst GetBurst(int index) { return s.m_Bursts[index]; }
            public void SetBurst(int index, Burst burst) { s.m_Bursts[index] = burst; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.m_ShapeEnabled; } set { s.m_ShapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return s.m_ShapeType; } set { s.m_ShapeType = value; } }
            public float radius { get { return s.m_Radius; } set { s.m_Radius = value; } }
            public float angle { get { return s.m_Angle; } set { s.m_Angle = value; } }
            public float arc { get { return s.m_Arc; } set { s.m_Arc = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.m_ColEnabled; } set { s.m_ColEnabled = value; } }
            public MinMaxGradient color { get { return s.m_ColColor; } set { s.m_ColColor = value; } }
        }

        public struct TextureSheetAnimationModule
        {
            private readonly ParticleSystem s;
            internal TextureSheetAnimationModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.m_TsaEnabled; } set { s.m_TsaEnabled = value; } }
            public int numTilesX { get { return s.m_TilesX; } set { s.m_TilesX = value; } }
            public int numTilesY { get { return s.m_TilesY; } set { s.m_TilesY = value; } }
            public MinMaxCurve frameOverTime { get { return s.m_FrameOverTime; } set { s.m_FrameOverTime = value; } }
            public int cycleCount { get { return s.m_TsaCycles; } set { s.m_TsaCycles = value; } }
        }

        // Settings (serialized, copied by Instantiate).
        [SerializeField] private float m_Duration = 1f, m_SimulationSpeed = 1f;
        [SerializeField] private bool m_Looping, m_Prewarm, m_UseUnscaledTime, m_PlayOnAwake = true;
        [SerializeField] private MinMaxCurve m_StartDelay = 0f, m_StartLifetime = 1f, m_StartSpeed = 5f, m_StartSize = 1f, m_StartRotation = 0f, m_GravityModifier = 0f;
        [SerializeField] private MinMaxGradient m_StartColor = Color.white;
        [SerializeField] private ParticleSystemSimulationSpace m_SimulationSpace;
        [SerializeField] private ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        [SerializeField] private int m_MaxParticles = 1000;
        [SerializeField] private ParticleSystemStopAction m_StopAction;
        [SerializeField] private bool m_EmissionEnabled = true;
        [SerializeField] private MinMaxCurve m_RateOverTime = 10f, m_RateOverDistance = 0f;
        [SerializeField] private List<Burst> m_Bursts = new List<Burst>();
        [SerializeField] private bool m_ShapeEnabled = true;
        [SerializeField] private ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        [SerializeField] private float m_Radius = 1f, m_Angle = 25f, m_Arc = 360f;
        [SerializeField] private bool m_ColEnabled;
        [SerializeField] private MinMaxGradient m_ColColor = Color.white;
        [SerializeField] private bool m_TsaEnabled;
        [SerializeField] private int m_TilesX = 1, m_TilesY = 1, m_TsaCycles = 1;
        [SerializeField] private MinMaxCurve m_FrameOverTime = 0f;
        public uint randomSeed;
        public bool useAutoRandomSeed = true;

        // Playback state.
        [NonSerialized] private List<Particle> m_Particles = new List<Particle>();
        [NonSerialized] private List<int> m_BurstCycles = new List<int>();
        [NonSerialized] private bool m_Playing, m_Emitting, m_Paused;
        [NonSerialized] private float m_Time, m_Delay, m_EmitAccum;
        [NonSerialized] private System.Random m_Rng;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule(this); } }

        // The old flat properties.
        public float duration { get { return m_Duration; } }
        public float startLifetime { get { return m_StartLifetime.constant; } set { m_StartLifetime = value; } }
        public float startDelay { get { return m_StartDelay.constant; } set { m_StartDelay = value; } }
        public bool loop { get { return m_Looping; } set { m_Looping = value; } }

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isEmitting { get { return m_Playing && m_Emitting && !m_Paused; } }
        public bool isStopped { get { return !m_Playing; } }
        public bool isPaused { get { return m_Playing && m_Paused; } }
        public int particleCount { get { return m_Particles.Count; } }
        public float time { get { return m_Time; } set { m_Time = Mathf.Max(0f, value); } }

        private System.Random Rng { get { return m_Rng ?? (m_Rng = new System.Random(useAutoRandomSeed ? GetInstanceID() : (int)randomSeed)); } }
        private float Rand() { return (float)Rng.NextDouble(); }

        private IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            if (!withChildren || (object)gameObject == null) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren)) if (ps.m_Playing && (ps.m_Emitting || ps.m_Particles.Count > 0)) return true;
            return false;
        }

        private void Restart()
        {
            m_Playing = m_Emitting = true;
            m_Time = m_EmitAccum = 0f;
            m_Delay = Mathf.Max(0f, m_StartDelay.Evaluate(0f, Rand()));
            m_BurstCycles.Clear();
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

        public void Pause(bool withChildren = true) { foreach (var ps in Family(withChildren)) if (ps.m_Playing) ps.m_Paused = true; }
        public void Clear(bool withChildren = true) { foreach (var ps in Family(withChildren)) ps.m_Particles.Clear(); }

        public void Emit(int count)
        {
            if (!m_Playing) { m_Playing = true; m_Emitting = false; }
            Spawn(count);
        }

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

        public int GetParticles(Particle[] particles) { return GetParticles(particles, particles.Length); }
        public int GetParticles(Particle[] particles, int size)
        {
            int n = Math.Min(Math.Min(size, particles.Length), m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }
        public void SetParticles(Particle[] particles) { SetParticles(particles, particles.Length); }
        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].remainingLifetime > 0f) m_Particles.Add(particles[i]);
        }

        private void Spawn(int count)
        {
            float t = m_Duration > 0f ? Mathf.Clamp01((m_Time - m_Delay) / m_Duration) : 0f;
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
            {
                float life = m_StartLifetime.Evaluate(t, Rand());
                if (life <= 0f) continue;
                var dir = m_SimulationSpace == ParticleSystemSimulationSpace.World && (object)gameObject != null ? transform.forward : Vector3.forward;
                m_Particles.Add(new Particle
                {
                    position = m_SimulationSpace == ParticleSystemSimulationSpace.World && (object)gameObject != null ? transform.position : Vector3.zero,
                    velocity = dir * m_StartSpeed.Evaluate(t, Rand()), remainingLifetime = life, startLifetime = life,
                    startSize = m_StartSize.Evaluate(t, Rand()), rotation = m_StartRotation.Evaluate(t, Rand()),
                    startColor = m_StartColor.Evaluate(t, Rand()), randomSeed = (uint)Rng.Next()
                });
            }
        }

        // Births over [from, to) seconds of the current cycle: the rate, and bursts (with their repeats) falling in it.
        private void EmitBetween(float from, float to)
        {
            if (!m_EmissionEnabled) return;
            m_EmitAccum += Mathf.Max(0f, m_RateOverTime.Evaluate(m_Duration > 0f ? from / m_Duration : 0f, Rand())) * (to - from);
            int n = (int)m_EmitAccum;
            m_EmitAccum -= n;
            Spawn(n);
            while (m_BurstCycles.Count < m_Bursts.Count) m_BurstCycles.Add(0);
            for (int i = 0; i < m_Bursts.Count; i++)
            {
                var b = m_Bursts[i];
                for (int k = m_BurstCycles[i]; b.cycleCount <= 0 || k < b.cycleCount; k++)
                {
                    float at = b.time + k * Mathf.Max(b.repeatInterval, 0.0001f);
                    if (at >= to || at >= m_Duration) break;
                    m_BurstCycles[i] = k + 1;
                    if (Rand() <= b.probability) Spawn(Mathf.RoundToInt(b.count.Evaluate(0f, Rand())));
                }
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
            while (dt > 0f && m_Emitting)
            {
                if (m_Time < m_Delay)
                {
                    if (m_Delay - m_Time > dt) { m_Time += dt; break; }
                    dt -= m_Delay - m_Time;
                    m_Time = m_Delay;
                }
                float from = m_Time - m_Delay, left = m_Duration - from;
                bool end = left <= dt;
                float span = end ? Mathf.Max(left, 0f) : dt;
                EmitBetween(from, from + span);
                dt = end ? dt - span : 0f;
                m_Time += span;
                if (end)
                {
                    if (!m_Looping || m_Duration <= 0f) m_Emitting = false;
                    else { m_Time = m_Delay = 0f; m_BurstCycles.Clear(); }
                }
            }
            if (!m_Emitting && m_Particles.Count == 0) Finish();
        }

        private void Advance(float dt)
        {
            while (dt > 1e-6f && m_Playing && !m_Paused) { float s = Mathf.Min(dt, 0.05f); Step(s); dt -= s; }
        }

        // The last particle died after emission ended: the system stops and does its stop action.
        private void Finish()
        {
            m_Playing = m_Emitting = m_Paused = false;
            m_Time = 0f;
            if ((object)gameObject == null) return;
            switch (m_StopAction)
            {
                case ParticleSystemStopAction.Disable: gameObject.SetActive(false); break;
                case ParticleSystemStopAction.Destroy: Destroy(gameObject); break;
                case ParticleSystemStopAction.Callback: foreach (var m in GetComponents<MonoBehaviour>()) Engine.SendMessage(m, "OnParticleSystemStopped"); break;
            }
        }

        private void Update() { Advance((m_UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * m_SimulationSpeed); }
        private void OnEnable() { if (m_PlayOnAwake) Play(false); }
        private void OnDisable() { m_Particles.Clear(); m_Playing = m_Emitting = m_Paused = false; m_Time = 0f; }
    }
}
