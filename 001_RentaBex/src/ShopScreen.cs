/*
 * Shows the store as a scrolling list of rows, with a detail panel for one selected expansion, and
 * sends a buy press through a connectivity check to a purchase call. OnAwake builds one ShopItem
 * row per visible store item in InitStoreList and gives each row SelectShopItem as its callback.
 * SelectShopItem records the selection, redraws the panel through UpdateItemInfos and tells the
 * other rows they are not selected. A buy press sets m_BuyBtnPress, and Update then shows the
 * waiting screen after a short delay until the connectivity callback asks for it to be hidden.
 * Purchase result events reach OnTryToBuyNewContent, which detaches itself and refreshes the rows
 * and the panel.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using allalor.screenmanager;
using UnityEngine.Purchasing;


#region Main
public class ShopScreen : BaseScreen
{
    #region Fields
    /// <summary>
    /// Seconds a buy press waits before the waiting screen is attached; it is the starting value of
    /// the m_DelayDisplayLoadingConnection countdown.
    /// </summary>
    private const float DELAY_LOADING_CONNECTION = 0.5f;

    /// <summary>
    /// Row prefab instantiated once per visible store item; it must carry a ShopItem component,
    /// since InitStoreList uses GetComponent&lt;ShopItem&gt;() without a null check.
    /// </summary>
    [SerializeField]
    private GameObject m_ShopItemObj;
    [SerializeField]
    private ScrollRect m_ScollList;

    [Header("Info Item")]
    [SerializeField]
    private TextMeshProUGUI m_TitleExpansion;
    [SerializeField]
    private TextMeshProUGUI m_DescExpansion;
    [SerializeField]
    private TextMeshProUGUI m_PriceExpansion;
    [SerializeField]
    private Image m_ImgExpansion;
    [SerializeField]
    private Image m_LogoExpansion;

    [Header("Btn")]
    [SerializeField]
    private Button m_BtnBuy;
    [SerializeField]
    private Button m_BtnRestore;
    [SerializeField]
    private Button m_BtnTutorial;

    /// <summary>
    /// Expansion shown in the detail panel; None and Last mean no item, and UpdateItemInfos then
    /// takes its branch that empties the panel.
    /// </summary>
    private EGameVersion m_SelectedExpansion;
    /// <summary>
    /// Second element of the SetInfos array, handed back to ShowLastScreenAndCloseCurrent when the
    /// player leaves with the back button.
    /// </summary>
    private System.Object m_ScreenInfoForBack;
    /// <summary>
    /// True from a buy press until the connectivity callback runs; while true and nothing is shown
    /// yet, Update counts down toward showing the waiting screen.
    /// </summary>
    private bool m_BuyBtnPress;
    /// <summary>
    /// True only while this screen has the WaitingScreen attached, so Update removes only a screen
    /// that it added itself.
    /// </summary>
    private bool m_LoadingConnectionIsDisplay;
    /// <summary>
    /// Set by every connectivity callback, whatever the ping result; Update acts on it only once
    /// the waiting screen is actually displayed.
    /// </summary>
    private bool m_NeedToHideLoadingConnection;
    /// <summary>
    /// Together with m_WarningStoreIsDisplay, gates the store-unavailable popup in UpdateItemInfos.
    /// </summary>
    private bool m_WarningStoreIsAlreadyDisplayed;
    /// <summary>
    /// True while that popup is open; the popup's close callback clears it, so repeated panel
    /// refreshes do not stack several popups.
    /// </summary>
    private bool m_WarningStoreIsDisplay;
    private float m_DelayDisplayLoadingConnection = DELAY_LOADING_CONNECTION;
    #endregion

    #region Callback

    protected override void OnAwake()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::OnAwake ");

        // The restore button is hidden here, and OnRestorePurchaseClick does nothing beyond
        // logging.
        m_BtnRestore.gameObject.SetActive(false);
        // Builds the rows and picks a default item before base.OnAwake runs, so the detail panel
        // already has content.
        InitStoreList();
        base.OnAwake();
        MonoSingleton<CarcaStore_GogManager>.Instance.CheckDefaultUnlock();
    }

    private void Start()
    {
        Wait_CleanScreen();
    }

    /// <summary>
    /// Makes sure the background screen exists, then removes every other screen except the
    /// background, profile, shop and main menu screens.
    /// </summary>
    protected override void CleanScreen()
    {
        base.CleanScreen();

        if (!MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.BackGround))
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.BackGround);

        MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.BackGround, EScreen.ProfileScreen, EScreen.ShopScreen, EScreen.MainMenuScreen });
    }

    protected override void OnDestroy()
    {
        // Resets the static entry-point flag, which SelectShopItem reads to choose the analytics
        // entry point, so a later shop opened another way is not reported as opened from the main
        // menu.
        MainMenuScreen.m_OpenShopFromMainMenu = false;

        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::OnDestroy ");

        base.OnDestroy();
        // Listeners are removed only if the event manager still exists, which also covers
        // listeners left behind by a purchase whose result never arrived.
        if (MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<EGameVersion>(EGlobalEvent.OnBuyNewContentSucess, OnTryToBuyNewContent);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<EGameVersion>(EGlobalEvent.OnBuyNewContentFail, OnTryToBuyNewContent);
        }

        m_ImgExpansion = null;
        m_LogoExpansion = null;

        // DestroyImmediate is needed here: Destroy only removes the child at the end of the frame,
        // so childCount would never drop and the loop would never end.
        while (m_ScollList.content.childCount > 0)
            GameObject.DestroyImmediate(m_ScollList.content.transform.GetChild(0).gameObject);
    }

    protected override void RegisterEvents()
    {
        base.RegisterEvents();
    }

    protected override void UnregisterEvents()
    {
        base.UnregisterEvents();
    }


    #region Connectivity
    /// <summary>
    /// Lost connection method.
    /// </summary>
    public override void LostConnection(EErrorAsmodee error)
    {
        base.LostConnection(error);
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::LostConnection ");
        // Once the error popup is closed, the shop backs out only if the main menu screen is no
        // longer present.
        ConnectionPopupManager.Instance.ShowErrorPopup(error, () =>
        {
            if (!MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.MainMenuScreen))
                OnBackClick();
        });
    }
    #endregion


    #region loading Infos
    public override void SetInfos(System.Object aInfos)
    {
        base.SetInfos(aInfos);

        // A null argument keeps the default selection made by InitStoreList.
        if (aInfos != null)
        {

            if (ApplicationManager.useDebugLog)
                Debug.Log("ShopScreen::SetInfos " + aInfos.ToString());

            // Expects an object[] holding an EGameVersion at index 0 and the back-navigation info
            // at index 1; any other shape throws on the cast. Because the field is set before
            // SelectShopItem is called, the old and new values are equal there, so no focus
            // analytics event is sent.
            m_SelectedExpansion = (EGameVersion)((object[])aInfos)[0];
            SelectShopItem((EGameVersion)((object[])aInfos)[0]);
            m_ScreenInfoForBack = ((object[])aInfos)[1];
        }
    }

    #endregion

    protected override void Update()
    {
        base.Update();

        // Hiding runs before showing, so a frame in which the callback has finished removes the
        // waiting screen and does not restart the countdown.
        if (m_NeedToHideLoadingConnection && m_LoadingConnectionIsDisplay)
        {
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.WaitingScreen);
            m_NeedToHideLoadingConnection = false;
            m_LoadingConnectionIsDisplay = false;
            m_BuyBtnPress = false;
        }

        // Worked example: at 60 fps each frame subtracts about 0.0167 from 0.5, so the value drops
        // below zero after about 31 frames and the waiting screen is attached. If the ping answers
        // sooner, m_BuyBtnPress is already false and the screen never appears.
        if (m_BuyBtnPress && !m_LoadingConnectionIsDisplay)
        {
            if (m_DelayDisplayLoadingConnection < 0f)
            {
                m_LoadingConnectionIsDisplay = true;
                MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.WaitingScreen);
            }
            else
                m_DelayDisplayLoadingConnection -= Time.deltaTime;
        }
    }
    #endregion


    #region Callback Btn
    public void OnBackClick()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::OnBackClick " + this.name);

        OnSecureClick(() =>
        {
            // Selecting Last sends the focus event for the item being left and marks every row
            // whose expansion is not Last as not selected.
            SelectShopItem(EGameVersion.Last);
            MonoSingleton<AmplitudeManager>.Instance.ShopStop();
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.ShopScreen, GetLastScreen(), AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
            ShowLastScreenAndCloseCurrent(m_ScreenInfoForBack);
        });
    }
    public void OnBuyClick()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::OnBuyClick " + this.name);

        // GetStoreItem's result is used without a null check, so every selectable expansion needs
        // a store entry.
        StoreItem lStoreItem = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItem(m_SelectedExpansion);
        // Three paths follow: an item granted with an account while the player is logged out goes
        // through the login popup first; an item not yet bought goes straight to BuyGogStore after
        // the ping; an item already bought only logs.
        if (lStoreItem.GiveWithDOWAccount && !MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            m_BuyBtnPress = true;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.CheckConnectivity(resultPing =>
            {
                // Set before the ping result is checked, so Update removes the waiting screen on
                // success and on failure alike; clearing m_BuyBtnPress stops the countdown.
                m_NeedToHideLoadingConnection = true;
                m_BuyBtnPress = false;

                if (resultPing)
                {
                    // Purchase is attempted only after a successful login; on cancel or failure
                    // the analytics flag records that the user did not confirm.
                    LoginPopup.ShowLoginPopup(success =>
                    {
                        MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchase = true;
                        if (success)
                        {
                            MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchaseConfirmedUser = true;
                            BuyGogStore();
                        }
                        else
                        {
                            MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchaseConfirmedUser = false;
                            UnlockInputs(); // need to unlock inputs by hand as account is linked to GOG and no BDD sync is available yet
                            Debug.LogError("Login failed or canceled");
                        }
                    });
                }
                else
                {
                    MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchase = false;
                    // A failed ping goes through LostConnection, which shows the error popup and
                    // may back out of the shop.
                    LostConnection(EErrorAsmodee.Connectivity_NoConnection);
                }
            });
        }
        else if (!MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(m_SelectedExpansion))
        {
            m_BuyBtnPress = true;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.CheckConnectivity(resultPing =>
            {
                m_NeedToHideLoadingConnection = true;
                m_BuyBtnPress = false;

                if (resultPing)
                {
                    MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchase = true;
                    MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchaseConfirmedUser = true;
                    BuyGogStore();
                }
                else
                {
                    MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchase = false;
                    MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchaseConfirmedUser = false;
                    LostConnection(EErrorAsmodee.Connectivity_NoConnection);
                }
            });
        }
        else if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::OnBuyClick alreday has expansion " + this.name);
    }
    public void OnRulesClick()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::OnRulesClick " + this.name);

        OnSecureClick(() =>
        {
            // The rules screen is opened on the rule set that matches the selected expansion.
            ERulesType lRuleType = RulesScreen.ConvertGameVersionToRuleType(m_SelectedExpansion);

            RuleScreenInfos lInfos = new RuleScreenInfos();
            lInfos.m_ExpansionOpen = lRuleType;
            lInfos.m_JustCloseScreen = true;

            // Pairs with DisableScreenCameras below: closing the rules screen turns this screen's
            // cameras back on.
            lInfos.m_CallbackClose = () =>
            {
                EnableScreenCameras();
            };

            // The shop itself is kept in this list, so it stays under the rules screen;
            // RulesScreen is attached with ShopScreen given as its back target.
            MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.BackGround, EScreen.ProfileScreen, EScreen.ShopScreen });
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.RulesScreen, EScreen.ShopScreen, lInfos);

            DisableScreenCameras();
        });
    }
    //IOS ONLY
    public void OnRestorePurchaseClick()
    {
        // The method only logs, and the button that would call it is hidden in OnAwake.
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::OnRestorePurchaseClick " + this.name);

        if (ApplicationManager.useDebugLog)
            Debug.LogError("ShopScreen::OnRestorePurchaseClick IOS only");
    }
    public void OnClickTuto()
    {
        OnSecureClick(() =>
        {
            GenericPopup.Show("CARC_UI_GENERIC_TUTORIAL_POPUP_DESC", ELocalizationSection.UI_HUD, "CARC_UI_GENERIC_TUTORIAL_POPUP_TITLE", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.YesNo, (result) =>
            {
                // Only the No branch calls UnlockInputs; the Yes branch hands control to LoadTuto
                // for the selected expansion.
                if (result == GenericPopup.EPopupResult.Yes)
                {
                    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.TutorialConfirmationPopup, EScreen.TutrorialScreen, AmplitudeNavAction.yes, AmplitudeOtherAction.not_applicable);
                    MonoSingleton<GameManager>.Instance.LoadTuto(m_SelectedExpansion);
                }
                else
                {
                    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.TutorialConfirmationPopup, EScreen.MainMenuScreen, AmplitudeNavAction.no, AmplitudeOtherAction.not_applicable);
                    UnlockInputs();
                }
            });
        });
    }
    #endregion

    #region Buy Expansion
    private void BuyMobile()
    {
        OnSecureClick(() =>
        {
            if (ApplicationManager.useDebugLog)
                Debug.Log("ShopScreen::BuyMobile");

            // Listeners are attached before the purchase starts, so the result event reaches
            // OnTryToBuyNewContent, which removes both listeners again.
            if (!MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(m_SelectedExpansion))
            {
                MonoSingleton<GenericEventManager>.Instance.AddListener<EGameVersion>(EGlobalEvent.OnBuyNewContentSucess, OnTryToBuyNewContent);
                MonoSingleton<GenericEventManager>.Instance.AddListener<EGameVersion>(EGlobalEvent.OnBuyNewContentFail, OnTryToBuyNewContent);

                string lID = MonoSingleton<CarcaStoreDataManager>.Instance.GetItemContainingExpansionMobile(m_SelectedExpansion).Product_Name_Unified.ToString();

                if (!string.IsNullOrEmpty(lID))
                {
                    // Expansions unlocked with an account skip the in-app store and report success
                    // directly to GameManager.
                    if (MonoSingleton<CarcaStoreDataManager>.Instance.IsUnlockWithAccount.Contains(m_SelectedExpansion))
                    {
                        MonoSingleton<GameManager>.Instance.BuyNewContentSucess(m_SelectedExpansion, isUnlockWithSSF: true);
                    }
                    else
                    {
                        MonoSingleton<InAppPurchase.InAppStore>.Instance.BuyProduct(lID);
                    }
                }
                else
                    Debug.LogError("ShopScreen::BuyMobile no found item to purchase");

            }
        });
    }
    private void BuyEpicStore()
    {
        // Only logs; no purchase is started on this path.
        OnSecureClick(() =>
        {
            if (ApplicationManager.useDebugLog)
                Debug.Log("ShopScreen::BuyEpicStore");
        });
    }
    private void BuyGogStore()
    {
        OnSecureClick(() =>
        {
            if (ApplicationManager.useDebugLog)
                Debug.Log("ShopScreen::BuyGogStore");

            // Hands the selected expansion to CarcaStore_GogManager; unlike BuyMobile and
            // BuySteam, this method registers no result listeners itself.
            MonoSingleton<CarcaStore_GogManager>.Instance.BuyProduct(m_SelectedExpansion);
        });
    }
    private void BuySteam()
    {
        OnSecureClick(() =>
        {
            if (ApplicationManager.useDebugLog)
                Debug.Log("ShopScreen::BuySteam");


            // Registers the result listeners only; no purchase call is made in this method.
            MonoSingleton<GenericEventManager>.Instance.AddListener<EGameVersion>(EGlobalEvent.OnBuyNewContentSucess, OnTryToBuyNewContent);
            MonoSingleton<GenericEventManager>.Instance.AddListener<EGameVersion>(EGlobalEvent.OnBuyNewContentFail, OnTryToBuyNewContent);
        });
    }
    #endregion

    #region Update Display Infos
    private void UpdateItemInfos()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::UpdateItemInfos ");

        // None and Last fall through to the else branch, which clears every text and sprite and
        // disables the buy button.
        if (m_SelectedExpansion != EGameVersion.None && m_SelectedExpansion != EGameVersion.Last)
        {
            if (ApplicationManager.useDebugLog)
                Debug.Log("ShopScreen::UpdateItemInfos " + m_SelectedExpansion.ToString());


            StoreItem lStoreItem = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(m_SelectedExpansion);
            IAPStoreData lStoreData = MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore;

            // Buyable means the containing item is not yet owned and is marked purchasable; the
            // later price-label rules read this value back, so it must be set first.
            m_BtnBuy.interactable = !lStoreData.IsBuy(lStoreItem.Item) && lStoreItem.CanBePurchased;
            m_ImgExpansion.sprite = lStoreItem.Img;
            Sprite lLogoSprite = MonoSingleton<GameManager>.Instance.ExpansionDataMap.GetExpansionIcon(m_SelectedExpansion);
            m_LogoExpansion.sprite = lLogoSprite;
            m_TitleExpansion.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, lStoreItem.TitleKey);
            m_DescExpansion.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, lStoreItem.DescKey);

            // The generic buy label is written first and may be overwritten by the checks below.
            // For example, an unowned, purchasable item granted with an account gets the login
            // label, and an owned item gets the acquired label.
            UpdateItemInfos_Gog();

            if (lStoreItem.GiveWithDOWAccount && m_BtnBuy.interactable)
            {
                m_PriceExpansion.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_PROFILE_SCREEN_LOGIN_BUTTON");
            }

            if (!m_BtnBuy.interactable)
            {
                m_PriceExpansion.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_EXPANSION_ACQUIRED");
            }

            // On a mobile platform with the in-app store not ready, the button is disabled and the
            // generic buy label is shown, overriding the labels set above; the && order means
            // InAppStore.Instance is read only on mobile.
            if (Application.isMobilePlatform && !InAppPurchase.InAppStore.Instance.IsReady && !lStoreItem.GiveWithDOWAccount)
            {
                m_BtnBuy.interactable = false;
                m_PriceExpansion.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_GENERIC_BUY_BUTTON");

                // The popup opens only if no earlier one is still showing, so refreshes made while
                // it is open do not add another.
                if (!m_WarningStoreIsAlreadyDisplayed && !m_WarningStoreIsDisplay)
                {
                    m_WarningStoreIsDisplay = true;

                    GenericPopup.Show(
                        "CARC_ERROR_IN_APP_PURCHASES_NOT_ALLOWED",
                        ELocalizationSection.Error_msg,
                        GenericPopup.EPopupButtons.Ok,
                        (result) => { m_WarningStoreIsDisplay = false; }
                    );
                }
            }

            // Hide Howto Play button if the selected game version does not have a tutorial to display
            m_BtnTutorial.gameObject.SetActive(MonoSingleton<GameManager>.Instance.DoesGameVersionHaveTutorial(m_SelectedExpansion));
        }
        else
        {
            if (ApplicationManager.useDebugLog)
                Debug.LogError("ShopScreen::UpdateItemInfos package null");

            m_TitleExpansion.text = string.Empty;
            m_DescExpansion.text = string.Empty;
            m_PriceExpansion.text = string.Empty;

            m_BtnBuy.interactable = false;
            m_ImgExpansion.sprite = null;
            m_LogoExpansion.sprite = null;
        }
    }
    private void UpdateItemInfos_Mobile()
    {
        // Nothing changes unless the in-app store is ready, so the price text keeps its previous
        // value.
        if (MonoSingleton<InAppPurchase.InAppStore>.Instance.IsReady)
        {
            StoreItem lStoreItem = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(m_SelectedExpansion);
            // Assumes the item is a StoreItem_Mobile; any other StoreItem type throws on this
            // cast.
            string lID = ((StoreItem_Mobile)lStoreItem).Product_Name_Unified.ToString();

            Product lProduct = MonoSingleton<InAppPurchase.InAppStore>.Instance.GetProductFromUnifiedID(lID);
            if (lProduct != null)
            {
                // Uses the store's own localized price string for the product, so currency and
                // formatting come from the store.
                m_PriceExpansion.text = lProduct.metadata.localizedPriceString;
            }
            else
                Debug.LogError("ShopScreen::UpdateItemInfos no found item to purchase");
        }
    }
    private void UpdateItemInfos_EpicStore()
    {
        m_PriceExpansion.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_BUY_BUTTON");
    }
    /// <summary>
    /// Writes the generic buy label; UpdateItemInfos may replace it right after this call.
    /// </summary>
    private void UpdateItemInfos_Gog()
    {
        m_PriceExpansion.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_BUY_BUTTON");
    }
    private void UpdateItemInfos_Steam()
    {
        m_PriceExpansion.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_BUY_BUTTON");
    }
    #endregion

    #region Others
    private void InitStoreList()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::InitStoreList");

        // Stays -1 unless some visible item is not owned; otherwise it holds that item's index in
        // StoreItems, not the row index.
        int lDefaultSelectItem = -1;

        for (int i = 0; i < MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems.Count; i++)
        {
            if (!MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[i].VisibleOnStore)
                continue;

            if (ApplicationManager.useDebugLog)
                Debug.Log("ShopScreen::InitStoreList add " + MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[i].Item);

            StoreItem lTmpItem = MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[i];
            GameObject lArticle = Instantiate(m_ShopItemObj) as GameObject;
            ShopItem lArticleScript = lArticle.GetComponent<ShopItem>();
            lArticleScript.SetInfos(lTmpItem, SelectShopItem);

            // SetParent keeps world values by default, so scale and position are reset to fit the
            // row inside the list content.
            lArticle.transform.SetParent(m_ScollList.content);
            lArticle.transform.localScale = Vector3.one;
            lArticle.transform.localPosition = Vector3.zero;

            // Only the first visible, unowned item is recorded.
            if (!MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(lTmpItem.Item) && lDefaultSelectItem == -1)
                lDefaultSelectItem = i;
        }

        if (MonoSingleton<CarcaStoreDataManager>.Instance.DefaultMobileItem != EGameVersion.None || MonoSingleton<CarcaStoreDataManager>.Instance.DefaultMobileItem != EGameVersion.Last)
        {
            IAPStoreData lStoreData = MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore;
            // DefaultMobileItem is used unless it is already owned and an unowned visible item
            // exists. Worked example: StoreItems [A visible owned, B hidden, C visible unowned]
            // with default A gives lDefaultSelectItem 2, so C is selected.
            EGameVersion lSelectItem = MonoSingleton<CarcaStoreDataManager>.Instance.DefaultMobileItem;
            if (MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(MonoSingleton<CarcaStoreDataManager>.Instance.DefaultMobileItem) && lDefaultSelectItem != -1)
            {
                lSelectItem = MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[lDefaultSelectItem].Item;
            }

            ShopItem lShopItem = null;
            // Every row whose expansion matches is clicked; the loop does not stop at the first
            // match.
            for (int j = 0; j < m_ScollList.content.childCount; j++)
            {
                lShopItem = m_ScollList.content.GetChild(j).GetComponent<ShopItem>();
                if (lShopItem != null && lShopItem.GameExpansion == lSelectItem)
                {
                    lShopItem.OnSelectItemClick();
                }
            }
        }
    }

    private void SelectShopItem(EGameVersion aExpansion)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::SelectShopItem " + aExpansion.ToString());

        // Sends the focus event with m_SelectedExpansion as it stands before the assignment below,
        // that is, the item being left, and only when both values are real and different; the
        // entry point depends on the static main-menu flag.
        if (m_SelectedExpansion != aExpansion && aExpansion != EGameVersion.None && m_SelectedExpansion != EGameVersion.None)
        {
            if (MainMenuScreen.m_OpenShopFromMainMenu)
            {
                MonoSingleton<AmplitudeManager>.Instance.ShopItemFocus(AmplitudeShopEntryPoint.shop_button, m_SelectedExpansion);
            }
            else
            {
                MonoSingleton<AmplitudeManager>.Instance.ShopItemFocus(AmplitudeShopEntryPoint.purchasable_item, m_SelectedExpansion);
            }
        }

        m_SelectedExpansion = aExpansion;

        if (m_SelectedExpansion == EGameVersion.None || m_SelectedExpansion == EGameVersion.Last)
        {
            if (ApplicationManager.useDebugLog)
                Debug.Log("ShopScreen::SelectShopItem product is not found");

            // A None or Last request is replaced by the store's DefaultMobileItem before the panel
            // is redrawn.
            if (MonoSingleton<CarcaStoreDataManager>.Instance.DefaultMobileItem != EGameVersion.None || MonoSingleton<CarcaStoreDataManager>.Instance.DefaultMobileItem != EGameVersion.Last)
            {
                m_SelectedExpansion = MonoSingleton<CarcaStoreDataManager>.Instance.DefaultMobileItem;
            }
        }

        UpdateItemInfos();

        ShopItem lShopItem = null;
        // Rows are compared with the requested aExpansion, not with the value after that
        // replacement, when they are told that another item was selected.
        for (int i = 0; i < m_ScollList.content.childCount; i++)
        {
            lShopItem = m_ScollList.content.GetChild(i).GetComponent<ShopItem>();
            if (lShopItem != null && lShopItem.GameExpansion != aExpansion)
            {
                lShopItem.OnClickOtherItem();
            }
        }
    }

    /// <summary>
    /// One handler serves both the success and the failure events; the argument is only logged.
    /// </summary>
    void OnTryToBuyNewContent(EGameVersion aNewContent)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::OnTryToBuyNewContent " + aNewContent.ToString());

        // Both listeners are removed on the first result, so one purchase attempt is handled only
        // once.
        MonoSingleton<GenericEventManager>.Instance.RemoveListener<EGameVersion>(EGlobalEvent.OnBuyNewContentSucess, OnTryToBuyNewContent);
        MonoSingleton<GenericEventManager>.Instance.RemoveListener<EGameVersion>(EGlobalEvent.OnBuyNewContentFail, OnTryToBuyNewContent);

        ShopItem lShopItem = null;
        for (int i = 0; i < m_ScollList.content.childCount; i++)
        {
            lShopItem = m_ScollList.content.GetChild(i).GetComponent<ShopItem>();
            if (lShopItem != null)
            {
                lShopItem.UpdateStatus();
            }
        }

        // The panel is redrawn after the rows, so the buy button and price label reflect the new
        // ownership state.
        UpdateItemInfos();

    }
    #endregion
}
#endregion
