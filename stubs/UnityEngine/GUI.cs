// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout); nothing is drawn, controls return their current value and GUILayout keeps its texts in GUIPass.
namespace UnityEngine
{
    public class GUI
    {
        private static GUISkin s_Skin;

        public static GUISkin skin
        {
            get { return s_Skin ?? (s_Skin = ScriptableObject.CreateInstance<GUISkin>()); }
            set { s_Skin = value; }
        }

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static string tooltip { get; set; } = string.Empty;

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
        /// <summary>
        /// The rect-based GUI controls draw nothing and never react to input. Button always returns
        /// false, and Toggle, the text fields, sliders, Toolbar, SelectionGrid and BeginScrollView
        /// hand back the value they were given, where Unity returns true on a click and returns the
        /// edited value. Only the GUILayout controls go through GUIPass.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return false; }
        public static bool Button(Rect position, Texture image) { return false; }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static bool Toggle(Rect position, bool value, GUIContent content) { return value; }
        public static string TextField(Rect position, string text) { return text; }
        public static string TextField(Rect position, string text, GUIStyle style) { return text; }
        public static string TextArea(Rect position, string text) { return text; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return value; }
        public static int Toolbar(Rect position, int selected, string[] texts) { return selected; }
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return selected; }
        public static void BeginGroup(Rect position) { }
        public static void BeginGroup(Rect position, GUIStyle style) { }
        public static void BeginGroup(Rect position, GUIContent content, GUIStyle style) { }
        public static void EndGroup() { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }
        /// <summary>
        /// Unity calls func to draw the window's contents; this stub never calls it, so nothing
        /// inside the window runs, and the rectangle comes back unchanged.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return clientRect; }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) { return clientRect; }
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
        public static void FocusControl(string name) { }
        public static void SetNextControlName(string name) { }
        /// <summary>
        /// This always returns an empty string, and FocusControl and SetNextControlName record
        /// nothing, so no control ever counts as focused, unlike Unity.
        /// </summary>
        public static string GetNameOfFocusedControl() { return string.Empty; }

        public delegate void WindowFunction(int id);
    }

    public sealed class GUILayoutOption
    {
        internal readonly string m_Kind;
        internal readonly object m_Value;

        internal GUILayoutOption(string kind, object value)
        {
            m_Kind = kind;
            m_Value = value;
        }
    }

    public class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }
        public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption("MaxHeight", maxHeight); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("ExpandHeight", expand); }

        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void BeginArea(Rect screenRect, string text) { }
        public static void BeginArea(Rect screenRect, GUIContent content, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) { }
        /// <summary>
        /// Unlike Unity, this also ends the row that a GUIPass press can reach, so a press whose
        /// text was seen in this horizontal group and that found no button before this call is
        /// dropped.
        /// </summary>
        public static void EndHorizontal() { GUIPass.EndRow(); }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }

        public static void Label(string text, params GUILayoutOption[] options) { GUIPass.Draw(text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUIPass.Draw(text); }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { GUIPass.Draw(content.text); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUIPass.Draw(content.text); }
        /// <summary>
        /// Image-only labels and boxes add nothing to GUIPass, and image buttons below always
        /// return false, so a press can't reach them.
        /// </summary>
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { GUIPass.Draw(text); }
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { GUIPass.Draw(text); }
        public static void Box(GUIContent content, params GUILayoutOption[] options) { GUIPass.Draw(content.text); }
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { GUIPass.Draw(content.text); }
        public static void Box(Texture image, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUIPass.Button(text); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUIPass.Button(text); }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUIPass.Button(content.text); }
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUIPass.Button(content.text); }
        public static bool Button(Texture image, params GUILayoutOption[] options) { return false; }
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return false; }
        public static bool RepeatButton(string text, params GUILayoutOption[] options) { return false; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUIPass.Field(value); }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return GUIPass.Field(value); }
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return GUIPass.Field(value); }
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUIPass.Field(value); }
        public static bool Toggle(bool value, Texture image, params GUILayoutOption[] options) { return GUIPass.Field(value); }
        public static string TextField(string text, params GUILayoutOption[] options) { return GUIPass.Field(text); }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUIPass.Field(text); }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return GUIPass.Field(text); }
        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) { return GUIPass.Field(text); }
        /// <summary>
        /// TextArea, PasswordField, VerticalSlider, RepeatButton, Toolbar and SelectionGrid bypass
        /// GUIPass. They record no text, never take a pressed value, and return their input or
        /// false, unlike Unity.
        /// </summary>
        public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
        public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return password; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return GUIPass.Field(value); }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options) { return GUIPass.Field(value); }
        public static float VerticalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return selected; }
        public static int Toolbar(int selected, GUIContent[] contents, params GUILayoutOption[] options) { return selected; }
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return selected; }
        public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, params GUILayoutOption[] options) { return selected; }
        /// <summary>
        /// As with GUI.Window, func is never called, so the layout window's contents don't run in
        /// this stub.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { return screenRect; }
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }
}
