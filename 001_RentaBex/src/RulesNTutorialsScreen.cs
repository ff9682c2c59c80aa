/*
 * Builds the rules-and-tutorials list once, in Awake, by walking every EGameVersion value except
 * the Last sentinel and creating one element for each version that passes the filters. A version
 * that is not a store item gets a StoreItem built here that carries only the base-game title key.
 * The back button returns to the option screen.
 */
using UnityEngine;
using allalor.screenmanager;

public class RulesNTutorialsScreen : BaseScreen
{
    [SerializeField]
    private GameObject m_RulesNTutorialsElementPrefab;

    [SerializeField]
    private Transform m_RulesNTutorialsElementParent;

    #region OnScreen Functions
    protected override void Awake()
    {
        base.Awake();
        StoreItem lData = null;

        foreach (EGameVersion lVersion in System.Enum.GetValues(typeof(EGameVersion)))
        {
            if (lVersion == EGameVersion.Last)
                continue;

            lData = null;
            if (GameVersionHelper.IsStoreItem(lVersion))
            {
                lData = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItem(lVersion);
            }
            else
            {
                lData = new StoreItem();
                lData.TitleKey = "CARC_UI_GENERIC_EXPANSIONS_BASE_GAME_NAME";
            }

            // A store version with no store data is skipped, and an error is logged only when
            // debug logging is on.
            if (lData == null)
            {
                if (ApplicationManager.useDebugLog)
                {
                    Debug.LogError("CreateGameScreen2::Awake store item is null");
                }
                continue;
            }

            // Versions that cannot be purchased or are hidden in the store are skipped, except
            // Classic, which is always kept here.
            if ((lData.CanBePurchased == false || lData.VisibleOnStore == false) && lVersion != EGameVersion.Classic)
            {
                continue;
            }

            // A version is dropped only when it has no tutorial and also maps to ERulesType.Count,
            // which stands for no rules tab.
            if((MonoSingleton<GameManager>.Instance.DoesGameVersionHaveTutorial(lVersion) == false
                && RulesScreen.ConvertGameVersionToRuleType(lVersion) == ERulesType.Count))
            {
                continue;
            }

            GameObject lGO = Instantiate(m_RulesNTutorialsElementPrefab);
            // SetElement runs before reparenting; scale and position are reset after the move into
            // the list.
            lGO.GetComponent<RulesNTutorialsElement>().SetElement(lData, lVersion);
            lGO.transform.SetParent(m_RulesNTutorialsElementParent);
            lGO.transform.localScale = Vector3.one;
            lGO.transform.localPosition = Vector3.zero;
        }
    }
    #endregion

    #region Events
    public void OnBackClick()
    {
        OnSecureClick(() =>
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.RulesNTutorialsScreen, EScreen.OptionScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
            ShowScreenAndCloseCurrent(EScreen.OptionScreen);
        });
    }
    #endregion
}
