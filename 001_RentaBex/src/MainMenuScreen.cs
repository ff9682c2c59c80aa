/*
 * Drives the main menu screen: on start it resets game info, enters the online lobby, starts menu
 * music, fills the resume and online-player labels, and subscribes to four global events that keep
 * those labels and the your-turn notification current. Each frame it tries an automatic login when
 * the connection allows it. Menu buttons route through OnSecureClick, and online-only targets go
 * through a version check, a connectivity check and a login popup before the menu swaps screens.
 * Any path that leaves the menu in place calls UnlockInputs. Helpers cache the last displayed
 * counts so labels are only rewritten when a value changes, and a rate-prompt schedule derives
 * game gaps from configuration.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using allalor.screenmanager;
using System.Collections.Generic;
using System.Collections;
using allalor.carcassonne.input;

/// <summary>
/// Relies on BaseScreen for OnSecureClick, UnlockInputs, ShowScreenAndCloseCurrent,
/// Wait_CleanScreen, CleanScreen and LostConnection, which the handlers below combine to move
/// between screens.
/// </summary>
public class MainMenuScreen : BaseScreen
{
#region public fields

    /// <summary>
    /// Start forces this button's object active, whatever its state was in the scene.
    /// </summary>
    public Button m_QuitBtn;
    /// <summary>
    /// Disabled in Start and re-enabled by UpdateNumbersOfGame only when at least one game exists.
    /// </summary>
    public Button m_ResumeBtn;

    /// <summary>
    /// Shown by CheckOnlineGameStatus when an in-progress online game has the connected player as
    /// its active player.
    /// </summary>
    public GameObject m_Notification;
    public AutoLocalizationTMP m_ResumeGameCount;
    public AutoLocalizationTMP m_PlayerConnectedCount;
	/// <summary>
	/// Start logs an error if this is left unassigned in the inspector, and UserConnected calls
	/// InitMyAvatar on it.
	/// </summary>
	[SerializeField] private PlayerAvatar m_PlayerAvatar;


	/// <summary>
	/// Static, so it stays false after the first automatic jump to the resume screen for as long as
	/// the process runs, even when the menu is rebuilt.
	/// </summary>
	private static bool m_IsFirstDisplay = true;

	/// <summary>
	/// Set to true just before the shop opens from the menu; nothing in this class resets it.
	/// </summary>
	public static bool m_OpenShopFromMainMenu = false;

    /// <summary>
    /// Expansions shown one after another by LoopNewDLC. The list must be non-empty, because
    /// element 0 is read before the count is used.
    /// </summary>
    public List<EGameVersion> m_newDLCToLoopList;
    /// <summary>
    /// Seconds each expansion stays selected, waited through WaitForSeconds, so it follows scaled
    /// game time.
    /// </summary>
    private static float TIME_BETWEEN_LOOP = 20;

    private NewDLCScreen m_newDLCScreen;
    /// <summary>
    /// Handle of the running LoopNewDLC coroutine, or null when none runs, which lets StopLoop stop
    /// exactly that one.
    /// </summary>
    private Coroutine m_LoopCoroutine;
#endregion


    #region unity C# functions


    /// <summary>
    /// The -1 sentinel can never equal a real count, so the first UpdateNumbersOfGame call always
    /// writes the label.
    /// </summary>
    int m_LastFrameGameCount = -1;
    /// <summary>
    /// Static cache of the last player count written by SetPlayerOnlineCount, shared by all callers
    /// of that static method; Start resets it to -1.
    /// </summary>
    static int m_LastFrameOnlinePlayerCount = -1;
    void Start()
    {
        if(ApplicationManager.useDebugLog)
            Debug.Log("MainMenuScreen :: Start");

        // Clears the cache left over from an earlier menu instance.
        m_LastFrameOnlinePlayerCount = -1;

        if(InputManager.IsInstantiated)
            InputManager.Instance.BlockMultitouch();

        m_QuitBtn.gameObject.SetActive(true);
		if (m_PlayerAvatar == null)
		{
			CarcaLogger.LogError("MainMenuScreen::Start PlayerAvatarImage not init in inspector");
		}
		

        // Start runs these steps in order: game info is reset and the lobby is entered before any
        // labels or listeners are set up.
        GameManager.Instance.GameInfo.Reset("GameManager");


        AsmodeeManager2.Instance.OnlineLobbyWorkflow.EnterLobby();

        SoundManager.Instance.PlayMenuMusic();

        // The resume button starts disabled, with an empty key and a count of 0, until
        // UpdateNumbersOfGame below finds saved games.
        m_ResumeBtn.interactable = false;
        m_ResumeGameCount.SetNewKey(string.Empty, new object[] { 0 }, ELocalizationSections.ESections.UI_HUD);

        // The popup appears only when the first-time flag in the save data is still false and the
        // configuration enables it.
        if (!IglooSaveGameManager.Instance.DataSettings.m_FTUE && ApplicationManager.Instance.Configuration.UseFTUEPopup)
            ShowFTUEPopup();

        // The version check runs here only while the application is booting, so coming back to the
        // menu later does not repeat it.
        if (ApplicationManager.Instance.IsAppBoot)
        {
            GameManager.Instance.OnlineVersionChecker.HasLatestVersion(OnVersionValidationChecked);
        }

        // Counts only local saves at this point; online games are added once the game list event
        // arrives.
        UpdateNumbersOfGame(false);

        // For each forced expansion the player has not bought, the store item is made purchasable
        // and visible, then granted through BuyNewContentSucess. Already bought items are skipped,
        // so running Start again grants nothing twice.
        if (CarcaStoreDataManager.Instance.UseForceExpansionUnlock)
        {
            for (int i = 0; i < CarcaStoreDataManager.Instance.ForceExpansionUnlock.Count; ++i)
            {
                if (IglooSaveGameManager.Instance.DataIAPStore.IsBuy(CarcaStoreDataManager.Instance.ForceExpansionUnlock[i]) == false)
                {
                    CarcaStoreDataManager.Instance.GetStoreItem(CarcaStoreDataManager.Instance.ForceExpansionUnlock[i]).CanBePurchased = true;
                    CarcaStoreDataManager.Instance.GetStoreItem(CarcaStoreDataManager.Instance.ForceExpansionUnlock[i]).VisibleOnStore = true;
                    GameManager.Instance.BuyNewContentSucess(CarcaStoreDataManager.Instance.ForceExpansionUnlock[i]);
                }
            }
        }

        // Server List sections UI update
        GenericEventManager.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveGameList);
        GenericEventManager.Instance.AddListener(EGlobalEvent.OnReceiveServerStatistics, OnReceiveServerStatistics);
        GenericEventManager.Instance.AddListener(EGlobalEvent.OnUserIsConnected, OnUserConnected);
        GenericEventManager.Instance.AddListener(EGlobalEvent.OnConnectionToServerLostEvent, OnUserDisconnected);

        // The connected event may already have fired before these listeners existed, so a player
        // who is already logged in gets the same setup directly.
        if(AsmodeeManager2.Instance.IsLoggedIn)
        {
            UserConnected();
        }


        Wait_CleanScreen();

        GameManager.Instance.OnMainMemnu();
    }

    protected override void Update()
    {
        base.Update();
        // Runs the auto-login check every frame. The guards inside keep repeated frames from
        // sending a second LogIn call.
        UpdateConnection();

    }

    public void UpdateConnection()
    {
        // Login starts only when the managers exist, the player is logged out, a saved password
        // allows automatic login, no login or logout is in progress, connectivity is at its best
        // quality, and neither the login nor the register popup is open.
        if (AsmodeeManager2.IsInitialized
           && ScreenManager.Instance != null
           && !AsmodeeManager2.Instance.ConnectionManager.IsLoggedIn
           && AsmodeeManager2.Instance.ConnectionManager.CanAutoConnectWithPassword
           && !AsmodeeManager2.Instance.ConnectionManager.IsLoggingIn
           && !AsmodeeManager2.Instance.ConnectionManager.IsLoggingOut
              && AsmodeeManager2.Instance.ConnectionManager.ConnectivityQuality == ConnectivityManager.QUALITY.BEST
           && !ScreenManager.Instance.ScreenExist(EScreen.LoginPopup)
           && !ScreenManager.Instance.ScreenExist(EScreen.RegisterPopup))
        {
            AsmodeeManager2.Instance.ConnectionManager.LogIn();
        }
    }

    /// <summary>
    /// Restarts the expansion carousel. The running loop is stopped first so two coroutines never
    /// drive the screen at once, and the screen is attached before the coroutine starts because
    /// LoopNewDLC reads it on its first step.
    /// </summary>
    public void ResetLoop()
    {
        StopLoop();
        m_newDLCScreen = ScreenManager.Instance.AttachScreen(EScreen.NewDLCScreen) as NewDLCScreen;
        m_LoopCoroutine = StartCoroutine(LoopNewDLC());
    }

    void StopLoop()
    {
        if (m_LoopCoroutine != null)
        {
            StopCoroutine(m_LoopCoroutine);
            m_LoopCoroutine = null;
        }
    }

    /// <summary>
    /// Selects one expansion, waits, then moves to the next with wrap-around. With 3 entries the
    /// order is 0, 1, 2, 0, and so on until StopLoop ends it.
    /// </summary>
    IEnumerator LoopNewDLC()
    {
        int i = 0;
        while(true)
        {
            m_newDLCScreen.SelectExpansion(m_newDLCToLoopList[i]);
            yield return new WaitForSeconds(TIME_BETWEEN_LOOP);
            i = (++i % m_newDLCToLoopList.Count); 
        }
    }

	/// <summary>
	/// Makes sure a background screen exists and stops the carousel before the listed screens are
	/// passed to RemoveAllScreen.
	/// </summary>
	protected override void CleanScreen()
	{
        base.CleanScreen();

		if (!ScreenManager.Instance.ScreenExist(EScreen.BackGround))
		{
			ScreenManager.Instance.AttachScreen(EScreen.BackGround);
		}
        StopLoop();
        ScreenManager.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.BackGround, EScreen.DealingCardScreen, EScreen.MainMenuScreen, EScreen.LoadingScreen, EScreen.CollectionMobileScreen, EScreen.NewDLCScreen, EScreen.NotificationScreen, EScreen.NewsScreen });
	}

    /// <summary>
    /// Boot-time version callback: the update popup appears only when the check succeeded and
    /// reported an older version; a failed check shows nothing.
    /// </summary>
    void OnVersionValidationChecked(bool success, bool hasLastVersion)
    {

        if (success && !hasLastVersion)
        {
            GameManager.Instance.ShowNeedToUpdatePopup();
        }

    }


    /// <summary>
    /// A new game list refreshes the resume count, now including online games, and then the
    /// your-turn notification.
    /// </summary>
    void OnReceiveGameList()
    {
        if(ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + GameManager.Instance.GetGameID() + " BUG_MAIN_MENU MainMenuScreen::OnReceiveGameList");
        UpdateNumbersOfGame();

        CheckOnlineGameStatus();
    }

    void OnReceiveServerStatistics()
    {
        SetPlayerOnlineCount(m_PlayerConnectedCount);
    }

    /// <summary>
    /// Stops the carousel and removes the same four listeners Start added, so no event reaches a
    /// destroyed screen. Removal is skipped when the event manager is not instantiated.
    /// </summary>
    protected override void OnDestroy()
    {
        if(ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + GameManager.Instance.GetGameID() + " BUG_MAIN_MENU MainMenuScreen::Destroy");
        StopLoop();

        if (GenericEventManager.IsInstantiated)
        {
            GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnUserIsConnected, OnUserConnected);
            GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveGameList);
            GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnReceiveServerStatistics, OnReceiveServerStatistics);
            GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnConnectionToServerLostEvent, OnUserDisconnected);
        }

        base.OnDestroy();
    }
   
    /// <summary>
    /// Refreshes the avatar, then, if still logged in, requests fresh data for all online games and
    /// updates the online player label. The new list comes back through OnReceiveGameList.
    /// </summary>
    void UserConnected()
    {
        m_PlayerAvatar.InitMyAvatar(true);

        if (AsmodeeManager2.Instance.IsLoggedIn)
        {
            AsmodeeManager2.Instance.OnlineGameList.UpdateAllGameData();
            SetPlayerOnlineCount(m_PlayerConnectedCount);
        }
    }

    /// <summary>
    /// After a lost connection the player label is recomputed and the resume count falls back to
    /// local saves only.
    /// </summary>
    void UserDisconnected()
    {
        SetPlayerOnlineCount(m_PlayerConnectedCount);
        UpdateNumbersOfGame(false);
    }

    void OnUserConnected()
    {
        UserConnected();
    }

    void OnUserDisconnected()
    {
        UserDisconnected();
    }

    /// <summary>
    /// Scans in-progress games for one where the connected player's entry is also the game's active
    /// player. The first match ends both loops. The first time a match is found in the process, the
    /// resume screen opens automatically. The notification shows only if a match was found.
    /// </summary>
    void CheckOnlineGameStatus()
    {
        List<com.zenmerix.async.StatusReport> inprogressGames = AsmodeeManager2.Instance.OnlineGameList.InProgressGames;

        bool isDisplayed = false;
        for (int i = 0; i < inprogressGames.Count; ++i)
        {
            for (int j = 0; j < inprogressGames[i].players.Count; ++j)
            {
                if (inprogressGames[i].players[j].w_w_w_id == AsmodeeManager2.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id && inprogressGames[i].active_player == inprogressGames[i].players[j].id)
                {
                    isDisplayed = true;
                    if(m_IsFirstDisplay)
                    {
                        m_IsFirstDisplay = false;
                        OnResumeClick();
                    }
                    break;
                }
            }

            if(isDisplayed)
            {
                break;
            }

        }


        m_Notification.SetActive(isDisplayed);

    }

    public override void LostConnection(EErrorAsmodee error)
    {
        base.LostConnection(error);
    }

    public void OnResumeClick()
    {
        // Each click body runs inside OnSecureClick. Paths that change screens do not call
        // UnlockInputs, while paths that stay on the menu do.
        OnSecureClick(() =>
        {
            AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MainMenuScreen, EScreen.ResumeGameScreen, AmplitudeNavAction.resume);
            ScreenManager.Instance.RemoveScreen(EScreen.NewDLCScreen);
            ShowScreenAndCloseCurrent(EScreen.ResumeGameScreen);
        });
    }

    public void OnLocalClick()
    {
        OnSecureClick(() =>
        {
            AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MainMenuScreen, EScreen.PlayerSelectionScreen, AmplitudeNavAction.local);
            ScreenManager.Instance.RemoveScreen(EScreen.NewDLCScreen);
            var gameCreationInfo = new GameCreationInfo();

            // Local play starts with a fresh GameCreationInfo passed to the player selection
            // screen.
            ShowScreenAndCloseCurrent(EScreen.PlayerSelectionScreen, true, gameCreationInfo);
        });


    }

    public void OnOnlineClick()
    {
        OnSecureClick(() =>
        {
            // The online flow continues in OnOnlineClickVersionCheck after the asynchronous
            // version check answers.
            GameManager.Instance.OnlineVersionChecker.HasLatestVersion(OnOnlineClickVersionCheck);
        });
    }

    /// <summary>
    /// Checks run in order: an outdated version, then missing connectivity, then a reconnect in
    /// progress. Only when all three pass does the login popup open. A successful login opens the
    /// game list, and every other branch calls UnlockInputs.
    /// </summary>
    private void OnOnlineClickVersionCheck(bool aSuccess, bool aHasLatestVersion)
    {
        if (aSuccess && !aHasLatestVersion)
        {
            GameManager.Instance.ShowNeedToUpdatePopup();
            UnlockInputs();
            return;
        }

        // With no connectivity, inputs are unlocked and the lost-connection handling runs only
        // after the error popup is closed.
        if (!AsmodeeManager2.IsInitialized || !AsmodeeManager2.Instance.ConnectionManager.HasConnectivity)
        {
            ConnectionPopupManager.Instance.ShowErrorPopup(EErrorAsmodee.Connectivity_NoConnection, () =>
            {
                UnlockInputs();
                LostConnection(EErrorAsmodee.Connectivity_NoConnection);
            });
            return;
        }

        if (!AsmodeeManager2.Instance.ConnectionManager.IsReconnecting)
        {
            LoginPopup.ShowLoginPopup(
                (success) =>
                {
                    if (success)
                    {
                        AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MainMenuScreen, EScreen.GameListScreen, AmplitudeNavAction.online);
                        ScreenManager.Instance.RemoveScreen(EScreen.NewDLCScreen);
                        ShowScreenAndCloseCurrent(EScreen.GameListScreen);
                    }
                    else
                    {
                        UnlockInputs();
                        if(ApplicationManager.useDebugLog)
                            Debug.Log("Login failed or canceled");
                    }
                }
            );
        }
        else
        {
            // While a reconnect is in progress, a popup with only a cancel button is shown, and
            // cancelling reports a failed server connection.
            ConnectionPopupManager.Instance.ShowConnectionPopup(GenericPopup.EPopupButtons.Cancel, () =>
            {
                UnlockInputs();
                LostConnection(EErrorAsmodee.GameServer_ConnectionFailed);
            });
        }

    }

    /// <summary>
    /// Not wrapped in OnSecureClick. Analytics events record the confirmation popup and the answer.
    /// A yes disposes the online manager before quitting the application.
    /// </summary>
    public void OnQuitClick()
    {
        AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MainMenuScreen, AmplitudeScreen.QuitConfirmationPopup, AmplitudeNavAction.quit);
        GenericPopup.Show(ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_POPUP_QUIT_MESSAGE.ToString(), ELocalizationSection.UI_HUD, ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_POPUP_QUIT_TITLE.ToString(), ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.YesNo, (GenericPopup.EPopupResult result) =>
        {
            if (result == GenericPopup.EPopupResult.Ok)
            {
                AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.QuitConfirmationPopup, AmplitudeScreen.not_applicable, AmplitudeNavAction.yes, AmplitudeOtherAction.not_applicable);
                AsmodeeManager2.Instance.Dispose();
                Application.Quit();
            }
            else
            {
                AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.QuitConfirmationPopup, EScreen.MainMenuScreen, AmplitudeNavAction.no);
            }
        });
    }


    public void OnChatClick()
    {
        OnSecureClick(() =>
        {
            GameManager.Instance.OnlineVersionChecker.HasLatestVersion(OnChatClickVersionCheck);
        });
    }

    /// <summary>
    /// Same checks as the online flow. On success the chat screen is attached with the main menu
    /// passed to AttachScreen, set to chat mode, and then the expansion screen and this screen are
    /// removed.
    /// </summary>
    private void OnChatClickVersionCheck(bool aSuccess, bool aHasLatestVersion)
    {
        if (aSuccess && !aHasLatestVersion)
        {
            GameManager.Instance.ShowNeedToUpdatePopup();
            UnlockInputs();
            return;
        }

        if (!AsmodeeManager2.IsInitialized || !AsmodeeManager2.Instance.ConnectionManager.HasConnectivity)
        {
            ConnectionPopupManager.Instance.ShowErrorPopup(EErrorAsmodee.Connectivity_NoConnection, () =>
            {
                UnlockInputs();
                LostConnection(EErrorAsmodee.Connectivity_NoConnection);
            });
            return;
        }

        if (!AsmodeeManager2.Instance.ConnectionManager.IsReconnecting)
        {
            LoginPopup.ShowLoginPopup(
                (success) =>
                {
                    if (success)
                    {
                        AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MainMenuScreen, EScreen.ChatInMenu, AmplitudeNavAction.chat);
                        var matchmakingLobbyScreen = ScreenManager.Instance.AttachScreen(EScreen.ChatInMenu, EScreen.MainMenuScreen) as MatchmakingLobbyScreen;
                        matchmakingLobbyScreen.SetIsChat();
                        ScreenManager.Instance.RemoveScreen(EScreen.NewDLCScreen);
                        ScreenManager.Instance.RemoveScreen(this);
                    }
                    else
                    {
                        UnlockInputs();
                        Debug.LogError("Login failed or canceled");
                    }
                }
            );
        }
        else
        {
            ConnectionPopupManager.Instance.ShowConnectionPopup(GenericPopup.EPopupButtons.Cancel, () =>
            {
                UnlockInputs();
                LostConnection(EErrorAsmodee.GameServer_ConnectionFailed);
            });
        }

    }

    public void OnOptionClick()
	{
        OnSecureClick(() =>
        {
            AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MainMenuScreen, EScreen.OptionScreen, AmplitudeNavAction.options);
            ScreenManager.Instance.RemoveScreen(EScreen.NewDLCScreen);
            ShowScreenAndCloseCurrent(EScreen.OptionScreen);
        });
    }

    /// <summary>
    /// Unlike the online and chat buttons, the profile button skips the version check and goes
    /// straight to the connectivity and login checks.
    /// </summary>
    public void OnProfileClick()
    {
        OnSecureClick(() =>
        {
            if (!AsmodeeManager2.IsInitialized || !AsmodeeManager2.Instance.ConnectionManager.HasConnectivity)
            {
                ConnectionPopupManager.Instance.ShowErrorPopup(EErrorAsmodee.Connectivity_NoConnection, () =>
                {
                    UnlockInputs();
                    LostConnection(EErrorAsmodee.Connectivity_NoConnection);
                });
                return;
            }

            if (!AsmodeeManager2.Instance.ConnectionManager.IsReconnecting)
            {
                LoginPopup.ShowLoginPopup(
                    (success) =>
                    {
                        if (success)
                        {
                            AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MainMenuScreen, EScreen.ProfileScreen, AmplitudeNavAction.profile);
                            ScreenManager.Instance.RemoveScreen(EScreen.NewDLCScreen);
                            ShowScreenAndCloseCurrent(EScreen.ProfileScreen);
                        }
                        else
                        {
                            UnlockInputs();
                            Debug.LogWarning("Login failed or canceled");
                        }
                    }
                );
            }
            else
            {
                ConnectionPopupManager.Instance.ShowConnectionPopup(GenericPopup.EPopupButtons.Cancel, () =>
                {
                    UnlockInputs();
                    LostConnection(EErrorAsmodee.GameServer_ConnectionFailed);
                });
            }
        });

    }

    /// <summary>
    /// Not wrapped in OnSecureClick, and the menu stays open: the cross-promotion screen is only
    /// attached.
    /// </summary>
    public void OnDOWClick()
    {
        AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MainMenuScreen, EScreen.CrossPromoScreen, AmplitudeNavAction.more_games);
        ScreenManager.Instance.AttachScreen(EScreen.CrossPromoScreen);
    }

    /// <summary>
    /// The shop needs connectivity but no login. Without a connection, the error popup only unlocks
    /// inputs and triggers no lost-connection handling.
    /// </summary>
    public void OnShopClick()
    {
        OnSecureClick(() =>
        {
            if (!AsmodeeManager2.IsInitialized || !AsmodeeManager2.Instance.ConnectionManager.HasConnectivity)
            {
                ConnectionPopupManager.Instance.ShowErrorPopup(EErrorAsmodee.Connectivity_NoConnection, () =>
                {
                    UnlockInputs();
                });
                return;
            }
            AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MainMenuScreen, EScreen.ShopScreen, AmplitudeNavAction.shop);
            AmplitudeManager.Instance.ShopStart(AmplitudeShopEntryPoint.shop_button, EGameVersion.Last);
            m_OpenShopFromMainMenu = true;
            ScreenManager.Instance.RemoveScreen(EScreen.NewDLCScreen);
            ShowScreenAndCloseCurrent(EScreen.ShopScreen, true);
        });
    }
    #endregion

    #region HELPER

    /// <summary>
    /// Adds the online list size to the local save count when asked. For example, 2 local saves and
    /// 3 online games give 5, or 2 when online games are excluded.
    /// </summary>
    int GetGameCount(bool aIncludeOnlineGames = true)
    {
        int count = IglooSaveGameManager.Instance.LocalSaveGameCount;
        if (aIncludeOnlineGames)
        {
            count += AsmodeeManager2.Instance.OnlineGameList.GameList.Count;
        }

        return count;
    }

    /// <summary>
    /// Picks a key from the login state and the server's player count. Logged out uses the generic
    /// subtext with -1, a count under 2 (0 or 1) uses the singular key, and 2 or more uses the
    /// plural key. Nothing is written when the count equals the cached one. With aTextOnly the
    /// count parameter is replaced by an empty string.
    /// </summary>
    public static void SetPlayerOnlineCount(AutoLocalizationTMP aATMP, bool aTextOnly = false)
    {
        if(aATMP == null)
        {
            Debug.LogError("MainMenuScreen -> SetPlayerOnlineCount -> aATMP is NULL!!!!");
            return;
        }

        int count = -1;
        ELocalizationSections.UI_HUD lKey;
        if (!AsmodeeManager2.Instance.IsLoggedIn)
        {
            lKey = ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_ONLINE_BUTTON_SUBTEXT;
            count = -1;
        }
        else
        {
            count = AsmodeeManager2.Instance.OnlineServerInfo.ConnectedPlayersCount;
            if (count < 2)
            {
                lKey = ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_ONLINE_BUTTON_SUBTEXT_SINGULAR;
            }
            else
            {
                lKey = ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_ONLINE_BUTTON_SUBTEXT2;
            }
        }

        // Only the count is compared, not the key or the target label, so a repeated count leaves
        // every label as it is.
        if(m_LastFrameOnlinePlayerCount == count)
        {
            return;
        }

        m_LastFrameOnlinePlayerCount = count;

        object[] lParams = new object[1] { count };

        if (aTextOnly)
        {
            lParams[0] = string.Empty;
        }

        aATMP.SetNewKey(lKey.ToString(), lParams, ELocalizationSections.ESections.UI_HUD);

    }


    /// <summary>
    /// Skips work when the count is unchanged. Otherwise the resume button is enabled for a count
    /// above 0, and the key is singular for 1, plural for 2 or more, and empty for 0.
    /// </summary>
    private void UpdateNumbersOfGame(bool aIncludeOnlineGames = true)
    {
        int count = GetGameCount(aIncludeOnlineGames);
        
        if(m_LastFrameGameCount == count)
        {
            return;
        }

        m_LastFrameGameCount = count;

        string lKey = string.Empty;

        m_ResumeBtn.interactable = (count > 0);

        if(count == 1)
            lKey = ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_RESUME_BUTTON_SUBTEXT_SINGULAR.ToString();
        else if(count > 1)
            lKey = ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_RESUME_BUTTON_SUBTEXT.ToString();

        object[] lParams = new object[1] { count };
        m_ResumeGameCount.SetNewKey(lKey, lParams, ELocalizationSections.ESections.UI_HUD);

    }
    #endregion

    #region Rate Us
    /// <summary>
    /// Only logs the rate-prompt state and computed gap when debug logging is on; nothing is
    /// changed.
    /// </summary>
    public void DisplayRateMyAppCondition(string aFrom)
    {
        if(ApplicationManager.useDebugLog)
            Debug.Log("RATEAPP " + aFrom + " m_ShouldRatePopupBeShown " + IglooSaveGameManager.Instance.DataProfile.m_ShouldRatePopupBeShown 
                + " m_ShouldRatePopupBeShownLater " + IglooSaveGameManager.Instance.DataProfile.m_ShouldRatePopupBeShownLater
                + " m_IsLastGameWon " + IglooSaveGameManager.Instance.DataProfile.m_IsLastGameWon 
                + " m_GamePlayed " + IglooSaveGameManager.Instance.DataProfile.m_GamePlayed 
                + " m_NbGamesPlayedLastTimeRatePopupShown " + IglooSaveGameManager.Instance.DataProfile.m_NbGamesPlayedLastTimeRatePopupShown
                + " NumberOfGamesBetweenRatePopup " + GetGameCountBetweenRatings(EstimateRatingIndex(IglooSaveGameManager.Instance.DataProfile.m_GamePlayed)));
    }

    /// <summary>
    /// Both save flags must be set and the last game must be won. The games played since the last
    /// prompt must also reach the gap for the prompt index estimated from the game count at that
    /// prompt. For example, if the last prompt was at 14 games and the index-1 gap is 10, at least
    /// 24 games are needed.
    /// </summary>
    void ValidateRateMyApp()
    {
        DisplayRateMyAppCondition("MainMenuScreen::ValidateRateMyApp");

        if (IglooSaveGameManager.Instance.DataProfile.m_ShouldRatePopupBeShown
            && IglooSaveGameManager.Instance.DataProfile.m_ShouldRatePopupBeShownLater)
        {
            int gameCountEvolution = IglooSaveGameManager.Instance.DataProfile.m_GamePlayed - IglooSaveGameManager.Instance.DataProfile.m_NbGamesPlayedLastTimeRatePopupShown;
            bool isLastGameWon = IglooSaveGameManager.Instance.DataProfile.m_IsLastGameWon;

            // The index comes from the game count at the last prompt, not the current one, so the
            // gap measured is the one that followed that prompt.
            int ratingIndex = EstimateRatingIndex(IglooSaveGameManager.Instance.DataProfile.m_NbGamesPlayedLastTimeRatePopupShown);
            int gameCountBetweenRatings = GetGameCountBetweenRatings(ratingIndex);
            bool isGameCountValid = gameCountEvolution >= gameCountBetweenRatings;

            if (isLastGameWon && isGameCountValid)
            {
                DisplayRateMyAppPopup();
            }
        }
    }

    /// <summary>
    /// Adds up successive gaps until the total exceeds the game count at the last prompt. With gaps
    /// 5, 10, 12, an input of 14 stops at a total of 15, giving index 1. After 50 steps the loop
    /// ends and returns 50.
    /// </summary>
    int EstimateRatingIndex(int gamesCountAtLastPrompt)
    {
        int currentPromptIndex = 0;
        int maxIterations = 50;
        int gamesCount = 0;

        for (; currentPromptIndex < maxIterations; currentPromptIndex++)
        {
            gamesCount += GetGameCountBetweenRatings(currentPromptIndex);
            if (gamesCount > gamesCountAtLastPrompt)
            {
                break;
            }
        }

        return currentPromptIndex;
    }

    /// <summary>
    /// Index 0 returns the count before the first prompt. Later indexes start from the base gap,
    /// add a growing spacing index-1 times, and raise that spacing by the increment each time. With
    /// base 10, spacing 2 and increment 1: index 1 gives 10, index 2 gives 12, index 3 gives
    /// 10+2+3=15.
    /// </summary>
    int GetGameCountBetweenRatings(int currentRatingIndex)
    {
        if (currentRatingIndex == 0)
        {
            return ApplicationManager.Instance.Configuration.RateMyAppConfig.Frequency.GameCountBeforeFirstPrompt;
        }
        else
        {
            int gameCountToReachNewPrompt = ApplicationManager.Instance.Configuration.RateMyAppConfig.Frequency.BaseGameCountBetweenPromt;
            int additonnalSpacingPerPrompts = ApplicationManager.Instance.Configuration.RateMyAppConfig.Frequency.AdditonnalSpacingPerPromts;

            for (int i = 0; i < currentRatingIndex - 1; i++)
            {
                gameCountToReachNewPrompt += additonnalSpacingPerPrompts;
                additonnalSpacingPerPrompts += ApplicationManager.Instance.Configuration.RateMyAppConfig.Frequency.AdditionnalSpacingIncrementPerPromts;
            }

            return gameCountToReachNewPrompt;
        }
    }

    void DisplayRateMyAppPopup()
    {
        if(ApplicationManager.useDebugLog)
            Debug.Log("RATEAPP MainMenuScreen::DisplayRateMyAppPopup");
    }

    /// <summary>
    /// The Now and Never results both save false, while any other result saves true, and the state
    /// is then logged.
    /// </summary>
    void OnRatePopUpClose(RateUsPopup.EPopupResult result)
    {
        Debug.Log("MainMenuScreen::OnRatePopUpClose result = " + result.ToString());

        switch (result)
        {
            case RateUsPopup.EPopupResult.Now:
                IglooSaveGameManager.Instance.SaveRateMyAppPopupResult(false);                
                break;
            case RateUsPopup.EPopupResult.Never:
                IglooSaveGameManager.Instance.SaveRateMyAppPopupResult(false);                
                break;
            default:
                IglooSaveGameManager.Instance.SaveRateMyAppPopupResult(true);
                break;
        }

        DisplayRateMyAppCondition("MainMenuScreen::OnRatePopUpClose");
    }
    #endregion

    /// <summary>
    /// Opens the first-time popup on demand, outside the Start condition.
    /// </summary>
    public void CheatShowFTUEPopup()
    {
        ShowFTUEPopup();
    }

   /// <summary>
   /// The first-time flag is saved right after the popup is shown, before any answer, so Start will
   /// not offer it again. Ok removes the background, the expansion screen and this screen before
   /// switching to the tutorial scene. Cancel shows the decline popup.
   /// </summary>
   void ShowFTUEPopup()
    {
        GenericPopup.Show(ELocalizationSections.UI_HUD.CARC_UI_FTUE_POPUP_MESSAGE.ToString(), ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.YesNo, (GenericPopup.EPopupResult result) =>
        {
            if (result == GenericPopup.EPopupResult.Ok)
            {

                ScreenManager.Instance.RemoveScreen(EScreen.BackGround);
                ScreenManager.Instance.RemoveScreen(EScreen.NewDLCScreen);
                ScreenManager.Instance.RemoveScreen(this);
                GameSceneManager.Instance.ChangeSceneWithoutTransition(EScene.TutoScene);
            }

            if(result == GenericPopup.EPopupResult.Cancel)
            {
                ShowFTUEDeclinePopup();
            }

        });

        IglooSaveGameManager.Instance.SaveFTUE(true);
    }

    void ShowFTUEDeclinePopup()
    {
        GenericPopup.Show(ELocalizationSections.UI_HUD.CARC_UI_FTUE_DECLINED_POPUP_MESSAGE.ToString(), ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok, (GenericPopup.EPopupResult result) =>
        {
            if (result == GenericPopup.EPopupResult.Ok)
            {

            }
        });
    }
}
