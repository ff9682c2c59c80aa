// Stand-in for the node-graph editor framework: a point on a node's border.
using System;

namespace NodeEditorFramework
{
    [Serializable]
    public abstract class NodeKnob
    {
        public string name;
        public Node body;
        public NodeSide side;
        public float sidePosition;

        protected NodeKnob(Node nodeBody, string knobName, NodeSide nodeSide, float nodeSidePosition)
        {
            body = nodeBody;
            name = knobName;
            side = nodeSide;
            sidePosition = nodeSidePosition;
        }
    }
}
