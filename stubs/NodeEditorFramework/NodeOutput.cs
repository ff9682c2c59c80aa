// Stand-in for the node-graph editor framework: a node's outgoing knob.
using System;

namespace NodeEditorFramework
{
    [Serializable]
    public class NodeOutput : ConnectionKnob
    {
        public NodeOutput(Node nodeBody, string outputName, string outputType, NodeSide nodeSide = NodeSide.Right, float nodeSidePosition = 0)
            : base(nodeBody, outputName, outputType, nodeSide, nodeSidePosition)
        {
        }
    }
}
