namespace NodeEditorFramework.Standard
{
    /// <summary>
    /// The desirability a fuzzy node gives to one of its peaks; None leaves the peak unused.
    /// </summary>
    public enum EAIFuzzyRuleType
    {
        None = 0,
        VeryUndesirable,
        Undesirable,
        Desirable,
        VeryDesirable,
    }
}
