// Stand-in for the Unity engine (UnityEngine): AnimationCurve and Keyframe, evaluated as Unity does
// (cubic Hermite between keys, tangents scaled by the segment's duration; clamped outside the keys, the default wrap mode,
// which nothing here changes). Serialized field names follow Unity's JSON form of a curve: m_Curve [{time, value, inSlope, outSlope}].
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keyframe holds a time, a value and two tangents; AnimationCurve keeps its keys sorted by
    /// time, hands out copies of them, and Evaluate finds the two keys around a time and blends
    /// them.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        [SerializeField] float inSlope;
        [SerializeField] float outSlope;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; inSlope = inTangent; outSlope = outTangent; }

        public float inTangent { get => inSlope; set => inSlope = value; }
        public float outTangent { get => outSlope; set => outSlope = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        Keyframe[] curve => m_Curve ?? (m_Curve = new Keyframe[0]);

        public Keyframe[] keys
        {
            get => (Keyframe[])curve.Clone();
            set => m_Curve = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = curve;
            int n = k.Length;
            if (n == 0) return 0f;
            if (n == 1) return k[0].value;
            if (time < k[0].time) return k[0].value;
            if (time > k[n - 1].time) return k[n - 1].value;
            int i = 0;
            while (i < n - 2 && time > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return time < b.time ? a.value : b.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }
}
