// Stand-in for UnityEngine's Input, KeyCode, Event and EventType (engine API); key states come from UnityEngine.StandIn.Keys.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Unity's key codes with Unity's numeric values.</summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311,
        RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
        JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
        JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
        Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5, Joystick1Button6,
        Joystick1Button7, Joystick1Button8, Joystick1Button9, Joystick1Button10, Joystick1Button11, Joystick1Button12, Joystick1Button13,
        Joystick1Button14, Joystick1Button15, Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19
    }

    /// <summary>
    /// Key, mouse and axis state as of the current frame. Changes made through UnityEngine.StandIn.Keys between frames
    /// show at the next StandInBeginFrame: a key pressed since then is "down" for that one frame, a released one "up".
    /// </summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
        internal static string pendingString = "";
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static HashSet<KeyCode> _frameHeld = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();

        /// <summary>Called by the player loop at the start of each frame.</summary>
        internal static void StandInBeginFrame()
        {
            _frameHeld = new HashSet<KeyCode>(held);
            _down = pendingDown; _up = pendingUp;
            pendingDown = new HashSet<KeyCode>(); pendingUp = new HashSet<KeyCode>();
            inputString = pendingString; pendingString = "";
        }

        public static bool GetKey(KeyCode key) => _frameHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetMouseButtonDown(int button) => _down.Contains(KeyCode.Mouse0 + button);
        public static bool anyKeyDown => _down.Count > 0;
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static Vector3 mousePosition { get; internal set; }
        public static string inputString { get; private set; } = "";
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5 }

    /// <summary>A GUI event as a plain holder (the game builds key events for input fields).</summary>
    public class Event
    {
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>Sets what the Input stand-in reports; whoever plays the engine's part (host, tests) calls these between frames.</summary>
    public static class Keys
    {
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed ? Input.held.Add(key) : Input.held.Remove(key)) (pressed ? Input.pendingDown : Input.pendingUp).Add(key);
        }

        public static void Press(KeyCode key) => SetKey(key, true);
        public static void Release(KeyCode key) => SetKey(key, false);
    }
}
