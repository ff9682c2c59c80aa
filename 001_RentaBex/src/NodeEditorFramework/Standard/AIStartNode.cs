using UnityEngine;

namespace NodeEditorFramework.Standard
{

    /// <summary>
    /// The third attribute argument marks this node type separately from the other AI nodes; it is
    /// the graph's single entry point.
    /// </summary>
    [Node(false, "AI/AIStartNode", true)]
    [System.Serializable]
    public class AIStartNode : AIGraphNode
    {

        /*
         * Start node with no inputs but only one output
         * Use to define a unique starting point for an AI game agent
         */

        [SerializeField]
        public NodeOutput Output
        {
            get { return Outputs[0]; }
        }

        public override Node Create(Vector2 pos)
        {
            var node = ScriptableObject.CreateInstance<AIStartNode>();
            node.name = "Start Node";
            node.rect = new Rect(pos.x, pos.y, 200, 50);

            // Create Type Output
            node.CreateOutput("Start", "AIFlow");
            return node;
        }

        public override AIGraphNode GetNextNode()
        {
            // Null when the Start output is unconnected.
            var r = Outputs[0].GetNodeAcrossConnection() as AIGraphNode;
            return r;
        }

        #region GUI

        /// <summary>
        /// Draws only the output knob; the node has no inputs or settings.
        /// </summary>
        protected internal override void NodeGUI()
        {
            Outputs[0].DisplayLayout();
        }
        #endregion
    }
}
