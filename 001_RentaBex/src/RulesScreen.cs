/*
 * Shows a rules screen with one tab per configured RuleScreenTabData, each holding a searchable
 * RulesExpansionTab. Awake builds the tabs once from m_ExpansionsPerTab. Each attach enables tabs
 * for owned game versions and selects either the tab requested through RuleScreenInfos or the
 * first configured one. Each detach clears searches on expansion tabs. OnTabActive records the
 * selected rules type parsed from the tab key, and OnSearch filters that tab only when it is
 * active and the query is non-empty.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using allalor.screenmanager;

/// <summary>
/// m_Key must contain '/' followed by a rule title that ConvertStringRuleType recognises.
/// </summary>
[System.Serializable]
public class RuleScreenTabData
{
    public EGameVersion m_GameExpansion;
    public ERulesType m_Expansion;
    public string m_Key;
}

[System.Serializable]
public class RuleScreenInfos
{
    /// <summary>
    /// ERulesType.Count means no specific tab was requested, so the first configured tab opens.
    /// </summary>
    public ERulesType m_ExpansionOpen;
    public bool m_JustCloseScreen = false;
    public Action m_CallbackClose;
    public bool m_PopupMode = false;
}

#region RulesScreen Class
public partial class RulesScreen : BaseScreen
{
    #region Attributes
    [SerializeField]
    private TabButtons m_DisplayTabs;

    [SerializeField]
    private Button m_ReturnButton;

    [SerializeField]
    private List<RuleScreenTabData> m_ExpansionsPerTab;

    /// <summary>
    /// Count is the "nothing selected" value; OnSearch never filters while it holds.
    /// </summary>
    ERulesType m_CurrentlySelectedExpansion = ERulesType.Count;

    [SerializeField]
    private GameObject m_NoResultText;

    [SerializeField]
    private Button m_DownloadPopUpButton;

    #endregion Attributes

    #region OnScreenFunctions
    protected override void Awake()
    {
        base.Awake();
        List<TabButtons.TabData> lTabs = new List<TabButtons.TabData>();
        foreach(RuleScreenTabData lRule in m_ExpansionsPerTab)
        {
            TabButtons.TabData lData = new TabButtons.TabData();
            // Every tab starts active; OnScreenAttached later deactivates the ones whose version
            // is not owned.
            lData.m_Active = true;
            lData.m_PrefabKey = lRule.m_Key;
            lTabs.Add(lData);
        }
        m_DisplayTabs.CreateTab(lTabs);
        m_DisplayTabs.OnTabActive += OnTabActive;

        // The return button is hidden whenever a GameManager exists; popup mode turns it back on
        // during attach.
        if (MonoSingleton<GameManager>.IsInstantiated)
        {
            m_ReturnButton.gameObject.SetActive(false);
        }


    }

    protected override void OnScreenAttached(object aParameters = null)
    {
        base.OnScreenAttached(aParameters);
        // Resets the download button's animator to state 1 on every attach; OnClickDownloadPopUp
        // moves it to state 3.
        m_DownloadPopUpButton.GetComponent<Animator>().SetInteger("ButtonState", 1);

        RuleScreenInfos lInfos = null;
        if(aParameters != null)
        {
            lInfos = aParameters as RuleScreenInfos;
        }

        // When the online manager is not initialized the owned list is empty, so the first loop
        // deactivates every configured tab.
        List<EGameVersion> lOwnedEGameVersion = AsmodeeManager2.IsInitialized ? MonoSingleton<GameManager>.Instance.GetGameVersionsOwned() : new List<EGameVersion>();

        for (int i = 0; i < m_ExpansionsPerTab.Count; ++i)
        {
            m_DisplayTabs.SetTabActive(i, lOwnedEGameVersion.Contains(m_ExpansionsPerTab[i].m_GameExpansion));
        }

        // Uses the rules type as a tab index, so m_ExpansionsPerTab must be ordered like
        // ERulesType. The loop includes EGameVersion.Last.
        for (int i = 0; i <= (int)EGameVersion.Last; ++i)
        {
            if (lOwnedEGameVersion.Contains((EGameVersion)i))
            {
                ERulesType lTab = ConvertGameVersionToRuleType((EGameVersion)i);
                if(lTab != ERulesType.Count)
                {
                    m_DisplayTabs.SetTabActive((int)lTab, true);
                }
            }
        }
        if(lInfos != null && lInfos.m_ExpansionOpen != ERulesType.Count)
        {
            // If the current tab object is mid-tween, global input blocking is lifted before
            // switching tabs.
            if(LeanTween.isTweening(m_DisplayTabs.GetCurrentObject()))
            {
                MonoSingleton<GameManager>.Instance.BlockAllInputs = false;
            }
            m_DisplayTabs.SetTabsActive((int)lInfos.m_ExpansionOpen);
            if(lInfos.m_PopupMode)
            {
                m_ReturnButton.gameObject.SetActive(true);
            }
        }
        else
        {
            // The first entry's rules type doubles as its tab index.
            m_DisplayTabs.SetTabsActive((int)m_ExpansionsPerTab[0].m_Expansion);
        }
    }
    protected override void OnScreenDetached(object aParameters = null)
    {

        // When initialized, only tabs for versions not owned (and never Base) are reset. Otherwise
        // every tab from the prelude rules type up to, but not including, Count is reset.
        if (AsmodeeManager2.IsInitialized )
        {
            List<EGameVersion> lOwnedEGameVersion = MonoSingleton<GameManager>.Instance.GetGameVersionsOwned();
            for (int i = 0; i <= (int)EGameVersion.Last; ++i)
            {
                if (lOwnedEGameVersion.Contains((EGameVersion)i) == false)
                {
                    ERulesType lTab = ConvertGameVersionToRuleType((EGameVersion)i);
                    if (lTab != ERulesType.Count && lTab != ERulesType.Base)
                    {
                        (m_DisplayTabs.GetTab((int)lTab).m_Object as RulesExpansionTab).ResetSearch();
                    }
                }
            }
        }
        else
        {
            for (int i = (int)ERulesType.Prelude_Carcassonne; i < (int)ERulesType.Count; ++i)
            {
                (m_DisplayTabs.GetTab((int)i).m_Object as RulesExpansionTab).ResetSearch();
            }
        }
    }

    
    #endregion OnScreenFunctions

    #region Click Functions
    /// <summary>
    /// Records the selected rules type and sets the tab rect width to 10 for the Classic entry and
    /// 6 for any other.
    /// </summary>
    public void OnTabActive()
    {
        TabButtons.TabData lCurrentTab = m_DisplayTabs.GetCurrentTab();
        if(lCurrentTab != null)
        {
            ERulesType lTab = ConvertStringRuleType(lCurrentTab.m_PrefabKey);
            m_CurrentlySelectedExpansion = lTab;
            m_DisplayTabs.SetRectWidth(m_ExpansionsPerTab.Find(x => x.m_Expansion == lTab).m_GameExpansion == EGameVersion.Classic ? float.Parse("10", System.Globalization.CultureInfo.InvariantCulture) : float.Parse("6", System.Globalization.CultureInfo.InvariantCulture));
        }        
    }

    /// <summary>
    /// If the inner tab has no selection (Count), the search is cleared; otherwise the current
    /// inner tab is selected again.
    /// </summary>
    public void OnBackSearchClick()
    {
        RulesExpansionTab lExpTab = (RulesExpansionTab)m_DisplayTabs.GetCurrentTab().m_Object;
        if(lExpTab.GetCurrentTab() == ERulesType.Count)
        {
            lExpTab.ResetSearch();
        }
        else
        {
            lExpTab.SetTabsActive(lExpTab.GetCurrentTab());
        }
    }

    /// <summary>
    /// The query is trimmed first, so "  tower " becomes "tower" and an all-space query counts as
    /// empty. Filtering happens only for an active tab with a known selection; every other case
    /// resets the search.
    /// </summary>
    public void OnSearch(string aSearchString)
    {
        aSearchString = aSearchString.Trim();

        bool lIsOwned = false;
        for(int i = 0; i < m_ExpansionsPerTab.Count; ++i)
        {
            if(m_ExpansionsPerTab[i].m_Expansion == m_CurrentlySelectedExpansion)
            {
                lIsOwned = m_DisplayTabs.IsTabActive(i);
                break;
            }
        }

        if (lIsOwned == true && aSearchString != "" && m_CurrentlySelectedExpansion != ERulesType.Count)
        {
            (m_DisplayTabs.GetCurrentObject() as RulesExpansionTab).SetTabsPossible(aSearchString);
        }
        else // Here if we delete
        {
            (m_DisplayTabs.GetCurrentObject() as RulesExpansionTab).ResetSearch();

            
        }
    }

    /// <summary>
    /// Cancels any running LeanTween on the button before switching its animator to state 3.
    /// </summary>
    public void OnClickDownloadPopUp()
    {
        LeanTween.cancel(m_DownloadPopUpButton.GetComponent<RectTransform>().gameObject);
        m_DownloadPopUpButton.GetComponent<Animator>().SetInteger("ButtonState", 3);
    }

    public void OnClickDownload()
    {
        // The popup closes first, and the switch to the download choice screen runs in its close
        // callback.
        ClosePopupWindow(() =>
        {
            ShowScreenAndCloseCurrent(EScreen.DownloadChoiceScreen);
        }, true);
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.RulesScreen, EScreen.DownloadChoiceScreen, AmplitudeNavAction.download_rulebook, AmplitudeOtherAction.not_applicable);
    }
    #endregion
    #region Private Functions

    /// <summary>
    /// Reads the text after the first '/', so "X/RULE_TITLE_BAZAAR" gives Bazaar. Unknown titles
    /// return Count. The key must contain a '/', or indexing the split result throws.
    /// </summary>
    public ERulesType ConvertStringRuleType(string aString)
    {
        string lString = aString.Split('/')[1];
        switch(lString)
        {
            case "RULE_TITLE_BASE":
                return ERulesType.Base;
            case "RULE_TITLE_PRELUDE_CARCASSONE":
                return ERulesType.Prelude_Carcassonne;
            case "RULE_TITLE_BAZAAR":
                return ERulesType.Bazaar;
            case "RULE_TITLE_BESIEGERS":
                return ERulesType.Besiegers;
            case "RULE_TITLE_BRIDGES_CASTLES_BAZAARS":
                return ERulesType.Bridges_Castles_Bazaars;
            case "RULE_TITLE_CASTLES_POINTS_DISCS":
                return ERulesType.Castle_Points_Discs;
            case "RULE_TITLE_COUNT_KING_ROBBERS":
                return ERulesType.Count_Kings_And_Robbers;
            case "RULE_TITLE_CULTISTS":
                return ERulesType.Cultist;
            case "RULE_TITLE_ESTATES":
                return ERulesType.Estates;
            case "RULE_TITLE_FIRST_PARKS":
                return ERulesType.The_First_Parks;
            case "RULE_TITLE_GQ11":
                return ERulesType.GQ11;
            case "RULE_TITLE_MESSAGES_MESSENGER":
                return ERulesType.Messages_And_Messengers;
            case "RULE_TITLE_METROPOLIS":
                return ERulesType.Metropolis;
            case "RULE_TITLE_MILLS_MARKETS_DISCS":
                return ERulesType.Mills_Markets_Discs;
            case "RULE_TITLE_ORIENTALIS_AITA":
                return ERulesType.Orientalis_Expeditions;
            case "RULE_TITLE_PRINCESS_DRAGON":
                return ERulesType.Princess_Dragons;
            case "RULE_TITLE_ROBBERS_BAZAAR":
                return ERulesType.Robbers_And_Bazaar;
            case "RULE_TITLE_RP_BUILDERS_BIG_PEOPLE":
                return ERulesType.Builders_And_Big_People;
            case "RULE_TITLE_RP_GQ11":
                return ERulesType.Romantic_Period_GQ11;
            case "RULE_TITLE_SACRED_SPRING":
                return ERulesType.Sacred_Springs;
            case "RULE_TITLE_SWAMMERDAM":
                return ERulesType.Swammerdam;
            case "RULE_TITLE_TOULOUSE":
                return ERulesType.Toulouse;
            case "RULE_TITLE_TRADERS_BUILDERS":
                return ERulesType.Traders_And_Builders;
            case "RULE_TITLE_TOURIST":
                return ERulesType.Tourists;
            case "RULE_TITLE_TUNNELS_TROLLS":
                return ERulesType.Tunnels_And_Trolls;
            case "RULE_TITLE_TIN_KNIGHTS":
                return ERulesType.Tin_Knights;
            case "RULE_TITLE_WATER_DRAGON_PRINCESS":
                return ERulesType.Water_Dragon_Princess;
            case "RULE_TITLE_YEAR_OF_THE_DRAGON":
                return ERulesType.Year_Of_The_Dragon;
            case "RULE_TITLE_GREAT_PLAYSET":
                return ERulesType.Great_Playset;
            case "RULE_TITLE_CATHEDRAL_AND_ROBBERS":
                return ERulesType.Cathedral_And_Robbers;
            case "RULE_TITLE_FISHERMEN_BROOK":
                return ERulesType.Fishermen_Brook;
            case "RULE_TITLE_LITTLE_BUILDINGS":
                return ERulesType.Little_Buildings;
            case "RULE_TITLE_ABBOT_AND_MESSAGES":
                return ERulesType.Abbot_And_Messages;
            case "RULE_TITLE_BOLLARDI_TOWN_WALL_GATEHOUSES":
                return ERulesType.Bollardi_Town_Wall_Gatehouses;
            case "RULE_TITLE_HILLS_AND_SHEEP":
                return ERulesType.Hills_And_Sheep;
            case "RULE_TITLE_SEASIDE":
                return ERulesType.Seaside;
            case "RULE_TITLE_ANNALS":
                return ERulesType.Annals;
            case "RULE_TITLE_SIEGE_AND_QUARTER_AND_CROPS_CIRCLES":
                return ERulesType.Siege_Quarter_Crop_Circles;
            case "RULE_TITLE_MERCHANTS_MONASTERIES_PAINTERS":
                return ERulesType.Merchants_Monasteries_Painters;
            case "RULE_TITLE_NATIVE_AMERICANS_BOLLARDI":
                return ERulesType.Native_Americans_Bollardi;
            case "RULE_TITLE_BASE_2021":
                return ERulesType.Base_2021;
            default:
                return ERulesType.Count;
                
        }
    }

    #endregion
}
#endregion RulesScreen Class
