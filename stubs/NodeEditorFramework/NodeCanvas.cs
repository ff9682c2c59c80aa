// Stand-in for the node-graph editor framework: a graph, the canvas that holds its nodes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NodeEditorFramework
{
    [Serializable]
    public class NodeCanvas : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();

        /// <summary>
        /// Called once on a new canvas, which is then the current canvas of the editor.
        /// </summary>
        public virtual void OnCanvasCreated()
        {
        }

        /// <summary>
        /// Draws the canvas' own settings in the editor's side panel.
        /// </summary>
        public virtual void ExtendCanvasSideGUI()
        {
        }

        public static T CreateCanvas<T>() where T : NodeCanvas
        {
            return (T)CreateCanvas(typeof(T));
        }

        /// <summary>
        /// Creates a canvas of canvasType (a plain NodeCanvas for null), makes it current and lets
        /// it set itself up.
        /// </summary>
        public static NodeCanvas CreateCanvas(Type canvasType)
        {
            if (canvasType == null)
            {
                canvasType = typeof(NodeCanvas);
            }
            NodeCanvas lCanvas = (NodeCanvas)CreateInstance(canvasType);
            lCanvas.name = canvasType.Name;
            NodeEditor.curNodeCanvas = lCanvas;
            lCanvas.OnCanvasCreated();
            return lCanvas;
        }
    }
}
