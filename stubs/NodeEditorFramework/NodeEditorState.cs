// Stand-in for the node-graph editor framework: how a canvas is shown in the editor.
using System;
using UnityEngine;

namespace NodeEditorFramework
{
    [Serializable]
    public class NodeEditorState
    {
        public NodeCanvas canvas;
        public Rect canvasRect;
        public float zoom = 1f;
        public Vector2 panOffset;

        public NodeEditorState()
        {
        }

        public NodeEditorState(NodeCanvas aCanvas)
        {
            canvas = aCanvas;
        }
    }
}
