// Stand-in for the Unity engine (UnityEngine): Screen, the size of a portrait phone screen (settable by the Player and tests).
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        static Rect? _safeArea;

        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 320f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

        /// <summary>The whole screen unless set.</summary>
        public static Rect safeArea { get => _safeArea ?? new Rect(0f, 0f, width, height); set => _safeArea = value; }
    }
}
