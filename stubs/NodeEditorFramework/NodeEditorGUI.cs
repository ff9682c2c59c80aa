// Stand-in for the node-graph editor framework: the editor's GUI styles and the start and end of its GUI pass.
using UnityEngine;

namespace NodeEditorFramework
{
    public static class NodeEditorGUI
    {
        public static GUISkin nodeSkin;
        public static GUIStyle nodeLabelBold;
        public static int knobSize = 16;

        public static void Init()
        {
            if (nodeSkin == null)
            {
                nodeSkin = ScriptableObject.CreateInstance<GUISkin>();
            }
            if (nodeLabelBold == null)
            {
                nodeLabelBold = new GUIStyle();
            }
        }

        public static void StartNodeGUI()
        {
            Init();
        }

        public static void EndNodeGUI()
        {
        }
    }
}
