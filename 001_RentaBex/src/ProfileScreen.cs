/*
 * Shows the signed-in player's profile (name, rank, game statistics, karma stars, avatar and
 * favorite colour) and handles navigation away from it. Awake shows the loading panel and checks
 * connectivity. Start reads the favorite colour and draws the locally saved numbers through
 * UpdateInfo. If the connectivity check succeeds, the cloud game data later overwrites them
 * through OnGetGameDataSuccess. A player-changed event redraws from local data again, and every
 * path off the screen except logout saves the chosen colour first.
 */
using allalor.screenmanager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using com.zenmerix;


public class ProfileScreen : BaseScreen
{
	private const float TIMER_CONNEXION_ERROR = 10f;
	
	public TextMeshProUGUI m_PlayerNameText;
	public TextMeshProUGUI m_RankingText;
	public TextMeshProUGUI m_TotalGameText;
	public TextMeshProUGUI m_LifeTimePtsText;
	public TextMeshProUGUI m_GameWonText;
	//Extra
	public TextMeshProUGUI m_TotalRoadText;
	public TextMeshProUGUI m_TotalCastleText;
	public TextMeshProUGUI m_TotalAbbeyText;
	public Image m_PlayerAvatarImage;
	public GameObject m_MaskAvatarImage;
	public Image m_OnlineDotImage;

	/// <summary>
	/// One star object per karma threshold; entry i is matched against GameManager.m_KarmaLevel[i],
	/// so that array needs at least as many entries.
	/// </summary>
	public GameObject[] m_KarmaObj;

	
	public string m_NAKey;
	/// <summary>
	/// Exactly six entries are assumed: OnSelectColor indexes 0 to 5 without checking the length.
	/// </summary>
	public ButtonAnimator[] m_ColorAnimator;
	private int m_FavoriteColor;
	
	private GenericPopup m_Popup;
	public GameObject m_ProfilePNL;
	public GameObject m_LoadingPNL;
	/// <summary>
	/// Set by LostConnection so the two checks in Awake do not open a second error popup.
	/// </summary>
	private bool m_PopupLostConnectionDisplayed;

	private PlayerAvatarLoader m_playerAvatarLoader;

	protected override void Awake()
	{
		base.Awake();

		// The loading panel stays up until UpdateInfo, called from Start, swaps the two panels.
		m_LoadingPNL.SetActive(true);
		m_ProfilePNL.SetActive(false);

		// When the manager is not initialized, no ping is attempted and the connection error is
		// shown straight away.
		if (!AsmodeeManager2.IsInitialized)
        {
			if (!m_PopupLostConnectionDisplayed)
			{
				LostConnection(EErrorAsmodee.Connectivity_NoConnection);
			}
		}
        else
        {
			// The callback may run after Start has drawn local data, so the cloud values it
			// requests replace those already on screen.
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.CheckConnectivity(delegate (bool result)
			{
				if (ApplicationManager.useDebugLog && UnityEngine.Debug.isDebugBuild)
				{
					UnityEngine.Debug.Log("ProfileScreen::Awake ping:" + result);
				}

				if (result && AsmodeeManager2.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
				{
					RestAPIManager.GameDataRestAPIModule.GetSelfGameData(OnGetGameDataSuccess);

					// The listener is only added on a successful check; OnDestroy removes it
					// either way.
					MonoSingleton<GenericEventManager>.Instance.AddListener<com.zenmerix.Player>(EGlobalEvent.OnDOWPlayerChanged, OnUpdatePlayerInfo);
					MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.UpdateFromServer();
				}
				else if (!m_PopupLostConnectionDisplayed)
				{
					LostConnection(EErrorAsmodee.Connectivity_NoConnection);
				}
			});
		}
		
	}

	private void DowManager_OnDuplicateSessionError(com.zenmerix.@async.ErrorRequest aError)
	{
		Debug.Log("ProfileScreen :: DowManager_OnDuplicateSessionError");

		OnBackClick();
	}

	private void Start()
	{
		// The saved colour index is applied to the animators before the first draw; see
		// OnSelectColor.
		m_FavoriteColor = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_FavoriteColor;
		OnSelectColor(m_FavoriteColor);

		UpdateInfo();

		Wait_CleanScreen();
	}
	
	protected override void CleanScreen()
	{
        base.CleanScreen();

		// BackGround is attached first if absent, so it exists when it is named in the
		// RemoveAllScreen list below.
		if (!MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.BackGround))
		{
			MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.BackGround);
		}

		MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(new List<EScreen>
		{
			EScreen.BackGround,
			EScreen.Avatar,
			EScreen.ProfileScreen,
			EScreen.LoginPopup
		});
	}

	protected override void Update()
	{
		base.Update();

        // Runs every frame, so the dot colour follows login state changes without any event.
        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
			m_OnlineDotImage.color = MonoSingleton<GameManager>.Instance.m_DotOnlineColor;
		}
		else
		{
			m_OnlineDotImage.color = MonoSingleton<GameManager>.Instance.m_DotOfflineColor;
		}
    }

	/// <summary>
	/// Callback for RetryGetAchievement from OnAchievementClick: it takes down the waiting screen
	/// that was attached there, then navigates the same way as the ready branch. The award list is
	/// not read.
	/// </summary>
	private void OnAchievementUnlockedList(List<RentaBex.Common.Plugin.Network.AwardStructure> aAwardList)
	{
		MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.WaitingScreen);

		OnSecureClick(() =>
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.ProfileScreen, EScreen.AchievementScreen, AmplitudeNavAction.achievement);
			MonoSingleton<IglooSaveGameManager>.Instance.SaveFavoriteColor(m_FavoriteColor);
			ShowScreenAndCloseCurrent(EScreen.AchievementScreen, true, null, true);
		});
	}

	protected override void OnDestroy()
	{
		// Each manager is checked with IsInstantiated so teardown only touches managers that still
		// exist.
		if (ScreenManager.IsInstantiated)
        {
			MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.WaitingScreen);	
		}

		if (GenericEventManager.IsInstantiated)
        {
			MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.Player>(EGlobalEvent.OnDOWPlayerChanged, OnUpdatePlayerInfo);	
		}


		if (m_playerAvatarLoader != null) {
			m_playerAvatarLoader.Clean ();
		}

		base.OnDestroy();
	}

	#region EVENT
	
	public void OnBackClick()
	{
		// The colour is saved before either navigation branch, because the screen is closed in
		// both.
		OnSecureClick(() =>
		{
			MonoSingleton<IglooSaveGameManager>.Instance.SaveFavoriteColor(m_FavoriteColor);

			// With no previous screen to return to, the main menu is the fallback target.
			if (CanComeBackToLastScreen())
            {
				MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.ProfileScreen, GetLastScreen(), AmplitudeNavAction.back);
				ShowLastScreenAndCloseCurrent();
			}
			else
            {
				MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.ProfileScreen, EScreen.MainMenuScreen, AmplitudeNavAction.back);
				ShowScreenAndCloseCurrent(EScreen.MainMenuScreen, false, null, false);
			}
		});
	}
	
	public void OnAchievementClick()
	{
		// When achievements are not ready, a waiting screen is attached and the retry result
		// continues in OnAchievementUnlockedList.
		if (MonoSingleton<AchievementManager>.Instance.mIsAchievementReady)
        {
			OnSecureClick(() =>
			{
				MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.ProfileScreen, EScreen.AchievementScreen, AmplitudeNavAction.achievement);
				MonoSingleton<IglooSaveGameManager>.Instance.SaveFavoriteColor(m_FavoriteColor);
				ShowScreenAndCloseCurrent(EScreen.AchievementScreen, true, null, true);
			});
		}
		else
        {
			MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.WaitingScreen);
			MonoSingleton<AchievementManager>.Instance.RetryGetAchievement(OnAchievementUnlockedList);
		}
	}

	public void OnLoginLogoutClick()
	{
		OnSecureClick(() =>
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.ProfileScreen, AmplitudeScreen.LogoutConfirmationPopup, AmplitudeNavAction.logout);

			// Only a logged-in player gets the confirmation popup; otherwise logout completes
			// immediately and returns to the main menu.
			if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
			{
				GenericPopup.Show("CARC_UI_PROFILE_SCREEN_LOGOUT_BUTTON_POPUP",
												ELocalizationSection.UI_HUD,
												"CARC_UI_PROFILE_SCREEN_LOGOUT_BUTTON",
												ELocalizationSection.UI_HUD,
												GenericPopup.EPopupButtons.YesNo,
												delegate (GenericPopup.EPopupResult result)
				{
					if (result == GenericPopup.EPopupResult.Yes)
					{
						MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.LogoutConfirmationPopup, EScreen.ProfileScreen, AmplitudeNavAction.yes);
						// Success goes to LogoutCompleted. Both failure callbacks only call
						// UnlockInputs, keeping the player on this screen.
						MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.LogOut(LogoutCompleted, (EErrorAsmodee x) => UnlockInputs(), () => UnlockInputs());

						MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.LoginPopup);
					}
					else
					{
						MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.LogoutConfirmationPopup, EScreen.ProfileScreen, AmplitudeNavAction.no);
						// Declining keeps the screen open, so inputs are unlocked here.
						UnlockInputs();
					}
				});
			}
			else
			{
				LogoutCompleted();
			}
		});
	}

	public void OnSelectColor(int aColor)
	{
		// Marks only the animator whose index equals aColor. For example, aColor 3 selects
		// animator 3 and deselects 0 to 2 and 4 to 5. An index outside 0 to 5 selects none but is
		// still stored and later saved.
		for (int i = 0; i < 6; i++)
		{
			m_ColorAnimator[i].Selected = aColor == i;
		}

		m_FavoriteColor = aColor;
	}

	#endregion

	#region PRIVATE_METHOD
	/// <summary>
	/// Cleans the current loader and drops the reference, so the next refresh builds a fresh one.
	/// </summary>
	private void CleanupPlayerAvatarLoader()
    {
		if (m_playerAvatarLoader != null)
		{
			m_playerAvatarLoader.Clean();
			m_playerAvatarLoader = null;
		}
	}

	/// <summary>
	/// Draws the profile from the connected player plus the local save profile, or shows "N/A"
	/// everywhere except the offline name when not logged in. It is called from Start and again on
	/// player-changed events, so it replaces any cloud values drawn earlier.
	/// </summary>
	private void UpdateInfo()
	{
		if (ApplicationManager.useDebugLog && UnityEngine.Debug.isDebugBuild)
        {
			Debug.Log("ProfileScreen::UpdateInfo");
		}

		m_LoadingPNL.SetActive(false);
		m_ProfilePNL.SetActive(true);

		string lperson = "N/A";

		if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
		{
			com.zenmerix.Player connectedPlayer = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer;
			// After the cleanup the null check always passes, so every refresh starts a new avatar
			// load ending in SetAvatar.
			CleanupPlayerAvatarLoader();
			if (m_playerAvatarLoader == null) {
				m_playerAvatarLoader = new PlayerAvatarLoader();
			}
			m_playerAvatarLoader.Init(connectedPlayer.w_w_w_id, null, SetAvatar);

			m_PlayerNameText.text = connectedPlayer.name;

			// Format "0" drops the decimals by rounding, for example 1234.6 shows as 1235.
			m_RankingText.text = connectedPlayer.rank_score.ToString("0");

			// Shows the larger of games won and games played. With 12 won and 10 played, the text
			// is 12, so the total never reads below the win count.
			m_TotalGameText.text = (MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_GameWon > MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_GamePlayed) ? MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_GameWon.ToString() : MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_GamePlayed.ToString();

			m_LifeTimePtsText.text = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_LifeTimePts.ToString();
			
			m_GameWonText.text = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_GameWon.ToString();

			//Extra
			m_TotalRoadText.text = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_TotalRoads.ToString();
			m_TotalCastleText.text = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_TotalCastles.ToString();
			m_TotalAbbeyText.text = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_TotalAbbeys.ToString();

			// All visible stars share one tint derived from the player's star rating.
			int iKarma = KarmaUtil.Get5StarRatingByKarmaLevel(connectedPlayer.karma);
			Color color = KarmaUtil.GetColorByKarmaLevel(iKarma);
			for (int i = 0; i < m_KarmaObj.Length; ++i)
			{
				// A star shows when karma reaches its threshold. With thresholds 0, 25, 50 and
				// karma 30, the first two show.
				m_KarmaObj[i].SetActive(connectedPlayer.karma >= MonoSingleton<GameManager>.Instance.m_KarmaLevel[i]);
				m_KarmaObj[i].GetComponent<UnityEngine.UI.Image>().color = color;
			}
		}
		else
		{
			m_PlayerNameText.text = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_OfflinePlayerName;

			m_RankingText.text = lperson;

			m_TotalGameText.text = lperson;

			m_LifeTimePtsText.text = lperson;
			
			m_GameWonText.text = lperson;

			//Extra
			m_TotalRoadText.text = lperson;
			m_TotalCastleText.text = lperson;
			m_TotalAbbeyText.text = lperson;

			for (int i = 0; i < m_KarmaObj.Length; ++i)
			{
				m_KarmaObj[i].SetActive(false);
            }
		}
	}

	/// <summary>
	/// Same layout as UpdateInfo, but the statistics come from the cloud dictionary, keyed by the
	/// SaveGameCloudKey names. Rank and karma still come from the connected player. A missing key
	/// throws KeyNotFoundException, and a non-string value throws InvalidCastException.
	/// </summary>
	private void UpdateInfoBySaveCloud(Dictionary<string, object> aGameData)
	{
		if (ApplicationManager.useDebugLog && UnityEngine.Debug.isDebugBuild)
        {
			Debug.Log("ProfileScreen::UpdateInfoBySaveCloud");
		}

		com.zenmerix.Player connectedPlayer = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer;
		string lperson = "N/A";

		if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
		{
			CleanupPlayerAvatarLoader();
			if (m_playerAvatarLoader == null) {
				m_playerAvatarLoader = new PlayerAvatarLoader();
			}
			m_playerAvatarLoader.Init(connectedPlayer.w_w_w_id, null, SetAvatar);

			m_PlayerNameText.text = connectedPlayer.name;
			m_RankingText.text = connectedPlayer.rank_score.ToString("0");
			m_TotalGameText.text = (string)aGameData[SaveGameCloud.SaveGameCloudKey.PROFILE_GAME_PLAYED.ToString()];
			m_LifeTimePtsText.text = (string)aGameData[SaveGameCloud.SaveGameCloudKey.PROFILE_LIFE_TIME_PTS.ToString()];
			m_GameWonText.text = (string)aGameData[SaveGameCloud.SaveGameCloudKey.PROFILE_GAME_WON.ToString()];
			m_TotalRoadText.text = (string)aGameData[SaveGameCloud.SaveGameCloudKey.PROFILE_TOTAL_ROADS.ToString()];
			m_TotalCastleText.text = (string)aGameData[SaveGameCloud.SaveGameCloudKey.PROFILE_TOTAL_CASTLES.ToString()];
			m_TotalAbbeyText.text = (string)aGameData[SaveGameCloud.SaveGameCloudKey.PROFILE_TOTAL_ABBEYS.ToString()];
			int iKarma = KarmaUtil.Get5StarRatingByKarmaLevel(connectedPlayer.karma);
			Color color = KarmaUtil.GetColorByKarmaLevel(iKarma);
			for (int i = 0; i < m_KarmaObj.Length; ++i)
			{
				m_KarmaObj[i].SetActive(connectedPlayer.karma >= MonoSingleton<GameManager>.Instance.m_KarmaLevel[i]);
				m_KarmaObj[i].GetComponent<UnityEngine.UI.Image>().color = color;
			}
		}
		else
		{
			m_PlayerNameText.text = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_OfflinePlayerName;
			m_RankingText.text = lperson;
			m_TotalGameText.text = lperson;
			m_LifeTimePtsText.text = lperson;
			m_GameWonText.text = lperson;

			//Extra
			m_TotalRoadText.text = lperson;
			m_TotalCastleText.text = lperson;
			m_TotalAbbeyText.text = lperson;

			for (int i = 0; i < m_KarmaObj.Length; ++i)
			{
				m_KarmaObj[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Both avatar objects are switched on first. A null sprite then hides only the mask, leaving
	/// the image active with whatever sprite it already had.
	/// </summary>
	private void SetAvatar(UnityEngine.Sprite aAvatar)
	{
		m_PlayerAvatarImage.gameObject.SetActive(true);
		m_MaskAvatarImage.SetActive(true);
		if (aAvatar != null)
		{
			m_PlayerAvatarImage.sprite = aAvatar;
		}
		else
		{
			m_MaskAvatarImage.gameObject.SetActive(false);
		}
	}

	private void LogoutCompleted()
	{
		ShowScreenAndCloseCurrent(EScreen.MainMenuScreen, false, null, false);
	}
	#endregion

	#region EVENT_MANAGER

	/// <summary>
	/// Events for other players are ignored. Only a change to the connected player triggers a
	/// redraw, and that redraw uses local save data.
	/// </summary>
	private void OnUpdatePlayerInfo(com.zenmerix.Player aPlayer)
	{
		if (ApplicationManager.useDebugLog && UnityEngine.Debug.isDebugBuild)
        {
			Debug.Log("ProfileScreen::OnUpdatePlayerInfo " + aPlayer.name);
		}

        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null && aPlayer.w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id)
        {
            UpdateInfo();
        }
	}

	private void OnGetGameDataSuccess(Dictionary<string, object> aGameData)
	{
		if (ApplicationManager.useDebugLog)
        {
			Debug.Log("ProfileScreen::OnGetGameDataSuccess");
		}

		// A new account has no cloud data until SaveGameCloud's first upload lands; the local
		// numbers drawn in Start then stay.
		if (aGameData != null)
		{
			UpdateInfoBySaveCloud(aGameData);
		}
	}

	/// <summary>
	/// Flags the popup as shown, then shows the error popup. Closing it removes the screens in the
	/// given list and attaches the main menu.
	/// </summary>
	public override void LostConnection(EErrorAsmodee error)
	{
		base.LostConnection(error);

		m_PopupLostConnectionDisplayed = true;

		ConnectionPopupManager.Instance.ShowErrorPopup(error, delegate
		{
			MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(new List<EScreen>
			{
				EScreen.LoginPopup,
				EScreen.BackGround
			});

			MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.MainMenuScreen);
		});
	}

	#endregion
}
