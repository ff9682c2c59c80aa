/*
 * Represents one entry of the rules-and-tutorials list for a single game version. SetElement must
 * run before either click handler, because it stores the version both of them use. It also sets
 * the localized title and the version's icon, and it shows the tutorial button only when that
 * version has a tutorial. The rules button replaces this screen with the rules screen opened on
 * the matching rules type, and the tutorial button asks for confirmation before loading the
 * tutorial.
 */
using allalor.screenmanager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RulesNTutorialsElement : MonoBehaviour
{

    public TextMeshProUGUI m_ExpNameText;
    public Image m_ShieldImage;
    public Button m_RulesButton;
    public Button m_TutorialButton;

    private EGameVersion m_Expansion;

    #region public functions
    public void SetElement(StoreItem aExpData, EGameVersion expansion)
    {
        // The title goes through the AutoLocalizationTMP on the same object, which must exist
        // there.
        m_ExpNameText.gameObject.GetComponent<AutoLocalizationTMP>().SetNewKey(aExpData.TitleKey, ELocalizationSections.ESections.UI_HUD);
        Sprite sprite = MonoSingleton<GameManager>.Instance.ExpansionDataMap.GetExpansionIcon(expansion);
        m_ShieldImage.sprite = sprite;

        m_Expansion = expansion;
        m_TutorialButton.gameObject.SetActive(MonoSingleton<GameManager>.Instance.DoesGameVersionHaveTutorial(m_Expansion));
    }

    public void OnRulesClick()
    {
        // The rules type passed to the rules screen comes from RulesScreen's version-to-rules
        // mapping for this entry's version.
        ERulesType rulesToOpen = RulesScreen.ConvertGameVersionToRuleType(m_Expansion);

        RuleScreenInfos infoTabOpenned = new RuleScreenInfos();
        infoTabOpenned.m_ExpansionOpen = rulesToOpen;
        infoTabOpenned.m_JustCloseScreen = true;
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.RulesNTutorialsScreen);
        MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.RulesScreen, EScreen.RulesNTutorialsScreen, infoTabOpenned);
    }

    public void OnTutorialClick()
    {
        GenericPopup.Show("CARC_UI_GENERIC_TUTORIAL_POPUP_DESC",
                          ELocalizationSection.UI_HUD,
                          "CARC_UI_GENERIC_TUTORIAL_POPUP_TITLE",
                          ELocalizationSection.UI_HUD,
                          GenericPopup.EPopupButtons.YesNo,
                          (result) =>
                          {
                              // Only a Yes result loads the tutorial; any other result just
                              // records the refusal.
                              if (result == GenericPopup.EPopupResult.Yes)
                              {
                                  MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.TutorialConfirmationPopup, EScreen.TutrorialScreen, AmplitudeNavAction.yes, AmplitudeOtherAction.not_applicable);
                                  MonoSingleton<GameManager>.Instance.LoadTuto(m_Expansion);
                              }
                              else
                              {
                                  MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.TutorialConfirmationPopup, EScreen.RulesNTutorialsScreen, AmplitudeNavAction.no, AmplitudeOtherAction.not_applicable);
                              }
                          }
                        );
    }
    #endregion
}
