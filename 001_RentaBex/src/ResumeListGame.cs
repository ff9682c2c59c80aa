/*
 * Drives one row of the resume-game list, showing either an online game taken from a StatusReport
 * or a local save taken from a SaveGameStruct. Either entry point creates, on first use, a
 * companion details panel (m_Stat) as a sibling under the same parent and fills it. It then
 * refreshes the row's texts, tints and sprites. Update keeps the play button in step with login
 * and loading state and counts down the lobby and turn clocks every frame. The click handlers hand
 * control to the game manager to join or resume, and a global game-aborted event removes the row
 * when its game id matches.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using com.zenmerix.async;

public class ResumeListGame : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned into m_Stat. It must carry a GameListStat component, because both setters read
    /// it with GetComponent and use the result directly.
    /// </summary>
    public GameObject m_ExpansionObj;

    public Image m_RobotHotSwapImage;

    public Image m_FriendPresentImage;

    public TextMeshProUGUI m_GameNameText;
    public TextMeshProUGUI m_PlayerCountText;
    public TextMeshProUGUI m_PlayerClockText;
    /// <summary>
    /// Kept as an AutoLocalizationTMP rather than plain text because the creation date is injected
    /// as arguments into a localized format string through SetNewKey.
    /// </summary>
    public AutoLocalizationTMP m_CreatedTimeText;
    public TextMeshProUGUI m_PlayButtonText;
    public TextMeshProUGUI m_LobbyClockText;
    public GameObject m_MyTurnObj;
    public Button m_DeleteSave;
    public Button m_PlayButton;
    public Animator m_ArrowToolTip;

    /// <summary>
    /// The plain body and glow sprites are used for started games, and the Pending pair for games
    /// still in PROPOSAL state; m_BodyPendingImg receives a glow sprite in both cases.
    /// </summary>
    public Image m_BodyImg;
    public Image m_BodyPendingImg;
    public Sprite m_BodySprite;
    public Sprite m_BodyPendingSprite;
    public Sprite m_GlowSprite;
    public Sprite m_GlowPendingSprite;

    /// <summary>
    /// Set just before the save file is deleted and the row destroyed. Destroy only takes effect at
    /// the end of the frame, so a resume click in that same frame must bail out.
    /// </summary>
    private bool m_HasBeenDeleted = false;

    /// <summary>
    /// Only assigned for local saves, so OnDeleteClick does nothing for online rows, where this
    /// stays empty.
    /// </summary>
    private string m_SaveGameFileName;
    private bool m_IsInGame;
    private StatusReport m_StatusReport;
    /// <summary>
    /// Stored by the local UpdateVisual overload and handed back unchanged to ResumeLocalGame when
    /// the row is clicked.
    /// </summary>
    private SaveGameDataManager.SaveGameStruct m_LocalGameInfo;
    /// <summary>
    /// True once a StatusReport is assigned and cleared by SetLocalSaveGameInfo; it gates the
    /// online UpdateVisual and the play-button logic in Update.
    /// </summary>
    private bool m_IsOnline = false;
    /// <summary>
    /// Remaining time for the local player. It is re-seeded from the server on every StatusReport
    /// assignment and only ticks down in Update while m_IsMyTurn is true.
    /// </summary>
    private System.TimeSpan m_PlayerClock = System.TimeSpan.Zero;
    private bool m_IsMyTurn = false;
    /// <summary>
    /// Snapshot of time until the invitation expires, computed in UpdateVisual and then decremented
    /// every frame while the game is in PROPOSAL state.
    /// </summary>
    private System.TimeSpan m_LobbyTimeLeft = System.TimeSpan.Zero;

    /// <summary>
    /// Owned by this row even though it is parented beside it; OnDestroy destroys it explicitly.
    /// </summary>
    private GameListStat m_Stat;

    private void Start()
    {
        // Paired with the RemoveListener in OnDestroy.
        MonoSingleton<GenericEventManager>.Instance.AddListener<long>(EGlobalEvent.OnGameAborted, OnGameAbortedEvent);
    }

    private void OnDestroy()
    {
        if(m_Stat != null)
        {
            // The panel is a sibling, not a child, so destroying this row would not take it down
            // automatically.
            Destroy(m_Stat.gameObject);
            m_Stat = null;
        }

        m_StatusReport = null;

        // Checked first so that unsubscribing does not go through Instance when the event manager
        // is not instantiated.
        if(MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<long>(EGlobalEvent.OnGameAborted, OnGameAbortedEvent);
        }
    }

    private void OnGameAbortedEvent(long aGameId)
    {
        // Local-save rows have no StatusReport, so they ignore every abort event.
        if(m_StatusReport != null && m_StatusReport.game_id == aGameId)
        {
            if(ApplicationManager.useDebugLog)
            {
                Debug.Log("ResumeListGame :: OnGameAbortedEvent : aGameId = " + aGameId);
            }
            // Disabled at once because Destroy only removes the row at the end of the frame.
            m_PlayButton.interactable = false;
            Destroy(gameObject);
        }
    }

    #region getter / setter
    public StatusReport StatusReport
    {
        get
        {
            return m_StatusReport;
        }
        set
        {
            if (ApplicationManager.useDebugLog)
            {
                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ResumeListGame::StatusReport Set:" + value.game_id);
            }
            m_IsOnline = value == null ? false : true;
            // Only the first report creates the panel if needed and pushes the configuration into
            // it. Later refreshes skip SetGameDetails and only update the row visuals.
            if (m_StatusReport == null)
            {
                if (m_Stat == null)
                {
                    GameObject go = Instantiate(m_ExpansionObj);
                    // Reparenting to this row's parent places the panel in the same list layout;
                    // scale and position are reset after the move.
                    go.transform.SetParent(transform.parent);
                    go.transform.localScale = Vector3.one;
                    go.transform.localPosition = Vector3.zero;

                    m_Stat = go.GetComponent<GameListStat> ();
                

                }

                m_Stat.SetGameDetails(value.configuration);
            }
            m_StatusReport = value;
            UpdateVisual();
        }
    }

    /// <summary>
    /// Switches the row to local mode, clears any online report, ensures the details panel exists,
    /// and decodes the expansion and option bit masks from the saved game data into MaskFlags for
    /// the panel.
    /// </summary>
    public void SetLocalSaveGameInfo(SaveGameDataManager.SaveGameStruct aInfo)
    {
        m_StatusReport = null;
        m_IsOnline = false;
        m_SaveGameFileName = aInfo.m_StorageFile.FileName;
        if(m_Stat == null)
        {
            GameObject go = Instantiate(m_ExpansionObj);
            go.transform.SetParent(transform.parent);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            m_Stat = go.GetComponent<GameListStat>();


        }

        // Start at 0, so if GetData leaves them unchanged the panel receives empty flags.
        int exp = 0;
        int options = 0;
        MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.GetData(aInfo.m_Data.m_GameData, ref exp, ref options);
        MaskFlag expFlag = new MaskFlag();
        expFlag.CombineFlags(exp);        
        m_Stat.SetExpansionInfo(expFlag);
        MaskFlag optionsFlag = new MaskFlag();
        optionsFlag.CombineFlags(options);
        m_Stat.SetOptionsInfo(optionsFlag);
        m_StatusReport = null;
        UpdateVisual(aInfo);

        // Deleting is disabled when this save is the one the save manager currently has loaded.
        m_DeleteSave.interactable = MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame != aInfo.m_StorageFile.FileName;

    }

    public bool IsOnline
    {
        get { return m_IsOnline; }
    }

    public bool IsMyTurn
    {
        get { return m_IsMyTurn; }
    }
    #endregion


    /// <summary>
    /// Requires m_Stat, which is only created by StatusReport or SetLocalSaveGameInfo. Hiding also
    /// hides the sibling panel, which would not inherit the inactive state; showing does not reopen
    /// it.
    /// </summary>
    public void Show(bool aShow)
    {
        gameObject.SetActive(aShow);
        if(!aShow)
        {
            m_Stat.gameObject.SetActive(aShow);
        }
    }

    /// <summary>
    /// Local overload. The player count is shown plain, without the confirmed/total form used for
    /// online proposals.
    /// </summary>
    private void UpdateVisual(SaveGameDataManager.SaveGameStruct aInfo)
    {
        m_LocalGameInfo = aInfo;
        m_PlayerCountText.text = aInfo.m_Data.m_PlayerCount.ToString();
        m_GameNameText.text = aInfo.m_Data.m_GameName;
        MakeDate(m_CreatedTimeText, aInfo.m_Data.m_TickOfDateTime);
    }

    /// <summary>
    /// Does nothing for local rows. For online rows it recomputes tint, name, turn flag, clock,
    /// creation date and the proposal-or-started layout from m_StatusReport.
    /// </summary>
    private void UpdateVisual()
    {
        if (IsOnline)
        {
            // robot hotswap
            if(m_StatusReport.configuration.game_mode == GameConfiguration.GameMode.AUTOPLAY)
            {
                m_RobotHotSwapImage.color = MonoSingleton<GameManager>.Instance.m_RobotSwapActiveColor;
            }
            else if (m_StatusReport.configuration.game_mode == GameConfiguration.GameMode.NORMAL)
            {
                m_RobotHotSwapImage.color = MonoSingleton<GameManager>.Instance.m_RobotSwapInactiveColor;
            }

            //friend status
            m_FriendPresentImage.color =
                MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.IsAnyoneFriend(m_StatusReport.players)
                    ? MonoSingleton<GameManager>.Instance.m_FriendPresentActiveColor
                    : MonoSingleton<GameManager>.Instance.m_FriendPresentInactiveColor;

            m_GameNameText.text = m_StatusReport.configuration.name;
            

            // player clock
            int localPlayerId = -1;
            // Maps the connected account to its in-game player id. If the account is not among the
            // players, the id stays -1 and the clock lookup below finds nothing.
            for (int i = 0; i < m_StatusReport.players.Count; ++i)
            {
                if(m_StatusReport.players[i].w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id)
                {
                    localPlayerId = m_StatusReport.players[i].id;
                    break;
                }
            }
            m_IsMyTurn = m_StatusReport.active_player == localPlayerId;
            m_MyTurnObj.SetActive(m_IsMyTurn);
            long currentClock = -1;
            for (int i = 0; i < m_StatusReport.clock.Count; ++i)
            {
                if(m_StatusReport.clock[i].player_id == localPlayerId)
                {
                    currentClock = m_StatusReport.clock[i].clock.remaining;
                    break;
                }
            }
            // remaining is in milliseconds, so 90000 gives 1 min 30 s. When no clock entry
            // matched, -1 gives a TimeSpan of -1 ms.
            m_PlayerClock = System.TimeSpan.FromMilliseconds(currentClock);
            UpdateClockText();

            // game_created_at is milliseconds since the Unix epoch in UTC. Adding the current
            // local offset yields local wall time: 1,000,000,000,000 ms is 2001-09-09 01:46:40
            // UTC, which becomes 03:46:40 at +02:00.
            System.TimeSpan zoneSpecific = System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now);
            System.DateTime Jan1st1970 = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            System.TimeSpan timeSinceEpoch = System.TimeSpan.FromMilliseconds(m_StatusReport.game_created_at);
            System.DateTime datetime = Jan1st1970.Add(timeSinceEpoch + zoneSpecific);
            // Arguments in order: day, month, year, hour, minute. Day, month and minute are
            // zero-padded to two digits; year and hour are not.
            m_CreatedTimeText.SetNewKey("CARC_UI_CREATE_DATE",
                new object[] { datetime.Day.ToString("00"), datetime.Month.ToString("00"), datetime.Year, datetime.Hour, datetime.Minute.ToString("00") }, ELocalizationSections.ESections.UI_HUD);

            // For a proposal the count reads confirmed over total players, for example "2 / 4",
            // and the button reads Enter instead of Play.
            if (m_StatusReport.status == com.zenmerix.async.GameStatus.PROPOSAL)
            {
                m_PlayerCountText.text = m_StatusReport.invitation.confirmation.Count.ToString() + " / " + m_StatusReport.players.Count.ToString();
                m_PlayButtonText.text = LorvaTor.Localization.LocalizationInterface.GetLocalizedText("UI_HUD/CARC_UI_GENERIC_ENTER_BUTTON");

                // Expiry is creation time plus the invitation timeout in seconds, minus 30 s. With
                // a timeout of 3600 and creation 10 minutes ago, the lobby shows about 49 min 30 s
                // left.
                System.DateTime datetimeExpire = datetime.Add(System.TimeSpan.FromSeconds(m_StatusReport.invitation.timeout - 30d));
                m_LobbyTimeLeft = datetimeExpire.Subtract(System.DateTime.Now);
                m_LobbyClockText.gameObject.SetActive(true);
                m_LobbyClockText.text = TimeSpanUtil.GetTimeText(m_LobbyTimeLeft, EPlayerClockTimeFormat.TwoHighestDivisible);

                m_BodyImg.sprite = m_BodyPendingSprite;
                m_BodyPendingImg.sprite = m_GlowPendingSprite;
            }
            else
            {
                m_PlayerCountText.text = m_StatusReport.players.Count.ToString();
                m_PlayButtonText.text = LorvaTor.Localization.LocalizationInterface.GetLocalizedText("UI_HUD/CARC_UI_GENERIC_PLAY_BUTTON");
                m_LobbyClockText.gameObject.SetActive(false);

                m_BodyImg.sprite = m_BodySprite;
                m_BodyPendingImg.sprite = m_GlowSprite;
            }
        }
    }

    /// <summary>
    /// aTicks are DateTime ticks (100 ns units since year 1), not epoch milliseconds, and no
    /// time-zone conversion is applied. The component's existing key is reused with month, day,
    /// year, hour and minute, all two-digit except the year.
    /// </summary>
    private void MakeDate(AutoLocalizationTMP aATMP, long aTicks)
    {
        System.DateTime lDate =  new System.DateTime(aTicks);
        aATMP.SetNewKey(aATMP.m_Key, new object[] { lDate.Month.ToString("D2"), lDate.Day.ToString("D2"), lDate.Year.ToString(), lDate.Hour.ToString("D2"), lDate.Minute.ToString("D2") });        
    }

    #region clicks
    /// <summary>
    /// The analytics context is game when a game is currently loaded and menu otherwise.
    /// </summary>
    public void OnJoinClick()
    {
        bool inGame = MonoSingleton<GameManager>.Instance.Game != null;
        if(inGame)
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, EScreen.ResumeGameScreen, AmplitudeScreen.LoadingOnlineResumeGame, AmplitudeNavAction.join, AmplitudeOtherAction.not_applicable);
        }
        else
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.ResumeGameScreen, AmplitudeScreen.LoadingOnlineResumeGame, AmplitudeNavAction.join, AmplitudeOtherAction.not_applicable);
        }
        if (ApplicationManager.useDebugLog && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null)
        {
            Debug.Log(Time.frameCount + " ResumeListGame::OnJoinClick current" + MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id);
        }

        if (ApplicationManager.useDebugLog && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null)
        {
            Debug.Log(Time.frameCount + " ResumeListGame::OnJoinClick join" + m_StatusReport.game_id);
        }


        // Without connectivity nothing is joined and only the no-connection error popup is shown.
        if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity == true)
        {
            // For proposals, GameInfo is reset first, then marked private and online, then rebuilt
            // from the report, before the room is rejoined and the lobby screen is attached over
            // the main menu.
            if(StatusReport.status == com.zenmerix.async.GameStatus.PROPOSAL)
            {
                MonoSingleton<GameManager>.Instance.GameInfo.Reset(string.Empty);
                MonoSingleton<GameManager>.Instance.GameInfo.IsPrivate = true;
                MonoSingleton<GameManager>.Instance.GameInfo.IsOnline = true;
                MonoSingleton<GameManager>.Instance.GameInfo.ResetWithGameDetails(StatusReport);
                // The invite is accepted only if the local player's id has no confirmation yet, so
                // a player who already accepted just rejoins.
                if (!StatusReport.invitation.confirmation.Exists(x => x.player_id == StatusReport.GetLocalIdForWWWId(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id)))
                    MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.AcceptGameInvite(StatusReport.game_id);
                MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.RejoinGameRoom(StatusReport);
                MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveAllScreen(new System.Collections.Generic.List<EScreen> { EScreen.LoadingScreen, EScreen.LoadingScreen });
                MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.MatchmakingLobbyScreen, EScreen.MainMenuScreen);

            }
            else
            {
                // Started games resume directly by id, and the resume list screen is then closed.
                MonoSingleton<GameManager>.Instance.ResumeOnlineGame(m_StatusReport.game_id,false);
                MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(EScreen.ResumeGameScreen);
            }

        }
        else
        {
            ConnectionPopupManager.Instance.ShowErrorPopup(EErrorAsmodee.Connectivity_NoConnection, null);
        }

    }

    /// <summary>
    /// Ignored after a confirmed delete; otherwise it loads m_LocalGameInfo and closes the resume
    /// screen.
    /// </summary>
    public void OnResumeLocalGameClick()
    {
        if (m_HasBeenDeleted)
        {
            return;
        }

        bool inGame = MonoSingleton<GameManager>.Instance.Game != null;
        // A running offline game is saved first, before ResumeLocalGame replaces it with the
        // selected one.
        if (!MonoSingleton<GameManager>.Instance.GameInfo.IsOnline && inGame )
        {
            MonoSingleton<GameManager>.Instance.SaveLocalGame(true, false);
        }

        if(inGame)
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, EScreen.ResumeGameScreen, AmplitudeScreen.LoadingLocalResumeGame, AmplitudeNavAction.play, AmplitudeOtherAction.not_applicable);
        }
        else
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.ResumeGameScreen, AmplitudeScreen.LoadingLocalResumeGame, AmplitudeNavAction.play, AmplitudeOtherAction.not_applicable);
        }
        MonoSingleton<GameManager>.Instance.ResumeLocalGame(m_LocalGameInfo);
        MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(EScreen.ResumeGameScreen);
    }

    /// <summary>
    /// Toggles the details panel. The arrow's IsOpen parameter mirrors the new active state, and
    /// analytics records whether the info was shown or hidden.
    /// </summary>
    public void OnCheckExpansionClick()
    {
        m_Stat.gameObject.SetActive(!m_Stat.isActiveAndEnabled);
        m_ArrowToolTip.SetBool("IsOpen", m_Stat.gameObject.activeSelf);
        if(m_Stat.isActiveAndEnabled)
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.ResumeGameScreen, AmplitudeNavAction.resume_game_display_game_info, AmplitudeOtherAction.not_applicable);
        }
        else
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.ResumeGameScreen, AmplitudeNavAction.resume_game_hide_game_info, AmplitudeOtherAction.not_applicable);
        }
    }

    
    /// <summary>
    /// Opens a confirmation popup. The save is deleted and the row destroyed only on Yes and only
    /// when a save file name is known.
    /// </summary>
    public void OnDeleteClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.ResumeGameScreen, AmplitudeScreen.DeleteSaveGameConfirmationPopup, AmplitudeNavAction.delete_icon, AmplitudeOtherAction.not_applicable);
        GenericPopup.Show(
                        ELocalizationSections.UI_HUD.CARC_UI_RESUME_GAME_DELETE_MESSAGE.ToString(),
                        ELocalizationSection.UI_HUD,
                        ELocalizationSections.UI_HUD.CARC_UI_RESUME_GAME_DELETE_TITLE.ToString(),
                        ELocalizationSection.UI_HUD,
                        GenericPopup.EPopupButtons.DeleteCancel,
                        (result) =>
                        {
                            if (result == GenericPopup.EPopupResult.Yes)
                            {
                                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.DeleteSaveGameConfirmationPopup, EScreen.ResumeGameScreen, AmplitudeNavAction.delete, AmplitudeOtherAction.not_applicable);
                                if (string.IsNullOrEmpty(m_SaveGameFileName) == false)
                                {
                                    m_HasBeenDeleted = true;
                                    MonoSingleton<IglooSaveGameManager>.Instance.DeleteSaveGame(m_SaveGameFileName);
                                    Destroy(gameObject);
                                }
                            }
                            else
                            {
                                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.DeleteSaveGameConfirmationPopup, EScreen.ResumeGameScreen, AmplitudeNavAction.cancel, AmplitudeOtherAction.not_applicable);
                            }
                        }
                        );
    }
    #endregion clicks

    /// <summary>
    /// Only online rows touch the play button: it is enabled while logged in and no game is
    /// loading. Countdowns use unscaled delta time, so they keep running regardless of time scale
    /// and can go below zero.
    /// </summary>
    void Update()
    {
        if(m_IsOnline)
        {
            if (!MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn || MonoSingleton<GameManager>.Instance.IsLoadingGame )
            {
                m_PlayButton.interactable = false;
            }
            else
            {
                m_PlayButton.interactable = true;
            }
        }

        if(m_StatusReport != null && m_StatusReport.status == com.zenmerix.async.GameStatus.PROPOSAL)
        {
            m_LobbyTimeLeft = m_LobbyTimeLeft.Subtract(System.TimeSpan.FromSeconds(Time.unscaledDeltaTime));
            m_LobbyClockText.text = TimeSpanUtil.GetTimeText(m_LobbyTimeLeft, EPlayerClockTimeFormat.TwoHighestDivisible);
        }


        // The turn clock only ticks down while it is the local player's turn.
        if (!m_IsMyTurn)
            return;

        m_PlayerClock = m_PlayerClock.Subtract(System.TimeSpan.FromSeconds(Time.unscaledDeltaTime));
        UpdateClockText();
    }

    /// <summary>
    /// Formats the turn clock with the same two-highest-unit format used for the lobby countdown.
    /// </summary>
    private void UpdateClockText()
    {
        m_PlayerClockText.text = TimeSpanUtil.GetTimeText(m_PlayerClock, EPlayerClockTimeFormat.TwoHighestDivisible);
    }
}
