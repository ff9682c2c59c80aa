namespace NodeEditorFramework.Standard
{
    /// <summary>
    /// The agent value an AI variable node reads.
    /// </summary>
    public enum EAIAgentVariable
    {
        None = 0,
    }
}
