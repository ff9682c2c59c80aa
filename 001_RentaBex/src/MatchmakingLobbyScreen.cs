/*
 * Runs a matchmaking lobby screen that shows the seats of the current game room and switchable
 * lists of friends, ignored players and main-lobby players. Start registers event listeners and
 * fills the seats from the game info's slot-indexed players. It then picks the tab: main lobby in
 * chat mode, which SetIsChat must turn on before Start, and game lobby otherwise. For private
 * rooms, Start also copies the room configuration into the game info. After that, events drive the
 * screen: list events rebuild rows through UpdatePlayerList, a full lobby makes
 * OnMatchMakingLobbyFull start or load the game, and the load-now event opens a countdown whose
 * end removes this screen and loads the game. The back, delete and lost-connection paths leave the
 * room, reset the game info and return to the last screen or the main menu.
 */
using System;
using RentaBex.PlayReal.Allalor.Domain.Message;
using com.zenmerix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using allalor.screenmanager;

public class MatchmakingLobbyScreen : BaseScreen
{
    /// <summary>
    /// The values double as indices into m_TabAnimator in SetTab, so the animator array must follow
    /// this order: Friend 0, Ignore 1, MainLobby 2, GameLobby 3.
    /// </summary>
    enum EMatchmakingLobbyTab : int
    {
        Friend = 0,
        Ignore,
        MainLobby,
        GameLobby,
    }

    /// <summary>
    /// Container for the three list tabs; ShowLobby and ShowPlayerList always toggle it opposite
    /// m_LobbyParent.
    /// </summary>
    public GameObject m_PlayerListParent; // playerlist parent

    public Transform m_PlayerObjParent;
    /// <summary>
    /// Prefab that AddPlayer clones once per list row, under m_PlayerObjParent.
    /// </summary>
    public GameObject m_PlayerObj;

    /// <summary>
    /// Disabled while the shared detail panel is shown, and re-enabled when the panel closes or the
    /// tab changes.
    /// </summary>
    public ScrollRect m_PlayerListScrollRect;

    public PlayerDetailInfoElement m_PlayerDetailInfoScript;
    /// <summary>
    /// One animator per tab; SetTab sets "Selected" true only at the index equal to the new tab's
    /// enum value.
    /// </summary>
    public Animator[] m_TabAnimator; // playerlist

    public GameObject m_LobbyParent; // lobby
    /// <summary>
    /// Room seats, filled in slot order by Start and reordered on screen by SortLobbyPlayerList.
    /// </summary>
    public MatchmakingLobbyPlayer[] m_LobbyPlayerObj;

    public TextMeshProUGUI m_PlayerConnectedText;
    public TextMeshProUGUI m_FriendSearch;
    public TMP_InputField m_FriendSearchInput;

    /// <summary>
    /// Passed unchanged to every row's SetPlayer, together with m_DummyPosPlayerDetail.
    /// </summary>
    public Vector3 m_Offset;

    public GameObject m_MatchmakingTab;

    public AutoLocalizationTMP m_ScreenTitle;

    /// <summary>
    /// Rows currently built for each list tab; GetPlayerList maps a tab to one of these three, and
    /// the game lobby tab has no list.
    /// </summary>
    List<PlayerInfoElement> m_IgnorePlayers = new List<PlayerInfoElement>();
    List<PlayerInfoElement> m_FriendPlayers = new List<PlayerInfoElement>();
    List<PlayerInfoElement> m_LobbyPlayers = new List<PlayerInfoElement>();

    /// <summary>
    /// Starting at GameLobby means Start's SetTab(GameLobby) only updates the animators and returns
    /// early, while SetTab(MainLobby) in chat mode runs the full switch.
    /// </summary>
    EMatchmakingLobbyTab m_CurrentTab = EMatchmakingLobbyTab.GameLobby;

    /// <summary>
    /// Set after a search click and cleared on cancel or tab change; while it is set,
    /// UpdatePlayerList runs InternalSearch(true) after rebuilding rows.
    /// </summary>
    bool m_SearchOn = false;

    /// <summary>
    /// Read in Start and OnDeleteClick, so SetIsChat has an effect on the title and tab only if it
    /// is called before Start.
    /// </summary>
    bool m_IsChatScreen = false;
    /// <summary>
    /// Last count written to the text; because it starts at 0, a server count of zero never
    /// rewrites the text.
    /// </summary>
    int m_PlayerConnected = 0;

