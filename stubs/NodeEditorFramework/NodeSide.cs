// Stand-in for the node-graph editor framework: the side of a node a knob sits on.
namespace NodeEditorFramework
{
    public enum NodeSide
    {
        Left = 1,
        Top = 2,
        Right = 3,
        Bottom = 4,
    }
}
