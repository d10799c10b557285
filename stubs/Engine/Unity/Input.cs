// Stand-in for the Unity engine: Input, fed for each frame by the host or a test through StandIn.InputFeed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) { return StandIn.InputFeed.held.Contains(key); }
        /// <summary>
        /// This stub has no Input Manager: Horizontal and Vertical are fixed to the WASD and arrow
        /// keys, and any other axis name reads the fed value or gives 0 when nothing was fed,
        /// unlike Unity, which throws an ArgumentException for an axis that is not set up.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return StandIn.InputFeed.down.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool anyKey { get { return StandIn.InputFeed.held.Count > 0; } }
        public static Vector3 mousePosition { get { return StandIn.InputFeed.mousePosition; } }
        public static float GetAxisRaw(string axis)
        {
            switch (axis)
            {
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
            }
            return StandIn.InputFeed.axes.TryGetValue(axis, out var v) ? v : 0f;
        }
        static float Pair(KeyCode p1, KeyCode p2, KeyCode n1, KeyCode n2)
        {
            float v = 0f;
            if (GetKey(p1) || GetKey(p2)) v += 1f;
            if (GetKey(n1) || GetKey(n2)) v -= 1f;
            return v;
        }
    }
}

namespace StandIn
{
    using UnityEngine;

    /// <summary>What the host or a test presses; applied at the start of the next frame.</summary>
    public static class InputFeed
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static string typed = "";
        internal static Vector3 mousePosition;
        static readonly List<Action> pending = new List<Action>();

        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); pending.Clear(); typed = ""; mousePosition = Vector3.zero; Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }

        /// <summary>The key goes down at the next frame and stays held until Release.</summary>
        public static void Press(KeyCode key) { pending.Add(() => { if (held.Add(key)) down.Add(key); }); }
        /// <summary>The key comes up at the next frame.</summary>
        public static void Release(KeyCode key) { pending.Add(() => { if (held.Remove(key)) up.Add(key); }); }
        /// <summary>An axis such as "Mouse X" has this value for the next frame only.</summary>
        public static void Axis(string name, float value) { pending.Add(() => axes[name] = value); }
        public static void MoveMouse(Vector3 position) { pending.Add(() => mousePosition = position); }

        /// <summary>Presses the key for one frame: runs that frame and releases it.</summary>
        public static void Tap(KeyCode key) { Press(key); EngineLoop.Frame(); Release(key); }
        /// <summary>Holds the key for n frames, then releases it.</summary>
        public static void Hold(KeyCode key, int frames) { Press(key); EngineLoop.Frames(Math.Max(1, frames)); Release(key); }

        internal static void BeginFrame()
        {
            var now = pending.ToArray();
            pending.Clear();
            foreach (var a in now) a();
        }
        internal static void EndFrame() { down.Clear(); up.Clear(); axes.Clear(); typed = ""; }

        public static KeyCode ParseKey(string name)
        {
            if (Enum.TryParse(name, true, out KeyCode k)) return k;
            switch (name.ToLowerInvariant())
            {
                case "space": return KeyCode.Space;
                case "escape": return KeyCode.Escape;
                case "return": case "enter": return KeyCode.Return;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "tab": return KeyCode.Tab;
            }
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