    public Button m_BackButton;
    public Button m_DeleteButton;

    [SerializeField] RectTransform m_DummyPosPlayerDetail;

    [SerializeField] GameObject m_NoResultSearch;

    /// <summary>
    /// Filled in Start only for private rooms, from the current game details.
    /// </summary>
    long m_GameId;

    /// <summary>
    /// Keeps OnDeleteClick from opening a second confirmation; only a No answer clears it, so after
    /// Yes no further popup opens.
    /// </summary>
    bool m_IsShowingLobbyLeaveConfirmPopup = false;

    public void SetIsChat()
    {
        m_IsChatScreen = true;
    }

    /// <summary>
    /// Reorders seats among their siblings in three groups. First come joined seats, sorted by
    /// ascending LocalPlayerID. Then come active seats still searching, meaning no player, no DOW
    /// player or id -1. Last come inactive seats. Example: A inactive, B local id 3, C searching, D
    /// local id 1 gives D, B, C, A at sibling indices 0 to 3.
    /// </summary>
    void SortLobbyPlayerList()
    {
        List<MatchmakingLobbyPlayer> PlayersJoined = new List<MatchmakingLobbyPlayer>();
        List<MatchmakingLobbyPlayer> PlayersSearching = new List<MatchmakingLobbyPlayer>();
        List<MatchmakingLobbyPlayer> PlayersNotJoined = new List<MatchmakingLobbyPlayer>();

        for (int i = 0; i < m_LobbyPlayerObj.Length; i++)
        {
            if(!m_LobbyPlayerObj[i].gameObject.activeSelf)
            {
                PlayersNotJoined.Add(m_LobbyPlayerObj[i]);
                continue;
            }
            
            CarcPlayer lPlayer = m_LobbyPlayerObj[i].GetPlayer();
            // The sort below calls GetPlayer() unchecked, which works because only seats that pass
            // these null and -1 checks reach PlayersJoined.
            if ((lPlayer == null) || (lPlayer.DOWPlayer == null) || (lPlayer.DOWPlayer.id == -1))
            {
                PlayersSearching.Add(m_LobbyPlayerObj[i]);
            }
            else
            {
                PlayersJoined.Add(m_LobbyPlayerObj[i]);
            }
        }
        //Sort by id from less to more
        PlayersJoined.Sort((MatchmakingLobbyPlayer p1, MatchmakingLobbyPlayer p2) => p1.GetPlayer().LocalPlayerID.CompareTo(p2.GetPlayer().LocalPlayerID));

        // Merge the lists
        List<MatchmakingLobbyPlayer> SortedPlayers = new List<MatchmakingLobbyPlayer>();
        SortedPlayers.AddRange(PlayersJoined);
        SortedPlayers.AddRange(PlayersSearching);
        SortedPlayers.AddRange(PlayersNotJoined);

        // Each seat gets its position in the merged list as its sibling index, so the drawn order
        // follows joined, searching, not joined.
        for(int j = 0; j < SortedPlayers.Count; j++)
            SortedPlayers[j].GetComponent<RectTransform>().SetSiblingIndex(j);
    }

