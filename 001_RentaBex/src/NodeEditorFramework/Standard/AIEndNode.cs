/*
 * Ends a path through the AI graph. The node has one "AIFlow" input and no output, reports
 * IsEndNode as true, and gives null as its next node.
 */
using UnityEngine;

namespace NodeEditorFramework.Standard
{
    /// <summary>
    /// The single exit of the AI graph: the walk of a turn stops here.
    /// </summary>
    [Node(false, "AI/AIEndNode", true)]
    [System.Serializable]
    public class AIEndNode : AIGraphNode
    {
        public NodeInput Input
        {
            get { return Inputs[0]; }
        }

        public override bool IsEndNode
        {
            get { return true; }
        }

        public override Node Create(Vector2 pos)
        {
            var node = ScriptableObject.CreateInstance<AIEndNode>();
            node.name = "End Node";
            node.rect = new Rect(pos.x, pos.y, 200, 50);
            // This is the node's only input. LoadCanvas connects each Next entry to Inputs[0], and
            // the Input property also returns it.
            node.CreateInput("End", "AIFlow");
            return node;
        }

        public override AIGraphNode GetNextNode()
        {
            return null;
        }

        protected internal override void NodeGUI()
        {
            Inputs[0].DisplayLayout();
        }
    }
}
