// Stand-in for the Unity engine (UnityEngine): Time. Time is simulated: the Engine frame loop advances it by
// Engine.frameTime (times timeScale for the scaled clock) after each frame; realtimeSinceStartup is the unscaled clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static double _time, _unscaledTime;
        internal static int _frameCount;

        public static float time { get { return (float)_time; } }
        public static float deltaTime { get { return Engine.frameTime * timeScale; } }
        public static float unscaledDeltaTime { get { return Engine.frameTime; } }
        public static float realtimeSinceStartup { get { return (float)_unscaledTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get { return _frameCount; } }
    }
}
