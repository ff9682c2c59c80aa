// Stand-in for the node-graph editor framework: the editor's entry points (setup, update, drawing a canvas).
using UnityEngine;

namespace NodeEditorFramework
{
    public static class NodeEditor
    {
        public static NodeCanvas curNodeCanvas;
        public static NodeEditorState curEditorState;
        public static bool InitiationError;
        private static bool s_Initiated;

        public static void checkInit(bool GUIFunction)
        {
            if (!s_Initiated)
            {
                ReInit(GUIFunction);
            }
        }

        public static void ReInit(bool GUIFunction)
        {
            NodeTypes.FetchNodeTypes();
            NodeEditorGUI.Init();
            InitiationError = false;
            s_Initiated = true;
        }

        public static void Update()
        {
        }

        /// <summary>
        /// Makes the canvas current and runs the GUI of each of its nodes.
        /// </summary>
        public static void DrawCanvas(NodeCanvas nodeCanvas, NodeEditorState editorState)
        {
            curNodeCanvas = nodeCanvas;
            curEditorState = editorState;
            if (nodeCanvas == null)
            {
                return;
            }
            for (int i = 0; i < nodeCanvas.nodes.Count; i++)
            {
                if (nodeCanvas.nodes[i] != null)
                {
                    nodeCanvas.nodes[i].NodeGUI();
                }
            }
        }

        /// <summary>
        /// Recalculates the canvas' computed values; the stand-in's nodes have none.
        /// </summary>
        public static void RecalculateAll(NodeCanvas nodeCanvas)
        {
        }
    }
}
