// Stand-in for the node-graph editor framework: its run-time edit fields, a label and a GUILayout text field each.
using System.Globalization;
using UnityEngine;

namespace NodeEditorFramework.Utilities
{
    public static class RTEditorGUI
    {
        public static float FloatField(float value)
        {
            return FloatField(string.Empty, value);
        }

        public static float FloatField(string label, float value)
        {
            GUILayout.Label(label);
            float lValue;
            string lText = GUILayout.TextField(value.ToString(CultureInfo.InvariantCulture));
            return float.TryParse(lText, NumberStyles.Float, CultureInfo.InvariantCulture, out lValue) ? lValue : value;
        }

        public static float FloatField(GUIContent label, float value)
        {
            return FloatField(label.text, value);
        }

        /// <summary>
        /// No slider is drawn and the label is ignored, unlike the framework; the value only comes
        /// back clamped, so 12 with 0 to 10 gives 10.
        /// </summary>
        public static int IntSlider(GUIContent label, int value, int minValue, int maxValue)
        {
            return value < minValue ? minValue : (value > maxValue ? maxValue : value);
        }

        public static float Slider(GUIContent label, float value, float minValue, float maxValue)
        {
            return value < minValue ? minValue : (value > maxValue ? maxValue : value);
        }
    }
}
