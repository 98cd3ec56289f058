// Stand-in for Unity's UnityEngine.Input, Event, EventType, EventModifiers and KeyCode (engine host; not rebuilt):
// key and mouse button state that UnityStandIn.InputHost sets for the next frame, GUI events for OnGUI and PopEvent.
using System;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Only GetKey, GetKeyDown, GetKeyUp and GetMouseButtonDown exist in this stub, and each reads
    /// the sets that InputHost fills. Unity's Input also has GetMouseButton, GetMouseButtonUp,
    /// mousePosition, GetAxis and the string-named GetKey overloads, which are absent here.
    /// </summary>
    public class Input
    {
        public static bool GetKey(KeyCode key)
        {
            return InputHost.Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return InputHost.Down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return InputHost.Up.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }
    }

    /// <summary>
    /// Only some of Unity's EventType values are defined, at Unity's numbers. ScrollWheel, Repaint
    /// and Layout, which Unity numbers 6, 7 and 8, are absent, so no event here can carry them.
    /// </summary>
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14,
        ContextClick = 16
    }

    [Flags]
    public enum EventModifiers
    {
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8,
        CapsLock = 32
    }

    public sealed class Event
    {
        public Event()
        {
        }

        public Event(Event other)
        {
            CopyFrom(other);
        }

        public static Event current { get; set; }

        private EventType m_Type;
        private EventType m_RawType;

        public EventType type
        {
            get { return m_Type; }
            set
            {
                m_Type = value;
                if (value != EventType.Used)
                {
                    m_RawType = value;
                }
            }
        }

        public EventType rawType
        {
            get { return m_RawType; }
        }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public string commandName { get; set; } = string.Empty;
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }

        public bool isKey
        {
            get { return type == EventType.KeyDown || type == EventType.KeyUp; }
        }

        public bool isMouse
        {
            get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag || type == EventType.ContextClick; }
        }

        internal void CopyFrom(Event other)
        {
            m_Type = other.m_Type;
            m_RawType = other.m_RawType;
            keyCode = other.keyCode;
            character = other.character;
            modifiers = other.modifiers;
            commandName = other.commandName;
            mousePosition = other.mousePosition;
            delta = other.delta;
            button = other.button;
            clickCount = other.clickCount;
        }

        public static bool PopEvent(Event outEvent)
        {
            Event next = InputHost.PopEvent();
            if (next == null)
            {
                return false;
            }
            outEvent.CopyFrom(next);
            return true;
        }

        // Key description as in Unity: modifier prefixes & (Alt), ^ (Control), % (Command), # (Shift), then a key name.
        public static Event KeyboardEvent(string key)
        {
            var e = new Event { type = EventType.KeyDown };
            int i = 0;
            for (; i < key.Length; i++)
            {
                switch (key[i])
                {
                    case '&':
                        e.modifiers |= EventModifiers.Alt;
                        continue;
                    case '^':
                        e.modifiers |= EventModifiers.Control;
                        continue;
                    case '%':
                        e.modifiers |= EventModifiers.Command;
                        continue;
                    case '#':
                        e.modifiers |= EventModifiers.Shift;
                        continue;
                }
                break;
            }
            string name = key.Substring(i);
            if (name.Length == 1)
            {
                char c = char.ToLowerInvariant(name[0]);
                e.character = c;
                if (c >= 'a' && c <= 'z' || c >= '0' && c <= '9' || c == ' ')
                {
                    e.keyCode = c >= '0' && c <= '9' ? KeyCode.Alpha0 + (c - '0') : (KeyCode)c;
                }
            }
            else
            {
                switch (name.ToLowerInvariant())
                {
                    case "up":
                        e.keyCode = KeyCode.UpArrow;
                        break;
                    case "down":
                        e.keyCode = KeyCode.DownArrow;
                        break;
                    case "left":
                        e.keyCode = KeyCode.LeftArrow;
                        break;
                    case "right":
                        e.keyCode = KeyCode.RightArrow;
                        break;
                    case "enter":
                        e.keyCode = KeyCode.KeypadEnter;
                        break;
                    case "pgup":
                        e.keyCode = KeyCode.PageUp;
                        break;
                    case "pgdown":
                        e.keyCode = KeyCode.PageDown;
                        break;
                    default:
                        if (Enum.TryParse(name, true, out KeyCode code))
                        {
                            e.keyCode = code;
                        }
                        break;
                }
            }
            return e;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Event other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (type != other.type || (modifiers & ~EventModifiers.CapsLock) != (other.modifiers & ~EventModifiers.CapsLock))
            {
                return false;
            }
            if (isKey)
            {
                return keyCode == other.keyCode;
            }
            if (isMouse)
            {
                return mousePosition == other.mousePosition;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = (int)type ^ ((int)(modifiers & ~EventModifiers.CapsLock) << 8);
            return isKey ? hash ^ ((int)keyCode << 16) : hash;
        }

        public override string ToString()
        {
            return isKey ? "Event:" + type + " Character:" + (int)character + " Modifiers:" + modifiers + " KeyCode:" + keyCode : "Event:" + type;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        RightApple = 309,
        LeftCommand = 310,
        LeftApple = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329
    }
}
