// Stand-in for UnityEngine.Input: keys, mouse and touches as the console player sets them for the frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287,
        F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static readonly List<Touch> s_touches = new List<Touch>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static float GetAxis(string axisName)
        {
            float v;
            return s_axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        public static int touchCount { get { return s_touches.Count; } }

        public static Touch GetTouch(int index) { return s_touches[index]; }

        // ---- driven by the console player ----

        // Presses (true) or releases (false) a key or mouse button from the next frame on.
        internal static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && s_held.Add(key)) s_down.Add(key);
            if (!pressed && s_held.Remove(key)) s_up.Add(key);
        }

        internal static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }

        // Tests: every key released, nothing pending.
        internal static void Reset()
        {
            s_held.Clear();
            EndFrame();
        }

        // After a frame: Down and Up last one frame, axes such as the scroll wheel go back to rest.
        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
            s_axes.Clear();
        }
    }
}
