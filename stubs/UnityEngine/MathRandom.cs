// Stand-in for the Unity engine (UnityEngine): Random, a seedable generator over System.Random (InitState for repeatable runs).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random _rng = new System.Random();

        public static void InitState(int seed) { _rng = new System.Random(seed); }

        /// <summary>0..1, both ends included.</summary>
        public static float value => _rng.Next(0x1000001) / (float)0x1000000;

        /// <summary>Both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>max excluded; min when min == max; (max, min] when max &lt; min.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + _rng.NextInt64((long)maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return (int)(minInclusive - _rng.NextInt64((long)minInclusive - maxExclusive));
            return minInclusive;
        }
    }
}
