// Stand-in for the Unity engine (UnityEngine): Screen, the size of a portrait phone screen (settable by the Player and tests).
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }
}
