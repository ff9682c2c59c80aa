using System.Collections.Generic;

/// <summary>
/// The content of one rulebook tab: its chapters as sub-tabs, and a search that keeps only the
/// chapters whose title contains the searched text.
/// </summary>
public class RulesExpansionTab : TabContent
{
    /// <summary>
    /// A chapter of the rulebook: its rules type and its localized title.
    /// </summary>
    [System.Serializable]
    public class Chapter
    {
        public ERulesType m_Type = ERulesType.Count;
        public string m_TitleKey;
    }

    public List<Chapter> m_Chapters = new List<Chapter>();

    private readonly List<Chapter> m_SearchResults = new List<Chapter>();
    private ERulesType m_CurrentTab = ERulesType.Count;

    public List<Chapter> SearchResults
    {
        get { return m_SearchResults; }
    }

    /// <summary>
    /// The open chapter, or Count when none is.
    /// </summary>
    public ERulesType GetCurrentTab()
    {
        return m_CurrentTab;
    }

    public void SetTabsActive(ERulesType aTab)
    {
        m_CurrentTab = aTab;
        m_SearchResults.Clear();
    }

    public void SetTabsPossible(string aSearch)
    {
        m_SearchResults.Clear();
        for (int i = 0; i < m_Chapters.Count; i++)
        {
            string vTitle = LocalizationUtil.LocalizeString(ELocalizationSections.ESections.Rules, m_Chapters[i].m_TitleKey);
            if (vTitle != null && vTitle.IndexOf(aSearch, System.StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                m_SearchResults.Add(m_Chapters[i]);
            }
        }
    }

    public void ResetSearch()
    {
        m_SearchResults.Clear();
        m_CurrentTab = ERulesType.Count;
    }
}
