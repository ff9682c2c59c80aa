// Stand-in for the Unity engine: the GUI Event, EventType, EventModifiers and GUIUtility.
using System;

namespace UnityEngine
{
    public sealed class Event
    {
        private static Event s_Current = new Event();

        public Event() { }

        public Event(Event other)
        {
            type = other.type;
            mousePosition = other.mousePosition;
            delta = other.delta;
            button = other.button;
            modifiers = other.modifiers;
            clickCount = other.clickCount;
            character = other.character;
            keyCode = other.keyCode;
            commandName = other.commandName;
        }

        /// <summary>The event being handled; outside a GUI pass, a Layout event.</summary>
        public static Event current { get { return s_Current; } set { s_Current = value ?? new Event(); } }

        public EventType type { get; set; } = EventType.Layout;
        /// <summary>
        /// Unlike Unity, where rawType keeps the original type after Use(), this stub returns type,
        /// so a used event reports Used here too.
        /// </summary>
        public EventType rawType { get { return type; } }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public EventModifiers modifiers { get; set; }
        public int clickCount { get; set; }
        public char character { get; set; }
        public KeyCode keyCode { get; set; }
        public string commandName { get; set; } = string.Empty;
        public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } }
        public bool control { get { return (modifiers & EventModifiers.Control) != 0; } }
        public bool alt { get { return (modifiers & EventModifiers.Alt) != 0; } }
        public bool command { get { return (modifiers & EventModifiers.Command) != 0; } }
        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
        public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; } }
        public bool isScrollWheel { get { return type == EventType.ScrollWheel; } }

        public void Use() { type = EventType.Used; }

        /// <summary>
        /// This stub only matches the whole string to a KeyCode name, ignoring case, and reads none
        /// of the modifier prefixes (such as ^, # or &amp;) that Unity accepts.
        /// </summary>
        public static Event KeyboardEvent(string key)
        {
            KeyCode code;
            Event e = new Event { type = EventType.KeyDown };
            if (Enum.TryParse(key, true, out code))
            {
                e.keyCode = code;
            }
            return e;
        }
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        DragUpdated = 9,
        DragPerform = 10,
        Ignore = 11,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14,
        DragExited = 15,
        ContextClick = 16,
        MouseEnterWindow = 20,
        MouseLeaveWindow = 21
    }

    [Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8,
        Numeric = 16,
        CapsLock = 32,
        FunctionKey = 64
    }

    public class GUIUtility
    {
        private static int s_NextControlId = 1;

        public static int hotControl { get; set; }

        public static int keyboardControl { get; set; }

        public static string systemCopyBuffer { get; set; } = string.Empty;

        /// <summary>
        /// Unity gives a control the same ID in every pass when controls are drawn in the same
        /// order; this stub ignores the hint and focus and counts up forever, so IDs change from
        /// pass to pass.
        /// </summary>
        public static int GetControlID(FocusType focus) { return s_NextControlId++; }

        public static int GetControlID(int hint, FocusType focus) { return s_NextControlId++; }

        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) { return guiPoint; }

        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) { return screenPoint; }

        /// <summary>
        /// Unity throws ExitGUIException here to end the pass; this stub returns, so the caller's
        /// code after it still runs.
        /// </summary>
        public static void ExitGUI() { }
    }

    public enum FocusType
    {
        Native = 0,
        Keyboard = 1,
        Passive = 2
    }
}
