// Stand-in for the node-graph editor framework: a knob that connects to knobs of other nodes.
using System;
using System.Collections.Generic;

namespace NodeEditorFramework
{
    /// <summary>
    /// Connections are kept on both ends, so each side can find the other.
    /// </summary>
    [Serializable]
    public abstract class ConnectionKnob : NodeKnob
    {
        public string typeID;
        public List<ConnectionKnob> connections = new List<ConnectionKnob>();

        protected ConnectionKnob(Node nodeBody, string knobName, string knobTypeID, NodeSide nodeSide, float nodeSidePosition)
            : base(nodeBody, knobName, nodeSide, nodeSidePosition)
        {
            typeID = knobTypeID;
        }

        /// <summary>
        /// The node at the other end of connection index, or null when there is none.
        /// </summary>
        public Node GetNodeAcrossConnection(int index = 0)
        {
            if (index < 0 || index >= connections.Count || connections[index] == null)
            {
                return null;
            }
            return connections[index].body;
        }

        /// <summary>
        /// An input connects only to an output of another node and the same type, once.
        /// </summary>
        public bool CanApplyConnection(ConnectionKnob other)
        {
            if (other == null || other == this || other.body == body || connections.Contains(other))
            {
                return false;
            }
            if ((this is NodeInput) == (other is NodeInput))
            {
                return false;
            }
            return typeID == other.typeID;
        }

        public bool ApplyConnection(ConnectionKnob other)
        {
            if (!CanApplyConnection(other))
            {
                return false;
            }
            connections.Add(other);
            other.connections.Add(this);
            return true;
        }

        public void RemoveConnection(ConnectionKnob other)
        {
            if (other == null)
            {
                return;
            }
            connections.Remove(other);
            other.connections.Remove(this);
        }

        public void ClearConnections()
        {
            while (connections.Count > 0)
            {
                RemoveConnection(connections[connections.Count - 1]);
            }
        }

        /// <summary>
        /// Draws the knob in the node's layout; the stand-in draws nothing.
        /// </summary>
        public void DisplayLayout()
        {
        }
    }
}
