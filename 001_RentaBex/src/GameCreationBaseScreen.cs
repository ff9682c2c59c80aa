/*
 * Base for the game-creation step screens, holding the online and private settings, the previous
 * and next screens and the back and next navigation. SetInfos must run before Start, since
 * UpdateTitle and OnDestroy read m_InitInfo. It either writes a passed GameCreationInfo into
 * GameManager.GameInfo or builds one from GameInfo, and subscribes to invitation-denied events for
 * online games. Start then loads the subclass's prefs and sets the title. OnDestroy saves prefs
 * and unsubscribes.
 */
using com.zenmerix.@async;
using LorvaTor.Localization;
using TMPro;
using UnityEngine;


public class GameCreationInfo
{
	public bool IsOnlineGame;
	public bool IsPrivateGame;
}

public class GameCreationBaseScreen : allalor.screenmanager.BaseScreen
{
	[SerializeField]
	private TextMeshProUGUI m_Title = null;

	/// <summary>
	/// Set by SetInfos and never left null there; read by UpdateTitle, OnDestroy and OnNextClick.
	/// </summary>
	protected GameCreationInfo m_InitInfo;
	protected EScreen m_PreviousScreen;
	protected EScreen m_NextScreen;

	/// <summary>
	/// True until Start begins; SetAmplitude logs nothing while it is set.
	/// </summary>
	private bool m_IsOnInit = true;

	protected virtual void Start()
	{
		m_IsOnInit = false;

		LoadGamePrefs();
		UpdateTitle();
	}

	protected override void OnDestroy()
	{
		SaveGamePrefs();

		if (m_InitInfo.IsOnlineGame && MonoSingleton<GenericEventManager>.IsInstantiated)
		{
			MonoSingleton<GenericEventManager>.Instance.RemoveListener<ErrorRequest>(EGlobalEvent.OnInvitationDenied, OnInvitationDenied);
		}

		base.OnDestroy();
	}

	public override void SetInfos(object aInfos) {
		base.SetInfos(aInfos);

		// A null info, or one of another type, makes the screen read its settings from GameInfo
		// instead of writing them into it.
		m_InitInfo = aInfos as GameCreationInfo;

		if(m_InitInfo != null)
		{
			MonoSingleton<GameManager>.Instance.GameInfo.IsOnline = m_InitInfo.IsOnlineGame;
			MonoSingleton<GameManager>.Instance.GameInfo.IsPrivate = m_InitInfo.IsPrivateGame;
		}
		else
		{
			m_InitInfo = new GameCreationInfo();
			m_InitInfo.IsOnlineGame = MonoSingleton<GameManager>.Instance.GameInfo.IsOnline;
			m_InitInfo.IsPrivateGame = MonoSingleton<GameManager>.Instance.GameInfo.IsPrivate;
		}

		if (m_InitInfo.IsOnlineGame)
		{
			// Removed again in OnDestroy under the same IsOnlineGame test.
			MonoSingleton<GenericEventManager>.Instance.AddListener<ErrorRequest>(EGlobalEvent.OnInvitationDenied, OnInvitationDenied);
		}
	}

	public override void LostConnection(EErrorAsmodee error)
	{
		base.LostConnection(error);
		// From the error popup's callback, goes to the main menu unless a main menu screen already
		// exists.
		ConnectionPopupManager.Instance.ShowErrorPopup(error, delegate
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, Screen, EScreen.MainMenuScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
			if (!MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.ScreenExist(EScreen.MainMenuScreen))
			{
				// We close first the rules if they exist to close properly this previous screen and avoid the expansion current texture change wrongly
				if(MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.ScreenExist(EScreen.RulesScreen))
				{
					MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(EScreen.RulesScreen);
				}

				ShowScreenAndCloseCurrent(EScreen.MainMenuScreen, false, null);
			}
		});
	}

	public void OnBackClick()
	{
		OnSecureClick(delegate
		{
			OnNavigatePreviousScreen();
			// Goes back to the screen this one came from when the screen manager allows it,
			// otherwise to the fixed m_PreviousScreen.
			if(CanComeBackToLastScreen())
			{
				MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, Screen, GetLastScreen(), AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
				ShowLastScreenAndCloseCurrent();
			}
			else
			{
				MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, Screen, m_PreviousScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
				ShowScreenAndCloseCurrent(m_PreviousScreen, false, null);
			}
		});
	}

	public void OnNextClick()
	{
		OnSecureClick(delegate
		{
			OnNavigateNextScreen();
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, Screen, m_NextScreen, AmplitudeNavAction.ok, AmplitudeOtherAction.not_applicable);
			// The same GameCreationInfo is forwarded, so the next step keeps the online and
			// private settings.
			ShowScreenAndCloseCurrent(m_NextScreen, true, m_InitInfo);
		});
	}

	/// <summary>
	/// Empty hooks that subclasses override to act on navigation and to load or save their prefs.
	/// </summary>
	protected virtual void OnNavigatePreviousScreen() {}
	protected virtual void OnNavigateNextScreen() {}

	protected virtual void LoadGamePrefs() {}
	protected virtual void SaveGamePrefs() {}

	private void UpdateTitle()
	{
		// Online games get the online-creation title; local games use the local button's text.
		if (m_InitInfo.IsOnlineGame)
		{
			m_Title.text = LocalizationInterface.GetLocalizedText("UI_HUD/CARC_UI_CREATE_ONLINE_GAME_TITLE");
		}
		else
		{
			m_Title.text = LocalizationInterface.GetLocalizedText("UI_HUD/CARC_UI_MAIN_MENU_LOCAL_BUTTON");
		}
	}

	protected void SetAmplitude(AmplitudeNavAction aAmplitudeOtherAction)
	{
		if (m_IsOnInit)
			return;

		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, Screen, aAmplitudeOtherAction, AmplitudeOtherAction.not_applicable);
	}

	private void OnInvitationDenied(ErrorRequest aError)
	{
		string lMessage = LocalizationUtil.LocalizeString(ELocalizationSection.Error_msg, "CARC_ERROR_GENERIC_DECLINE_INVITE");

		GenericPopup.Show(lMessage, ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok, null);

		// Resets the game info after showing the declined-invitation message, then leaves for the
		// main menu.
		MonoSingleton<GameManager>.Instance.GameInfo.Reset("GameManager");

		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, Screen, EScreen.MainMenuScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
		ShowScreenAndCloseCurrent(EScreen.MainMenuScreen, false, null);
	}
}
