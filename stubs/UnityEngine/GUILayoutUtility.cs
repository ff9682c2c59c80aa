// Stand-in for the Unity engine: GUILayoutUtility (no layout is done, rectangles are empty).
namespace UnityEngine
{
    public class GUILayoutUtility
    {
        /// <summary>
        /// This always returns a 1x1 rectangle at the origin, not the last control's rectangle as
        /// Unity does.
        /// </summary>
        public static Rect GetLastRect() { return new Rect(0f, 0f, 1f, 1f); }

        public static Rect GetRect(float width, float height) { return new Rect(0f, 0f, width, height); }

        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) { return new Rect(0f, 0f, width, height); }

        public static Rect GetRect(GUIContent content, GUIStyle style) { Vector2 size = style.CalcSize(content); return new Rect(0f, 0f, size.x, size.y); }

        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GetRect(content, style); }
    }
}
