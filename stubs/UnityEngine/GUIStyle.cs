// Stand-in for the Unity engine: GUIStyle, GUIStyleState, RectOffset, GUIContent, GUISkin and the text layout enums.
using System;

namespace UnityEngine
{
    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Color textColor { get; set; } = Color.black;

        internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
    }

    [Serializable]
    public class RectOffset
    {
        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }

        public Rect Add(Rect rect) { return new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical); }

        public Rect Remove(Rect rect) { return new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical); }

        internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
    }

    [Serializable]
    public class GUIContent
    {
        public GUIContent() : this(string.Empty, null, string.Empty) { }
        public GUIContent(string text) : this(text, null, string.Empty) { }
        public GUIContent(Texture image) : this(string.Empty, image, string.Empty) { }
        public GUIContent(string text, Texture image) : this(text, image, string.Empty) { }
        public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }
        public GUIContent(Texture image, string tooltip) : this(string.Empty, image, tooltip) { }

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }

        public GUIContent(GUIContent src) : this(src.text, src.image, src.tooltip) { }

        public static GUIContent none { get { return new GUIContent(string.Empty); } }

        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }
    }

    [Serializable]
    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            onNormal = other.onNormal.Copy();
            onHover = other.onHover.Copy();
            onActive = other.onActive.Copy();
            onFocused = other.onFocused.Copy();
            border = other.border.Copy();
            margin = other.margin.Copy();
            padding = other.padding.Copy();
            overflow = other.overflow.Copy();
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
            imagePosition = other.imagePosition;
            contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth;
            stretchHeight = other.stretchHeight;
        }

        public static GUIStyle none { get { return new GUIStyle(); } }

        public string name { get; set; } = string.Empty;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
        public ImagePosition imagePosition { get; set; }
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; }
        public bool stretchHeight { get; set; }
        /// <summary>
        /// Unity takes the line height from the font. Here it is 1.2 times fontSize, or 1.2 times
        /// 12 when fontSize is 0 or less, so the default gives 14.4.
        /// </summary>
        public float lineHeight { get { return (fontSize > 0 ? fontSize : 12) * 1.2f; } }

        /// <summary>An estimate of the size of the content: 0.6 of the font size a character, plus the padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 12;
            int length = content == null || content.text == null ? 0 : content.text.Length;
            // The font is ignored. For example, "Hello" at the default size gives 5 * 12 * 0.6 =
            // 36 wide and 14.4 high, plus padding, and null content or null text gives width 0.
            return new Vector2(length * size * 0.6f + padding.horizontal, lineHeight + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            Vector2 size = CalcSize(content);
            float inner = Mathf.Max(1f, width - padding.horizontal);
            // Wrapping is a guess from the estimated width. For example, 36 text pixels in a
            // 20-pixel inner width gives ceil(1.8) = 2 lines. The width is never below 1, and
            // there is at least one line.
            int lines = wordWrap ? Mathf.Max(1, Mathf.CeilToInt((size.x - padding.horizontal) / inner)) : 1;
            return lines * lineHeight + padding.vertical;
        }

        public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
        public GUIStyle verticalSlider { get; set; } = new GUIStyle { name = "verticalslider" };
        public GUIStyle verticalSliderThumb { get; set; } = new GUIStyle { name = "verticalsliderthumb" };
        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle { name = "horizontalscrollbar" };
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
        public GUIStyle scrollView { get; set; } = new GUIStyle { name = "scrollview" };
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in new GUIStyle[] { box, label, textField, textArea, button, toggle, window, horizontalSlider, horizontalSliderThumb, verticalSlider, verticalSliderThumb, horizontalScrollbar, verticalScrollbar, scrollView })
            {
                if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
                {
                    return s;
                }
            }
            foreach (GUIStyle s in customStyles)
            {
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Unity logs an error for an unknown style name; this stub silently returns a new empty
        /// style, and so does a string converted to GUIStyle.
        /// </summary>
        public GUIStyle GetStyle(string styleName) { return FindStyle(styleName) ?? GUIStyle.none; }
    }

    public sealed class Font : Object
    {
        public Font() { }

        public Font(string name) { this.name = name; }

        public int fontSize { get; set; } = 12;

        /// <summary>
        /// Always true here, whatever the font; in Unity this depends on how the font was imported.
        /// </summary>
        public bool dynamic { get { return true; } }
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum TextClipping
    {
        Overflow = 0,
        Clip = 1
    }

    public enum ImagePosition
    {
        ImageLeft = 0,
        ImageAbove = 1,
        ImageOnly = 2,
        TextOnly = 3
    }
}
