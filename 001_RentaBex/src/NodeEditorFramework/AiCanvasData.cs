using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace NodeEditorFramework
{
    /// <summary>
    /// The decision graphs of one AI level; the agent picks one of them at random.
    /// </summary>
    [System.Serializable]
    public class AiCanvasData
    {
        public List<AICanvas> AiCanvas = new List<AICanvas>();

        /// <summary>
        /// Fills an empty list with one entry per AI level, in EAILevel order, each holding the graph
        /// of Resources/AI&lt;Level&gt;.json.
        /// </summary>
        public static void FillByLevel(List<AiCanvasData> aCanvasByLevel)
        {
            if (aCanvasByLevel.Count > 0)
            {
                return;
            }
            for (EAILevel lLevel = EAILevel.Easy; lLevel < EAILevel.Count; lLevel++)
            {
                TextAsset lFile = Resources.Load<TextAsset>("AI" + lLevel);
                if (lFile == null)
                {
                    throw new FileNotFoundException("No AI graph for level " + lLevel);
                }
                AiCanvasData lData = new AiCanvasData();
                lData.AiCanvas.Add(LoadCanvas(lFile.text, lLevel.ToString()));
                aCanvasByLevel.Add(lData);
            }
        }

        /// <summary>
        /// Builds a graph from {"Nodes": [...]}: each node has a Name, a Type (its class name), the
        /// values of its serialized fields, and Next, the names of the nodes its outputs lead to in
        /// output order (null leaves an output unconnected).
        /// </summary>
        public static AICanvas LoadCanvas(string aJson, string aName)
        {
            AICanvas lCanvas = ScriptableObject.CreateInstance<AICanvas>();
            lCanvas.name = aName;
            JArray lNodes = (JArray)JObject.Parse(aJson)["Nodes"];
            Dictionary<string, Node> lNodeByName = new Dictionary<string, Node>();
            foreach (JObject lEntry in lNodes)
            {
                Node lNode = Node.Create((string)lEntry["Type"], Vector2.zero, lCanvas);
                if (lNode == null)
                {
                    throw new InvalidDataException(aName + ": unknown node type " + lEntry["Type"]);
                }
                JsonUtility.FromJsonOverwrite(lEntry.ToString(), lNode);
                lNodeByName.Add((string)lEntry["Name"], lNode);
            }
            foreach (JObject lEntry in lNodes)
            {
                Node lNode = lNodeByName[(string)lEntry["Name"]];
                JArray lNext = lEntry["Next"] as JArray;
                for (int i = 0; lNext != null && i < lNext.Count; i++)
                {
                    if (lNext[i].Type != JTokenType.Null)
                    {
                        lNode.Outputs[i].ApplyConnection(lNodeByName[(string)lNext[i]].Inputs[0]);
                    }
                }
            }
            return lCanvas;
        }
    }
}
