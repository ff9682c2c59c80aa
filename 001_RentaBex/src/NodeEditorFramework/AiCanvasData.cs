using System.Collections.Generic;

namespace NodeEditorFramework
{
    /// <summary>
    /// The decision graphs of one AI level; the agent picks one of them at random.
    /// </summary>
    [System.Serializable]
    public class AiCanvasData
    {
        public List<AICanvas> AiCanvas = new List<AICanvas>();
    }
}
