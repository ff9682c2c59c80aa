/*
 * Shows one expansion's store details in a popup and sends its buttons to the rules screen, the
 * shop or a tutorial. SetInfos takes an ExpansionInfoPopupInfos, finds the store item containing
 * that expansion and fills the visuals from it. It also keeps that item in m_currentItem, which
 * each button handler then reads. The rules and shop handlers first call RemoveAllScreen with the
 * expansion selection and game list screens, then attach the new screen under whichever of
 * ExpansionSelectionScreen or GameFilterScreen exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpansionInfoPopupInfos {
	public EGameVersion Expansion;
}

public class ExpansionInfoPopup : allalor.screenmanager.BaseScreen
{
	[SerializeField]
	private Image m_ExpansionBoxArtImage = null;
	[SerializeField]
	private Image m_ExpansionIconImage = null;
	[SerializeField]
	private AutoLocalizationTMP m_ExpTitleText = null;
	[SerializeField]
	private AutoLocalizationTMP m_ExpDescText = null;
	[SerializeField]
	private GameObject m_LockObj = null;
	[SerializeField]
	private Button m_BuyBtn = null;
	[SerializeField]
	private Button m_TutoBtn = null;
	/// <summary>
	/// Item last drawn by UpdateVisual, which skips redrawing when the new item equals it; before
	/// any call it holds EGameVersion's default value.
	/// </summary>
	private EGameVersion m_currentItem;

	public override void SetInfos(object aInfos) {
		base.SetInfos(aInfos);
		// The cast has no type or null check, so aInfos must be an ExpansionInfoPopupInfos.
		EGameVersion lExpansion = ((ExpansionInfoPopupInfos)aInfos).Expansion;
		StoreItem lItem = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(lExpansion);
		UpdateVisual(lItem);
	}

	private void UpdateVisual(StoreItem aItem) {
		// Returns early when this item is already displayed, so repeated SetInfos calls for one
		// expansion do not rebuild the view.
		if (aItem.Item == m_currentItem) {
			return;
		}
		m_currentItem = aItem.Item;
		IAPStoreData lStoreData = MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore;
		Sprite lExpIcon = MonoSingleton<GameManager>.Instance.ExpansionDataMap.GetExpansionIcon(m_currentItem);

		m_ExpansionBoxArtImage.sprite = aItem.Img;
		m_ExpansionIconImage.sprite = lExpIcon;
		m_ExpTitleText.SetNewKey(aItem.TitleKey, ELocalizationSections.ESections.UI_HUD);
		m_ExpDescText.SetNewKey(aItem.DescKey, ELocalizationSections.ESections.UI_HUD);
		// The lock overlay shows, and the buy button stays disabled, only while the item has not
		// been bought.
		m_LockObj.SetActive(!lStoreData.IsBuy(m_currentItem));
		m_BuyBtn.interactable = !lStoreData.IsBuy(m_currentItem);
		// The tutorial button appears only for versions that GameManager says have a tutorial.
		m_TutoBtn.gameObject.SetActive(MonoSingleton<GameManager>.Instance.DoesGameVersionHaveTutorial(m_currentItem));
	}
		
	public void OnRulesClick()
	{
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, Screen, AmplitudeNavAction.create_game_expansion_rules, AmplitudeOtherAction.not_applicable);
        ERulesType lType = RulesScreen.ConvertGameVersionToRuleType(m_currentItem);
		RuleScreenInfos lRuleScreenInfo = new RuleScreenInfos();
		lRuleScreenInfo.m_ExpansionOpen = lType;
		lRuleScreenInfo.m_JustCloseScreen = true;
        // Turns this popup's cameras back on when the rules screen closes, undoing the
        // DisableScreenCameras call made after attaching it.
        lRuleScreenInfo.m_CallbackClose = () => 
		{
			EnableScreenCameras();
		};

		// Replace previous screen (cause of memory leak)
		MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveAllScreen(new System.Collections.Generic.List<EScreen>() { EScreen.ExpansionSelectionScreen, EScreen.GameListScreen });

		// The rules screen is attached under ExpansionSelectionScreen if it exists, else under
		// GameFilterScreen, else under None.
		EScreen lPrevScreen = EScreen.None;
		if(MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.ScreenExist(EScreen.ExpansionSelectionScreen)) {
			lPrevScreen = EScreen.ExpansionSelectionScreen;
		}
		else if (MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.ScreenExist(EScreen.GameFilterScreen)) {
			lPrevScreen = EScreen.GameFilterScreen;
		}

		MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.RulesScreen, lPrevScreen, lRuleScreenInfo, true);
		DisableScreenCameras();
	}

	public void OnBuyClick() {
		OnSecureClick(() => {
			EScreen lFrom = EScreen.None;
			if(MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.ScreenExist(EScreen.ExpansionSelectionScreen)) {
				lFrom = EScreen.ExpansionSelectionScreen;
			}
			else if (MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.ScreenExist(EScreen.GameFilterScreen)) {
				lFrom = EScreen.GameFilterScreen;
			}

			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, lFrom, EScreen.ShopScreen, AmplitudeNavAction.shop, AmplitudeOtherAction.not_applicable);
			MonoSingleton<AmplitudeManager>.Instance.ShopStart(AmplitudeShopEntryPoint.purchasable_item, m_currentItem);

			// The shop receives a two-element array: the shown item, then whether the current game
			// is private.
			object[] lInfos = new object[2] { m_currentItem, MonoSingleton<GameManager>.Instance.GameInfo.IsPrivate };

			// Replace previous screen (cause of memory leak)
			MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveAllScreen(new System.Collections.Generic.List<EScreen>() { EScreen.ExpansionSelectionScreen, EScreen.GameListScreen });

			MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.ShopScreen, lFrom, lInfos, true);
		});
	}

	public void OnTutorialClick() {
		OnSecureClick(() => {
			// On Yes it logs the choice and loads the tutorial for the shown item; only the No
			// branch calls UnlockInputs, after logging.
			GenericPopup.Show("CARC_UI_GENERIC_TUTORIAL_POPUP_DESC", ELocalizationSection.UI_HUD
				, "CARC_UI_GENERIC_TUTORIAL_POPUP_TITLE", ELocalizationSection.UI_HUD
				, GenericPopup.EPopupButtons.YesNo
				, delegate(GenericPopup.EPopupResult result) {
					if (result == GenericPopup.EPopupResult.Yes) {
						MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.TutorialConfirmationPopup, EScreen.ExpansionInformationPopup, AmplitudeNavAction.yes, AmplitudeOtherAction.not_applicable);
						MonoSingleton<GameManager>.Instance.LoadTuto(m_currentItem);
					}
					else {
						MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.TutorialConfirmationPopup, EScreen.ExpansionInformationPopup, AmplitudeNavAction.no, AmplitudeOtherAction.not_applicable);
						UnlockInputs();
					}
				});
		});
	}
}
