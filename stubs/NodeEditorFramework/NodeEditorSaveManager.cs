// Stand-in for the node-graph editor framework: canvases saved in the scene, kept in memory.
using System.Collections.Generic;
using System.Linq;

namespace NodeEditorFramework
{
    public static class NodeEditorSaveManager
    {
        /// <summary>
        /// This dictionary is static, so saves last only until the domain reloads and are never
        /// written into the scene, unlike the framework's scene saves.
        /// </summary>
        private static readonly Dictionary<string, NodeCanvas> s_SceneSaves = new Dictionary<string, NodeCanvas>();

        public static string[] GetSceneSaves()
        {
            return s_SceneSaves.Keys.ToArray();
        }

        public static void SaveSceneNodeCanvas(string saveName, NodeCanvas nodeCanvas)
        {
            if (string.IsNullOrEmpty(saveName) || nodeCanvas == null)
            {
                return;
            }
            s_SceneSaves[saveName] = nodeCanvas;
        }

        public static NodeCanvas LoadSceneNodeCanvas(string saveName)
        {
            NodeCanvas lCanvas;
            if (saveName != null && s_SceneSaves.TryGetValue(saveName, out lCanvas))
            {
                return lCanvas;
            }
            return null;
        }
    }
}
