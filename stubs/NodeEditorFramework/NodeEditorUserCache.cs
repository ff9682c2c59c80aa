// Stand-in for the node-graph editor framework: the canvas and view an editor window is working on.
using System;

namespace NodeEditorFramework
{
    public class NodeEditorUserCache
    {
        public NodeCanvas nodeCanvas;
        public NodeEditorState editorState;

        public NodeEditorUserCache()
        {
        }

        public NodeEditorUserCache(NodeCanvas loadedCanvas)
        {
            SetCanvas(loadedCanvas);
        }

        public void SetCanvas(NodeCanvas canvas)
        {
            if (canvas == null)
            {
                NewNodeCanvas();
                return;
            }
            nodeCanvas = canvas;
            editorState = new NodeEditorState(canvas);
        }

        public void AssureCanvas()
        {
            if (nodeCanvas == null)
            {
                NewNodeCanvas();
            }
            if (editorState == null)
            {
                editorState = new NodeEditorState(nodeCanvas);
            }
        }

        public void NewNodeCanvas(Type canvasType = null)
        {
            nodeCanvas = NodeCanvas.CreateCanvas(canvasType);
            editorState = new NodeEditorState(nodeCanvas);
        }

        public void SaveSceneNodeCanvas(string saveName)
        {
            NodeEditorSaveManager.SaveSceneNodeCanvas(saveName, nodeCanvas);
        }

        public void LoadSceneNodeCanvas(string saveName)
        {
            NodeCanvas lCanvas = NodeEditorSaveManager.LoadSceneNodeCanvas(saveName);
            if (lCanvas != null)
            {
                SetCanvas(lCanvas);
            }
        }
    }
}
