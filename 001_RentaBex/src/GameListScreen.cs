/*
 * Lists the lobby's public games as GameListGame rows and routes the player to quick play, game
 * creation, filtering, profile, leaderboard, chat or back. UpdateGameList runs at Start, on every
 * OnReceiveLobbyGameList event and after the filter screen returns through Show. It matches rows
 * to the lobby list by game_id, refreshes the online counts, hides rows through ApplyFilter and
 * then ExpansionAvailable, and only then decides whether quick play is enabled. Most online
 * actions first check that the SDK is initialized, connected and logged in; otherwise
 * LostConnection shows an error popup whose callback can send the player back.
 */
using com.zenmerix.async;
using allalor.screenmanager;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameListScreen : BaseScreen {

    /// <summary>
    /// Rows disable this group while their join request is pending, through LockMasterCanvas.
    /// </summary>
    public CanvasGroup m_CanvasGroup;
    public GameObject m_GameListPrefab;
    public Transform m_GameListParent;
    public AutoLocalizationTMP m_PlayerCount;
    public AutoLocalizationTMP m_PlayerConnectedText;
    public Button m_QuickPlayButton;

    [SerializeField] PlayerAvatar m_Avatar;
    /// <summary>
    /// Holds one row per game_id. UpdateGameList keeps it in step with the lobby's game list.
    /// </summary>
    List<GameListGame> m_GameList = new List<GameListGame>();
    /// <summary>
    /// Replaced by Show when the filter screen returns, and passed to that screen by OnFilterClick.
    /// </summary>
    GameFilter m_GameFilter = new GameFilter();
    /// <summary>
    /// Starts at -1 so the first comparison differs for any non-negative player count and the label
    /// is written.
    /// </summary>
    int m_PreviousFramePlayerInLobbyCount = -1;

    void Start() {
        EventSystem.current.pixelDragThreshold = DragThresholdUtility.GetOptimalDragThreshold();
        // The listener is registered first, and then the list is built right away so games already
        // known to the lobby appear without waiting for an event.
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnReceiveLobbyGameList, UpdateGameList);

        m_Avatar.InitMyAvatar(true);

        UpdateGameList();
        Wait_CleanScreen();
    }

    protected override void CleanScreen() {
        base.CleanScreen();
        // Je ajoute le BackGround id = 5
        if (MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.ScreenExist(EScreen.BackGround) == false)
            MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.BackGround);
        // The list passed here names the background attached just above, the loading screen, this
        // screen and player selection.
        MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.BackGround, EScreen.LoadingScreen, EScreen.GameListScreen, EScreen.PlayerSelectionScreen });
    }

    public void LockMasterCanvas(bool aLock) {
        // Locking makes every control under the group non-interactable; unlocking restores them.
        m_CanvasGroup.interactable = !aLock;
    }

    protected override void OnDestroy() {
        m_Avatar.Reset();
        base.OnDestroy();

        // Removes the quick-play listeners and the game list listener, but only if the event
        // manager still exists.
        if (MonoSingleton<GenericEventManager>.IsInstantiated) {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.Player>(EGlobalEvent.OnPlayerJoinedLobby, PlayerJoinSuccess);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, PlayerJoinFailed);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveLobbyGameList, UpdateGameList);
        }
    }

    public void OnQuickMatchClick() {
        if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity && MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn) {
            // With no rows there is nothing to pick, and no request is sent.
            if (m_GameList.Count == 0)
                return;
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameListScreen, EScreen.MatchmakingLobbyScreen, AmplitudeNavAction.quickplay, AmplitudeOtherAction.not_applicable);
            // Listeners go in before Join so the lobby answer is caught.
            MonoSingleton<GenericEventManager>.Instance.AddListener<com.zenmerix.Player>(EGlobalEvent.OnPlayerJoinedLobby, PlayerJoinSuccess);
            MonoSingleton<GenericEventManager>.Instance.AddListener<LobbyJoinDeniedRequest.JoinError>(EGlobalEvent.OnPlayerJoinLobbyDenied, PlayerJoinFailed);
            List<GameDetails> lListGame = new List<GameDetails>();
            // Eligibility is checked again live through CanJoin instead of relying on each row's
            // cached state. Every row is considered here, including rows hidden by the filter or
            // by missing expansions.
            foreach (GameListGame game in m_GameList) {
                if (MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.Lobby.CanJoin(game.GameDetail) != ECannotJoinReason.None)
                    continue;
                // The IndexOf lookup returns the same row as game, so this adds game.GameDetail.
                lListGame.Add(m_GameList[m_GameList.IndexOf(game)].GameDetail);
            }
            if (lListGame.Count == 0)
                return;
            // Sorts ascending by GetGameAvailabeSlot and joins the first game. For values 3, 1 and
            // 2, the game with 1 is joined.
            lListGame = lListGame.OrderBy(GameDetailsExtensions.GetGameAvailabeSlot).ToList();
            MonoSingleton<AsmodeeManager2>.Instance.OnlinePublicGameWorkflow.Join(lListGame[0].game_id);
        } else {
            // With connectivity present the failure is reported as NotLoggedIn, and otherwise as
            // NoConnectivity.
            LostConnection(MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity ? EErrorAsmodee.NotLoggedIn : EErrorAsmodee.NoConnectivity);
        }
    }

    public void OnCreateGameClick() {
        if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity && MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn) {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameListScreen, EScreen.CreateMatchPopup, AmplitudeNavAction.create_match, AmplitudeOtherAction.not_applicable);
            CreateGamePopup logPop = MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.CreateMatchPopup, EScreen.None) as CreateGamePopup;
            // Creation continues in OnCreateGameCallback once the popup reports public or private.
            logPop.OnCreateGameCallback = OnCreateGameCallback;
        } else {
            LostConnection(MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity ? EErrorAsmodee.NotLoggedIn : EErrorAsmodee.NoConnectivity);
        }
    }
    void OnCreateGameCallback(bool aIsPrivate) {
        // The connection is checked again because time can pass while the popup is open.
        if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity && MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn) {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.CreateMatchPopup, EScreen.PlayerSelectionScreen, AmplitudeNavAction.private_game, AmplitudeOtherAction.not_applicable);
            GameCreationInfo creation = new GameCreationInfo();
            creation.IsOnlineGame = true;
            creation.IsPrivateGame = aIsPrivate;
            // Passes the online and private flags to the player selection screen along with the
            // switch.
            ShowScreenAndCloseCurrent(EScreen.PlayerSelectionScreen, true, creation);
        } else {
            LostConnection(MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity ? EErrorAsmodee.NotLoggedIn : EErrorAsmodee.NoConnectivity);
        }
    }

    public void OnFilterClick() {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameListScreen, EScreen.GameFilterScreen, AmplitudeNavAction.create_match, AmplitudeOtherAction.not_applicable);
        // The filter screen receives this screen and the current filter. This screen is
        // deactivated, and Show later reactivates it.
        MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.GameFilterScreen, EScreen.None, new object[] { this, m_GameFilter });
        gameObject.SetActive(false);
    }

    public void OnBackClick() {
        OnSecureClick(() => {
            // The canvas is locked before the screen switch starts, so no other button can fire
            // during the transition.
            LockMasterCanvas(true);
            // Goes back to the previous screen when there is one; otherwise it falls back to the
            // main menu.
            if (CanComeBackToLastScreen()) {
                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameListScreen, GetLastScreen(), AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
                ShowLastScreenAndCloseCurrent();
            } else {
                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameListScreen, EScreen.MainMenuScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
                ShowScreenAndCloseCurrent(EScreen.MainMenuScreen, false, null, false);
            }
        }

        );

    }

    public void OnProfileClick() {
        if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity && MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn) {
            OnSecureClick(() => {
                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameListScreen, EScreen.ProfileScreen, AmplitudeNavAction.profile, AmplitudeOtherAction.not_applicable);
                ShowScreenAndCloseCurrent(EScreen.ProfileScreen, EScreen.GameListScreen);
            }
            );
        } else {
            LostConnection(MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity ? EErrorAsmodee.NotLoggedIn : EErrorAsmodee.NoConnectivity);
        }


    }

    public void OnLeaderboardClick() {
        if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity && MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn) {
            OnSecureClick(() => {
                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameListScreen, EScreen.LeaderBoard, AmplitudeNavAction.leaderboard, AmplitudeOtherAction.not_applicable);
                ShowScreenAndCloseCurrent(EScreen.LeaderBoard, EScreen.GameListScreen);
            }
            );
        } else {
            LostConnection(MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity ? EErrorAsmodee.NotLoggedIn : EErrorAsmodee.NoConnectivity);
        }
    }

    public void OnChatClick() {
        if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity && MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn) {
            OnSecureClick(() => {
                // Chat requires the login popup to succeed. On success the matchmaking lobby opens
                // in chat mode and this screen is removed; on failure or cancel, inputs are
                // unlocked again.
                LoginPopup.ShowLoginPopup(success => {
                    if (success) {
                        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameListScreen, EScreen.MatchmakingLobbyScreen, AmplitudeNavAction.chat, AmplitudeOtherAction.not_applicable);
                        MatchmakingLobbyScreen mlScreen = MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.MatchmakingLobbyScreen, EScreen.GameListScreen) as MatchmakingLobbyScreen;
                        mlScreen.SetIsChat();
                        MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(this);
                    } else {
                        UnlockInputs(); Debug.LogError("Login failed or canceled");
                    }
                });

            }
            );
        } else {
            LostConnection(MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity ? EErrorAsmodee.NotLoggedIn : EErrorAsmodee.NoConnectivity);
        }
    }

    public void Show(GameFilter aGameFilter) {
        // Adopts the filter edited on the filter screen and rebuilds at once so it takes effect.
        m_GameFilter = aGameFilter;
        gameObject.SetActive(true);
        UpdateGameList();
    }

    void UpdateGameList() {
        // If the lobby has no list, existing rows are left as they are, but the counts, filters
        // and quick-play state below are still refreshed.
        List<GameDetails> lGudeDetailsgameList = MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.Lobby.GameList.Games;
        if (lGudeDetailsgameList != null) {
            for (int i = 0; i < lGudeDetailsgameList.Count; ++i) {
                GameDetails gameDetails = lGudeDetailsgameList[i];
                GameListGame gameObj = FindGameListObj(gameDetails.game_id);
                if (gameObj == null) {
                    GameObject go = Instantiate(m_GameListPrefab);
                    go.transform.SetParent(m_GameListParent);
                    go.transform.localScale = Vector3.one;
                    go.transform.localPosition = Vector3.zero;
                    gameObj = go.GetComponent<GameListGame>();
                    m_GameList.Add(gameObj);
                    gameObj.ParentScreen = this;
                }
                // Assigned for both new and existing rows, so every row refreshes its labels and
                // join state with the latest details.
                gameObj.GameDetail = gameDetails;
            }

            // Drop left game
            for (int i = 0; i < m_GameList.Count; ++i) {
                // Removes rows whose game_id no longer appears in the lobby list. The --i after
                // Remove revisits the index that the next row has shifted into; removing index 2
                // of 5 moves the old index 3 to 2.
                GameListGame gameObj = m_GameList[i];
                bool isExist = false;
                for (int j = 0; j < lGudeDetailsgameList.Count; ++j) {
                    if (lGudeDetailsgameList[j] != null && lGudeDetailsgameList[j].game_id == gameObj.GameDetail.game_id) {
                        isExist = true;
                        break;
                    }
                }

                if (!isExist) {
                    m_GameList.Remove(gameObj);
                    Destroy(gameObj.gameObject);
                    --i;
                }
            }
        }

        MonoSingleton<GameManager>.Instance.GameInfo.IsOnline = true;
        int playerInLobbyCount = MonoSingleton<AsmodeeManager2>.Instance.OnlineServerInfo.ConnectedPlayersCount;
        // The label key is rewritten only when the connected player count changes.
        if (m_PreviousFramePlayerInLobbyCount != playerInLobbyCount) {
            m_PreviousFramePlayerInLobbyCount = playerInLobbyCount;
            m_PlayerCount.SetNewKey(playerInLobbyCount.ToString());
        }
        MainMenuScreen.SetPlayerOnlineCount(m_PlayerConnectedText);
        // ApplyFilter sets each row shown or hidden, and ExpansionAvailable can then only hide
        // more rows, so this order matters.
        ApplyFilter();
        //Remove expansions elements in multi with no expansion paid
        ExpansionAvailable();

        //Vérification de la possibilité de faire un quickplay
        m_QuickPlayButton.interactable = false;
        // Quick play is enabled only if a visible row currently has an interactable join button.
        for (int i = 0; i < m_GameList.Count; i++) {
            if (m_GameList[i].gameObject.activeSelf && m_GameList[i].m_JoinBtn.interactable) {
                m_QuickPlayButton.interactable = true;
                break;
            }
        }
    }

    void ApplyFilter() {
        // For each row, the first rule that matches hides it, and only a row passing every rule is
        // shown. Filter values of 0, and 1 for max players, mean the rule is off.
        for (int i = 0; i < m_GameList.Count; ++i) {
            GameListGame gameObj = m_GameList[i];
            // Hides games allowing more players than the filter maximum. A filter of 3 hides a
            // 4-player game.
            if (m_GameFilter.m_MaxPlayerCount != 1 && m_GameFilter.m_MaxPlayerCount < gameObj.GameDetail.configuration.max_players) {
                gameObj.UpdateDisplay(false);
            } else if (m_GameFilter.m_RobotHotSwap != 0 &&
                ((m_GameFilter.m_RobotHotSwap == 1 &&
                gameObj.GameDetail.configuration.game_mode == GameConfiguration.GameMode.NORMAL) ||
                (m_GameFilter.m_RobotHotSwap == 2 &&
                gameObj.GameDetail.configuration.game_mode == GameConfiguration.GameMode.AUTOPLAY))) {
                gameObj.UpdateDisplay(false);
            } else if (m_GameFilter.m_RankedGame != 0 && ((m_GameFilter.m_RankedGame == 1 && gameObj.GameDetail.configuration.min_rankscore == 0) ||
                                                         (m_GameFilter.m_RankedGame == 2 && gameObj.GameDetail.configuration.min_rankscore > 0))) {
                gameObj.UpdateDisplay(false);
            } else if (m_GameFilter.m_MinimumKarma != 0 && m_GameFilter.m_MinimumKarma >= gameObj.GameDetail.configuration.min_karma) {
                gameObj.UpdateDisplay(false);
            } else {
                uint lConfigData = (uint)((CarcGameConfigurationData)MonoSingleton<GameManager>.Instance.GameInfo.ExtractGameData(gameObj.GameDetail.configuration)).GameVersions;
                // Every expansion bit in the filter must be set in the game. With filter 0b101, a
                // game with 0b111 is shown and a game with 0b100 is hidden.
                if (m_GameFilter.m_GameExpansion.FlagValue != 0 && (m_GameFilter.m_GameExpansion.FlagValue & lConfigData) != m_GameFilter.m_GameExpansion.FlagValue) {
                    gameObj.UpdateDisplay(false);
                } else {
                    gameObj.UpdateDisplay(true);
                }
            }
        }
    }

    void ExpansionAvailable() {
        // Deactivates any row whose game uses an expansion the player has not bought. Unlike
        // ApplyFilter, it only deactivates the row and leaves its stats panel as it is.
        CarcGameConfigurationData confData = null;
        for (int i = 0; i < m_GameList.Count; ++i) {
            confData = ByteConverter.ByteArrayToObject<CarcGameConfigurationData>(m_GameList[i].GameDetail.configuration.data);
            MaskFlag lArrayFlags = new MaskFlag();
            lArrayFlags.FlagValue = confData.GameVersions;
            // Pour chaque bit à 1 on compare avec les content installé. si un bit à 1 n est pas dans ta liste tu desactives l objet
            foreach (EGameVersion bitGame in System.Enum.GetValues(typeof(EGameVersion))) {
                // Checks every EGameVersion bit set in the game's version flags, skipping None.
                if (bitGame != EGameVersion.None && lArrayFlags.HasFlag((int)bitGame)) {
                    StoreItem lContent = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(bitGame);
                    if (!MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(lContent.Item)) {
                        m_GameList[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    GameListGame FindGameListObj(long aGameId) {
        // Linear search by game_id that returns null when no row matches. UpdateGameList then
        // creates a new row.
        for (int i = 0; i < m_GameList.Count; ++i) {
            GameListGame gameObj = m_GameList[i];
            if (gameObj.GameDetail.game_id != aGameId)
                continue;

            return gameObj;
        }
        return null;
    }

    void PlayerJoinSuccess(com.zenmerix.Player aPlayer) {
        // Only the local player's join closes this list and opens the matchmaking lobby.
        if (!MonoSingleton<GameManager>.Instance.GameInfo.IsMyPlayer(aPlayer))
            return;
        ShowScreenAndCloseCurrent(EScreen.MatchmakingLobbyScreen, true);
    }

    void PlayerJoinFailed(LobbyJoinDeniedRequest.JoinError aCause) {
        Debug.LogError("JOIN FAILED :" + aCause);
    }

    public override void LostConnection(EErrorAsmodee error) {
        base.LostConnection(error);
        // After the popup is dismissed, OnBackClick runs unless a main menu screen already exists.
        ConnectionPopupManager.Instance.ShowErrorPopup(error, () => {
            if (!MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.ScreenExist(EScreen.MainMenuScreen))
                OnBackClick();
        });
    }

    public bool UnitTest_CanQuickPlay() {
        // Reports whether the quick-play button is currently interactable.
        return m_QuickPlayButton.IsInteractable();
    }
}
