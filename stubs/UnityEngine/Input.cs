// Stand-in for Unity's UnityEngine: Input (keys, mouse, the default axes), set by whoever plays the host.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only a subset of Unity's KeyCode members is present. The ones shown keep Unity's numeric
    /// values.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304, LeftControl = 306,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Set = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Before = new HashSet<KeyCode>();

        /// <summary>Pointer position in screen pixels (host sets it).</summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }

        /// <summary>Host: holds or releases a key (mouse buttons are Mouse0/1/2) from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) s_Set.Add(key); else s_Set.Remove(key);
        }

        internal static void NextFrame()
        {
            s_Before = s_Held;
            s_Held = new HashSet<KeyCode>(s_Set);
        }
        internal static void Clear()
        {
            s_Set.Clear();
            s_Held.Clear();
            s_Before.Clear();
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Held.Contains(key) && !s_Before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Held.Contains(key) && s_Before.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>"Horizontal" from A/D and the arrows, "Vertical" from S/W and the arrows: -1, 0 or 1.</summary>
        public static float GetAxisRaw(string axis)
        {
            if (axis == "Horizontal") return Axis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
            if (axis == "Vertical") return Axis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
            // Unity throws ArgumentException for an axis that is not set up. This stub throws
            // UnityException, so a catch written for ArgumentException does not catch it here.
            throw new UnityException($"Input Axis {axis} is not setup.");
        }
        static float Axis(KeyCode neg1, KeyCode neg2, KeyCode pos1, KeyCode pos2) =>
            (GetKey(pos1) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg1) || GetKey(neg2) ? 1f : 0f);
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
