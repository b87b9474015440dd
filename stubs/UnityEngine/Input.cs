// Stand-in for the Unity engine (UnityEngine): Input with no touch screen and no device. Mouse buttons, keys and axes read
// the public state below, which only a test (or the Player) sets; "Down"/"Up" stay set until the caller clears them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, RightControl = 305, LeftControl = 306 }

    public enum TouchPhase { Began = 0, Moved = 1, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        /// <summary>Index = mouse button (0 left, 1 right, 2 middle).</summary>
        public static readonly bool[] mouseButtonsHeld = new bool[3], mouseButtonsDown = new bool[3], mouseButtonsUp = new bool[3];
        public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        /// <summary>Axis values by name (e.g. "Mouse ScrollWheel"); an axis not set reads 0.</summary>
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetMouseButton(int button) => Read(mouseButtonsHeld, button);
        public static bool GetMouseButtonDown(int button) => Read(mouseButtonsDown, button);
        public static bool GetMouseButtonUp(int button) => Read(mouseButtonsUp, button);
        static bool Read(bool[] state, int button) => button >= 0 && button < state.Length && state[button];

        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        public static float GetAxisRaw(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }

        public static Touch[] touches => new Touch[0];
        public static int touchCount => 0;
    }
}
