namespace NodeEditorFramework.Standard
{
    /// <summary>
    /// Base for the nodes that feed an int into a condition node; they are read, never walked.
    /// </summary>
    [System.Serializable]
    public abstract class AIIntVariableNode : AIGraphNode
    {
        public int Value;

        public virtual int GetIntValue()
        {
            return Value;
        }

        public override AIGraphNode GetNextNode()
        {
            return null;
        }
    }
}
