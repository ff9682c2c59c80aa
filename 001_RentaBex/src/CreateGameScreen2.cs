using System.Collections.Generic;
using allalor.screenmanager;
using UnityEngine;

/// <summary>
/// Base of the screens that pick expansions and a minimum karma (the online game filter).
/// </summary>
public class CreateGameScreen2 : BaseScreen
{
    public List<CreateGameExpansion> m_ExpansionScript = new List<CreateGameExpansion>();
    public List<GameObject> m_KarmaLevelObjects = new List<GameObject>();

    /// <summary>
    /// Karma thresholds the player may choose from; m_CurrentKarmaLevel is an index in it.
    /// </summary>
    protected List<int> m_KarmaLevel = new List<int>();
    protected int m_CurrentKarmaLevel;
    public EGameVersion m_ExpansionSelected = EGameVersion.Classic;

    public virtual void OnSelectExpansion(EGameVersion aExpansion, bool aSelected)
    {
        if (aSelected)
        {
            m_ExpansionSelected = aExpansion;
        }
    }

    /// <summary>
    /// Opens the information popup of an expansion.
    /// </summary>
    public virtual void OnSelectExpansionInfo(EGameVersion aExpansion)
    {
        m_ExpansionSelected = aExpansion;
        ExpansionInfoPopupInfos vInfos = new ExpansionInfoPopupInfos();
        vInfos.Expansion = aExpansion;
        MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.ExpansionInformationPopup, Screen, vInfos, true);
    }

    /// <summary>
    /// Selects a karma level (an index in m_KarmaLevel, clamped) and lights its markers.
    /// </summary>
    public void SetKarmaLevel(int aLevel)
    {
        m_CurrentKarmaLevel = Mathf.Clamp(aLevel, 0, Mathf.Max(0, m_KarmaLevel.Count - 1));
        for (int i = 0; i < m_KarmaLevelObjects.Count; i++)
        {
            if (m_KarmaLevelObjects[i] != null)
            {
                m_KarmaLevelObjects[i].SetActive(i <= m_CurrentKarmaLevel);
            }
        }
    }

    public void OnKarmaLevelClick(int aLevel)
    {
        SetKarmaLevel(aLevel);
    }
}
