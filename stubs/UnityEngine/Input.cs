// Plain stand-in for the Unity engine (not the engine itself): Input, whose state the host sets (keyboard, mouse, axes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Vector3 mouse;

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool anyKey { get { return held.Count > 0; } }
        public static bool anyKeyDown { get { return down.Count > 0; } }

        /// <summary>An axis as the host holds it (Horizontal, Vertical, Mouse X, Mouse Y, Mouse ScrollWheel);
        /// Horizontal and Vertical also follow the arrow and W/A/S/D keys.</summary>
        public static float GetAxis(string axisName)
        {
            // An axis name the host never set reads as 0 here, with no error, unlike Unity, which
            // throws an ArgumentException for an axis that is not set up in the Input Manager.
            float v = axes.TryGetValue(axisName, out float a) ? a : 0f;
            if (axisName == "Horizontal")
            {
                // Held keys add a full step at once, so holding D gives 1 from the first frame,
                // while Unity's GetAxis eases keyboard axes in and out by the axis's sensitivity
                // and gravity.
                if (held.Contains(KeyCode.D) || held.Contains(KeyCode.RightArrow)) v += 1;
                if (held.Contains(KeyCode.A) || held.Contains(KeyCode.LeftArrow)) v -= 1;
            }
            else if (axisName == "Vertical")
            {
                if (held.Contains(KeyCode.W) || held.Contains(KeyCode.UpArrow)) v += 1;
                if (held.Contains(KeyCode.S) || held.Contains(KeyCode.DownArrow)) v -= 1;
            }
            else return v; // mouse movement is not clamped
            return Mathf.Clamp(v, -1f, 1f);
        }

        /// <summary>
        /// Gives the same value as GetAxis in this stub, whereas Unity's GetAxisRaw returns the
        /// value without the smoothing that GetAxis applies.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        public static Vector3 mousePosition { get { return mouse; } }
    }
}

namespace UnityEngine.Hosting
{
    /// <summary>The device's part: the host presses and releases keys, holds axes and moves the pointer.</summary>
    public static class InputHost
    {
        static readonly HashSet<KeyCode> releaseAfterFrame = new HashSet<KeyCode>();

        public static void KeyDown(KeyCode k)
        {
            if (Input.held.Add(k)) Input.down.Add(k);
        }

        public static void KeyUp(KeyCode k)
        {
            if (Input.held.Remove(k)) Input.up.Add(k);
        }

        /// <summary>Pressed for one frame: down in the next frame, released after it.</summary>
        public static void Tap(KeyCode k)
        {
            KeyDown(k);
            releaseAfterFrame.Add(k);
        }

        public static void SetAxis(string name, float v) { Input.axes[name] = v; }

        public static void SetMouse(float x, float y) { Input.mouse = new Vector3(x, y, 0); }

        internal static void EndFrame()
        {
            Input.down.Clear();
            Input.up.Clear();
            foreach (KeyCode k in releaseAfterFrame) KeyUp(k);
            releaseAfterFrame.Clear();
        }

        internal static void Clear()
        {
            Input.held.Clear();
            Input.down.Clear();
            Input.up.Clear();
            Input.axes.Clear();
            releaseAfterFrame.Clear();
            Input.mouse = Vector3.zero;
        }
    }
}
