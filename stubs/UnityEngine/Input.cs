// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode (Unity engine): input that the host injects through EngineLoop.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    /// <summary>
    /// Only a few of Unity's key codes exist here, each with Unity's value.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Escape = 27, A = 97, D = 100, S = 115, W = 119,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, End = 279, F5 = 286, F11 = 292
    }

    /// <summary>
    /// A touch carries only its phase here; Unity's also has position, finger ID and more.
    /// </summary>
    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // Buttons hold their state between frames; key presses and touches last for the one frame after they are injected.
        static bool[] buttons = new bool[3], previous = new bool[3];
        internal static bool[] pending = new bool[3];
        static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];
        internal static Touch[] pendingTouches = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => buttons[button] && !previous[button];
        public static bool GetMouseButtonUp(int button) => !buttons[button] && previous[button];
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static Touch[] touches => (Touch[])current.Clone();
        public static int touchCount => current.Length;

        internal static void Latch()
        {
            previous = buttons;
            buttons = (bool[])pending.Clone();
            keysDown = pendingKeys;
            pendingKeys = new HashSet<KeyCode>();
            current = pendingTouches;
            pendingTouches = new Touch[0];
        }

        internal static void Clear()
        {
            buttons = new bool[3]; previous = new bool[3]; pending = new bool[3];
            keysDown.Clear(); pendingKeys.Clear();
            current = pendingTouches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }
}
