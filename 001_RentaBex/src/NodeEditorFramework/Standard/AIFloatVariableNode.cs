namespace NodeEditorFramework.Standard
{
    /// <summary>
    /// Base for the nodes that feed a float into a condition node; they are read, never walked.
    /// </summary>
    [System.Serializable]
    public abstract class AIFloatVariableNode : AIGraphNode
    {
        public float Value;

        public virtual float GetFloatValue()
        {
            return Value;
        }

        public override AIGraphNode GetNextNode()
        {
            return null;
        }
    }
}
