// Stand-in for the node-graph editor framework: a node's incoming knob.
using System;

namespace NodeEditorFramework
{
    [Serializable]
    public class NodeInput : ConnectionKnob
    {
        public NodeInput(Node nodeBody, string inputName, string inputType, NodeSide nodeSide = NodeSide.Left, float nodeSidePosition = 0)
            : base(nodeBody, inputName, inputType, nodeSide, nodeSidePosition)
        {
        }
    }
}
