// Stand-in for UnityEngine input (Input, Touch, KeyCode, Gyroscope, TouchScreenKeyboard): no device, nothing is
// pressed or touched but a tap the Player (or a test) makes with Tap: the pointer moves there at once (where it then
// rests, mousePosition), the mouse button goes down in the frame after the next and up in the frame after that.
using System;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
    }

    public class Gyroscope
    {
        /// <summary>
        /// Every reading is a fixed value that enabled does not change, where Unity reads these
        /// from the device's sensor.
        /// </summary>
        public Vector3 rotationRate => Vector3.zero;
        public Vector3 rotationRateUnbiased => Vector3.zero;
        public Vector3 gravity => new Vector3(0, -1, 0);
        public Vector3 userAcceleration => Vector3.zero;
        public Quaternion attitude => Quaternion.identity;
        public bool enabled { get; set; }
        public float updateInterval { get; set; } = 0.1f;
    }

    public static class Input
    {
        private static readonly Gyroscope gyroscope = new Gyroscope();
        private static int tapFrame = -1;

        /// <summary>Stand-in only: a tap at a screen point: button 0 goes down in the frame after the next (a frame
        /// sees the pointer there first) and up in the frame after that.</summary>
        public static void Tap(Vector2 position)
        {
            mousePosition = position;
            tapFrame = Time.frameCount + 2;
        }

        public static Vector3 mousePosition { get; set; }
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static bool touchSupported => false;
        public static bool touchPressureSupported => false;
        /// <summary>
        /// anyKeyDown is false even in the frame a Tap presses button 0; Unity's is true in the
        /// first frame any key or mouse button goes down.
        /// </summary>
        public static bool anyKeyDown => false;
        public static Vector3 acceleration => Vector3.zero;
        public static Gyroscope gyro => gyroscope;

        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static bool GetMouseButton(int button) { return button == 0 && Time.frameCount == tapFrame; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && Time.frameCount == tapFrame; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && Time.frameCount == tapFrame + 1; }
        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKey(string name) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyDown(string name) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetKeyUp(string name) { return false; }
    }

    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10 }

    // No on-screen keyboard: Open gives one that holds its text and is never visible.
    public class TouchScreenKeyboard
    {
        public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }

        /// <summary>
        /// A pending Typed value wins over the given text and is cleared, so only the next keyboard
        /// opened receives it. Unity instead shows a keyboard the user types into.
        /// </summary>
        private TouchScreenKeyboard(string text) { this.text = Typed ?? text ?? ""; Typed = null; }

        /// <summary>Not part of Unity: what the Player's typed command enters on the next keyboard opened.</summary>
        public static string Typed { get; set; }

        public string text { get; set; }
        public bool active { get; set; }
        public bool done => true;
        public bool wasCanceled => false;
        public Status status => Status.Done;
        public static bool visible => false;
        public static bool isSupported => false;
        public static Rect area => new Rect(0, 0, 0, 0);

        public static TouchScreenKeyboard Open(string text) { return new TouchScreenKeyboard(text); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) { return new TouchScreenKeyboard(text); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection) { return new TouchScreenKeyboard(text); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline) { return new TouchScreenKeyboard(text); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure) { return new TouchScreenKeyboard(text); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }
}
