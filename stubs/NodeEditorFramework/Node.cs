// Stand-in for the node-graph editor framework: the base class of every graph node.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NodeEditorFramework
{
    /// <summary>
    /// A node of a canvas, with its inputs and outputs. The graph is walked by following the
    /// connections of its knobs.
    /// </summary>
    [Serializable]
    public abstract class Node : ScriptableObject
    {
        public Rect rect = new Rect();
        public NodeCanvas Canvas;
        public List<NodeInput> Inputs = new List<NodeInput>();
        public List<NodeOutput> Outputs = new List<NodeOutput>();

        /// <summary>
        /// Identifies the node type for Node.Create; the class name by default.
        /// </summary>
        public virtual string GetID
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Builds a new node of this type at pos, with its knobs.
        /// </summary>
        public abstract Node Create(Vector2 pos);

        protected internal abstract void NodeGUI();

        public NodeInput CreateInput(string inputName, string inputType, NodeSide nodeSide = NodeSide.Left, float sidePosition = 0)
        {
            NodeInput lInput = new NodeInput(this, inputName, inputType, nodeSide, sidePosition);
            Inputs.Add(lInput);
            return lInput;
        }

        public NodeOutput CreateOutput(string outputName, string outputType, NodeSide nodeSide = NodeSide.Right, float sidePosition = 0)
        {
            NodeOutput lOutput = new NodeOutput(this, outputName, outputType, nodeSide, sidePosition);
            Outputs.Add(lOutput);
            return lOutput;
        }

        public void DeleteNodeOutput(NodeOutput output)
        {
            if (output == null)
            {
                return;
            }
            output.ClearConnections();
            Outputs.Remove(output);
        }

        public void DeleteNodeInput(NodeInput input)
        {
            if (input == null)
            {
                return;
            }
            input.ClearConnections();
            Inputs.Remove(input);
        }

        /// <summary>
        /// Creates a node of the type whose GetID is name on the current canvas.
        /// </summary>
        public static Node Create(string name, Vector2 position)
        {
            return Create(name, position, NodeEditor.curNodeCanvas);
        }

        /// <summary>
        /// Creates a node of the type whose GetID is name and adds it to canvas when one is given.
        /// Returns null for an unknown name.
        /// </summary>
        public static Node Create(string name, Vector2 position, NodeCanvas canvas)
        {
            Node lPrototype = NodeTypes.GetPrototype(name);
            if (lPrototype == null)
            {
                return null;
            }
            Node lNode = lPrototype.Create(position);
            if (lNode == null)
            {
                return null;
            }
            if (canvas != null)
            {
                lNode.Canvas = canvas;
                canvas.nodes.Add(lNode);
            }
            return lNode;
        }
    }
}
