/*
 * Builds the rules screen's pages from pooled UI elements and switches between one page per rule
 * type. SetInfos calls SetData, which takes title, text and image elements from the menu pool for
 * every entry in m_RulesDataList. It parents each element under m_ScrollContent, hides it and
 * files it into the per-type list chosen by SetCurrentList. The opening tab is then shown through
 * SetTab, which calls ShowRules. ShowRules swaps which list m_CurrentList points at, hiding the
 * old list and showing the new one. Next and previous buttons skip rule types that CanShowRules
 * rejects, and OnDestroy hands every element back to the pool.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class RulesScreen : allalor.screenmanager.BaseScreen
{

    [SerializeField]
    private TextMeshProUGUI m_TitlePopup;

    [SerializeField]
    private Image m_BlockerPopup;

    public TextMeshProUGUI m_ExpansionName;
    
    /// <summary>
    /// Each per-type list owns the pooled elements of one rule page, and m_CurrentList is
    /// re-pointed at one of them rather than copied.
    /// </summary>
    private List<GameObject> m_StandardRules = new List<GameObject>();

    private List<GameObject> m_AbbotRules = new List<GameObject>();

    private List<GameObject> m_RiverRules = new List<GameObject>();

    private List<GameObject> m_InnsCathRulesRules = new List<GameObject>();

    private List<GameObject> m_TardersBuildersRules = new List<GameObject>();

    private List<GameObject> m_PrincessAndDragonRules = new List<GameObject>();

    private List<GameObject> m_WinterRules = new List<GameObject>();

    /// <summary>
    /// Starts as its own empty list, so the first ShowRules call has nothing to hide.
    /// </summary>
    private List<GameObject> m_CurrentList = new List<GameObject>();

    public ELocalizationSection m_Section;
    public Transform m_ScrollContent;
    public Scrollbar m_ScrollBar;
    public Button m_TutorialButton;
    public RuleScreenTabData[] m_TabData;
    public List<RuleDataHandler> m_RulesDataList;
    private RuleScreenInfos m_ScreenInfos;
    /// <summary>
    /// Starts at Count, which never equals a real tab, so the first SetTab call cannot hit its
    /// early return.
    /// </summary>
    private ERulesType m_CurTab = ERulesType.Count;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Each list is emptied and released only after its elements go back to the pool, so the
        // pool gets the objects before the references are dropped.
        ReturnRuleElementsToPool(m_StandardRules);
        m_StandardRules.Clear();
        m_StandardRules = null;
        ReturnRuleElementsToPool(m_AbbotRules);
        m_AbbotRules.Clear();
        m_AbbotRules = null;
        ReturnRuleElementsToPool(m_RiverRules);
        m_RiverRules.Clear();
        m_RiverRules = null;
        ReturnRuleElementsToPool(m_InnsCathRulesRules);
        m_InnsCathRulesRules.Clear();
        m_InnsCathRulesRules = null;
        ReturnRuleElementsToPool(m_TardersBuildersRules);
        m_TardersBuildersRules.Clear();
        m_TardersBuildersRules = null;
        ReturnRuleElementsToPool(m_PrincessAndDragonRules);
        m_PrincessAndDragonRules.Clear();
        m_PrincessAndDragonRules = null;
        ReturnRuleElementsToPool(m_WinterRules);
        m_WinterRules.Clear();
        m_WinterRules = null;
    }

    /// <summary>
    /// Entries already destroyed compare equal to null under Unity's overloaded check and are
    /// skipped.
    /// </summary>
    private void ReturnRuleElementsToPool(List<GameObject> aRuleElementObjects)
    {
        for (int i = 0; i < aRuleElementObjects.Count; i++)
        {
            if (aRuleElementObjects[i] != null)
            {
                // Clearing the sprite keeps a pooled image element from still showing a rule
                // picture the next time it is taken from the pool.
                if (aRuleElementObjects[i].GetComponent<Image>() != null)
                {
                    aRuleElementObjects[i].GetComponent<Image>().sprite = null;
                }
                aRuleElementObjects[i].gameObject.SetActive(false);
                MonoSingleton<GameManager>.Instance.PoolCreatorMenu.ReturnObject(aRuleElementObjects[i]);
            }
        }
    }

    public void OnNextClick()
    {
        // Walks forward from the tab after the current one and stops at the first rule type
        // CanShowRules accepts. If none is found, the tab stays unchanged.
        for (int i = (int)m_CurTab + 1; i < 7; i++)
        {
            ERulesType playStatTypes = (ERulesType)i;

            if (CanShowRules(playStatTypes))
            {
                SetTab(playStatTypes);
                break;
            }
        }
    }

    public void OnPreviousClick()
    {
        // Mirrors OnNextClick by walking backward to index 0, so the first shown tab has no
        // previous tab.
        for (int i = (int)m_CurTab - 1; i >= 0; i--)
        {
            ERulesType playStatTypes = (ERulesType)i;

            if (CanShowRules(playStatTypes))
            {
                SetTab(playStatTypes);
                break;
            }
        }
    }

    private bool CanShowRules(ERulesType aRuleType)
    {
        EGameVersion version = ConvertRuleTypeToGameVersion(aRuleType);
        StoreItem item = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItem(version);
        // Classic rules pass even without a store item. Every other version needs a store item
        // marked VisibleOnStore.
        return (item != null && item.VisibleOnStore) || version == EGameVersion.Classic;
    }

    public void OnClickTuto()
    {
        // The tutorial loads only on a Yes answer. Both answers are logged to analytics with the
        // matching navigation action.
        GenericPopup.Show("CARC_UI_GENERIC_TUTORIAL_POPUP_DESC",
                          ELocalizationSection.UI_HUD,
                          "CARC_UI_GENERIC_TUTORIAL_POPUP_TITLE",
                          ELocalizationSection.UI_HUD,
                          GenericPopup.EPopupButtons.YesNo,
                          delegate (GenericPopup.EPopupResult result)
                          {
                              if (result == GenericPopup.EPopupResult.Yes)
                              {
                                  MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.TutorialConfirmationPopup, EScreen.RulesScreen, AmplitudeNavAction.yes);
                              
                                  // Reads m_CurTab when the answer arrives, so the tutorial
                                  // matches the tab shown at that moment.
                                  MonoSingleton<GameManager>.Instance.LoadTuto(ConvertRuleTypeToGameVersion(m_CurTab));
                              }
                              else
                              {
                                  MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.TutorialConfirmationPopup, EScreen.RulesScreen, AmplitudeNavAction.no);
                              }
                          });
    }

    public void OnBackButtonTriggered()
    {
        // The whole back action runs inside OnSecureClick.
        OnSecureClick(delegate ()
        {
            // In just-close mode the caller's close callback runs before the screen is removed
            // from the screen manager.
            if (m_ScreenInfos != null
                && m_ScreenInfos.m_JustCloseScreen)
            {
                m_ScreenInfos.m_CallbackClose.SafeInvoke();
                MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(this);
            }

            // Returns to the previous screen when there is one, and otherwise falls back to the
            // main menu. The analytics event names the screen actually being opened.
            if (CanComeBackToLastScreen())
            {
                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.BackRulesScreen, GetLastScreen(), AmplitudeNavAction.back);
                // Get back to the last screen
                ShowLastScreenAndCloseCurrent();
            }
            else
            {
                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.BackRulesScreen, EScreen.MainMenuScreen, AmplitudeNavAction.back);
                //Go back to the main menu
                ShowScreenAndCloseCurrent(EScreen.MainMenuScreen, false);
            }
        });
    }

    public override void SetInfos(object aInfos)
    {
        base.SetInfos(aInfos);

        // aInfos must be a RuleScreenInfos, since the cast throws on any other type. SetData has
        // to run before any tab is shown, because ShowRules only toggles elements that SetData
        // already filed.
        m_ScreenInfos = (RuleScreenInfos)aInfos;
        SetData();

        StoreItem openItem = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItem(ConvertRuleTypeToGameVersion(m_ScreenInfos.m_ExpansionOpen));
        // The requested page opens when it is the main rules or its store item is visible.
        // Otherwise the screen opens on the main rules instead.
        if (m_ScreenInfos.m_ExpansionOpen == ERulesType.MainRules
            || (openItem != null && openItem.VisibleOnStore)
            )
        {
            ShowRules(m_ScreenInfos.m_ExpansionOpen);
            SetTab(m_ScreenInfos.m_ExpansionOpen);
        }
        else
        {
            // If unreachable show NormalRules
            ShowRules(ERulesType.MainRules);
            SetTab(ERulesType.MainRules);
        }

        // Popup mode shows the popup title and sets the blocker image to 0.8 alpha so the screen
        // underneath shows through dimmed.
        if (m_ScreenInfos.m_PopupMode)
        {
            m_TitlePopup.gameObject.SetActive(true);
            Color newColor = m_BlockerPopup.color;
            newColor.a = 0.8f;
            m_BlockerPopup.color = newColor;
        }
    }

    private void SetData()
    {
        for (int i = 0; i < m_RulesDataList.Count; i++)
        {
            List<RuleData> dataList = m_RulesDataList[i].m_RulesData;
            // Re-pointing m_CurrentList here makes the Add below file each element into the list
            // for this handler's rule type.
            SetCurrentList(m_RulesDataList[i].m_RuleType);
            for (int k = 0; k < dataList.Count; k++)
            {
                RuleData data = dataList[k];
                GameObject rule;

                // Titles and plain text both get localization keys from the Rules section. Any
                // other entry type is treated as an image and takes its sprite straight from the
                // data.
                if (data.m_TextEntryType == ETextEntryType.Title)
                {
                    rule = MonoSingleton<GameManager>.Instance.PoolCreatorMenu.GetObject(EPooledObject.ERuleTitleElement);
                    rule.GetComponent<AutoLocalizationTMP>().SetNewKey(data.m_TextLoc, ELocalizationSections.ESections.Rules);
                }
                else if (data.m_TextEntryType == ETextEntryType.Text)
                {
                    rule = MonoSingleton<GameManager>.Instance.PoolCreatorMenu.GetObject(EPooledObject.ERuleTextElement);
                    rule.GetComponent<AutoLocalizationTMP>().SetNewKey(data.m_TextLoc, ELocalizationSections.ESections.Rules);
                }
                else
                {
                    rule = MonoSingleton<GameManager>.Instance.PoolCreatorMenu.GetObject(EPooledObject.ERuleImageElement);
                    rule.GetComponent<Image>().sprite = data.m_Image;
                }

                // Pooled objects may keep a transform from earlier use, so position, rotation and
                // scale are reset after reparenting.
                rule.transform.SetParent(m_ScrollContent);
                rule.transform.localPosition = Vector3.zero;
                rule.transform.localEulerAngles = Vector3.zero;
                rule.transform.localScale = new Vector3(1f, 1f, 1f);
                // Elements start hidden, and only ShowRules reveals the list for the active tab.
                rule.SetActive(false);
                m_CurrentList.Add(rule);
            }
        }
    }

    private void ShowRules(ERulesType aType)
    {
        // Hides the list that was current before switching, so only one rule page is visible at a
        // time.
        for (int i = 0; i < m_CurrentList.Count; i++)
        {
            m_CurrentList[i].SetActive(false);
        }

        SetCurrentList(aType);
        for (int i = 0; i < m_CurrentList.Count; i++)
        {
            m_CurrentList[i].SetActive(true);
        }
    }

    private void SetCurrentList(ERulesType aType)
    {
        // A rule type with no case here, such as Count, leaves m_CurrentList pointing at whichever
        // list it held before.
        switch (aType)
        {
            case ERulesType.MainRules:
                m_CurrentList = m_StandardRules;
                break;
            case ERulesType.AbbotRules:
                m_CurrentList = m_AbbotRules;
                break;
            case ERulesType.RiverRules:
                m_CurrentList = m_RiverRules;
                break;
            case ERulesType.InnsCathRules:
                m_CurrentList = m_InnsCathRulesRules;
                break;
            case ERulesType.TradersBuildersRules:
                m_CurrentList = m_TardersBuildersRules;
                break;
            case ERulesType.PrincessAndDragonRules:
                m_CurrentList = m_PrincessAndDragonRules;
                break;
            case ERulesType.WinterRules:
                m_CurrentList = m_WinterRules;
                break;
        }
    }

    private void SetTab(ERulesType aExpansion)
    {
        // Selecting the tab already shown does nothing, so the page is not re-shown and the scroll
        // position is kept.
        if (m_CurTab == aExpansion)
        {
            return;
        }

        ShowRules(aExpansion);

        m_CurTab = aExpansion;

        // The tab title is localized from the first m_TabData entry for this rule type. Without a
        // matching entry, the previous title stays.
        RuleScreenTabData data = Array.Find(m_TabData, x => x.m_Expansion == aExpansion);
        if (data != null)
        {
            m_ExpansionName.text = LocalizationUtil.LocalizeString(m_Section, data.m_Key);
        }
       

        // The tutorial button is hidden while a game is in progress. Otherwise it shows only when
        // the tab's game version has a tutorial.
        if (MonoSingleton<GameManager>.Instance.Game != null
            && MonoSingleton<GameManager>.Instance.Game.GameStarted)
        {
            m_TutorialButton.gameObject.SetActive(false);
        }
        else
        {
            EGameVersion version = ConvertRuleTypeToGameVersion(m_CurTab);
            m_TutorialButton.gameObject.SetActive(MonoSingleton<GameManager>.Instance.DoesGameVersionHaveTutorial(version));
        }
        

        if (m_ScrollBar != null)
        {
            // Resets the scrollbar to value 1 so each newly opened page starts at the same scroll
            // end instead of keeping the old page's offset.
            m_ScrollBar.value = 1f;
        }
    }

    public static EGameVersion ConvertRuleTypeToGameVersion(ERulesType aRules)
    {
        switch (aRules)
        {
            case ERulesType.MainRules:
                return EGameVersion.Classic;
            case ERulesType.AbbotRules:
                return EGameVersion.Abbot;
            case ERulesType.RiverRules:
                return EGameVersion.River;
            case ERulesType.InnsCathRules:
                return EGameVersion.InnsAndCathedrals;
            case ERulesType.TradersBuildersRules:
                return EGameVersion.TradersAndBuilders;
            case ERulesType.PrincessAndDragonRules:
                return EGameVersion.PrincessAndDragon;
            case ERulesType.WinterRules:
                return EGameVersion.Winter;
            default:
                // Any rule type without its own case, such as Count, maps to EGameVersion.Last.
                return EGameVersion.Last;
        }
    }

    public static ERulesType ConvertGameVersionToRuleType(EGameVersion aVersion)
    {
        // Inverts ConvertRuleTypeToGameVersion by trying each ERulesType value in turn and
        // returning the first match. For example, Winter matches WinterRules.
        foreach (ERulesType ruleType in Enum.GetValues(typeof(ERulesType)))
        {
            if (ConvertRuleTypeToGameVersion(ruleType) == aVersion)
            {
                return ruleType;
            }
        }
        // Count is the result when no rule type converts to the given version.
        return ERulesType.Count;
    }
}