    void Start()
    {
        if (ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " MatchmakingLobbyScreen::Start");
        // OnLoadGameNow and OnReceiveUserGameList are added conditionally further down;
        // UnregisterEvents removes all of these.
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnMatchMakingLobbyFull, OnMatchMakingLobbyFull);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnFriendChanged, UpdateFriendIgnoreList);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnIgnoreChanged, UpdateFriendIgnoreList);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnUpdateMainLobbyPlayerList, UpdateMainLobbyPlayerList);
        MonoSingleton<GenericEventManager>.Instance.AddListener<com.zenmerix.Player>
            (EGlobalEvent.OnDOWPlayerChanged, OnPlayerEnteredOrUpdated);
        MonoSingleton<GenericEventManager>.Instance.AddListener<int>(EGlobalEvent.OnPlayerLeftLobby, OnPlayerLeftLobby);
        // The game info is reset and marked online before the slot players are read below.
        MonoSingleton<GameManager>.Instance.ResetLocalGameInfo();
        MonoSingleton<GameManager>.Instance.GameInfo.IsOnline = true;

        ShowLobby();

        // Seat i takes the i-th value of PlayersBySlotIndex in the dictionary's enumeration order,
        // and seats past the player count are hidden; the cast throws if a value is not a
        // CarcPlayer.
        var PlayerList = new List<AsmodeePlayer>(MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values);
        for (int i = 0; i < m_LobbyPlayerObj.Length; ++i)
        {
            if(i < PlayerList.Count)
            {
                m_LobbyPlayerObj[i].gameObject.SetActive(true);
                m_LobbyPlayerObj[i].SetPlayer((CarcPlayer)PlayerList[i]);
            }
            else
            {
                m_LobbyPlayerObj[i].gameObject.SetActive(false);
            }
        }
        SortLobbyPlayerList();

        // Chat mode retitles the screen, hides the matchmaking tab and opens the main lobby list
        // instead of the room seats.
        if (m_IsChatScreen)
        {
            m_ScreenTitle.SetNewKey("CARC_UI_CHAT_INGAME_POPUP_TITLE", ELocalizationSections.ESections.UI_HUD);
            m_MatchmakingTab.SetActive(false);
            SetTab(EMatchmakingLobbyTab.MainLobby);
        }
        else
        {
            m_ScreenTitle.SetNewKey("CARC_UI_MATCHMAKING_LOBBY_TITLE", ELocalizationSections.ESections.UI_HUD);
            SetTab(EMatchmakingLobbyTab.GameLobby);
        }

        // Lists are filled after the tab is chosen, because AddPlayer activates a new row only
        // when its tab is the current one.
        UpdateMainLobbyPlayerList();
        UpdateFriendIgnoreList();


        // Both room kinds listen for the load-now event; only a private room copies its
        // configuration (expansions, options, events) into the game info and watches the user game
        // list.
        if (MonoSingleton<AsmodeeManager2>.Instance.IsInPrivateRoom || MonoSingleton<AsmodeeManager2>.Instance.IsInPublicRoom) 
        {
            if (MonoSingleton<AsmodeeManager2>.Instance.IsInPrivateRoom)
            {
                m_GameId = MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id;

                CarcGameConfigurationData lConfig = (CarcGameConfigurationData)MonoSingleton<GameManager>.Instance.GameInfo.ExtractGameData(MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.configuration);
                MonoSingleton<GameManager>.Instance.GameInfo.SetExpansion(lConfig.GameVersions);
                MonoSingleton<GameManager>.Instance.GameInfo.SetOption(lConfig.GameOptions);
                MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.Events = lConfig.Events;

                // The delete button is shown only when the local user owns the room.
                m_DeleteButton.gameObject.SetActive(MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.GameRoom.IsOwned);
                MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveUserGameList);

                // A room that is already full starts at once; otherwise fresh game data is
                // requested and the full event is awaited.
                if (MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.GameRoom.IsFull())
                    OnMatchMakingLobbyFull();
                else 
                    MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateGameData(MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id);
            }

            MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnLoadGameNow, LoadOnlineGame);
        }

        Wait_CleanScreen();
    }

    /// <summary>
    /// Makes sure a background screen exists, attaching one under the HUD if needed. Then it
    /// removes every screen outside the listed set, so this lobby, the background, generic popups
    /// and the countdown survive.
    /// </summary>
    protected override void CleanScreen()
    {
		base.CleanScreen();
        if(!MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.BackGround))
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.BackGround, EScreen.HUDScreen, null, true);
        MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.BackGround,
			EScreen.GenericPopup, EScreen.MatchmakingLobbyScreen,
			EScreen.GenericPopup,
			EScreen.CountdownPopup
		});
    }

    protected override void OnDestroy()
    {
        if (ApplicationManager.useDebugLog) Debug.Log("DEV_PRIVATE_START MatchmakingLobbyScreen::OnDestroy");
        // The countdown popup is tied to this screen's lifetime and is removed with it, but only
        // while the screen manager is instantiated.
        if (MonoSingleton<ScreenManager>.IsInstantiated && MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.CountdownPopup))
        {
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.CountdownPopup);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Removes every listener Start may add, including the two it adds only conditionally, and
    /// skips this when the event manager is not instantiated.
    /// </summary>
    protected override void UnregisterEvents()
    {
        base.UnregisterEvents();

        if (MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnMatchMakingLobbyFull, OnMatchMakingLobbyFull);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnFriendChanged, UpdateFriendIgnoreList);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnIgnoreChanged, UpdateFriendIgnoreList);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnLoadGameNow, LoadOnlineGame);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnUpdateMainLobbyPlayerList, UpdateMainLobbyPlayerList);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.Player>
            (EGlobalEvent.OnDOWPlayerChanged, OnPlayerEnteredOrUpdated);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveUserGameList);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<int>(EGlobalEvent.OnPlayerLeftLobby, OnPlayerLeftLobby);
        }
    }

    public void OnBackClick()
    {
        DoBack();
    }

    /// <summary>
    /// Same flow as DoBack with a forfeit first: forfeit, leave, reset the game info, then report
    /// and go back. It goes to the last screen when that is allowed, and to the main menu
    /// otherwise.
    /// </summary>
    void DeleteGame()
    {
        OnSecureClick(() =>
        {
            MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.Forfeit();
            MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
            MonoSingleton<GameManager>.Instance.GameInfo.Reset();
            if (CanComeBackToLastScreen())
            {
                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MatchmakingLobbyScreen,
                    GetLastScreen(), AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
                ShowLastScreenAndCloseCurrent();
            }
            else
            {
                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MatchmakingLobbyScreen,
                    EScreen.MainMenuScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
                ShowScreenAndCloseCurrent(EScreen.MainMenuScreen);
            }
        });
    }
    
    /// <summary>
    /// Leaves the room or game and resets the game info before navigating. The reported destination
    /// matches the screen that is actually shown.
    /// </summary>
    void DoBack()
    {
        OnSecureClick(() =>
        {
            MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
            MonoSingleton<GameManager>.Instance.GameInfo.Reset();
            if (CanComeBackToLastScreen())
            {
                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MatchmakingLobbyScreen,
                    GetLastScreen(), AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
                ShowLastScreenAndCloseCurrent();
            }
            else
            {
                MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.MatchmakingLobbyScreen, EScreen.MainMenuScreen,
                    AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
                ShowScreenAndCloseCurrent(EScreen.MainMenuScreen);
            }
        });
    }

    public void OnDeleteClick()
    {
        // The confirmation opens only outside chat mode, for private game configurations, and when
        // no confirmation is already showing.
        if (!m_IsChatScreen && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.configuration.@private && !m_IsShowingLobbyLeaveConfirmPopup)
        {
            m_IsShowingLobbyLeaveConfirmPopup = true;
            GenericPopup.Show("CARC_UI_MATCHMAKING_LOBBY_CONFIRM_LEAVE_POPUP",
                    ELocalizationSection.UI_HUD, string.Empty, ELocalizationSection.UI_HUD,
                    GenericPopup.EPopupButtons.YesNo,
                    (GenericPopup.EPopupResult result) =>
                    {
                        if (result == GenericPopup.EPopupResult.Yes)
                        {
                            // Yes does nothing once the back button is non-interactable, which the
                            // game-start paths in OnMatchMakingLobbyFull and LoadOnlineGame set,
                            // so a late answer cannot delete a game that is loading.
                            if (m_BackButton.interactable)
                            {
                                DeleteGame();
                            }
                        }
                        else
                        {
                            m_IsShowingLobbyLeaveConfirmPopup = false;
                        }
                    });
        }
    }

    /// <summary>
    /// Each tab handler reports the navigation, shows the right container, and then calls SetTab,
    /// which returns early if that tab is already current.
    /// </summary>
    public void OnIgnoreListClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.MatchmakingLobbyScreen,
            AmplitudeNavAction.ignores_filter_list, AmplitudeOtherAction.not_applicable);
        ShowPlayerList();
        SetTab(EMatchmakingLobbyTab.Ignore);
    }

    public void OnFavoriteListClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.MatchmakingLobbyScreen,
            AmplitudeNavAction.favorites_filter_list, AmplitudeOtherAction.not_applicable);
        ShowPlayerList();
        SetTab(EMatchmakingLobbyTab.Friend);
    }

    public void OnAllPlayerListClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.MatchmakingLobbyScreen,
            AmplitudeNavAction.players_filter_list, AmplitudeOtherAction.not_applicable);
        ShowPlayerList();
        SetTab(EMatchmakingLobbyTab.MainLobby);
    }

    public void OnLobbyClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.MatchmakingLobbyScreen,
            AmplitudeNavAction.lobby_tab, AmplitudeOtherAction.not_applicable);
        ShowLobby();
        SetTab(EMatchmakingLobbyTab.GameLobby);
    }

    /// <summary>
    /// The no-result label is hidden before filtering; InternalSearch shows it again if nothing
    /// matches.
    /// </summary>
    public void OnSearchPlayerClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.MatchmakingLobbyScreen,
            AmplitudeNavAction.chat_search_player, AmplitudeOtherAction.not_applicable);
        m_NoResultSearch.SetActive(false);
        InternalSearch(false);
        m_SearchOn = true;
    }

    public void OnCancelSearchPlayerClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.MatchmakingLobbyScreen,
            AmplitudeNavAction.chat_cancel_search_player, AmplitudeOtherAction.not_applicable);
        CancelSearchPlayerClick();
    }

    /// <summary>
    /// Clearing the input makes the filter string empty, and since every name contains "",
    /// InternalSearch(true) shows every row of the current tab again.
    /// </summary>
    void CancelSearchPlayerClick()
    {
        m_FriendSearchInput.text = string.Empty;
        m_FriendSearch.text = string.Empty;
        InternalSearch(true);
        m_SearchOn = false;
        m_NoResultSearch.SetActive(false);
    }

    /// <summary>
    /// Filters the current tab's rows by a case-insensitive, trimmed substring match on the player
    /// name. On the game lobby tab GetPlayerList returns null and nothing happens.
    /// </summary>
    void InternalSearch(bool aCancelSearch)
    {
        List<PlayerInfoElement> lPlayerList = GetPlayerList(m_CurrentTab);

        if (lPlayerList == null) return;

        // The length test reads m_FriendSearch, while the filter string comes from
        // m_FriendSearchInput. Text of one character or less counts as a cancel, so rows are still
        // filtered but the no-result label stays hidden.
        if (m_FriendSearch.text.Length <= 1 && !aCancelSearch)
            aCancelSearch = true;

        bool displayResult = false;
        bool lShouldDisplay = false;
        PlayerInfoElement lPlayer = null;
        string lStr = m_FriendSearchInput.text.ToLower().Trim();
        // Example: filter "an" over Anna and Bob shows only Anna; filter "zz" on a real search
        // hides both and shows the no-result label.
        for (int i = 0; i < lPlayerList.Count; ++i)
        {
            lPlayer = lPlayerList[i];
            lShouldDisplay = lPlayer.Player.Name.Trim().ToLower().Contains(lStr);
            lPlayer.UpdateDisplay(lShouldDisplay);
            lPlayer.gameObject.SetActive(lShouldDisplay);
            if (lShouldDisplay)
                displayResult = true;
        }

        if (!aCancelSearch && !displayResult)
            m_NoResultSearch.SetActive(true);
        else
            m_NoResultSearch.SetActive(false);
    }

    void ShowLobby()
    {
        m_PlayerListParent.SetActive(false);
        m_LobbyParent.SetActive(true);
    }

    void ShowPlayerList()
    {
        m_PlayerListParent.SetActive(true);
        m_LobbyParent.SetActive(false);
    }

    /// <summary>
    /// Removes its own listener first, so it runs once per registration. A private game requests
    /// fresh data, flags the load and sends LoadGameWithId to the local player ids. A public game
    /// with an online account locks the back and delete buttons and marks the seats joined; the
    /// player with connected id 1 then builds the start events.
    /// </summary>
    void OnMatchMakingLobbyFull()
    {
        if (ApplicationManager.useDebugLog) Debug.Log("DEV_PRIVATE_START MatchmakingLobbyScreen::OnMatchMakingLobbyFull");
        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnMatchMakingLobbyFull, OnMatchMakingLobbyFull);

        if (MonoSingleton<GameManager>.Instance.GameInfo.IsPrivate)
        {
            MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateGameData(MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id);
            MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.LoadGameNow();

            RentaBex.PlayReal.Allalor.Domain.Message.Message msg = new RentaBex.PlayReal.Allalor.Domain.Message.Message(MonoSingleton<GameManager>.Instance.GameInfo.GameState.GetBaseState(), MessageType.LoadGameWithId);
            MonoSingleton<GameManager>.Instance.GameInfo.GameState.SendMessage(MonoSingleton<GameManager>.Instance.GameInfo.GetLocalPlayerIdList(), msg);
        }
        else if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
        {
            m_BackButton.interactable = false;
            m_DeleteButton.interactable = false;
            List<AsmodeePlayer> PlayerList = new List<AsmodeePlayer>();
            foreach (KeyValuePair<int, AsmodeePlayer> player in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex)
            {
                PlayerList.Add(player.Value);
            }

            // Seats take the slot players in dictionary enumeration order, the same pairing Start
            // used.
            for (int i = 0; i < m_LobbyPlayerObj.Length; ++i)
            {
                if(i < PlayerList.Count)
                    m_LobbyPlayerObj[i].PlayerJoinedLobby(PlayerList[i].DOWPlayer);
            }

            //Player index 0 choose the game version & starts the game 
            if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.id == 1)
            {
                // Only the player with connected id 1 runs this block: event version, color picks,
                // first player, then the switch to in-game and the start message.
                MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.MakeEventVersion();

                int lFavoriteColor = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_FavoriteColor;
                int lCurrentColor = -1;

                // The favorite color is taken out of the pool and given to player id 1. Every
                // other player draws a random remaining color, which is then removed so no two
                // players share one. Example: favorite 2 leaves pool {0,1,3,4,5}, and three other
                // players draw three distinct colors from it.
                List<int> lAvailableColor = new List<int>() { 0, 1, 2, 3, 4, 5 };
                lAvailableColor.Remove(lFavoriteColor);
                lAvailableColor.ShuffleWithSeed();

                for (int i = 0; i < MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.players.Count; ++i)
                {
                    com.zenmerix.Player lCurrentPlayer = MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.players[i];
                    if(lCurrentPlayer.id == 1)
                    {
                        lCurrentColor = lFavoriteColor;
                    }
                    else 
                    {
                        lCurrentColor = lAvailableColor[UnityEngine.Random.Range(0, lAvailableColor.Count)];
                        lAvailableColor.Remove(lCurrentColor);
                    }

                    // Each pick is recorded as a game event and also applied to the local player
                    // object, indexing m_PlayerColor by color number.
                    MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.AddPickColorEvent(lCurrentPlayer.id, lCurrentColor);
                    var lPlayer = MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerByLocalId(lCurrentPlayer.id) as CarcPlayer;
                    lPlayer.PlayerColor = MonoSingleton<GameManager>.Instance.m_PlayerColor[lCurrentColor];
                }

                (MonoSingleton<GameManager>.Instance.GameInfo.GameState as CarcGameState).AddFirstPlayerEvent(1);
                // The color and first-player events are queued before SwitchToInGame and
                // SendStartGame are called.
                MonoSingleton<AsmodeeManager2>.Instance.SwitchToInGame(MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails);
                MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.SendStartGame();
            }
        }
    }

    /// <summary>
    /// Marks seats joined, locks the back and delete buttons, and drops its own listener so a
    /// second load-now event is ignored. It then opens the countdown under the HUD, with
    /// OnCountdownCompleted as its closing callback.
    /// </summary>
    void LoadOnlineGame()
    {
        if (ApplicationManager.useDebugLog) Debug.Log("DEV_PRIVATE_START MatchmakingLobbyScreen::LoadOnlineGame");

        List<AsmodeePlayer> PlayerList = new List<AsmodeePlayer>();
        foreach (KeyValuePair<int, AsmodeePlayer> player in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex)
        {
            PlayerList.Add(player.Value);
        }

        for (int i = 0; i < m_LobbyPlayerObj.Length; ++i)
        {
            if(i < PlayerList.Count)
                m_LobbyPlayerObj[i].PlayerJoinedLobby(PlayerList[i].DOWPlayer);
        }

        m_BackButton.interactable = false;
        m_DeleteButton.interactable = false;
        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnLoadGameNow, LoadOnlineGame);

        CountdownPopup.SCountdownPopupConfig lConfig;
        lConfig.mClosureCallback = OnCountdownCompleted;
        MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.CountdownPopup, EScreen.HUDScreen, lConfig, true);
    }

    /// <summary>
    /// This screen is removed before the game is loaded.
    /// </summary>
    void OnCountdownCompleted()
    {
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
        MonoSingleton<GameManager>.Instance.LoadGame();
    }

    /// <summary>
    /// Polls the server's connected-player count every frame, but rewrites the text only while
    /// logged in and only when the count changed.
    /// </summary>
    protected override void Update()
    {	
		base.Update();
        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn && m_PlayerConnected != MonoSingleton<AsmodeeManager2>.Instance.OnlineServerInfo.ConnectedPlayersCount)
        {
            m_PlayerConnected = MonoSingleton<AsmodeeManager2>.Instance.OnlineServerInfo.ConnectedPlayersCount;
            m_PlayerConnectedText.text = MonoSingleton<AsmodeeManager2>.Instance.OnlineServerInfo.ConnectedPlayersCount.ToString();
        }
    }

    /// <summary>
    /// Friend and ignore events both rebuild both lists.
    /// </summary>
    void UpdateFriendIgnoreList()
    {
        UpdatePlayerList(MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.Friends, ref m_FriendPlayers, EMatchmakingLobbyTab.Friend);
        UpdatePlayerList(MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.Ignores, ref m_IgnorePlayers, EMatchmakingLobbyTab.Ignore);
    }

    void UpdateMainLobbyPlayerList()
    {
        // Right after a log-in the lobby may not be entered yet; its player list event comes then.
        if (MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.Lobby == null) return;
        UpdatePlayerList(MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.Lobby.Players, ref m_LobbyPlayers, EMatchmakingLobbyTab.MainLobby);
    }

    /// <summary>
    /// Matches rows to players by WWWPlayerID. It destroys rows with no player or no matching id,
    /// updates rows that still match, and adds rows for new players other than the local one.
    /// Example: rows {10, 11} and players {11, 12, me} destroy row 10, update row 11 and add row
    /// 12. An active search is then reapplied to the rebuilt rows.
    /// </summary>
    void UpdatePlayerList(List<AsmodeePlayer> aPlayerList, ref List<PlayerInfoElement> aObjList, EMatchmakingLobbyTab aTab)
    {
        List<PlayerInfoElement> lToRemoveList = new List<PlayerInfoElement>();

        foreach (var x in aObjList)
        {
            if (x.Player == null || !aPlayerList.Exists((y) => y.WWWPlayerID == x.Player.WWWPlayerID))
            {
                lToRemoveList.Add(x);

                if (x.gameObject != null) Destroy(x.gameObject);
                else Debug.LogWarning("MatchmakingLobbyScreen::UpdatePlayerList -> try to destroy object null");
            }
        }

        // Rows are removed after the loop, because changing aObjList while a foreach walks it
        // would throw.
        aObjList.RemoveRange(lToRemoveList);

        foreach (var player in aPlayerList)
        {
            // The local player never gets a row; AddPlayer repeats this check.
            if (player.IsMe()) continue;

            var result = aObjList.Find(x => player.WWWPlayerID == x.Player.WWWPlayerID);

            if (result == null) AddPlayer(player, ref aObjList, aTab);
            else result.UpdatePlayer(player);
        }

        if (m_SearchOn == true)
        {
            InternalSearch(true);
        }
    }

    /// <summary>
    /// Clones the row prefab, records it in the tab's list, and initialises it. The last SetPlayer
    /// argument is false only for main-lobby rows. The row starts active only if its tab is the one
    /// currently shown.
    /// </summary>
    void AddPlayer(AsmodeePlayer aPlayer, ref List<PlayerInfoElement> aList, EMatchmakingLobbyTab aTab)
    {
        if (aPlayer.IsMe()) return;

        GameObject lPlayerInfoObject = Instantiate(m_PlayerObj);
        // SetParent keeps the world position by default, so local scale and position are reset
        // explicitly afterward.
        lPlayerInfoObject.transform.SetParent(m_PlayerObjParent);
        lPlayerInfoObject.transform.localScale = Vector3.one;
        lPlayerInfoObject.transform.localPosition = Vector3.zero;
        var lPlayerScript = lPlayerInfoObject.GetComponent<PlayerInfoElement>();
        aList.Add(lPlayerScript);
        lPlayerScript.SetPlayer(m_PlayerDetailInfoScript, aPlayer, m_Offset, aTab == EMatchmakingLobbyTab.MainLobby ? false : true, m_DummyPosPlayerDetail);
        // The detail panel is shared by all rows, so each add replaces its handlers: showing the
        // panel freezes list scrolling and closing it restores scrolling.
        m_PlayerDetailInfoScript.SetCloseButtonEventHandler(() =>
        {
            m_PlayerListScrollRect.enabled = true;
        });
        m_PlayerDetailInfoScript.SetOnShowEventHandler(() =>
        {
            m_PlayerListScrollRect.enabled = false;
        });
        lPlayerScript.gameObject.SetActive(m_CurrentTab == aTab);
    }

    /// <summary>
    /// Animators are updated on every call. A real tab change also cancels the search, restores
    /// scrolling, hides the detail panel, hides the old tab's rows, shows the new tab's rows and
    /// switches the container.
    /// </summary>
    void SetTab(EMatchmakingLobbyTab aTab)
    {
        for (int i = 0; i < m_TabAnimator.Length; ++i)
        {
            m_TabAnimator[i].SetBool("Selected", i == (int)aTab);
        }

        if (m_CurrentTab == aTab) return;
        CancelSearchPlayerClick();
        m_PlayerListScrollRect.enabled = true;
        m_PlayerDetailInfoScript.gameObject.SetActive(false);
        ActivatePlayerList(GetPlayerList(m_CurrentTab), false);
        m_CurrentTab = aTab;
        ActivatePlayerList(GetPlayerList(m_CurrentTab), true);
        if(m_CurrentTab == EMatchmakingLobbyTab.GameLobby)
            ShowLobby();
        else
            ShowPlayerList();
    }

    void ActivatePlayerList(List<PlayerInfoElement> aPlayerList, bool aActivate)
    {
        if (aPlayerList == null) return;

        for (int i = 0; i < aPlayerList.Count; ++i)
        {
            aPlayerList[i].gameObject.SetActive(aActivate);
        }
    }

    /// <summary>
    /// GameLobby, and any other value, returns null; every caller checks for null before using the
    /// result.
    /// </summary>
    List<PlayerInfoElement> GetPlayerList(EMatchmakingLobbyTab aTab)
    {
        switch (aTab)
        {
            case EMatchmakingLobbyTab.Friend:
                return m_FriendPlayers;
            case EMatchmakingLobbyTab.Ignore:
                return m_IgnorePlayers;
            case EMatchmakingLobbyTab.MainLobby:
                return m_LobbyPlayers;
            default:
                break;
        }

        return null;
    }

    /// <summary>
    /// In private games the same player is passed to every seat, and seat presence is refreshed
    /// from the slot players. Seats are re-sorted in every case.
    /// </summary>
    void OnPlayerEnteredOrUpdated(com.zenmerix.Player aPlayer)
    {
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsPrivate == true)
        {
            for (int i = 0; i < m_LobbyPlayerObj.Length; ++i)
            {
                m_LobbyPlayerObj[i].PlayerJoinedLobby(aPlayer);
            }
            OnReceiveUserGameList();
        }
        SortLobbyPlayerList();
    }

    /// <summary>
    /// In a public room, leaving the lobby follows the room owner out: when the owner's id leaves,
    /// this screen goes back.
    /// </summary>
    void OnPlayerLeftLobby(int wwwId)
    {
        if (MonoSingleton<AsmodeeManager2>.Instance.IsInPublicRoom &&
            MonoSingleton<AsmodeeManager2>.Instance.OnlinePublicGameWorkflow.GameRoom.GameDetails.GetOwner().w_w_w_id == wwwId)
            DoBack();
    }

    /// <summary>
    /// For private games, seat presence is updated from the slot players in enumeration order,
    /// skipping null players and null DOW players.
    /// </summary>
    void OnReceiveUserGameList()
    {
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsPrivate == true)
        {
            List<AsmodeePlayer> PlayerList = new List<AsmodeePlayer>();
            foreach (KeyValuePair<int, AsmodeePlayer> player in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex)
            {
                PlayerList.Add(player.Value);
            }

            if (m_LobbyPlayerObj != null)
            {
                for (int i = 0; i < m_LobbyPlayerObj.Length; ++i)
                {
                    if (i < PlayerList.Count && PlayerList[i] != null && PlayerList[i].DOWPlayer != null)
                    {
                        m_LobbyPlayerObj[i].UpdatePresence(PlayerList[i].DOWPlayer);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Listeners are removed before leaving and resetting, so any events raised by those calls no
    /// longer reach this screen. The popup's callback goes to the main menu only when no main menu
    /// screen exists yet.
    /// </summary>
    public override void LostConnection(EErrorAsmodee error)
    {
        base.LostConnection(error);
        UnregisterEvents();

        MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
        MonoSingleton<GameManager>.Instance.GameInfo.Reset();
        ConnectionPopupManager.Instance.ShowErrorPopup(error, () =>
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, Screen,
                EScreen.MainMenuScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);

            if (!MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.MainMenuScreen))
            {
                ShowScreenAndCloseCurrent(EScreen.MainMenuScreen);
            }
        });
    }
}
