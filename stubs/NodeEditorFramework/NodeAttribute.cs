// Stand-in for the node-graph editor framework: the attribute that lists a node type in the editor's menu.
using System;

namespace NodeEditorFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NodeAttribute : Attribute
    {
        public bool hide { get; private set; }
        public string contextText { get; private set; }
        /// <summary>
        /// At most one node of the type in a canvas.
        /// </summary>
        public bool unique { get; private set; }
        public Type[] excludeFromCanvasTypes { get; private set; }
        public Type[] limitToCanvasTypes { get; private set; }

        public NodeAttribute(bool HideNode, string ReplacedContextText, bool Unique = false, Type[] ExcludeFromCanvasTypes = null, Type[] LimitToCanvasTypes = null)
        {
            hide = HideNode;
            contextText = ReplacedContextText;
            unique = Unique;
            excludeFromCanvasTypes = ExcludeFromCanvasTypes ?? Type.EmptyTypes;
            limitToCanvasTypes = LimitToCanvasTypes ?? Type.EmptyTypes;
        }
    }
}
