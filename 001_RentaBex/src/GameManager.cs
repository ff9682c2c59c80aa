/*
 * GameManager keeps one game session running across the menu and game scenes, and reacts to global
 * network, server and store events. Both local and online resume end in Internal_LoadGame, which
 * switches to the game scene; Wait_StartGame then waits until SetGameInstance has supplied a
 * started GameInstance. IsLoadingGame blocks a second load while one is running. An online resume
 * first requests fresh game-list data, retrying on missing updates through m_NbReceiveGameUpdate,
 * and m_WaitServerAnswer and m_GameIDNeedUpdate mark that wait so Update and the disconnect
 * handler can abort it. Quitting goes through QuitGameCoroutine, which clears the game pool, tears
 * down the GameInstance and returns to the menu scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.zenmerix.async;
using UnityEngine;
using com.zenmerix;
using allalor.screenmanager;

/// <summary>
/// Other code reaches this through MonoSingleton&lt;GameManager&gt;.Instance, and its members reach
/// the other managers the same way rather than holding references to them.
/// </summary>
public class GameManager : MonoSingleton<GameManager>
{
	public bool m_InternalAILog = false;
	public const int MAX_PLAYERS = 6;
	/// <summary>
	/// Number of game-list updates OnReceiveAUserGameEvent will skip when the requested game is
	/// missing. With 2, the first miss drops the counter to 1 and the second to 0; the third miss
	/// sends the player back to the menu and resets the counter. A resume therefore gives up after
	/// three misses in a row.
	/// </summary>
	public const int MAX_RECEIVE_GAME_UPDATE = 2;

	/// <summary>
	/// Written only by PauseGame, UnPauseGame and Dispose, and read through GamePaused.
	/// </summary>
	private bool m_GamePaused = false;
	/// <summary>
	/// Set when the online error popup opens and cleared only inside that popup's button callbacks.
	/// While it is set, ProcessErrorDuringMatch does nothing for online games, so popups do not
	/// stack.
	/// </summary>
	private bool m_ErrorReloadPopupDisplayed = false;
	/// <summary>
	/// True from the game-data request in Wait_RequestOnlineGameData until the first game-list
	/// response arrives. Update and OnDisconnectedFromServerEvent read it to decide whether to
	/// abort a pending online resume.
	/// </summary>
	private bool m_WaitServerAnswer = false;
	/// <summary>
	/// Backing field for IsLoadingGame. Assign through the property so each change gets logged.
	/// </summary>
	private bool m_LoadingGame = false;

    public EPlayerType[] m_PlayersSetting;

    /// <summary>
    /// The current Game information.
    /// </summary>
    public CarcGameInfo GameInfo { get; set; }

    /// <summary>
    /// The current Game Instance.
    /// </summary>
    public GameInstance Game { get; private set; }

    /// <summary>
    /// The camera target to use for navigation.
    /// </summary>
    public CameraTarget CamTarget { get; set; }

    /// <summary>
    /// Version of the expansion for tutorial
    /// </summary>
    public EGameVersion CurrentTutorialGameVersion { get; private set; }

    /// <summary>
    /// Local Game Save information: Realtime.
    /// </summary>
    public SaveGameDataManager.SaveGameStruct CurrentLocalGameInfo { get; set; }

    /// <summary>
    /// Local Game Save information: Origine, don't use.
    /// </summary>
    public SaveGameDataManager.SaveGameStruct OrigineLocalGameInfo { get; set; }

    /// <summary>
    /// The online version checker
    /// </summary>
    public OnlineVersionChecker OnlineVersionChecker { get; private set; }

    public const int SHARED_MEEPLE_QUANTITY = 1;
   	public const int MAX_MEEPLE_FOLLOWER_COUNT = 7;
	public const int MAX_MEEPLE_ABBOT_COUNT = 1;
	public const int MAX_MEEPLE_BIG_FOLLOWER_COUNT = 1;
	public const int MAX_MEEPLE_PIG_COUNT = 1;
	public const int MAX_MEEPLE_BUILDER_COUNT = 1;

	public const int POINTS_GAINED_FAIRY_START_TURN = 1;

    public const float ABOVE_TILE_FX_HEIGHT_BIRD_VIEW = 0.5f;
    public const float ABOVE_TILE_FX_HEIGHT_NORMAL_VIEW = 0.1f;
    public const float GAME_ROTATION = 45f;

	public Color[] m_PlayerColor;
    public TileDragonHistoryFXData[] m_DragonHistoryFXData;
    public float[] m_TileSectionAlphaBlendPerColor;
	public MeepleColorData[] SpecialMeepleColorData;
	public MeepleColorData[] SpecialMeepleTransparentColorData;
    
	public EPlayerClockTimeFormat m_DefaultPlayerClockFormat = EPlayerClockTimeFormat.TwoHighestDivisible;

    #region var_FX
    /// <summary>
    /// The game pool is initialised in SetGameInstance and cleared in QuitGameCoroutine. The menu
    /// pool is initialised once, after every manager reports ready.
    /// </summary>
    public PoolCreator PoolCreatorGame;
    public PoolCreator PoolCreatorMenu;
    #endregion

	public Color m_RobotSwapActiveColor;
	public Color m_RobotSwapInactiveColor;
	public Color m_FriendPresentActiveColor;
	public Color m_FriendPresentInactiveColor;
	public Color m_DotOnlineColor;
	public Color m_DotOnlineMediumColor;
	public Color m_DotOnlineLowColor;
    public Color m_DotOfflineColor;
	public Color[] m_PlayerPanelBackGroundColor;

	public List<int> m_KarmaLevel;
	public List<int> m_RankLevel;

    public const string SAVEGAME_FILENAME = "SaveGame";
    public const string SAVEGAME_PATH = "SaveGame";
    protected const string FILE_NAME = "Debug_EventMessage.txt";

    /// <summary>
    /// Set by ResumeLocalGame. SaveLocalGame checks its m_StorageFile to decide whether a game
    /// loaded through a cheat round may still be saved.
    /// </summary>
    private SaveGameDataManager.SaveGameStruct CurrentGameInfo;

    public int Cheat_NbMaxTileInGame = 0;

    /// <summary>
    /// -1 means no cheat round. Any other value makes OnReadyToResumeLocal keep the existing
    /// CurrentLocalGameInfo, and makes SaveLocalGame skip the save when a storage file is known and
    /// no copy is requested.
    /// </summary>
    public int Cheat_LoadRound = -1;
    public int Cheat_IndexRound = 0;
    public int CurrentRound = 0;

    #region GameFilter
    public GameFilter m_InitialGameFilter;
    public GameFilter m_CurrentGameFilter;
    public GameListScreen m_GameListScreen;
    #endregion GameFilter

    public ExpansionDataMap ExpansionDataMap;
    /// <summary>
    /// Created and started in Init. Update advances it only while an online game with connectivity
    /// is running and not over.
    /// </summary>
    public CarcaTimer m_CarcaTimer;

    /// <summary>
    /// While true, screens ignore clicks (a tab animation is running).
    /// </summary>
    public bool BlockAllInputs { get; set; }

    /// <summary>
    /// Classic and every version the store data marks as bought.
    /// </summary>
    public List<EGameVersion> GetGameVersionsOwned()
    {
        // Classic is included without asking the store data, so the list is never empty.
        List<EGameVersion> vOwned = new List<EGameVersion>() { EGameVersion.Classic };
        // The loop steps through every enum value after Classic up to, but not including, Last.
        // Each value in that range is checked once against the store data.
        for (EGameVersion vVersion = EGameVersion.Classic + 1; vVersion < EGameVersion.Last; vVersion++)
        {
            if (MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(vVersion))
            {
                vOwned.Add(vVersion);
            }
        }
        return vOwned;
    }
    #region GameAPI

    /// <summary>
    /// Read-only view of the pause flag. Use PauseGame and UnPauseGame to change it, since they
    /// also dispatch OnGamePaused.
    /// </summary>
    public bool GamePaused
    {
        get
        {
            return m_GamePaused;
        }
    }

    public bool IsLoadingGame
    {
        get
        {
            return m_LoadingGame;
        }
        // Every loading path, including the abort and main-menu resets, changes the flag through
        // this setter, so the debug log records each transition.
        private set
        {
            m_LoadingGame = value;
            if (ApplicationManager.useDebugLog)
                Debug.Log("GameManager::IsLoadingGame SET = " + m_LoadingGame.ToString());
        }
    }

    /// <summary>
    /// True during a load that is waiting for a specific online game id (m_GameIDNeedUpdate above
    /// -1), or during a load whose GameInfo is marked online.
    /// </summary>
    public bool IsLoadingOnlineGame
    {
        get
        {
            return IsLoadingGame && (m_GameIDNeedUpdate > -1 || this.GameInfo.IsOnline);
        }
    }

    /// <summary>
    /// Builds the shared CarcGameInfo, subscribes to global events, then starts the version
    /// checker, the menu-pool coroutine and the clock timer.
    /// </summary>
    protected override void Init()
	{
        this.GameInfo = new CarcGameInfo("GameManager");
        MonoSingleton<GameManager>.Instance.GameInfo = this.GameInfo;
        // These subscriptions are made only here and are kept for the lifetime of the manager. The
        // game-list listener used for online resume is added and removed separately around each
        // request.
        MonoSingleton<GenericEventManager>.Instance.AddListener<IGameDetails, Player>(EGlobalEvent.OnReceiveInvitation, OnReceiveGameInvite);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnUserIsConnected, OnUserIsConnected);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnConnectionToServerLostEvent, OnDisconnectedFromServerEvent);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnCantReconnectToServerEvent, OnReconnectedToServerError);
        MonoSingleton<GenericEventManager>.Instance.AddListener<EErrorAsmodee>(EGlobalEvent.OnNordadexError, OnReconnectedToServerNordadexError);
        MonoSingleton<GenericEventManager>.Instance.AddListener<long>(EGlobalEvent.OnGameAborted, OnGameAbortedEvent);
        MonoSingleton<GenericEventManager>.Instance.AddListener<ErrorRequest>(EGlobalEvent.OnUnknowGame, OnUnknowGame);
        MonoSingleton<GenericEventManager>.Instance.AddListener<ErrorRequest>(EGlobalEvent.OnNotYourTurn, OnNotYourTurn);
        MonoSingleton<GenericEventManager>.Instance.AddListener<ErrorRequest>(EGlobalEvent.OnWrongState, OnWrongState);
        MonoSingleton<GenericEventManager>.Instance.AddListener<InvitationAnsweredRequest>(EGlobalEvent.OnDeclineInvite, OnDeclineInvite);

    	this.OnlineVersionChecker = new OnlineVersionChecker();
        StartCoroutine(WaitAllManagerIsReady());

        m_CarcaTimer = new CarcaTimer();
        m_CarcaTimer.Start();
    }

    public void Dispose()
    {
        m_GamePaused = true;
		this.GameInfo = null;
    }

    /// <summary>
    /// Waits for the base readiness check and then one more end of frame before building the menu
    /// pool.
    /// </summary>
    protected override IEnumerator WaitAllManagerIsReady()
    {
        yield return base.WaitAllManagerIsReady();
        yield return new WaitForEndOfFrame();
        PoolCreatorMenu.InitPool();
    }

    /// <summary>
    /// Starts loading a local save. If a game is already running, it is torn down first through a
    /// coroutine; otherwise the load starts at once.
    /// </summary>
    public void ResumeLocalGame(SaveGameDataManager.SaveGameStruct aSaveGame)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "  GameManager::ResumeLocalGame ");

        // While any load runs, a second resume is dropped rather than queued.
        if (IsLoadingGame)
        {
            if (ApplicationManager.useDebugLog)
                Debug.LogWarning(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::ResumeLocalGame already loading game");
            return;
        }

        // Set before any coroutine yields, so a second call in the same frame is already rejected
        // by the guard above.
        IsLoadingGame = true;
        // The loading screen is attached only when none exists yet.
        if (!MonoSingleton<ScreenManager>.Instance.GetScreen(global::EScreen.LoadingScreen))
        {
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen, EScreen.None, null, true);
        }

        // A running game must be quit before a different save can be loaded. If that game is
        // online, the room is left first.
        if (Game != null)
        {
            if (GameInfo.IsOnline)
            {
                MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
            }

            // Cancels any coroutine this behaviour still has running, such as a pending
            // Wait_StartGame or online resume, before the quit starts.
            StopAllCoroutines();
            StartCoroutine(DoQuitGameBeforeResumeLocal(aSaveGame));
        }
        else
        {
            OnReadyToResumeLocal(aSaveGame);
        }
        // Assigned after the load has been started. On the no-game path, OnReadyToResumeLocal has
        // already run by now; on the quit path it runs later from the coroutine.
        CurrentGameInfo = aSaveGame;
    }

    /// <summary>
    /// Quits to no screen, so QuitGameCoroutine attaches no menu, and then continues the local
    /// load. The loading screen that QuitGameCoroutine removes at its end is attached again by
    /// Internal_LoadGame.
    /// </summary>
    private IEnumerator DoQuitGameBeforeResumeLocal(SaveGameDataManager.SaveGameStruct aSaveGame)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "  GameManager::DoQuitGameBeforeResumeLocal ");

        yield return StartCoroutine(QuitGameCoroutine(EScreen.None));
        OnReadyToResumeLocal(aSaveGame);
    }

    /// <summary>
    /// Resets GameInfo and records the save's file name as CurrentSaveGame, so that later
    /// SaveLocalGame calls write back to the same file.
    /// </summary>
    private void OnReadyToResumeLocal(SaveGameDataManager.SaveGameStruct aSaveGame)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager :: OnReadyToResumeLocal");
        this.GameInfo.Reset("GameManager");
        if (MonoSingleton<GameManager>.Instance.Cheat_LoadRound == -1) 
        {
            CurrentLocalGameInfo = aSaveGame;
        }
        // aSaveGame.m_StorageFile must be set here, because its FileName becomes the target of
        // future saves.
        MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = aSaveGame.m_StorageFile.FileName;
        Internal_LoadGame();
    }

    /// <summary>
    /// Hands a request for an online game either to a full reload or to a reconnect of the running
    /// session. isAfterError forces the full reload even when the same game is already open.
    /// </summary>
    public void ResumeOnlineGame(long aGameId, bool isAfterError = false)
    {
        if(ApplicationManager.useDebugLog)
				Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager :: ResumeOnlineGame : aGameId = " + aGameId);
		
		// Runs before the loading guard, so the wait-connection indicator is hidden even when the
		// call returns early.
		HUDScreen vHudScreen = MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.HUDScreen) as HUDScreen;
		if(vHudScreen != null)
		{
			vHudScreen.OnHideWaitConnection();
		}
		
		if (IsLoadingGame)
        {
            if (ApplicationManager.useDebugLog)
				Debug.LogWarning("GameManager :: ResumeOnlineGame already loading game");
            return;
        }

        // needReload is true when no game details are held, or when the details held belong to a
        // different game id.
        bool needReload = MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails == null || MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id != aGameId;
        bool isOnlineGame = MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.configuration.game_mode == GameConfiguration.GameMode.online;
        bool isLoggedIn = MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn;

        // The reconnect branch below is taken only when the running online game is the requested
        // one, the online manager reports being in it, the player is logged in, and the call is
        // not after an error. Any other case reloads the game fully.
        if (Game == null || GameInfo == null || !GameInfo.IsOnline || !MonoSingleton<AsmodeeManager2>.Instance.IsInOnlineGame || isAfterError || needReload || (isOnlineGame && !isLoggedIn))
        {
            IsLoadingGame = true;
			
			BaseScreen vLoadingScreen = MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.LoadingScreen);
			if(vLoadingScreen == null) 
			{ 
				vLoadingScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen) as LoadingScreen;
			}
			
            // Clearing the local save name leaves SaveLocalGame with no file to write, which stops
            // online sessions from overwriting a local slot.
            MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = null;

			// A running game is left and quit before its data is requested again. With no game,
			// the request starts directly.
			if (Game != null)
			{
				MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
				StopAllCoroutines();
				StartCoroutine(DoQuitGameBeforeResumeOnline(aGameId));
			}
			else
			{
            	StartCoroutine(Wait_RequestOnlineGameData(aGameId));
			}
        }
        else
        {
			// Reconnecting leaves IsLoadingGame unchanged, because no scene load takes place.
			MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.Reconnect();
        }
    }

    /// <summary>
    /// Attaches the loading screen, quits to no screen, waits a fixed 2 seconds and then requests
    /// the game data. Each step runs after the previous one has finished.
    /// </summary>
    private IEnumerator DoQuitGameBeforeResumeOnline(long aGameId)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ROBIN_RESUME GameManager::DoQuitGameBeforeResumeOnline for next game:" + aGameId);

        //loading screen
        if (!MonoSingleton<ScreenManager>.Instance.ScreenExist(global::EScreen.LoadingScreen))
        {
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen, EScreen.None, null, true);
        }

        // QuitGameCoroutine removes the loading screen at its end, which is why
        // Wait_RequestOnlineGameData checks for it and attaches it again.
        yield return StartCoroutine(QuitGameCoroutine(EScreen.None));
        yield return new WaitForSeconds(2.0f);
        yield return StartCoroutine(Wait_RequestOnlineGameData(aGameId));
    }

    /// <summary>
    /// After a one-second delay, records which game id is awaited and asks the game list to refresh
    /// that game. The answer comes back through OnReceiveAUserGameEvent.
    /// </summary>
    private IEnumerator Wait_RequestOnlineGameData(long aGameId)
    {
        if (!MonoSingleton<ScreenManager>.Instance.ScreenExist(global::EScreen.LoadingScreen))
        {
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen, EScreen.None, null, true);
        }
        
        if (ApplicationManager.useDebugLog && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ROBIN_RESUME GameManager::Wait_RequestOnlineGameData current" + MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id);
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ROBIN_RESUME GameManager::Wait_RequestOnlineGameData request" + aGameId);
        yield return new WaitForSeconds(1.0f);

        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ROBIN_RESUME GameManager::Wait_RequestOnlineGameData wait finish");

        // The wait flags are set before the listener and the request, so Update and the disconnect
        // handler can already abort the resume once the request is out.
        m_WaitServerAnswer = true;
        m_GameIDNeedUpdate = aGameId;
        // Subscribing before UpdateGameData means a response dispatched during that call is still
        // received.
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEvent);
		MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateGameData(aGameId);
    }

    /// <summary>
    /// Runs on every game-list dispatch while subscribed, and looks for m_GameIDNeedUpdate among
    /// the in-progress games; the first match wins. A miss uses up one retry, and the last miss
    /// returns to the menu. A match loads the game, unless its status is final.
    /// </summary>
    private void OnReceiveAUserGameEvent()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "  GameManager::OnReceiveAUserGameEvent");

        if (ApplicationManager.useDebugLog && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ROBIN_RESUME GameManager::OnReceiveAUserGameEvent current" + MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id);
        StatusReport aGameStatus = null;
        for (int vI = 0; vI < MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.InProgressGames.Count; vI++)
        {
            if (MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.InProgressGames[vI].game_id == m_GameIDNeedUpdate)
            {
                aGameStatus = MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.InProgressGames[vI];
                break;
            }                        
        }

        // Cleared on every response, found or not. From here on, only m_GameIDNeedUpdate still
        // marks the resume as pending.
        m_WaitServerAnswer = false;
        // Retries are used up. The screens are rebuilt as main menu plus game list, keeping only
        // the scoreboard, and loading ends. The code then falls through and resets the retry state
        // below.
        if(aGameStatus == null && m_NbReceiveGameUpdate <= 0)
        {
            if (ApplicationManager.useDebugLog && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null)
                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ROBIN_RESUME GameManager::OnReceiveAUserGameEvent back to main menu, not receive update from: " + m_NbReceiveGameUpdate);
            List<EScreen> vLDontDestroy = new List<EScreen>() { EScreen.ScoreboardScreen };
            MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(vLDontDestroy);
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.MainMenuScreen);
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.GameListScreen, EScreen.None, false);
            IsLoadingGame = false;
        }

        // Retries remain. The counter goes down and the listener stays subscribed for the next
        // update.
        if(aGameStatus == null && m_NbReceiveGameUpdate > 0)
        {
            if (ApplicationManager.useDebugLog && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null)
                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ROBIN_RESUME GameManager::OnReceiveAUserGameEvent wait next update from: " + m_NbReceiveGameUpdate);
            m_NbReceiveGameUpdate--;
            return;
        }

        // Reached on a match or on the final miss. The counter goes back to its maximum and -1
        // marks that no game id is awaited.
        m_NbReceiveGameUpdate = MAX_RECEIVE_GAME_UPDATE;
        m_GameIDNeedUpdate = -1;

        if (ApplicationManager.useDebugLog && aGameStatus != null)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ROBIN_RESUME GameManager::OnReceiveAUserGameEvent receive" + aGameStatus.game_id);

        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEvent);
        if (aGameStatus != null)
        {
            // A game that was abandoned, conceded or revoked is not loaded. The player is sent
            // back to the menu and game list instead.
            if (aGameStatus.status == GameStatus.abandoned || aGameStatus.status == GameStatus.conceded || aGameStatus.status == GameStatus.revoked)
            {
                if(ApplicationManager.useDebugLog)
                    Debug.LogWarning(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager :: OnReceiveAUserGameEvent WARNING! Cannot load this game because the current status is: " + aGameStatus.status.ToString());
                List<EScreen> vLDontDestroy = new List<EScreen>() { EScreen.ScoreboardScreen };
                MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(vLDontDestroy);
                MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.MainMenuScreen);
                MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.GameListScreen, EScreen.None, false);
                IsLoadingGame = false;   
            }
            else
            {
                // GameInfo is rebuilt from the server status before the online manager switches
                // into the game. Only then does the scene load start.
                GameInfo.ResetWithGameDetails(aGameStatus);
                MonoSingleton<AsmodeeManager2>.Instance.SwitchToInGame(aGameStatus);
                Internal_LoadGame();
            }
        }
        else
        {
            // Only the final miss gets here, and by then the menu has already been restored above.
            if (ApplicationManager.useDebugLog)
                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ROBIN_RESUME GameManager::OnReceiveAUserGameEvent aGameStatus is Null");
        }
    }

    /// <summary>
    /// Cancels a pending online resume. It unsubscribes, stops all coroutines, rebuilds the menu
    /// and game list, resets the retry state and ends loading. The no-connection popup is shown
    /// only when no generic popup is open. Because IsLoadingGame ends false, Update calls this once
    /// rather than every frame.
    /// </summary>
    public void AbortResumeOnline()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "  GameManager::AbortResumeOnline ");

        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEvent);
        StopAllCoroutines();

        List<EScreen> vLDontDestroy = new List<EScreen>(){ EScreen.ScoreboardScreen };
        MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(vLDontDestroy);
        MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.MainMenuScreen);
        MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.GameListScreen, EScreen.None, false);

        m_NbReceiveGameUpdate = MAX_RECEIVE_GAME_UPDATE;
        m_GameIDNeedUpdate = -1;
        m_WaitServerAnswer = false;

        if (MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.GenericPopup) == null)
        {
            ConnectionPopupManager.Instance.ShowErrorPopup(EErrorAsmodee.Connectivity_NoConnection, null);
        }
        IsLoadingGame = false; 
    }

    /// <summary>
    /// Writes the current local game state to its save file. With saveCopyGame true, a separate
    /// "EndGame" save is created and written first. Online games and a null GameInfo are skipped.
    /// </summary>
    public void SaveLocalGame(bool aResetSaveGamePath = true, bool saveCopyGame = false)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "  GameManager::SaveLocalGame ");

        // Saves when no cheat round is set, or when no storage file is known, or when a copy is
        // requested.
        if (Cheat_LoadRound <= -1 || CurrentGameInfo.m_StorageFile == null || saveCopyGame)
        {

            if (this.GameInfo != null && !this.GameInfo.IsOnline)
            {
				string vSaveData = this.GameInfo.CarcGameState.GetSaveGameData();

                // Captured before any copy is made, so the write below goes to the file the
                // session was using even if CreateSaveGame changes CurrentSaveGame.
                var originalFilename = MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame;

                if (saveCopyGame)
                {
                    MonoSingleton<IglooSaveGameManager>.Instance.CreateSaveGame(MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount, "EndGame");
                    MonoSingleton<IglooSaveGameManager>.Instance.SaveGame(MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame, vSaveData, true);
                }
                if (!string.IsNullOrEmpty(originalFilename))
                {
                    MonoSingleton<IglooSaveGameManager>.Instance.SaveGame(originalFilename, vSaveData, aResetSaveGamePath);
                    IglooSaveGameManager vIglooSaveGameManager = MonoSingleton<IglooSaveGameManager>.Instance;
                    // Refreshes the in-memory save description from the save manager's list, using
                    // the file name just written.
                    CurrentLocalGameInfo = vIglooSaveGameManager.SaveGameList[originalFilename];
                }
                else
                {
                    // Reached when no save name is set, for example after an online resume cleared
                    // it.
                    Debug.LogWarning("GameManager :: SaveLocalGame WARNING : Invalid filename, game cannot be saved!");
                }
            }
        }
        else
        {
            Debug.Log("GameManager :: SaveLocalGame no save current game, load with cheat");
        }

    }

    /// <summary>
    /// Leaves any online room, cancels every coroutine of this behaviour and starts the quit
    /// sequence. The target screen is attached over the main menu once the menu scene has loaded.
    /// </summary>
    public void QuitGame(EScreen aScreenToLoad = EScreen.MainMenuScreen)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + " GameManager::QuitGame to " + aScreenToLoad);

        MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();

        StopAllCoroutines();
        
        StartCoroutine(QuitGameCoroutine(aScreenToLoad));

    }

    /// <summary>
    /// Shows the loading screen, clears the game pool and tears down the GameInstance. It then
    /// resets GameInfo when the target is the main menu, switches to the menu scene, attaches the
    /// target screen and removes the loading screen. Each step waits for the previous one.
    /// </summary>
    private IEnumerator QuitGameCoroutine(EScreen aScreenToLoad)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "  GameManager::QuitGameCoroutine ");

        // The one-second delay happens only when this coroutine had to attach the loading screen
        // itself.
        if (!MonoSingleton<ScreenManager>.Instance.ScreenExist(global::EScreen.LoadingScreen))
        {
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen, EScreen.None, null, true);
            yield return new WaitForSeconds(1.0f);
        }

        if (PoolCreatorGame != null)
        {
            PoolCreatorGame.ClearPools();
        }
        else
        {
            if (ApplicationManager.useDebugLog)
                Debug.LogError("GameManager::QuitGameCoroutine PoolCreatorGame == null");
        }

        if (Game != null)
        {
            // The yield waits for the instance's own teardown before the scene changes.
            yield return Game.QuitGame(false);
        }
        else
        {
            if (ApplicationManager.useDebugLog)
                Debug.LogError("GameManager::QuitGameCoroutine Game == null");
            yield return new WaitForSeconds(1.0f);
        }
        

        // Special case if going to main menu
        if (aScreenToLoad == EScreen.MainMenuScreen)
        {
            if (this.GameInfo != null)
            {
                // Other targets, including None as used by the resume paths, keep GameInfo. Those
                // paths rebuild it themselves afterwards through Reset or ResetWithGameDetails.
                this.GameInfo.Reset("GameManager");
            }
            else
            {
                if (ApplicationManager.useDebugLog)
                    Debug.LogError("GameManager::QuitGameCoroutine GameInfo == null");
            }
        }

        // The menu scene switch is awaited, so the screens below are attached only once the scene
        // is in place.
        yield return StartCoroutine(MonoSingleton<GameSceneManager>.Instance.ChangeSceneWithoutTransitionAsync(EScene.MenuScene));

        // Load screen if necessary
        if (aScreenToLoad != EScreen.None)
        {
            // The main menu is always attached under the requested screen, and only once when it
            // is the target.
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.MainMenuScreen);
            MonoSingleton<ScreenManager>.Instance.AttachScreen(aScreenToLoad, EScreen.None, null, false);
        }
        
        // The loading screen is removed whatever the target, including None.
        if (MonoSingleton<ScreenManager>.Instance.ScreenExist(global::EScreen.LoadingScreen))
        {
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.LoadingScreen);
        }
        
    }

	/// <summary>
	/// Restores the loading and resume-wait state to its idle values. These are the same values
	/// AbortResumeOnline sets, but without touching screens or showing a popup.
	/// </summary>
	public void OnMainMemnu()
	{
        IsLoadingGame = false;
		m_WaitServerAnswer = false;
		m_GameIDNeedUpdate = -1;
        m_NbReceiveGameUpdate = MAX_RECEIVE_GAME_UPDATE;
	}

	/// <summary>
	/// Handles a server error during a match. With no game, it only rebuilds the menu and game
	/// list. Online, a valid in-game id gives a reload popup; otherwise it gives a return-to-menu
	/// popup. Offline, it saves and returns to the menu.
	/// </summary>
	public void ProcessErrorDuringMatch(bool needDisplayPopup = true)
	{
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::ProcessErrorDuringMatch");
		if (Game != null)
		{
            string vMessage = string.Empty;
            System.Action<GenericPopup.EPopupResult> vBTNCallback = null;

            if (GameInfo.IsOnline)
            {
                // While an online error popup is open, vMessage stays empty and vBTNCallback stays
                // null, so a repeated error does nothing.
                if (!m_ErrorReloadPopupDisplayed)
                {
                    if (ApplicationManager.useDebugLog)
                        Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::ProcessErrorDuringMatch display error popup");
                    m_ErrorReloadPopupDisplayed = true;
                    // The game id is checked when the popup is built and again inside the
                    // callback, because the workflow may have changed while the popup was open.
                    if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow != null && MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails != null && MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails.game_id > 0)
                    {
                        vMessage = "CARC_ERROR_GENERIC_RELOAD";
                        vBTNCallback = (GenericPopup.EPopupResult result) => {
                            if (ApplicationManager.useDebugLog)
                                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::ProcessErrorDuringMatch error popup clicked (connection not lost)");

                            if (Game != null)
                            {
                                MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.quit);
                            }

                            if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow != null && MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails != null && MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails.game_id > 0)
                            {
                                // isAfterError set to true forces ResumeOnlineGame down its full
                                // reload path, even for the same game id.
                                ResumeOnlineGame(MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails.game_id, true);
                            }
                            else
                            {
                                MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
                                QuitGame(EScreen.MainMenuScreen);
                            }
                            // Cleared only after the chosen action has started, so a new error
                            // raised by that action cannot open a second popup.
                            m_ErrorReloadPopupDisplayed = false;
                        };
                    }
                    else // server is closed
                    {
                        vMessage = "CARC_ERROR_MAIN_MENU_POPUP_NO_CONNECTION";
                        vBTNCallback = (GenericPopup.EPopupResult result) => {
                            if (ApplicationManager.useDebugLog)
                                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::ProcessErrorDuringMatch error popup clicked (lost connection)");

                            if (Game != null)
                            {
                                MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.quit);
                            }

                            MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
                            QuitGame(EScreen.MainMenuScreen);
                            m_ErrorReloadPopupDisplayed = false;
                        };
                    }
                }
            }
            else
            {

                // Offline
                if (Game != null)
                {
                    MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.quit);
                }
                // The local game is saved before the popup, so the state is kept even if the
                // callback never runs.
                SaveLocalGame(true, false);
                vMessage = "CARC_ERROR_DISCONNECT_RETURN_TO_MAIN";

                vBTNCallback = (GenericPopup.EPopupResult result) =>
                    {
                        if (GameInfo.IsTutorial())
                        {
                            // We were in tutorial, don't resume anything, just go back nicely to main menu
                            TutorialManager.Instance.Quit();
                        }
                        // Back to main menu
                        QuitGame(EScreen.MainMenuScreen);
                    };
            }
		  	
			// Without a popup, the callback runs at once as if Ok had been pressed.
			// needDisplayPopup false therefore takes the same action silently.
			if (!string.IsNullOrEmpty(vMessage) && needDisplayPopup)
			{
				GenericPopup.Show(	vMessage,
									ELocalizationSection.Error_msg, 
									GenericPopup.EPopupButtons.Ok, 
									vBTNCallback);
			}
			else if(vBTNCallback != null)
			{
                vBTNCallback(GenericPopup.EPopupResult.Ok);
			}
		}
        else
        {
			MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(new List<EScreen>(){ EScreen.ScoreboardScreen });
			MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.MainMenuScreen);
		 	MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.GameListScreen, EScreen.None, false);
		}
	}

    /// <summary>
    /// Update the clock on Server and Local
    /// </summary>
    private void Update()
    {
        // Both the match clock and the timer tick only in an online game that is not over, with an
        // initialised online manager, connectivity and an account.
        if (GameInfo != null && GameInfo.IsOnline && AsmodeeManager2.IsInitialized
            && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity
            && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null
            && Game != null
            && Game.GameFlow != null && !Game.GameFlow.IsGameOver())
        {
            m_CarcaTimer.Update();
            GameInfo.DecreaseClock();
        }


        //resume
        if (IsLoadingGame)
        {
            // While loading an online game or waiting for its data, losing connectivity or login
            // cancels the resume. AbortResumeOnline clears IsLoadingGame, so this fires once.
            if (m_WaitServerAnswer || m_GameIDNeedUpdate >= 0 || (GameInfo != null && GameInfo.IsOnline))
            {
                if (!MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity || !MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
                {
                    AbortResumeOnline();
                }
            }
        }

        // Handle pause game AI Debug
        if (GameInfo != null && GameInfo.IsAiWaitDebug && Input.GetKeyUp(KeyCode.Space) == true)
        {
            GameInfo.WaitAI = !GameInfo.WaitAI;
        }
    }

    /// <summary>
    /// Public entry point, which ignores calls during a load. Internal_LoadGame has no guard of its
    /// own, because the resume paths call it after setting the flag themselves.
    /// </summary>
    public void LoadGame()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount +  MonoSingleton<GameManager>.Instance.GetGameID() + "  GameManager::LoadGame ");

        if(IsLoadingGame)
        {
            if (ApplicationManager.useDebugLog)
                Debug.LogWarning("GameManager::LoadGame already loading game");
            return;
        }
        Internal_LoadGame();
    }

    /// <summary>
    /// Leaves the lobby, makes sure the loading screen exists, switches to the game scene, and
    /// clears every screen except the loading screen and scoreboard. Wait_StartGame then finishes
    /// the load.
    /// </summary>
    private void Internal_LoadGame()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::Internal_LoadGame ");
        IsLoadingGame = true;

        MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.ExitLobby();

        BaseScreen vLoadingScreen = MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.LoadingScreen);
        if (vLoadingScreen == null)
        {
            vLoadingScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen) as LoadingScreen;
        }
        MonoSingleton<GameSceneManager>.Instance.ChangeSceneWithoutTransition(EScene.GameScene);

        MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.LoadingScreen, EScreen.ScoreboardScreen });

        // Enable as loading
        StartCoroutine(Wait_StartGame());
    }

    /// <summary>
    /// Waits one frame, then polls each frame until SetGameInstance has assigned Game and
    /// Game.GameStarted is true. It then unpauses and ends loading. There is no timeout; only
    /// StopAllCoroutines ends it early.
    /// </summary>
    private IEnumerator Wait_StartGame()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::Wait_StartGame ");
		yield return null;
		
        while (Game == null)
        {
            yield return null;
        }

        while (!Game.GameStarted)
        {
            yield return null;
        }

        UnPauseGame();

        // Done
        IsLoadingGame = false;

        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::Wait_StartGame Loading end");
    }

    /// <summary>
    /// Guarded entry point. Unlike game loading, the tutorial load finishes in the same call, with
    /// no coroutine.
    /// </summary>
    public void LoadTuto(EGameVersion aVersion)
    {
        if (IsLoadingGame)
        {
            if (ApplicationManager.useDebugLog)
                Debug.LogWarning("GameManager::LoadTuto already loading game");
            return;
        }
        
        Internal_LoadTuto(aVersion);
    }

    private void Internal_LoadTuto(EGameVersion aVersion)
    {
        CurrentTutorialGameVersion = aVersion;
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::Internal_LoadTuto ");
        IsLoadingGame = true;

        MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.ExitLobby();

        BaseScreen vLoadingScreen = MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.LoadingScreen);
        if (vLoadingScreen == null)
        {
            vLoadingScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen) as LoadingScreen;
        }

        // Version zero loads the base tutorial scene. Any other version loads the expansion
        // tutorial scene only when the configuration lists a tutorial for it. Otherwise no scene
        // changes, but screens are still cleared and loading still ends.
        if (CurrentTutorialGameVersion == 0)
        {
            MonoSingleton<GameSceneManager>.Instance.ChangeSceneWithoutTransition(EScene.TutoScene);
        }
        else if (MonoSingleton<ApplicationManager>.Instance.Configuration.ExpansionTutorialConfig.DoesGameVersionHaveTutorial(CurrentTutorialGameVersion))
        {
            MonoSingleton<GameSceneManager>.Instance.ChangeSceneWithoutTransition(EScene.LHTutoScene);
        }

        MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(new List<EScreen>() { EScreen.LoadingScreen, EScreen.ScoreboardScreen });

        UnPauseGame();
        // Done
        IsLoadingGame = false;
    }

    /// <summary>
    /// Classic is always reported as having a tutorial; any other version depends on the
    /// configuration's tutorial list.
    /// </summary>
    public bool DoesGameVersionHaveTutorial(EGameVersion aVersion)
    {
        if(aVersion == EGameVersion.Classic)
        {
            return true;
        }
        else
        {
            return MonoSingleton<ApplicationManager>.Instance.Configuration.ExpansionTutorialConfig.DoesGameVersionHaveTutorial(aVersion);
        }
    }

    /// <summary>
    /// Replaces the local save description with a default struct, which drops any file reference it
    /// held.
    /// </summary>
    public void ResetLocalGameInfo()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::ResetLocalGameInfo ");
        CurrentLocalGameInfo = new SaveGameDataManager.SaveGameStruct();
    }
    #endregion

    /// <summary>
    /// Checks the app version asynchronously; ValidateInvitation handles the invite once the check
    /// has answered.
    /// </summary>
    private void OnReceiveGameInvite(IGameDetails aGameDetails, Player aInvitedBy)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("GameManager::OnReceiveGameInvite by:" + aInvitedBy.name);
        this.OnlineVersionChecker.HasLatestVersion((bool success, bool result) => { ValidateInvitation(success, result, aGameDetails, aInvitedBy); });
    }

    /// <summary>
    /// Declines only when the check succeeded and reported an outdated version. A failed check
    /// still shows the invite. An invite whose game id is already shown in an open popup is not
    /// shown twice.
    /// </summary>
    private void ValidateInvitation(bool versionCheckSuccessful, bool hasLatestVersion, IGameDetails aGameDetails, Player aInvitedBy)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("GameManager::ValidateInvitation by:" + aInvitedBy.name);
        if (versionCheckSuccessful && !hasLatestVersion)
        {
            if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogDeep)
                Debug.Log("GameManager::ValidateInvitation versionCheckSuccessful:" + versionCheckSuccessful + " hasLatestVersion:" + hasLatestVersion);
            ShowNeedToUpdatePopup();
            MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.DeclineGameInvite(aGameDetails.game_id);
        }
        else
        {
            if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogDeep)
                Debug.Log("GameManager::ValidateInvitation display Invite");
            bool vInviteAlreadyDisplayed = false;

            if(MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.InvitePopup))
            {
                List<BaseScreen> invitePopupList = MonoSingleton<ScreenManager>.Instance.GetScreens(EScreen.InvitePopup);
                if (invitePopupList.Count > 0)
                {
                    for(int i = 0; i < invitePopupList.Count; i++)
                    {
                        // Each open invite popup must carry an InvitationPopup component, which is
                        // matched against the incoming invite by game id.
                        if (invitePopupList[i].GetComponent<InvitationPopup>().GameId == aGameDetails.game_id)
                        {
                            if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogDeep)
                                Debug.Log("GameManager::ValidateInvitation display Invite for:" + aGameDetails.game_id + " already displayed");
                            vInviteAlreadyDisplayed = true;
                            break;
                        }
                    }
                }
            }

            if (!vInviteAlreadyDisplayed)
            {
                var invitation = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.InvitePopup) as InvitationPopup;
                invitation.SetGameDetails(aGameDetails.configuration, aInvitedBy.name, aGameDetails.game_id, aGameDetails.players.Count, false);
            }
        }
    }

    /// <summary>
    /// Closes every open invite popup; with none open, the loop does nothing.
    /// </summary>
    public void CancelAllPendingInvitePopup()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::CancelAllPendingInvitePopup ");
        List<BaseScreen> invitePopupList = MonoSingleton<ScreenManager>.Instance.GetScreens(EScreen.InvitePopup);
        for (int i = 0; i < invitePopupList.Count; i++)
        {
            invitePopupList[i].Close();
        }
    }

    /// <summary>
    /// Assigning Game lets Wait_StartGame move past its first loop. The game pool built here is
    /// cleared again in QuitGameCoroutine.
    /// </summary>
    public void SetGameInstance(GameInstance aGameInstance)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::SetGameInstance ");
        Game = aGameInstance;
        PoolCreatorGame.InitPool();
    }

    #region popup
    /// <summary>
    /// Acts only for online sessions: it quits to the main menu, leaves the online room and shows
    /// the no-connection popup.
    /// </summary>
    private void OnCantReconnectToServerEvent()
	{
		if(Debug.isDebugBuild || MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLog){ Debug.Log("GameManager::OnCantReconnectToServerEvent"); }
		
		if (GameInfo.IsOnline)
		{
			QuitGame(EScreen.MainMenuScreen);

            if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
            {
                MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
            }

			ConnectionPopupManager.Instance.ShowErrorPopup( EErrorAsmodee.Connectivity_NoConnection, null);
		}
	}

    #region ingame ui

    /// <summary>
    /// Sets the flag and then broadcasts OnGamePaused with true, so listeners see the flag already
    /// updated.
    /// </summary>
    public void PauseGame()
    {
        if (Debug.isDebugBuild || MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLog) { Debug.Log("GameManager::PauseGame"); }
        m_GamePaused = true;
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnGamePaused, new object[] { true });
    }

    /// <summary>
    /// Called at the end of every game and tutorial load, so a load always begins play unpaused.
    /// </summary>
    public void UnPauseGame()
    {
        if (Debug.isDebugBuild || MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLog) { Debug.Log("GameManager::UnPauseGame"); }
        m_GamePaused = false;
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnGamePaused, new object[] { false });
    }
    #endregion
    #region IAP event answer

    /// <summary>
    /// Records an expansion purchase and saves the store data. If the content is already owned, it
    /// returns early and no OnBuyNewContentSucess event is sent. With aDisplayContent true, the
    /// event is sent only after the confirmation popup is closed.
    /// </summary>
    public void BuyNewContentSucess(EGameVersion aNewContent, bool aDisplayContent = true, bool isUnlockWithSSF = false)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("<color=grey>GameManager::BuyNewContentSucess: " + aNewContent + "Display unlock: " + aDisplayContent + "</color>");

        //save data at success purchase
        if (MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(aNewContent))
            return;

        var vIAPData = MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore;
        vIAPData.BuyItem(aNewContent);
        MonoSingleton<IglooSaveGameManager>.Instance.SaveIAPStore();

        //local popup -> recheck new content
        if (aDisplayContent)
        {
            MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchaseConfirmedFirstParty = true;
            string vOrPackName = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItem(aNewContent).TitleKey;
            string vOrPackString = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, vOrPackName);
            // The localized message is used as a format string, with the localized pack title put
            // in as its first argument.
            string vString = string.Format(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_SHOP_POPUP_EXPANSION_PURCHASED_MESSAGE"), vOrPackString);
            GenericPopup.Show(vString, ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok, result =>
            {
                if (ApplicationManager.useDebugLog)
                    Debug.Log("ShopScreen::OnBuyNewContentSucess hide sucess popup");
                MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnBuyNewContentSucess, aNewContent);
            });
        }
        else
        {
            MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnBuyNewContentSucess, aNewContent);
        }
    }

    /// <summary>
    /// Sends OnBuyNewContentFail. When aDisplayContent is true, the event is sent only after the
    /// error popup is closed; otherwise it is sent at once.
    /// </summary>
    public void BuyNewContentFail(EGameVersion aNewContent, bool aDisplayContent)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("ShopScreen::OnBuyNewContentFail");
        
        if (aDisplayContent)
        {
            MonoSingleton<AmplitudeManager>.Instance.ShopItemPurchaseConfirmedFirstParty = false;
			string vOrPackName = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(aNewContent).TitleKey;
			string vOrPackString = LocalizationUtil.LocalizeString(ELocalizationSection.Error_msg, "CARC_ERROR_MAIN_MENU_POPUP_CANNOT_DOWNLOAD_DLC");
			// The popup text is the item's TitleKey followed by the localized error string.
			string vString = vOrPackName + vOrPackString;
            GenericPopup.Show(vString, ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.Ok, result =>
            {
                if (ApplicationManager.useDebugLog)
                    Debug.Log("ShopScreen::OnBuyNewContentFail hide error popup");
                MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnBuyNewContentFail, aNewContent);
            });
        }
        else
        {
            MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnBuyNewContentFail, aNewContent);
        }
    }

    #endregion

    #region onlinemsg
    /// <summary>
    /// The popup key is the name of the enum member. Its callback is empty, so closing the popup
    /// changes nothing.
    /// </summary>
    public void ShowNeedToUpdatePopup()
	{
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::ShowNeedToUpdatePopup ");

        GenericPopup.Show(
			ELocalizationSections.UI_HUD.CARC_UI_ONLINE_UPDATE_VERSION.ToString(), 
			ELocalizationSection.UI_HUD,
			GenericPopup.EPopupButtons.Ok, 
            result => 
            {
            });
    }
    #endregion

    #endregion

    /// <summary>
    /// Builds the game tag used in log lines. For example, an online game with id 42 gives "
    /// GameID:42 ", and a local game gives " GameID:Local ". A missing manager, GameInfo or details
    /// object puts a text marker in place of the id.
    /// </summary>
    public string GetGameID()
    {
        string vMsg = " GameID:";
        if(MonoSingleton<GameManager>.IsInstantiated)
        {
            if(MonoSingleton<GameManager>.Instance.GameInfo != null)
            {
                if(MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
                {
                    if(MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null)
                    {
                        vMsg += MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id.ToString();
                    }
                    else
                    {
                        vMsg += "CurrentGameDetails == null";
                    }
                }
                else
                {
                    vMsg += "Local";
                }
            }
            else
            {
                vMsg += "GameInfo == null";
            }
        }
        else
        {
            vMsg += "GameManager == null";
        }
        return vMsg + " ";
    }

    /// <summary>
    /// Aborts only a resume that is still waiting for game data with no GameInstance yet. The
    /// analytics user id is set to the text "NULL" on every disconnect.
    /// </summary>
    private void OnDisconnectedFromServerEvent()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::OnDisconnectedFromServerEvent ");
        if (IsLoadingOnlineGame && Game == null)
        {            
            if (m_WaitServerAnswer || m_GameIDNeedUpdate >= 0)
            {
                AbortResumeOnline();
            }
        }

        Amplitude.Instance.SetaUserId("NULL");
    }

    /// <summary>
    /// Raised when the client cannot reconnect to the server. It leaves the online room and quits
    /// to the main menu.
    /// </summary>
    private void OnReconnectedToServerError()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::OnReconnectedToServerError ");
        MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
        QuitGame(EScreen.MainMenuScreen);
    }

    /// <summary>
    /// Of the error codes raised for this event, only GameServer_ConnectionFailed leads to leaving
    /// and quitting.
    /// </summary>
    private void OnReconnectedToServerNordadexError(EErrorAsmodee aError)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::OnReconnectedToServerNordadexError ");
        if (aError == EErrorAsmodee.GameServer_ConnectionFailed)
        {
            OnReconnectedToServerError();
        }
    }

    /// <summary>
    /// Enters the lobby only when no game is running. The analytics user id is set from the
    /// connected player on every connect.
    /// </summary>
    private void OnUserIsConnected()
    {
        if (Game == null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.EnterLobby();
        }

        Amplitude.Instance.SetaUserId(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id.ToString());
    }

    private void OnUnknowGame(ErrorRequest aRequest)
    {
		if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::OnUnknowGame " + aRequest.code);
		// The handler ignores a request whose code is not UNKNOW_GAME, and acts only while a game
		// is running.
		if(aRequest.code != ErrorCode.UNKNOW_GAME)
		{
			return;
		}
		
		if (Game != null)
        {
			List<EScreen> vListToDestroy = new List<EScreen>(){ EScreen.ScoreboardScreen, EScreen.PauseScreen };
            MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(vListToDestroy);
            MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
            QuitGame(EScreen.MainMenuScreen);
        }
    }

    private void OnNotYourTurn(ErrorRequest aRequest)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::OnNotYourTurn " + aRequest.code);
        // Only NOT_YOUR_TURN leads on to the error popup flow.
        if(aRequest.code != ErrorCode.NOT_YOUR_TURN)
        {
            return;
        }
        ProcessErrorDuringMatch(true);
    }

    private void OnWrongState(ErrorRequest aRequest)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::OnWrongState " + aRequest.code);
		// Only WRONG_STATE leads on to the error popup flow.
		if(aRequest.code != ErrorCode.WRONG_STATE)
		{
			return;
		}
        ProcessErrorDuringMatch(true);
    }
    
    private void OnGameAbortedEvent(long aGameID)
	{
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameManager::OnGameAbortedEvent " + aGameID);
		// Aborts are ignored unless they concern the game currently held by the online manager.
		if(MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id == aGameID)
		{
			List<EScreen> vListToDestroy = new List<EScreen>(){ EScreen.ScoreboardScreen, EScreen.PauseScreen };
            MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(vListToDestroy);
            MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
            QuitGame(EScreen.MainMenuScreen);
		}
	}

    /// <summary>
    /// Id of the online game whose data is awaited; -1 means none. It is set in
    /// Wait_RequestOnlineGameData and reset whenever the resume ends.
    /// </summary>
    private long m_GameIDNeedUpdate = -1;
    /// <summary>
    /// Starts at the same value as MAX_RECEIVE_GAME_UPDATE, and goes back to it after every resume
    /// or abort.
    /// </summary>
    private int m_NbReceiveGameUpdate = 2;
    /// <summary>
    /// When the matchmaking lobby is open, it returns to the game list, keeping the scoreboard,
    /// main menu, waiting screen and invite popup. GameInfo is reset either way. If the declined
    /// game is still in the game list, an invite popup for it opens with its last flag set to true.
    /// </summary>
    public void OnDeclineInvite(InvitationAnsweredRequest aInvitationAnsweredRequest)
    {
        if(MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.MatchmakingLobbyScreen))
        {
            List<EScreen> vListToDestroy = new List<EScreen>() {EScreen.ScoreboardScreen, EScreen.MainMenuScreen, EScreen.WaitingScreen, EScreen.InvitePopup};
            MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(vListToDestroy);
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.GameListScreen);
        }

        MonoSingleton<GameManager>.Instance.GameInfo.Reset("GameManager");


        StatusReport invite = MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.GameList.Find(x => x.game_id == aInvitationAnsweredRequest.game_id);
        if(invite != null)
        {
            InvitationPopup popup = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.InvitePopup) as InvitationPopup;
            popup.SetGameDetails(invite.configuration, aInvitationAnsweredRequest.invitee.name, aInvitationAnsweredRequest.game_id, invite.players.Count, true);
        }
    }

    private void OnGUI()
    {
    }

    /// <summary>
    /// Draws the current turn number in a 500 by 20 area, offset 100 pixels right of the screen
    /// centre. It draws only when the game, its board and the tile container all exist.
    /// </summary>
    private void ShowTurn()
    {
        if (Game != null && Game.Board != null && Game.Board.m_TileContainer != null)
        {
            GUILayout.BeginArea(new Rect(Screen.width / 2 + 100, 10, 500, 20));
            int vTurn = ((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).CurrentTurnPlayed;
            GUILayout.Label("Turn: " + vTurn);
            GUILayout.EndArea();
        }
    }

    /// <summary>
    /// Draws the selected action's AI scores and its fuzzy node values for the current player. This
    /// happens only when that player's agent is an AIAgent with a selected action whose info is
    /// flagged to be shown.
    /// </summary>
    private void WriteDebugInfo()
    {
        AsmodeePlayer vPlayer = this.GameInfo.CurrentPlayer;
        if(vPlayer != null && vPlayer.Agent is AIAgent)
        {
            if((vPlayer.Agent as AIAgent).SelectedAction != null)
            {
                AIPossibleAction vAction = (vPlayer.Agent as AIAgent).SelectedAction;
                if(vAction.m_AiInfo.ShowInfo)
                {
                    AiInfo vInfo = vAction.m_AiInfo;
                    GUILayout.BeginArea(new Rect(Screen.width / 2 + 100, 100, 500, 1000));
                    GUILayout.Label("Final score: " + vInfo.FinalScore + " Calculated Confidence: " + vInfo.CompiledConfidence);
                    GUILayout.Label("Action score: " + vInfo.PointGain + "Action Lead score: " + vInfo.LeadPointGain);
                    GUILayout.Label("Action score: " + vInfo.PotentielPointGain + "Action Lead score: " + vInfo.LeadPotentielPointGain);
                    // FuzzyValues and FuzzyConfidenceValues are read at the same index as
                    // FuzzyNodes, so both must be at least as long.
                    for(int vI = 0; vI < vInfo.FuzzyNodes.Count; vI++)
                    {
                        GUILayout.Label("\t " + vInfo.FuzzyNodes[vI] + " value: " + vInfo.FuzzyValues[vI].x);
                        GUILayout.Label("\t confidence (VU:" + vInfo.FuzzyConfidenceValues[vI].x + ", U:" + vInfo.FuzzyConfidenceValues[vI].y + ", D:" + vInfo.FuzzyConfidenceValues[vI].z + ", VD:" + vInfo.FuzzyConfidenceValues[vI].w + ")");
                        // Attack origin and target are printed only under the node that evaluates
                        // merges with opponent features.
                        if(vInfo.FuzzyNodes[vI] == NodeEditorFramework.Standard.EAIFuzzyNodeType.EvaluateMergeOpponentFeature)
                        {
                            GUILayout.Label("\t Attack origine " + vInfo.AttackOrigin + " Taget: " + vInfo.AttackTarget);
                        }
                    }
                    GUILayout.EndArea();
                }
            }
        }
    }
}
