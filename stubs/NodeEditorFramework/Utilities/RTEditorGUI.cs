// Stand-in for the node-graph editor framework: its run-time edit fields; nothing is drawn and each field keeps its value.
using UnityEngine;

namespace NodeEditorFramework.Utilities
{
    public static class RTEditorGUI
    {
        public static float FloatField(float value)
        {
            return value;
        }

        public static float FloatField(string label, float value)
        {
            return value;
        }

        public static float FloatField(GUIContent label, float value)
        {
            return value;
        }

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
