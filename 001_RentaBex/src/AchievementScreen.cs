/*
 * Lists achievements grouped by the game version that owns each one, with one tab per expansion
 * and an info panel for the selected entry. Awake pairs each version with its tab object and an
 * empty element list, hides tabs whose store item is not visible on the store, then instantiates
 * one prefab button per achievement and files it under its owner version. Start leaves only the
 * classic list showing and fills the info panel with the welcome achievement. Tab clicks swap
 * which version's list is active, and element clicks reach OnClick to update the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using allalor.screenmanager;
using UnityEngine.EventSystems;

public class AchievementScreen : BaseScreen
{
    public GameObject m_BtnAchievementPrefab;

    public GameObject m_AchievementContent;
    public AchievementInfo m_Info;

    [SerializeField] 
    private GameObject mInnsAndCathTab;
    [SerializeField]
    private GameObject mTradersAndBuildersTab;
    [SerializeField]
    private GameObject mPrincessAndDragonTab;
    [SerializeField]
    private GameObject mGingerbreadTab;

    /// <summary>
    /// Version whose elements are currently shown; OnCategoryClick compares against it to ignore a
    /// click on the tab already open.
    /// </summary>
    private EGameVersion m_CurrentCategory;

    /// <summary>
    /// Maps each game version to its tab object (the Key, null for Classic) and the achievement
    /// elements instantiated for it (the Value); HideElements and ShowElements do nothing for a
    /// version that has no entry here.
    /// </summary>
    private Dictionary<EGameVersion, KeyValuePair<GameObject, List<AchievementElement>>> mElementDict = 
        new Dictionary<EGameVersion, KeyValuePair<GameObject, List<AchievementElement>>>();

    protected override void Awake()
    {
        base.Awake();

        // Get Tab objects from prefab, bind with version type
        mElementDict.Add(EGameVersion.Classic, new KeyValuePair<GameObject, List<AchievementElement>>(null, new List<AchievementElement>())); // This one has no tab
        mElementDict.Add(EGameVersion.InnsAndCathedrals, new KeyValuePair<GameObject, List<AchievementElement>>(mInnsAndCathTab, new List<AchievementElement>()));
        mElementDict.Add(EGameVersion.TradersAndBuilders, new KeyValuePair<GameObject, List<AchievementElement>>(mTradersAndBuildersTab, new List<AchievementElement>()));
        mElementDict.Add(EGameVersion.PrincessAndDragon, new KeyValuePair<GameObject, List<AchievementElement>>(mPrincessAndDragonTab, new List<AchievementElement>()));
        mElementDict.Add(EGameVersion.Gingerbread, new KeyValuePair<GameObject, List<AchievementElement>>(mGingerbreadTab, new List<AchievementElement>()));

        // Check if given tab is not in the store, if so then hide it
        foreach (var tab in mElementDict.Keys)
        {
            // Only versions that are store items are checked, and a store item that GetStoreItem
            // cannot find (null) leaves its tab as it is.
            if (GameVersionHelper.IsStoreItem(tab))
            {
                StoreItem storeItem = CarcaStoreDataManager.Instance.GetStoreItem(tab);
                if (storeItem != null)
                {
                    if (!storeItem.VisibleOnStore)
                    {
                        mElementDict[tab].Key.SetActive(false);
                    }
                }
            }
        }

        // Instantiate all achievements
        for (int i = 0; i < AchievementManager.Instance.m_Data.Length - 1; i++)
        {
            GameObject swap = GameObject.Instantiate(m_BtnAchievementPrefab);
            AchievementElement element = swap.GetComponent<AchievementElement>();

            // The loop index is cast straight to the achievement enum, so data is looked up in
            // enum value order.
            var achievementData = AchievementManager.Instance.GetData((AchievementList)i);

            // Achievements with no data, of type NONE, or owned by a version with no dictionary
            // entry are not parented and not added to any list.
            if (achievementData != null && achievementData.m_Type != AchievementList.NONE && mElementDict.ContainsKey(achievementData.m_ExpansionOwner))
            {
                // Passes OnClick to the element with its data; OnClick fills the info panel from
                // an AchievementData.
                element.SetData(achievementData, OnClick);

                // SetParent keeps the world transform by default, so scale and position are reset
                // afterwards to sit the button inside the content container.
                swap.transform.SetParent(m_AchievementContent.transform);
                swap.transform.localScale = Vector3.one;
                swap.transform.localPosition = Vector3.zero;

                mElementDict[achievementData.m_ExpansionOwner].Value.Add(element);
            }
        }

        base.Awake();
    }

    void Start()
    {
        m_CurrentCategory = EGameVersion.Classic;
        OnCategoryClick(0);

        // Hides every expansion's elements so that only the classic elements stay as they were
        // instantiated.
        HideElements(EGameVersion.InnsAndCathedrals);
        HideElements(EGameVersion.TradersAndBuilders);
        HideElements(EGameVersion.PrincessAndDragon);
        HideElements(EGameVersion.Gingerbread);

        // Fills the info panel with the welcome achievement so it is not empty when the screen
        // opens.
        OnClick(AchievementManager.Instance.GetData(AchievementList.WELCOME_WAGON));
    }

    public void OnBackClick()
    {
        OnSecureClick(() =>
                      {
                          // With no previous screen to return to, navigation falls back to the
                          // profile screen; both branches report the transition to analytics
                          // before switching.
                          if (CanComeBackToLastScreen())
                          {
                              MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.AchievementScreen, GetLastScreen(), AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
                              ShowLastScreenAndCloseCurrent();
                          }
                          else
                          {
                              MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.AchievementScreen, EScreen.ProfileScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
                              // Force the go back to Game Selection
                              ShowScreenAndCloseCurrent(EScreen.ProfileScreen);
                          }
                      });
    }

    public void OnCategoryClick(int aIndex)
    {
        if ((int)m_CurrentCategory == aIndex)
            return;

        HideElements(m_CurrentCategory);

        // The int from the tab button is cast to the version enum, so each tab must pass its
        // version's numeric value.
        m_CurrentCategory = (EGameVersion)aIndex;
        ShowElements(m_CurrentCategory);
    }

    public void OnClick(AchievementData aData)
    {
        m_Info.SetInfo(aData);
    }

    private void HideElements(EGameVersion aCategory)
    {
        if (!mElementDict.ContainsKey(aCategory))
            return;

        for (int i = 0; i < mElementDict[aCategory].Value.Count; i++)
        {
            mElementDict[aCategory].Value[i].gameObject.SetActive(false);
        }
    }

    private void ShowElements(EGameVersion aCategory)
    {
        if (!mElementDict.ContainsKey(aCategory))
            return;

        for (int i = 0; i < mElementDict[aCategory].Value.Count; i++)
        {
            mElementDict[aCategory].Value[i].gameObject.SetActive(true);
        }

        // Gives the first shown element the EventSystem selection so keyboard or controller
        // navigation starts there; the bool test on the element skips one that has been destroyed.
        if (mElementDict[aCategory].Value.Count > 0)
        {
            if(mElementDict[aCategory].Value[0])
                EventSystem.current.SetSelectedGameObject(mElementDict[aCategory].Value[0].gameObject, new BaseEventData(EventSystem.current));
		}
    }
}
