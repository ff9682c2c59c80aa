// Stand-in for the node-graph editor framework: the attribute that names a canvas type.
using System;

namespace NodeEditorFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeCanvasTypeAttribute : Attribute
    {
        public string Name;

        public NodeCanvasTypeAttribute(string displayName)
        {
            Name = displayName;
        }
    }
}
