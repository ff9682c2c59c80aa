// Stand-in for the Unity engine: what the immediate-mode GUI drew in its last OnGUI pass, and the presses the host asks for.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// The texts of the GUILayout controls drawn in the last pass, in order. Press makes the first button
    /// drawn at or after the control showing a text, in its row, return true in the next pass; the fields
    /// drawn in between return the given values instead of their own.
    /// </summary>
    public static class GUIPass
    {
        private static List<string> s_Last = new List<string>();
        private static List<string> s_Drawing = new List<string>();
        private static Queue<string> s_Values = new Queue<string>();
        private static string s_Target;
        private static bool s_Found;

        public static string[] Texts { get { return s_Last.ToArray(); } }

        /// <summary>True once the press asked for last has been done.</summary>
        public static bool Pressed { get; private set; }

        public static void Press(string aText, params string[] aValues)
        {
            s_Target = aText;
            s_Values = new Queue<string>(aValues);
            s_Found = false;
            Pressed = false;
        }

        internal static void Begin()
        {
            s_Drawing = new List<string>();
        }

        internal static void End()
        {
            s_Last = s_Drawing;
            s_Target = null;
            s_Found = false;
        }

        internal static void Draw(string aText)
        {
            if (!string.IsNullOrEmpty(aText))
            {
                s_Drawing.Add(aText);
            }
            s_Found |= s_Target != null && aText == s_Target;
        }

        /// <summary>A press reaches only the buttons of the row (horizontal group) where its text is.</summary>
        internal static void EndRow()
        {
            if (s_Found)
            {
                s_Target = null;
                s_Found = false;
            }
        }

        internal static bool Button(string aText)
        {
            Draw(aText);
            if (!s_Found)
            {
                return false;
            }
            s_Target = null;
            s_Found = false;
            Pressed = true;
            return true;
        }

        internal static T Field<T>(T aValue)
        {
            if (s_Found && s_Values.Count > 0)
            {
                aValue = (T)System.Convert.ChangeType(s_Values.Dequeue().Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
            Draw(System.Convert.ToString(aValue, CultureInfo.InvariantCulture));
            return aValue;
        }
    }
}
