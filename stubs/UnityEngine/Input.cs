// Stand-in for the Unity engine: Input (keys, pointer and touches are set by the host; per-frame states are cleared by EngineLoop).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static readonly List<Touch> s_Touches = new List<Touch>();
        private static string s_InputString = string.Empty;

        public static Vector3 mousePosition { get; private set; }

        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool multiTouchEnabled { get; set; } = true;

        /// <summary>
        /// Both this and mousePresent are always true here, where Unity reports what the running
        /// device supports.
        /// </summary>
        public static bool touchSupported { get { return true; } }

        public static bool mousePresent { get { return true; } }

        public static bool anyKey { get { return s_Held.Count > 0 || s_Down.Count > 0; } }

        public static bool anyKeyDown { get { return s_Down.Count > 0; } }

        public static string inputString { get { return s_InputString; } }

        public static Touch[] touches { get { return s_Touches.ToArray(); } }

        public static int touchCount { get { return s_Touches.Count; } }

        /// <summary>The object the pointer is over; the stand-in physics' raycasts hit it (set by the host).</summary>
        public static GameObject pointerTarget { get; set; }

        public static Touch GetTouch(int index) { return s_Touches[index]; }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key) || s_Down.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }

        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }

        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }

        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        /// <summary>
        /// An axis that was never set gives 0 here, where Unity throws an ArgumentException for an
        /// axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        public static bool GetButton(string buttonName) { return GetAxis(buttonName) != 0f; }

        /// <summary>
        /// True on every frame the axis is nonzero, where Unity's GetButtonDown is true only on the
        /// frame the button goes down.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return GetAxis(buttonName) != 0f; }

        /// <summary>
        /// Always false in this stub, where Unity is true on the frame the button is released.
        /// </summary>
        public static bool GetButtonUp(string buttonName) { return false; }

        /// <summary>A key press for one frame: GetKeyDown, GetKey and GetKeyUp are all true until the end of the frame.</summary>
        public static void PressKey(KeyCode key)
        {
            s_Down.Add(key);
            s_Up.Add(key);
        }

        /// <summary>Puts a key down: GetKeyDown this frame, GetKey until SetKeyUp.</summary>
        public static void SetKeyDown(KeyCode key)
        {
            s_Down.Add(key);
            s_Held.Add(key);
        }

        /// <summary>Releases a key: GetKeyUp this frame.</summary>
        public static void SetKeyUp(KeyCode key)
        {
            s_Held.Remove(key);
            s_Up.Add(key);
        }

        public static void SetMousePosition(Vector3 position) { mousePosition = position; }

        public static void SetMouseScrollDelta(Vector2 delta) { mouseScrollDelta = delta; }

        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

        public static void SetInputString(string text) { s_InputString = text ?? string.Empty; }

        /// <summary>Replaces the touches of this frame.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches.Clear();
            s_Touches.AddRange(touches);
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < s_Touches.Count; i++)
            {
                Touch t = s_Touches[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                s_Touches[i] = t;
            }
            mouseScrollDelta = Vector2.zero;
            s_InputString = string.Empty;
        }

        internal static void Reset()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Axes.Clear();
            s_Touches.Clear();
            s_InputString = string.Empty;
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
            pointerTarget = null;
        }

        /// <summary>
        /// An unknown key name maps to KeyCode.None, so the string overloads return false, where
        /// Unity throws an ArgumentException.
        /// </summary>
        private static KeyCode KeyFromName(string name)
        {
            KeyCode key;
            if (name.Length == 1 && char.IsLetterOrDigit(name[0]))
            {
                return char.IsDigit(name[0]) ? KeyCode.Alpha0 + (name[0] - '0') : KeyCode.A + (char.ToLowerInvariant(name[0]) - 'a');
            }
            return System.Enum.TryParse(name.Replace(" ", string.Empty), true, out key) ? key : KeyCode.None;
        }
    }
}
