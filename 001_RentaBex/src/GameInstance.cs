/*
 * Runs one match scene. Start registers the instance with the game manager and launches
 * InitializeGame, which loads tiles, the board, the HUD and audio, then reveals the first tile and
 * starts the game state. From then on, Update drives GameFlow each frame and, in online matches,
 * pings the player clock and counts down a disconnection timeout that can raise a reload request.
 * Gameplay code fills shared queues of closed regions and of meeples to return, place or move. The
 * matching Start… coroutines replay each queue one entry at a time: camera move, animation, then
 * an index advanced from the completion callback.
 */
using com.zenmerix.async;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Eppy;
using allalor.screenmanager;
using allalor.carcassonne.input;
using NodeEditorFramework;
using ProtoBuf.Meta;
using UnityEngine;
using UnityEngine.UI;
using RentaBex.PlayReal.Allalor.Domain.Message;
using RentaBex.PlayReal.Plugin.Domain.GameState;

public class GameInstance : MonoBehaviour
{
	/// <summary>
	/// Seconds between player-clock pings in online play. UpdatePlayerClock reloads its countdown
	/// with this value after each ping, and InitializeGame sets the countdown once before the game
	/// starts.
	/// </summary>
	private const float UPDATE_PLAYER_TIME = 5.0f;
	public Board Board;
	public ScoreSystem ScoreSystem;
	public GameFlow GameFlow;

	/// <summary>
	/// Start allocates these three arrays with 8, 6 and 6 slots but sets no entry in this class.
	/// The dictionaries below start empty and are not filled here either.
	/// </summary>
	public MaterialPropertyBlock[] m_MeepleMaterialPropertyBlocks;
	public MaterialPropertyBlock[] m_FlagMaterialPropertyBlocks;
	public MaterialPropertyBlock[] m_RegionViewerSingleMaterialPropertyBlocks;
	public Dictionary<string, MaterialPropertyBlock> m_RegionViewerMultiMaterialPropertyBlocks = new Dictionary<string, MaterialPropertyBlock>();
	public Dictionary<EMeepleType, MaterialPropertyBlock> m_SpecialMeepleMaterialPropertyBlock = new Dictionary<EMeepleType, MaterialPropertyBlock>();
	public Dictionary<EMeepleType, MaterialPropertyBlock> m_SpecialMeepleTransparentMaterialPropertyBlock = new Dictionary<EMeepleType, MaterialPropertyBlock>();

	public AICanvas AICanvas;
	public List<AiCanvasData> AICanvasByType = new List<AiCanvasData>();
	public AudioController AmbientSoundControllerPrefab;

	public ParticleSystem AmbientParticulesSysteme;
	[HideInInspector]
	public HUDScreen HUD;

	private bool m_GameStarted            = false;
	private bool m_EndGameSequenceStarted = false;

	/// <summary>
	/// Host boards for AI work. They are created in CreateAllBaseComponents, recreated on demand by
	/// GetBoardCopy and GetBoardGraphCopy, and cleaned in OnDestroy. Callers receive
	/// Board.CreateSoftCopy of a host, never the host itself.
	/// </summary>
	protected Board m_BoardCopy;
	protected Board m_BoardGraphCopy;

	private LoadingScreen m_LoadingScreen;

	private ResultScreen m_ResultScreen;
	public ScoreboardScreen m_ScoreboardScreen;

	public bool m_IsLastPlayedFXHidden;

	public int m_NbRegionClose_Temps;

	/// <summary>
	/// Work queues filled by the Add… methods and replayed in insertion order by the matching
	/// Start… coroutines. The return, place and move queues are cleared when their coroutine
	/// finishes. The two region queues are emptied only by their Clear… methods, and
	/// m_RegionToClose also by OnDestroy.
	/// </summary>
	public List<Eppy.Tuple<MeepleData, Region>> m_RegionToClose     = new List<Eppy.Tuple<MeepleData, Region>>();
	public List<Region>                         m_RegionResourceToClose     = new List<Region>();
	public List<MeepleData>                     m_MeeplesToReturn   = new List<MeepleData>();
	public List<MeepleData>                     m_MeeplesToPlace    = new List<MeepleData>();
	public List<Eppy.Tuple<MeepleData, MeepleSlot>> m_MeeplesToMove = new List<Eppy.Tuple<MeepleData, MeepleSlot>>();

	/// <summary>
	/// Counts down from UPDATE_PLAYER_TIME while connected. The ping is sent on the first frame the
	/// value is found below zero.
	/// </summary>
	private float m_DelayUpdatePlayerClock;
	//Info timeout connection in a online game.
	private float m_DelayOnlineGameBrokenBackToMenu = WAIT_IN_ONLINE_GAME_BROKEN;
	private const float WAIT_IN_ONLINE_GAME_BROKEN = 65.0f;//in seconds
	/// <summary>
	/// Pending reload request, written by UpdatePlayerClock and consumed once by Update, which then
	/// resets it to UNDEFINED. While it is not UNDEFINED, the timeout branch of UpdatePlayerClock
	/// and all of OnReceiveGameList do nothing.
	/// </summary>
	private RELOAD_GAME_REQUEST m_NeedToReloadGame = RELOAD_GAME_REQUEST.UNDEFINED;

	public DragonPhaseSystem DragonPhaseSystem;

	/// <summary>
	/// The methods below read this flag through MonoSingleton&lt;GameManager&gt;.Instance.Game
	/// rather than through this reference. It gates debug logging, sound effects and
	/// RefreshRegionViewer.
	/// </summary>
	public bool IsMainThread = true;

	public bool GameStarted
	{
		get
		{
			return m_GameStarted;
		}
	}

	/// <summary>
	/// True only between InitializeGame finding or attaching the loading screen and removing it at
	/// the end of setup.
	/// </summary>
	public bool m_HasLoadingScreen
	{
		get
		{
			return m_LoadingScreen != null;
		}
	}

	public bool RegionViewerActive { get; set; }

	/// <summary>
	/// The analytics screen event differs only in its source screen for online and local games.
	/// Registration with the game manager happens before InitializeGame starts, and the methods
	/// below reach the running game through MonoSingleton&lt;GameManager&gt;.Instance.Game.
	/// </summary>
	void Start()
	{
		if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline == true)
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.InGame, AmplitudeScreen.not_applicable, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);
		}
		else
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.LoadingLocalGame, AmplitudeScreen.InGame, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);
		}

		m_MeepleMaterialPropertyBlocks     = new MaterialPropertyBlock[8];
		m_FlagMaterialPropertyBlocks       = new MaterialPropertyBlock[6];
		m_RegionViewerSingleMaterialPropertyBlocks = new MaterialPropertyBlock[6];

		MonoSingleton<GameManager>.Instance.SetGameInstance(this);
		this.StartCoroutine(InitializeGame());

		if (MonoSingleton<InputManager>.IsInstantiated)
		{
			MonoSingleton<InputManager>.Instance.UnblockMultitouch();
		}

		// OnDestroy removes this same listener, so a destroyed instance is no longer called back
		// on game-list updates.
		MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveGameList);
	}

	/// <summary>
	/// Tears down what Start and CreateAllBaseComponents set up. It disposes the score system,
	/// cleans both AI host boards, resets the tile and debug region managers, blocks multitouch
	/// again and unsubscribes the game-list and dragon-phase handlers. Singletons are reached only
	/// when IsInstantiated reports them present.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if( this.ScoreSystem != null )
		{
			this.ScoreSystem.Dispose();
		}

		if( m_RegionToClose != null )
		{
			m_RegionToClose.Clear();
		}

		m_ScoreboardScreen = null;
		m_ResultScreen     = null;
		m_LoadingScreen    = null;

		if( m_BoardCopy != null )
		{
			m_BoardCopy.Clean();
		}

		if( m_BoardGraphCopy != null )
		{
			m_BoardGraphCopy.Clean();
		}

		if( MonoSingleton<DebugRegionManager>.IsInstantiated )
		{
			MonoSingleton<DebugRegionManager>.Instance.Reset();
		}

		if( MonoSingleton<TileManager>.IsInstantiated )
		{
			MonoSingleton<TileManager>.Instance.ResetTileManager();
		}

		if( MonoSingleton<InputManager>.IsInstantiated )
		{
			MonoSingleton<InputManager>.Instance.BlockMultitouch();
		}

		if (MonoSingleton<GenericEventManager>.IsInstantiated)
		{
			MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveGameList);
		}

		if (this.DragonPhaseSystem != null)
		{
			this.DragonPhaseSystem.DragonPhaseActiveEvent -= OnDragonPhaseActive;
		}

		// These calls are made on the types rather than on this component, so the callbacks, pools
		// and id state they clear persist across matches unless reset here.
		Tile.ClearCamMovementCallbacks();

		FastPoolUtil.ClearAllPool();
		IntGuid.Reset();
	}

	protected void OnApplicationQuit()
	{
		MonoSingleton<AmplitudeManager>.Instance.UpdateTimeSessionGamePlay(false);
	}

	/// <summary>
	/// A pending reload request is handled before GameFlow runs. TIME_OUT and any unknown value
	/// call ProcessErrorDuringMatch(true), and GAME_STATE_OUT_OF_DATE calls it with false. The
	/// request is then reset, so it fires once. A timeout has already cleared m_GameStarted, so
	/// GameFlow does not run in the frame that handles it.
	/// </summary>
	private void Update()
	{
		if (m_NeedToReloadGame != RELOAD_GAME_REQUEST.UNDEFINED)
		{
			switch(m_NeedToReloadGame)
			{
			case RELOAD_GAME_REQUEST.TIME_OUT:
			default:
				MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
				break;
			case RELOAD_GAME_REQUEST.GAME_STATE_OUT_OF_DATE:
				MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(false);
				break;
			}
			m_NeedToReloadGame = RELOAD_GAME_REQUEST.UNDEFINED;
		}

		if( m_GameStarted )
		{
			this.GameFlow.Update();

			// The clock and the disconnection timeout run only in online games that the online
			// manager reports as in progress. They stop once the end-of-game sequence has begun.
			if (!this.EndGameSequenceStarted && (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline && MonoSingleton<AsmodeeManager2>.Instance.IsInOnlineGame))
			{
				UpdatePlayerClock();
			}
		}
	}

	/// <summary>
	/// Reapplies the current on/off state to every root field region. When the viewer is on, each
	/// region is switched off and then on again, so every refresh goes through a full off-then-on
	/// cycle. When the viewer is off, a single off call is made. Off the main thread the call is
	/// ignored unless aForceRefresh is set.
	/// </summary>
	public void RefreshRegionViewer(bool aForceRefresh = false)
	{
		if (MonoSingleton<GameManager>.Instance.Game.IsMainThread == false && !aForceRefresh)
		{
			return;
		}

		List<Region> lRegionFields = MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetAllRootRegions( ERegion.Field );

		for( int lIter = 0; lIter < lRegionFields.Count; lIter++ )
		{
			FieldRegion lRegionField = lRegionFields[lIter] as FieldRegion;

			if( RegionViewerActive )
			{
				lRegionField.ActivateRegionViewer( false, aForceRefresh ); 
			}
			
			lRegionField.ActivateRegionViewer( RegionViewerActive, aForceRefresh );
		}
	}

	/// <summary>
	/// Setup runs as a coroutine, with frame yields between stages. The stages are: loading screen;
	/// base components (GameFlow, score system, board copies, game state); expansion tiles and
	/// board; HUD with every player from PlayersBySlotIndex; audio and analytics; and finally the
	/// first tile. m_GameStarted becomes true before the first tile is shown, so Update starts
	/// driving GameFlow while that reveal is still running.
	/// </summary>
	public IEnumerator InitializeGame()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::InitializeGame");
		}
		m_LoadingScreen = MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.LoadingScreen) as LoadingScreen;
		// An already attached loading screen is reused. Only a freshly attached one gets an extra
		// frame of yield before loading begins.
		if (m_LoadingScreen == null)
		{
			m_LoadingScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen, EScreen.None) as LoadingScreen;
			yield return null;
		}

		CreateAllBaseComponents();

		yield return LoadGameComponentsCoroutine();

		HUD = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.HUDScreen, EScreen.None) as HUDScreen;
		yield return HUD.Initialize(MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.Cast<CarcPlayer>().ToList());

		// The connectivity drawer is hidden in local games. Online games keep it visible.
		if (!MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
		{
			var lConnectivityDrawerTransform = HUD.GetComponentInChildren<ConnectivityDrawer>();
			if (lConnectivityDrawerTransform != null)
			{
				lConnectivityDrawerTransform.gameObject.SetActive(false);
			}
		}
		// Forces a garbage collection after the bulk loading, while the loading screen still
		// covers the scene.
		GC.Collect();

		yield return null;

		if (MonoSingleton<SoundManager>.IsInstantiated)
		{
			MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.GameBegins);
		}
		if (MonoSingleton<SoundManager>.IsInstantiated)
		{
			MonoSingleton<SoundManager>.Instance.PlayInGameMusic();
		}
		// The ambient sound controller is spawned as a child of this object, so it is destroyed
		// together with the match.
		Instantiate(AmbientSoundControllerPrefab, transform);

		MonoSingleton<AmplitudeManager>.Instance.MatchStart();
		MonoSingleton<AmplitudeManager>.Instance.UpdateTimeSessionGamePlay(true);

		yield return null;

		// Any scoreboard screen still attached is removed before the match is marked as started.
		if (MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.ScoreboardScreen))
		{
			MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.ScoreboardScreen);
		}
		m_DelayUpdatePlayerClock = UPDATE_PLAYER_TIME;
		m_GameStarted   = true;

		// The region viewer state comes from the saved game preferences. RefreshRegionViewer
		// applies it to the field regions.
		RegionViewerActive = MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_FieldViewActivated;

		OnSetupCompleted();

		// OnFirstTileShowed runs when the first-tile reveal completes, and the game state is
		// started there rather than here.
		this.Board.ShowFirstTile( OnFirstTileShowed );
		yield return null;

		MonoSingleton<ScreenManager>.Instance.RemoveScreen(m_LoadingScreen);
		m_LoadingScreen = null;

		//Leave it after the removal of loading screen
		SetAmbientParticulsSystem(MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_Quality >= 1);
	}

	/// <summary>
	/// Empty hook for subclasses. InitializeGame calls it after the game is marked started and
	/// before the first tile is shown.
	/// </summary>
	protected virtual void OnSetupCompleted()
	{

	}

	/// <summary>
	/// Turning the effect on plays the ambient particles only when the Winter version flag is set;
	/// other versions leave the particles as they are. Turning it off stops them. A missing
	/// particle system makes the call a no-op.
	/// </summary>
	public void SetAmbientParticulsSystem(bool activate)
	{
		if (AmbientParticulesSysteme == null)
		{
			return;
		}

		if (activate == true)
		{
			if (MonoSingleton<GameManager>.Instance.GameInfo != null && MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag((int)EGameVersion.Winter))
			{
				AmbientParticulesSysteme.Play();
			}
		}
		else
		{
			AmbientParticulesSysteme.Stop();
		}
	}

	/// <summary>
	/// While connected, this rearms the disconnection countdown to 65 s and pings the online clock
	/// about every UPDATE_PLAYER_TIME seconds. While disconnected, it counts the 65 s down by frame
	/// time. When the countdown reaches zero, it records a TIME_OUT request, rearms the countdown
	/// and stops the game, leaving Update to report the error on the next frame. For example, at 30
	/// frames per second about 1950 disconnected frames pass before the timeout.
	/// </summary>
	private void UpdatePlayerClock()
	{
		if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity == true)
		{
			m_DelayOnlineGameBrokenBackToMenu = WAIT_IN_ONLINE_GAME_BROKEN;
			if (m_DelayUpdatePlayerClock < 0)
			{
				MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.UpdatePlayerClock();
				m_DelayUpdatePlayerClock = UPDATE_PLAYER_TIME;
			}
			else
			{
				m_DelayUpdatePlayerClock -= Time.deltaTime;
			}
		}
		else if (m_NeedToReloadGame == RELOAD_GAME_REQUEST.UNDEFINED)
		{
			if (!MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity || MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer == null)
			{
				if (m_DelayOnlineGameBrokenBackToMenu <= 0)
				{
					m_NeedToReloadGame = RELOAD_GAME_REQUEST.TIME_OUT;
					m_DelayOnlineGameBrokenBackToMenu = WAIT_IN_ONLINE_GAME_BROKEN;
					m_GameStarted = false;
				}
				else
				{
					m_DelayOnlineGameBrokenBackToMenu -= Time.deltaTime;
				}
			}
			else
			{
				m_DelayOnlineGameBrokenBackToMenu = WAIT_IN_ONLINE_GAME_BROKEN;
			}
		}
	}

	/// <summary>
	/// Places an ownerless ginger meeple on the Ginger slot of the last placed tile, which at this
	/// point is the first tile. The pooled object is parented to the slot with identity rotation
	/// before Tile.PlaceMeeple, and Board.m_Ginger is set afterwards. The board's last-placed and
	/// last-taken-back fields are then reset to their empty values: null, -1 and None.
	/// </summary>
	private void AutoPlayGingerBread()
	{
		MeepleSlot	lMeepleSlot = this.Board.LastTilePlaced.m_MeepleSlot.Find(m => m.MeepleSlotType == EMeepleSlotType.Ginger);

		MeepleData lGingerBreadMeepleData = new MeepleData(null, EMeepleType.Ginger, MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.EMeepleGinger).GetComponent<Meeple>());

		lGingerBreadMeepleData.MeepleObject.Initialize(null, false);

		lGingerBreadMeepleData.MeepleObject.transform.SetParent(lMeepleSlot.transform);
		lGingerBreadMeepleData.MeepleObject.transform.localRotation = Quaternion.identity;
		
		// place meeple (does not need to sync since first tile is same on all devices) 
		Tile.PlaceMeeple( lMeepleSlot, lGingerBreadMeepleData, this.Board );

		this.Board.m_Ginger = lGingerBreadMeepleData; 	
		
		this.Board.m_LastMeepleSlotPlaced          = null;
		this.Board.m_LastMeepleTakenBackTileKey    = -1;
		this.Board.m_LastMeepleTakenBackSlot       = null;
		this.Board.m_LastMeepleTakenBackType       = EMeepleType.None;
	}

	/// <summary>
	/// The ginger placement comes before CarcGameState.StartGame, so the started game already holds
	/// it. OnGameStarted is dispatched last, once the game state has started.
	/// </summary>
	private void OnFirstTileShowed()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::OnFirstTileShowed");
		}
		if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag((int)EGameVersion.Gingerbread))
		{
			AutoPlayGingerBread();
		}

		MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.StartGame();
		MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnGameStarted);
	}

	//Called when the user leave the game
	public IEnumerator QuitGame(bool aRestartGame = false)
	{        
		// Cleanup runs in this order: subclass hook, session timer stop, cancelling every
		// LeanTween tween so no pending completion reaches a cleaned board, board clean, manager
		// reset, removal of the HUD, result and scoreboard screens, then GameFlow shutdown.
		// GameFlow is nulled before m_GameStarted is cleared, but nothing yields in between, so
		// Update never runs with a null flow.
		OnQuit();
		MonoSingleton<AmplitudeManager>.Instance.UpdateTimeSessionGamePlay(false);

		LeanTween.cancelAll();

		if( this.Board != null )
		{
			this.Board.Clean();
		}
		else if( ApplicationManager.useDebugLog ) Debug.LogError( "GameInstance::QuitGame Board == null" );

		UnloadAllManagers();

		MonoSingleton<ScreenManager>.Instance.RemoveScreen(HUD);

		if( m_ResultScreen )
		{
			MonoSingleton<ScreenManager>.Instance.RemoveScreen( m_ResultScreen );
			m_ResultScreen = null;
		}
		if( m_ScoreboardScreen )
		{
			MonoSingleton<ScreenManager>.Instance.RemoveScreen( m_ScoreboardScreen );
			m_ScoreboardScreen = null;
		}

		if( this.GameFlow != null )
		{
			this.GameFlow.OnQuitGame();
			this.GameFlow = null;
		}
		else if( ApplicationManager.useDebugLog ) Debug.LogError( "GameInstance::QuitGame GameFlow == null" );

		m_GameStarted = false;

		yield return UnloadAllInGameBundles(aRestartGame);

		yield return null;
	}

	/// <summary>
	/// Empty hook for subclasses. QuitGame calls it first, before any cleanup.
	/// </summary>
	protected virtual void OnQuit()
	{

	}

	public bool IsResultScreenShown()
	{
		return m_ResultScreen != null;
	}

	public bool EndGameSequenceStarted
	{
		get
		{
			return m_EndGameSequenceStarted;
		}
	}

	/// <summary>
	/// Only the first call starts EndOfGameSequence; later calls return at once. The same flag
	/// makes Update stop the online player clock.
	/// </summary>
	public void StartEndOfGameSequence()
	{
		if (m_EndGameSequenceStarted)
		{
			return;
		}
		m_EndGameSequenceStarted = true;
		this.StartCoroutine(EndOfGameSequence()); 
	}

	/// <summary>
	/// Disables user input, switches the HUD to its end panel, deletes the local save of an offline
	/// match, waits 3.5 s, then shows the result screen. ShowVictoryOrTieScreen is passed as the
	/// result screen's completion callback. This starts the chain: result, winner popup,
	/// achievements, scoreboard.
	/// </summary>
	private IEnumerator EndOfGameSequence()
	{
		MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.SkipButtonScreen);
		MonoSingleton<GameManager>.Instance.CamTarget.DisableUserInput();
		HUD.StartEndPanel();   
		HUD.SetupHUDForEndOfGame();

		if (!MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
		{
			string currentSaveGame = MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame;
			if (!string.IsNullOrEmpty(currentSaveGame))
			{
				MonoSingleton<IglooSaveGameManager>.Instance.DeleteSaveGame(currentSaveGame);
				MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = null;
			}
		}


		yield return new WaitForSeconds(3.5f);
		HUD.HideAndDeactivateForEndGame();


		m_ResultScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.ResultScreen, EScreen.None) as ResultScreen;

		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.InGame, AmplitudeScreen.ResultScreen, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);
		
		this.StartCoroutine(m_ResultScreen.Initialize(ShowVictoryOrTieScreen));
	}

	/// <summary>
	/// Removes the result screen and goes straight to the achievement step. This skips the winner
	/// popup and the match-stop analytics event it sends.
	/// </summary>
	public void SkipGameResult()
	{
		MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.ResultScreen);

		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.ResultScreen, AmplitudeScreen.AchievementUnlockedScreen, AmplitudeNavAction.skip, AmplitudeOtherAction.not_applicable);

		ShowAchievementUnlockedScreen();
	}

	/// <summary>
	/// Exactly one winner shows the victory popup; any other winner count shows the tie popup. The
	/// match is reported as a victory when any winner is the local player by IsMeReally, otherwise
	/// as a defeat. Closing the popup removes it and moves on to achievements.
	/// </summary>
	private void ShowVictoryOrTieScreen()
	{		
		MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.ResultScreen);

		List<CarcPlayer> lWinners = ScoreSystem.GetWinners();

		WinnerScreen lWinnerScreen = null;
		if (lWinners.Count == 1)
		{
			lWinnerScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.VictoryPopup) as WinnerScreen;
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.ResultScreen, AmplitudeScreen.VictoryScreen, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);
		}
		else
		{
			lWinnerScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.TiePopup) as WinnerScreen;
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.ResultScreen, AmplitudeScreen.TieScreen, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);
		}

		bool lIsHumanInTheWinner = false;
		for (int i = 0; i < lWinners.Count; i++)
		{
			if (lWinners[i].IsMeReally())
			{
				lIsHumanInTheWinner = true;
				break;
			}
		}

		if (lIsHumanInTheWinner)
		{
			MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.victory);
		}
		else
		{
			MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.defeat);
		}

		lWinnerScreen.Initialize( lWinners );

		lWinnerScreen.ShowScreen(()=>
		{
			MonoSingleton<ScreenManager>.Instance.RemoveScreen( lWinnerScreen );
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.ResultScreen, AmplitudeScreen.AchievementUnlockedScreen, AmplitudeNavAction.not_applicable, AmplitudeOtherAction.not_applicable);

			ShowAchievementUnlockedScreen();
		});
	}

	/// <summary>
	/// Shows pending achievements one at a time. Each popup's close callback removes the first
	/// pending achievement and calls this method again, until HasNewAchievement is false and the
	/// scoreboard appears. With two new achievements, that is two popups followed by the
	/// scoreboard. The popup is tinted with the profile's favourite colour, taken from the game
	/// manager's player colour table.
	/// </summary>
	private void ShowAchievementUnlockedScreen()
	{
		if (MonoSingleton<AchievementManager>.Instance.HasNewAchievement == false)
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.AchievementUnlockedScreen, AmplitudeScreen.ScoreboardScreen, AmplitudeNavAction.skip, AmplitudeOtherAction.not_applicable);
			ShowScoreboardScreen();
			return;
		}

		MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.ResultScreen);

		AchievementUnlockedScreen lAchievementUnlockedScreen = null;

		lAchievementUnlockedScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.AchievementUnlockedPopup) as AchievementUnlockedScreen;

		AchievementData lAchievementData = MonoSingleton<AchievementManager>.Instance.GetFirtsNewAchievement;

		MonoSingleton<AmplitudeManager>.Instance.AchievementUnlock(lAchievementData.m_Type);
		
		lAchievementUnlockedScreen.Initialize(lAchievementData.m_NameId, lAchievementData.m_Icon, MonoSingleton<GameManager>.Instance.m_PlayerColor[MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_FavoriteColor]);

		lAchievementUnlockedScreen.ShowScreen(() =>
		{
			MonoSingleton<ScreenManager>.Instance.RemoveScreen(lAchievementUnlockedScreen);

			MonoSingleton<AchievementManager>.Instance.RemoveFirtsNewAchievement();

			ShowAchievementUnlockedScreen();
		});
	}

	/// <summary>
	/// The scoreboard lists every player ordered by ScoreSystem total score, highest first, and the
	/// same ScoreSystem instance is handed to the screen.
	/// </summary>
	private void ShowScoreboardScreen()
	{
		MonoSingleton<AmplitudeManager>.Instance.PlayerScore();

		m_ScoreboardScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.ScoreboardScreen, EScreen.None) as ScoreboardScreen;
		m_ScoreboardScreen.Initialize(MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.OrderByDescending(p => this.ScoreSystem.GetPlayerTotalScore((CarcPlayer)p)).Cast<CarcPlayer>().ToList(), this.ScoreSystem);
	}

	private IEnumerator UnloadAllInGameBundles(bool aRestartGame = false)
	{
		yield break;
	}

	/// <summary>
	/// Builds per-match state in a fixed order. First a new GameFlow and a manager reset, then the
	/// two AI host boards and the non-tutorial flag. Next the game state, from the local save data
	/// when offline and one exists, followed by the binary check. Only then is ScoreSystem built
	/// from GameInfo's players. The dragon-phase handler subscribed at the end is removed in
	/// OnDestroy.
	/// </summary>
	protected virtual void CreateAllBaseComponents()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::CreateAllBaseComponents");
		}
		this.GameFlow = new GameFlow();
		this.GameFlow.Initialize();

		UnloadAllManagers();

		// create board copy for AI
		GameObject boardCopyGO = new GameObject("BoardCopyAI");
		m_BoardCopy = boardCopyGO.AddComponent<Board>();

		// create graph board copy for AI
		GameObject boardGraphCopyGO = new GameObject("BoardGraphCopyAI");
		m_BoardGraphCopy = boardGraphCopyGO.AddComponent<Board>();

		MonoSingleton<GameManager>.Instance.GameInfo.SetIsTutorial(false);

		if (!MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
		{
			if (MonoSingleton<GameManager>.Instance.CurrentLocalGameInfo.m_Data != null)
			{
				MonoSingleton<GameManager>.Instance.GameInfo.FillGameStateFromData(MonoSingleton<GameManager>.Instance.CurrentLocalGameInfo.m_Data.m_GameData);
			}
		}

		MonoSingleton<GameManager>.Instance.GameInfo.CheckFillGameStateFromBinary();

		ScoreSystem = new ScoreSystem(MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.Cast<CarcPlayer>().ToList());

		this.DragonPhaseSystem = new DragonPhaseSystem();
		this.DragonPhaseSystem.DragonPhaseActiveEvent += OnDragonPhaseActive;
	}

	protected void UnloadAllManagers()
	{
		MonoSingleton<TileManager>.Instance.ResetTileManager();
		MonoSingleton<InputManager>.Instance.ClearAllListeners();
	}

	/// <summary>
	/// Returns a soft copy of the host board, recreating the host first if it is missing. The null
	/// test uses Unity's overloaded equality, so a destroyed component also counts as missing.
	/// </summary>
	public Board GetBoardCopy()
	{
		if (null == m_BoardCopy)
		{
			GameObject boardCopyGO = new GameObject("BoardCopyAI");
			m_BoardCopy = boardCopyGO.AddComponent<Board>();
		}

		return Board.CreateSoftCopy( m_BoardCopy );
	}

	/// <summary>
	/// Same as GetBoardCopy, for the second host board.
	/// </summary>
	public Board GetBoardGraphCopy()
	{
		if (null == m_BoardGraphCopy)
		{
			GameObject boardGraphCopyGO = new GameObject("BoardGraphCopyAI");
			m_BoardGraphCopy = boardGraphCopyGO.AddComponent<Board>();
		}

		return Board.CreateSoftCopy( m_BoardGraphCopy );
	}

	/// <summary>
	/// Loads tile instances, one set after another, for each version index 0 to 7 whose flag is set
	/// in GameInfo.GameVersions. Tutorial-only tiles are loaded as well when a tutorial manager
	/// instance exists. SetTypeTileLeft(true) and Board.Initialize come last, after every tile set
	/// has loaded.
	/// </summary>
	protected virtual IEnumerator LoadGameComponentsCoroutine()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::LoadGameComponentsCoroutine");
		}
		for (int lGameVersionIt = 0; lGameVersionIt < 8; lGameVersionIt++)
		{
			if (ApplicationManager.useDebugLog)
			{
				Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::LoadGameComponentsCoroutine Has " + ((EGameVersion)lGameVersionIt).ToString() + " expansion?");
			}
			if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(lGameVersionIt))
			{
				if (ApplicationManager.useDebugLog)
				{
					Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::LoadGameComponentsCoroutine Load " + ((EGameVersion)lGameVersionIt).ToString() + " expansion");
				}
				yield return MonoSingleton<TileManager>.Instance.LoadTileMapTilesInstances((EGameVersion) lGameVersionIt);
			}
		}

		if (LorvaTor.TutorialModule.LHTutorialManager.Instance != null)
		{
			yield return MonoSingleton<TileManager>.Instance.LoadTutorialSpecialTiles();		
		}

		MonoSingleton<TileManager>.Instance.SetTypeTileLeft(true);

		yield return this.Board.Initialize();
	}

	/// <summary>
	/// Empties the region-close queue, or creates it when it is null.
	/// </summary>
	public void ClearRegionToAnimClose()
	{
		if ( ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread )
			Debug.Log( "DEBUG GameInstance::ClearRegionToAnimClose" );

		if (m_RegionToClose != null)
		{
			m_RegionToClose.Clear();
		}
		else
		{
			m_RegionToClose = new List<Eppy.Tuple<MeepleData, Region>>();
		}
	}

	/// <summary>
	/// Each call appends one (meeple, region) pair. A region closing with several meeples is added
	/// once per meeple, and StartAnimPointsCloseRegion groups the score FX by region GUID and
	/// owner.
	/// </summary>
	public void AddRegionToAnimClose(MeepleData aMeeple, Region aRegion)
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log( "DEBUG GameInstance::AddRegionToAnimClose" );

		if (m_RegionToClose == null)
		{
			ClearRegionToAnimClose();
		}

        m_RegionToClose.Add(new Eppy.Tuple<MeepleData, Region>(aMeeple, aRegion));
	}

	/// <summary>
	/// Empties the resource-close queue, or creates it when it is null.
	/// </summary>
	public void ClearRegionToAnimResourcesClose()
	{
		if ( ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread )
			Debug.Log( "DEBUG GameInstance::ClearRegionToResourcesAnimClose" );

		if (m_RegionResourceToClose != null)
		{
			m_RegionResourceToClose.Clear();
		}
		else
		{
			m_RegionResourceToClose = new List<Region>();
		}
	}

	/// <summary>
	/// A region may be queued more than once; StartAnimResourcesCloseRegion plays FX only for its
	/// first occurrence.
	/// </summary>
	public void AddRegionToAnimResourcesClose(Region aRegion)
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log( "DEBUG GameInstance::AddRegionToResourceAnimClose" );

		if (m_RegionResourceToClose == null)
		{
			ClearRegionToAnimResourcesClose();
		}

        m_RegionResourceToClose.Add(aRegion);
    }

	/// <summary>
	/// Replays m_RegionToClose one entry at a time. waitAnimFX blocks new work, indexAnim advances
	/// only from completion callbacks, and the coroutine polls once per end of frame until that
	/// happens. For each entry, the camera travels to the meeple's slot, then the meeple is
	/// returned with its score FX. Fairy and ginger entries are skipped after the camera move.
	/// aAllPointsDistributed fires one frame after the last entry.
	/// </summary>
	public IEnumerator StartAnimPointsCloseRegion(Action aAllPointsDistributed)
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log( "DEBUG GameInstance::StartAnimPointsCloseRegion" );

		yield return new WaitForEndOfFrame();

        bool waitAnimFX = false;
        int indexAnim = 0;
        // Maps each region GUID to the LocalPlayerIDs whose score FX has already played there, so
        // each owner's score shows once per region. For example, two followers of player 1 in
        // region 12 queue two entries: the first plays the score, and the second passes false and
        // only returns the meeple.
        Dictionary<int, List<int>> tOwnerTreated = new Dictionary<int, List<int>>();
        bool tIsOwnerAlreadyTreated = false;
        while (indexAnim < m_RegionToClose.Count)
		{
			if ( !waitAnimFX )
			{
				yield return new WaitForEndOfFrame();

				waitAnimFX = true;

                tIsOwnerAlreadyTreated = false;
				
				// The camera callback reads indexAnim through the closure. It still points at the
				// same entry because the index changes only when that entry's animation finishes.
				MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(m_RegionToClose[indexAnim].Item1.MeepleSlot.transform.position, () =>
				{
                    if (tOwnerTreated.ContainsKey(m_RegionToClose[indexAnim].Item2.GUID) && m_RegionToClose[indexAnim].Item1.Owner != null && tOwnerTreated[m_RegionToClose[indexAnim].Item2.GUID].Contains(m_RegionToClose[indexAnim].Item1.Owner.LocalPlayerID))
                    {
                        tIsOwnerAlreadyTreated = true;
                    }

                    if (m_RegionToClose[indexAnim].Item1 == null)
					{
						Debug.LogError("MeepleData is null");
					}
					if (m_RegionToClose[indexAnim].Item1.MeepleObject == null)
					{
						Debug.LogError("MeepleObject is null");
					}
					if (m_RegionToClose[indexAnim].Item2 == null)
					{
						Debug.LogError("Region is null");
					}

					if (m_RegionToClose[indexAnim].Item1.MeepleType != EMeepleType.Fairy &&
						m_RegionToClose[indexAnim].Item1.MeepleType != EMeepleType.Ginger)
					{
						// The owner is recorded when the animation completes. That is still before
						// the next entry is checked, because indexAnim advances in the same
						// callback.
						ShowMeepleNScoreFX(m_RegionToClose[indexAnim].Item1, m_RegionToClose[indexAnim].Item2, () => 
                        {
                            if (!tOwnerTreated.ContainsKey(m_RegionToClose[indexAnim].Item2.GUID))
                            {
                                tOwnerTreated.Add(m_RegionToClose[indexAnim].Item2.GUID, new List<int>());
                                tOwnerTreated[m_RegionToClose[indexAnim].Item2.GUID].Add(m_RegionToClose[indexAnim].Item1.Owner.LocalPlayerID);
                            }
                            else if (!tOwnerTreated[m_RegionToClose[indexAnim].Item2.GUID].Contains(m_RegionToClose[indexAnim].Item1.Owner.LocalPlayerID))
                            {
                                tOwnerTreated[m_RegionToClose[indexAnim].Item2.GUID].Add(m_RegionToClose[indexAnim].Item1.Owner.LocalPlayerID);
                            }

                            waitAnimFX = false; 
							++indexAnim;
						}, !tIsOwnerAlreadyTreated);
					}
					else
					{
						waitAnimFX = false;
						++indexAnim;
					}
				});
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}

		yield return new WaitForEndOfFrame();
		aAllPointsDistributed.SafeInvoke();
	}

	/// <summary>
	/// Synchronous counterpart of StartAnimPointsCloseRegion, with no camera move, FX or waiting.
	/// Each entry whose meeple is not a fairy goes back to its owner, or has its bounce
	/// registration removed when it is ownerless. A board fairy on the same slot is then moved to
	/// its neutral slot without animation, and the meeple object is returned to the pool. The queue
	/// itself is left unchanged.
	/// </summary>
	public void StartAnimPointsCloseRegionWhenLoading()
	{
		Dictionary<int, List<int>> tOwnerTreated = new Dictionary<int, List<int>>();

		for (int i = 0; i < m_RegionToClose.Count; i++)
        {
            if (m_RegionToClose[i].Item1 == null)
            {
                Debug.LogError("MeepleData is null");
            }
            if (m_RegionToClose[i].Item1.MeepleObject == null)
            {
                Debug.LogError("MeepleObject is null");
            }
            if (m_RegionToClose[i].Item2 == null)
            {
                Debug.LogError("Region is null");
            }

            if (m_RegionToClose[i].Item1.MeepleType != EMeepleType.Fairy)
            {
				if (m_RegionToClose[i].Item1.Owner != null)
				{
					m_RegionToClose[i].Item1.Owner.ReturnMeepleToPlayer(m_RegionToClose[i].Item1.MeepleObject);
				}
				else
				{
					MeepleBounce lBounce = m_RegionToClose[i].Item1.MeepleObject.gameObject.GetComponent<MeepleBounce>();
					if (lBounce != null)
					{
						MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleOnBoard(lBounce);
						MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleToBounceList(lBounce);
					}
				}

				if (MonoSingleton<GameManager>.Instance.Game.Board.m_Fairy != null &&
					MonoSingleton<GameManager>.Instance.Game.Board.m_Fairy.MeepleSlot == m_RegionToClose[i].Item1.MeepleSlot)
				{
					MonoSingleton<GameManager>.Instance.Game.MoveFairyMeepleToNeutralSlot(false);
				}

				MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_RegionToClose[i].Item1.MeepleObject.gameObject);
			}
        }
    }

	/// <summary>
	/// Moves the camera to the ginger and waits for it, then runs ShowGingerScore to completion.
	/// Afterwards it records the ginger's root region in m_LastGingerRegion and clears
	/// Board.m_Ginger. The game-state flag m_HasCompleteGingerMoveOutEvent lets ExecuteNextEvent
	/// run at most once per game state, however often this is called. With no ginger on the board,
	/// the callback fires immediately.
	/// </summary>
	public IEnumerator StartAnimGingerCloseRegion(Action aAllPointsDistributed, bool isForClosing = true)
	{
        Debug.LogError("StartAnimGingerCloseRegion");
		bool waitMoveCamera = true;
		if (this.Board.m_Ginger != null)
		{
            Vector3     lCamDest = this.Board.m_Ginger.MeepleSlot.transform.position;

            MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove( lCamDest, ()=>
                {
                    waitMoveCamera = false;
                } );

            while (waitMoveCamera)
            {
                yield return new WaitForEndOfFrame();  
            }            

            bool waitAnimFX = true;
			
			// Yielding the nested coroutine is not enough: its callback fires later, from the
			// take-back tween's completion, so the flag loop below is still needed.
			yield return ShowGingerScore(() =>
			{
				waitAnimFX = false;  
			}, isForClosing);

			while (waitAnimFX)
			{
				yield return new WaitForEndOfFrame();  
			}

			if (this.Board.m_Ginger != null)
			{
				this.Board.m_LastGingerRegion = this.Board.BoardState.GetRootRegionByMeepleSlot(this.Board.m_Ginger.MeepleSlot);
			}
			this.Board.m_Ginger = null;

			if (!((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).m_HasCompleteGingerMoveOutEvent)
			{
				((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).m_HasCompleteGingerMoveOutEvent = true;
				((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).ExecuteNextEvent();
			}
			aAllPointsDistributed.SafeInvoke();
		}
		else
		{
			aAllPointsDistributed.SafeInvoke();
		}
	}

	/// <summary>
	/// Same camera-then-wait pattern, for the fairy. Board.m_Fairy must be set before calling. The
	/// callback runs after the fairy's bonus animation reports completion.
	/// </summary>
	public IEnumerator StartAnimFairyCloseRegion(Action aAllPointsDistributed, bool isForClosing = true)
	{
        bool waitMoveCamera = true;
		{
            Vector3     lCamDest = this.Board.m_Fairy.MeepleSlot.transform.position;

            MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove( lCamDest, ()=>
                {
                    waitMoveCamera = false;
                } );

            while (waitMoveCamera)
            {
                yield return new WaitForEndOfFrame();  
            }

            bool waitAnimFX = true;
			ShowFairyScoreFx(() =>
			{
                waitAnimFX = false;  
            }, isForClosing);

			while (waitAnimFX)
			{
				yield return new WaitForEndOfFrame();  
			}

            aAllPointsDistributed.SafeInvoke();
		}
	}

	/// <summary>
	/// Replays m_RegionResourceToClose with three states per entry. It starts the camera move to
	/// the region's middle, waits for it, then spawns resource FX and waits until every FX has
	/// called back before advancing. A region GUID already seen earlier in the queue gets the
	/// camera move but no FX. aAllResourcesDistributed fires one frame after the last entry.
	/// </summary>
	public IEnumerator StartAnimResourcesCloseRegion(Action aAllResourcesDistributed)
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log( "DEBUG GameInstance::StartAnimResourcesCloseRegion" );

		yield return new WaitForEndOfFrame();

		bool waitMoveAnim = false;
        bool moveAnimCompleted = false;
        int indexAnim = 0;
		List<int> tRegionTreated = new List<int>();

		while (indexAnim < m_RegionResourceToClose.Count)
		{
			if (!waitMoveAnim)
			{
				waitMoveAnim = true;

				yield return new WaitForEndOfFrame();
				
				MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(m_RegionResourceToClose[indexAnim].GetMiddle(), 
					()=>
					{
                        moveAnimCompleted = true;
					});
			}
			else if(!moveAnimCompleted)
			{
				yield return new WaitForEndOfFrame();
			}
			else
			{
				// Counts the FX still running; each ShowResourceScoreFX completion decrements it.
				// For example, a player whose _ResourcesGathered is {0, 2, 1} starts two FX, for
				// indices 1 and 2 cast to ETradersResources, so the loop below waits for two
				// callbacks. The count is per resource type, not per unit gathered.
				int lFxPlayingCount = 0;
                if (!tRegionTreated.Contains(m_RegionResourceToClose[indexAnim].GUID))
                {
                    tRegionTreated.Add(m_RegionResourceToClose[indexAnim].GUID);

                    if (m_RegionResourceToClose[indexAnim] == null)
                    {
                        Debug.LogError("Region is null");
                    }

                    List<Eppy.Tuple<CarcPlayer, RegionReward>> lPlayerRegionWithResources = m_RegionResourceToClose[indexAnim].GetRewardsPerRegionOwners( false );
                    for (int i = 0; i < lPlayerRegionWithResources.Count; ++i)
                    {
                        int[] lResourceGathered = lPlayerRegionWithResources[i].Item2._ResourcesGathered;
                        for (int j = 0; j < lResourceGathered.Length; ++j)
                        {
                            if (lResourceGathered[j] > 0)
                            {
                                ++lFxPlayingCount;
                                ShowResourceScoreFX(m_RegionResourceToClose[indexAnim], lPlayerRegionWithResources[i].Item1, () =>
                                {
                                    --lFxPlayingCount;
                                }, (ETradersResources)j);
                            }
                        }
                    }
                }

				while(lFxPlayingCount > 0)
				{
					yield return new WaitForEndOfFrame();  
				}

				++indexAnim;
				waitMoveAnim = false;
				moveAnimCompleted = false;
			}
		}

		yield return new WaitForEndOfFrame();
		aAllResourcesDistributed.SafeInvoke();
	}

	/// <summary>
	/// Spawns one resource FX of amount 1 from the shield-castle position of each region tile whose
	/// section for that slot's region carries the resource flag. A single 1/AnimationSpeedFactor
	/// second timer signals completion, however many FX were spawned; at speed factor 2, the
	/// callback fires after 0.5 s. The completion sound plays only on the main thread, for the
	/// local human player, outside loading.
	/// </summary>
	public void ShowResourceScoreFX(Region aRegion, CarcPlayer aPlayer, Action aAnimCompleted, ETradersResources aResourceType)
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log("DEBUG GameInstance::ShowResourceScoreFX");
        
		foreach (TileRegionData lTileRegionData in aRegion._TileRegionData)
		{
			Tile lTile = MonoSingleton<TileManager>.Instance.GetTileInstance(lTileRegionData.m_TileDataKey);
			if (lTile != null)
			{
				TileSection section = Tile.GetSection(lTile.m_TileData, lTileRegionData.m_MeepleSlot.m_AssociatedRegion);
				bool lHasType = section.HasType(TileData.ConvertTraderResourceToTileSectionFlag(aResourceType));
				if (lHasType)
				{
					aRegion.SpawnResourceFX(lTile.m_ShieldCastle.transform.position, aPlayer, aResourceType, 1);
				}
			}
		}
		
		LeanTween.delayedCall(1.0f / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor, () =>
		{
			aAnimCompleted.SafeInvoke();
		});

        if (MonoSingleton<GameManager>.Instance.Game.IsMainThread && aPlayer.IsMe() && aPlayer.Agent.PlayerType == EPlayerType.Human && MonoSingleton<SoundManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading)
		{
			MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.FeatureCompleted);
        }
    }

	/// <summary>
	/// Shows the ginger region's score for each player found in it. The FX value is the region's
	/// tile count times that player's Follower and BigFollower meeples there; for example, 5 tiles
	/// and 2 followers give 10. Players are shown in turn, with a 1/AnimationSpeedFactor second
	/// pause after each. The bounce registration is removed first, and at the end the ginger is
	/// lifted out with aAnimCompleted passed on. With no ginger, the callback fires at once.
	/// </summary>
	public IEnumerator ShowGingerScore(Action aAnimCompleted, bool isForClosing = true)
	{
		MeepleData lGinger = this.Board.m_Ginger;
		if (lGinger == null)
		{
			aAnimCompleted.SafeInvoke();
			yield break;
		}

		MeepleBounce lBounce = lGinger.MeepleObject.gameObject.GetComponent<MeepleBounce>();
		if (lBounce != null)
		{
			MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleOnBoard(lBounce);
			MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleToBounceList(lBounce);
		}

		Region lRegion = this.Board.BoardState.GetRootRegionByMeepleSlot(lGinger.MeepleSlot);
		// Pooled list, handed back with FastPoolUtil.Put once the loop is done.
		List<CarcPlayer> lPlayers = FastPoolUtil.GetListPlayer(false);
		lRegion.GetRegionPlayers(lPlayers);

		foreach (CarcPlayer player in lPlayers)
		{
			int lKnightCount = lRegion._Meeples.Where(x => (x.Owner == player) && (x.MeepleType == EMeepleType.Follower || x.MeepleType == EMeepleType.BigFollower)).Count();

			if (lRegion != null)
			{
				lRegion.SpawnPointFXByOwner(lGinger, player, lRegion.GetNbTiles() * lKnightCount);

				yield return new WaitForSeconds(1f / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor);
			}
		}

		FastPoolUtil.Put(lPlayers, false);
        Debug.LogError("gingerMoveOut ShowScore");
        MoveGingerMeepleOut(true, aAnimCompleted);
	}

	/// <summary>
	/// For an owned fairy in a region, spawns point FX with value 3 when closing and 1 otherwise,
	/// then clears the owner when closing. The fairy's bonus animation calls aAnimCompleted.
	/// Without a fairy, the callback fires at once.
	/// </summary>
	public void ShowFairyScoreFx(Action aAnimCompleted, bool isForClosing = true)
	{
        MeepleData lFairy = this.Board.m_Fairy;

		if (lFairy != null)
		{
			Region lRegion = this.Board.BoardState.GetRootRegionByMeepleSlot(lFairy.MeepleSlot);
			if (lFairy.Owner != null && lRegion != null)
			{
				lRegion.SpawnPointFX(lFairy, isForClosing ? 3 : 1);
			}
			if (isForClosing)
			{
				lFairy.Owner = null;
			}

			FairyMeepleAnimHelper lFairyAnimHelper = lFairy.MeepleObject.GetComponent<FairyMeepleAnimHelper>();
			lFairyAnimHelper.TriggerBonus(aAnimCompleted);
		}
		else
		{
			aAnimCompleted.SafeInvoke();
		}
    }

	/// <summary>
	/// Takes a scored meeple off the board and can show its score. Without full animation,
	/// everything happens synchronously and the callback fires before returning. With full
	/// animation, animCount acts as a join: each scheduled animation adds one and subtracts one
	/// when done, and whichever brings the count to zero fires aAnimCompleted.
	/// </summary>
	public void ShowMeepleNScoreFX(MeepleData aMeeple, Region aRegion, Action aAnimCompleted, bool aShowScoreAnimation = true)
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log( "DEBUG GameInstance::ShowMeepleNScoreFX" );

		if (!MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation)
		{
			if (aMeeple.MeepleType != EMeepleType.Fairy)
			{
				// Hands the meeple back to its owner, moves a fairy sharing its slot to the
				// neutral slot, then pools the object. A failure while pooling is only logged, so
				// the callback below still runs.
				aMeeple.Owner.ReturnMeepleToPlayer(aMeeple.MeepleObject);

				if (MonoSingleton<GameManager>.Instance.Game.Board.m_Fairy != null &&
					MonoSingleton<GameManager>.Instance.Game.Board.m_Fairy.MeepleSlot == aMeeple.MeepleSlot)
				{
					this.MoveFairyMeepleToNeutralSlot(false);
				}

				try
				{
					if (ApplicationManager.useDebugLog)
						Debug.Log("DEBUG BUG_DESYNC_MEEPLE GameInstance::ShowMeepleNScoreFX 1 MeepleObject returns to Pool");

					MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(aMeeple.MeepleObject.gameObject);
				}
				catch (System.Exception e)
				{
					if( ApplicationManager.useDebugLog ) Debug.LogError( "GameInstance :: ShowMeepleNScoreFX WARNING : e = " + e );
				}
			}
			else
			{
				// A fairy meeple is not pooled here; only its bounce registration is dropped.
				MeepleBounce lBounce = aMeeple.MeepleObject.gameObject.GetComponent<MeepleBounce>();
				if (lBounce != null)
				{
					MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleOnBoard(lBounce);
					MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleToBounceList(lBounce);
				}
			}

			if (aShowScoreAnimation)
			{
				ShowScore( aMeeple, aRegion );
			}

			aAnimCompleted.SafeInvoke();
		}
		else
		{
			if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
				Debug.Log( "DEBUG GameInstance::OnRegionClose Start Animation Meeple" );

			if (aMeeple.MeepleObject.gameObject != null)
			{
				MeepleBounce lBounce = aMeeple.MeepleObject.gameObject.GetComponent<MeepleBounce>();
				if (lBounce != null)
				{
					MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().SetActiveAnimator(lBounce, false);
				}
			}

			// Example: a non-fairy meeple with its score shown raises animCount to 2 before either
			// delayed call runs. The score timer (0.5/AnimationSpeedFactor s) and the end of the
			// take-back tween each subtract one, and the second of them fires the callback. A
			// fairy without score animation leaves the count at 0, so the final check fires the
			// callback directly.
			int animCount = 0;

			if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
				Debug.Log("DEBUG GameInstance::OnRegionClose Start Animation Score");

			if (aShowScoreAnimation)
			{
				animCount++;
				LeanTween.delayedCall(0.5f / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor, () =>
				{
					ShowScore( aMeeple, aRegion );

					animCount--; // decrement

					if (animCount == 0)
					{
						aAnimCompleted.SafeInvoke();
					}

				});
			}

			if (aMeeple.MeepleType != EMeepleType.Fairy)
			{
				animCount++;

				// Deferred through LeanTween even with zero delay, so both increments are made
				// before any decrement can run.
				LeanTween.delayedCall(0.0f, () =>
				{
					if (ApplicationManager.useDebugLog)
						Debug.Log("GameInstance::OnRegionClose LeanTween.delayedCall " + aRegion.GUID);

					Action onAnimationComplete = () =>
					{
						if (ApplicationManager.useDebugLog)
							Debug.Log("GameInstance::OnRegionClose LeanTween.move " + aRegion.GUID);

						if (aMeeple.Owner != null)
						{
							aMeeple.Owner.ReturnMeepleToPlayer(aMeeple.MeepleObject);
						}
						else
						{
							MeepleBounce lBounce = aMeeple.MeepleObject.gameObject.GetComponent<MeepleBounce>();
							if (lBounce != null)
							{
								MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleOnBoard(lBounce);
								MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleToBounceList(lBounce);
							}
						}

						if (ApplicationManager.useDebugLog)
							Debug.Log("DEBUG BUG_DESYNC_MEEPLE GameInstance::ShowMeepleNScoreFX 2 MeepleObject returns to Pool");

						aMeeple.MeepleObject.transform.localScale = Vector3.one;
						MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(aMeeple.MeepleObject.gameObject);

						animCount--; // decrement
						if (animCount == 0)
						{
							aAnimCompleted.SafeInvoke();
						}
					};

					// Outside bird view the meeple rises 10 units; in bird view its scale grows by
					// 5 instead. Both take TakeBackDuration divided by the speed factor.
					Action lAnimateMeeple = () =>
					{
						if (MonoSingleton<GameManager>.Instance.CamTarget.IsBirdView == false)
						{
							LeanTween.move(aMeeple.MeepleObject.gameObject, aMeeple.MeepleObject.gameObject.transform.position + Vector3.up * 10.0f, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackDuration / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackCurve).setOnComplete(onAnimationComplete);
						}
						else
						{
							LeanTween.scale(aMeeple.MeepleObject.gameObject, aMeeple.MeepleObject.gameObject.transform.localScale + Vector3.one * 5, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackDuration / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackCurve).setOnComplete(onAnimationComplete);
						}
					};

					// If the board's fairy shares this meeple's slot, the fairy moves to the
					// neutral slot first, and the take-back starts from that move's callback.
					if (MonoSingleton<GameManager>.Instance.Game.Board.m_Fairy != null &&
                        MonoSingleton<GameManager>.Instance.Game.Board.m_Fairy.MeepleSlot == aMeeple.MeepleSlot)
					{
						this.MoveFairyMeepleToNeutralSlot(true, lAnimateMeeple);
					}
					else
					{
						lAnimateMeeple();
					}
				});
			}

			if (animCount == 0)
			{
				aAnimCompleted.SafeInvoke();
			}
		}

        // The completion sound plays in both branches, but only for a local human owner on the
        // main thread and outside loading.
        if (aMeeple.Owner != null && MonoSingleton<GameManager>.Instance.Game.IsMainThread && aMeeple.Owner.IsMe() && aMeeple.Owner.Agent.PlayerType == EPlayerType.Human && MonoSingleton<SoundManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.FeatureCompleted);
        }
    }

	/// <summary>
	/// Chooses the point FX argument. It passes -1 when the meeple's owner is among the region
	/// owners, 0 when the owner exists but does not own the region, and spawns nothing for an
	/// ownerless meeple.
	/// </summary>
	static void ShowScore( MeepleData aMeeple, Region aRegion )
	{
		List<CarcPlayer> lRegionOwners = aRegion.GetRegionOwners();
		if (lRegionOwners.Contains(aMeeple.Owner))
		{
			aRegion.SpawnPointFX(aMeeple, -1);
		}
		else if (aMeeple.Owner != null)
		{
			//the points are attributed to the other player
			aRegion.SpawnPointFX(aMeeple, 0);
		}
	}

	/// <summary>
	/// Appends a meeple to the return queue that StartAnimReturnMeeples consumes.
	/// </summary>
	public void AddMeepleToAnimReturn(MeepleData meepleToReturn)
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log("DEBUG GameInstance::AddMeepleToAnimReturn");

		if (m_MeeplesToReturn == null)
		{
			ClearRegionToAnimClose();
		}

		m_MeeplesToReturn.Add(meepleToReturn);
	}

	public void ClearMeepleToAnimReturn()
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log("DEBUG GameInstance::ClearMeepleToAnimClose");

		if (m_MeeplesToReturn != null)
		{
			m_MeeplesToReturn.Clear();
		}
		else
		{
			m_MeeplesToReturn = new List<MeepleData>();
		}
	}

	/// <summary>
	/// Replays m_MeeplesToReturn in order, with the same waitAnimFX/indexAnim pattern. For each
	/// meeple: camera move, bounce animator off, then the removal animation on a later LeanTween
	/// update. A fairy uses its helper's disappear animation; other meeples rise or scale as in
	/// ShowMeepleNScoreFX. The queue is cleared once every entry has finished.
	/// </summary>
	public IEnumerator StartAnimReturnMeeples()
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log("DEBUG GameInstance::StartAnimPointsCloseRegion");

		yield return new WaitForEndOfFrame();

		bool waitAnimFX = false;
		int indexAnim = 0;
        Dictionary<int, List<int>> tOwnerTreated = new Dictionary<int, List<int>>();

        while (indexAnim < m_MeeplesToReturn.Count)
        {
			// Declared inside the loop, so each pass's closures capture their own meeple even
			// after indexAnim moves on.
			MeepleData meepleToReturn = m_MeeplesToReturn[indexAnim];	
			if (!waitAnimFX)
			{
				yield return new WaitForEndOfFrame();

				waitAnimFX = true;

				MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(m_MeeplesToReturn[indexAnim].MeepleObject.transform.position, () =>
				{
					if (meepleToReturn.MeepleObject.gameObject != null)
					{
						MeepleBounce lBounce = meepleToReturn.MeepleObject.gameObject.GetComponent<MeepleBounce>();
						if (lBounce != null)
						{
							MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().SetActiveAnimator(lBounce, false);
						}
					}

					LeanTween.delayedCall(0.0f, () =>
					{
						FairyMeepleAnimHelper animHelper = meepleToReturn.MeepleObject.GetComponent<FairyMeepleAnimHelper>();

						// Runs after the animation. It removes the meeple from its root region
						// when the slot type maps to a region, and refreshes the viewer. It then
						// returns the meeple to its owner (or drops its bounce registration),
						// pools the object, restores unit scale in bird view and releases the
						// loop.
						Action returnMeepleCallback = () =>
						{
							if (Converter.ConvertMeepleSlotTypeToRegionType(meepleToReturn.MeepleSlot.MeepleSlotType) != ERegion.None)
							{
								Region lRegion = MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetRootRegionByMeepleSlot(meepleToReturn.MeepleSlot);
								lRegion.RemoveMeepleFromRegion(meepleToReturn);
								MonoSingleton<GameManager>.Instance.Game.RefreshRegionViewer(false);
							}

							if (meepleToReturn.Owner != null)
							{
								meepleToReturn.Owner.ReturnMeepleToPlayer(meepleToReturn.MeepleObject);
							}
							else
							{
								MeepleBounce lBounce = meepleToReturn.MeepleObject.gameObject.GetComponent<MeepleBounce>();
								if (lBounce != null)
								{
									MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleOnBoard(lBounce);
									MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleToBounceList(lBounce);
								}
							}

							MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(meepleToReturn.MeepleObject.gameObject);

							waitAnimFX = false;
							if (MonoSingleton<GameManager>.Instance.CamTarget.IsBirdView == true)
							{
								meepleToReturn.MeepleObject.gameObject.transform.localScale = Vector3.one;
							}

							++indexAnim;
						};

						Action lAnimateMeeple = () =>
						{
							if (animHelper != null)
							{
								animHelper.TriggerDisappear(returnMeepleCallback);
							}
							else
							{
								if (MonoSingleton<GameManager>.Instance.CamTarget.IsBirdView == false)
								{
									LeanTween.move(meepleToReturn.MeepleObject.gameObject, meepleToReturn.MeepleObject.transform.position + Vector3.up * 10.0f, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackDuration / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackCurve).setOnComplete(returnMeepleCallback);
								}
								else
								{
									LeanTween.scale(meepleToReturn.MeepleObject.gameObject, meepleToReturn.MeepleObject.transform.localScale + Vector3.one * 5, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackDuration / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackCurve).setOnComplete(returnMeepleCallback);
								}
							}
						};

						// A fairy is marked ownerless before its disappear animation starts.
						if (animHelper != null)
						{
							animHelper.SetHasOwner(false); 
						}

						if (MonoSingleton<GameManager>.Instance.Game.Board.m_Fairy != null &&
                            MonoSingleton<GameManager>.Instance.Game.Board.m_Fairy.MeepleSlot == meepleToReturn.MeepleSlot)
						{
							this.MoveFairyMeepleToNeutralSlot(true, lAnimateMeeple);
						}
						else
						{
							lAnimateMeeple();
						}
					});
				});
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}

		m_MeeplesToReturn.Clear();

		yield return new WaitForEndOfFrame();
	}

	public void AddMeepleToAnimPlace(MeepleData meepleToPlace)
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log("DEBUG GameInstance::AddMeepleToAnimPlace");

		if (m_MeeplesToPlace == null)
		{
			ClearMeepleToAnimPlace();
		}

		m_MeeplesToPlace.Add(meepleToPlace);
	}

	public void ClearMeepleToAnimPlace()
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log("DEBUG GameInstance::ClearMeepleToAnimPlace");

		if (m_MeeplesToPlace != null)
		{
			m_MeeplesToPlace.Clear();
		}
		else
		{
			m_MeeplesToPlace = new List<MeepleData>();
		}
	}

	/// <summary>
	/// Replays m_MeeplesToPlace. For each entry, the camera travels to the target slot, and a
	/// pooled object of the meeple's type is bound to its owner and parented to the slot. The entry
	/// animation then plays, and Tile.PlaceMeeple registers the meeple on the board when it ends.
	/// The queue is cleared after the last entry.
	/// </summary>
	public IEnumerator StartAnimPlaceMeeples()
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log("DEBUG GameInstance::StartAnimPlaceMeeples");

		yield return new WaitForEndOfFrame();

		bool waitAnimFX = false;
		int indexAnim = 0;

		Dictionary<int, List<int>> tOwnerTreated = new Dictionary<int, List<int>>();

		while (indexAnim < m_MeeplesToPlace.Count)
		{
			MeepleData meepleToPlace = m_MeeplesToPlace[indexAnim];
			if (!waitAnimFX)
			{
				yield return new WaitForEndOfFrame();

				waitAnimFX = true;

				MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(m_MeeplesToPlace[indexAnim].MeepleSlot.transform.position, () =>
				{
					LeanTween.delayedCall(0.0f, () =>
					{
						meepleToPlace.MeepleObject = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject( CarcAgent.GetMeeplePoolObject(meepleToPlace.MeepleType) ).GetComponent<Meeple>();

						meepleToPlace.MeepleObject.Initialize(meepleToPlace.Owner, false);

						meepleToPlace.MeepleObject.transform.SetParent(meepleToPlace.MeepleSlot.transform);
						meepleToPlace.MeepleObject.transform.localRotation = Quaternion.identity;

						MeepleBounce lBounce = meepleToPlace.MeepleObject.gameObject.GetComponent<MeepleBounce>();
						if (lBounce != null)
						{
							MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().SetActiveAnimator(lBounce, false);
						}

						// Every pooled meeple reaching this point must carry
						// OrientMeepleTowardsCam, which is used without a null check. It is
						// pointed at the target slot before the animation starts.
						OrientMeepleTowardsCam lOMTC = meepleToPlace.MeepleObject.GetComponent<OrientMeepleTowardsCam>();
						lOMTC.Slot = meepleToPlace.MeepleSlot;
						lOMTC.Init();

						FairyMeepleAnimHelper fairyAnimHelper = meepleToPlace.MeepleObject.GetComponent<FairyMeepleAnimHelper>();
						DragonMeepleAnimHelper lDragonMeepleAnimHelper = meepleToPlace.MeepleObject.GetComponent<DragonMeepleAnimHelper>();

						Action lPlaceMeeple = () =>
						{
							if (fairyAnimHelper != null)
							{
								fairyAnimHelper.SetHasOwner(true);
							}

							Tile.PlaceMeeple( meepleToPlace.MeepleSlot, meepleToPlace, MonoSingleton<GameManager>.Instance.Game.Board );

							waitAnimFX = false;
							++indexAnim;
						};

						// Entry animation by kind: fairies appear through their helper, and
						// dragons spawn at the slot origin. Other meeples drop from
						// _LongDropHeight above the slot over _LongDropTime, or in bird view
						// shrink from scale 5 to 1.
						if (fairyAnimHelper != null)
						{
							fairyAnimHelper.TriggerAppear(lPlaceMeeple);
						}
						else if (lDragonMeepleAnimHelper != null)
						{
							meepleToPlace.MeepleObject.transform.localPosition = Vector3.zero;

							lDragonMeepleAnimHelper.TriggerSpawn( false, lPlaceMeeple);
						}
						else
						{ 
							if (MonoSingleton<GameManager>.Instance.CamTarget.IsBirdView == false)
							{
								meepleToPlace.MeepleObject.gameObject.transform.position = meepleToPlace.MeepleObject.gameObject.transform.position + Vector3.up * MonoSingleton<TileManager>.Instance._TileDropAnimParam._LongDropHeight;
								LeanTween.move(meepleToPlace.MeepleObject.gameObject, meepleToPlace.MeepleSlot.transform.position, MonoSingleton<TileManager>.Instance._TileDropAnimParam._LongDropTime / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<TileManager>.Instance._TileDropAnimParam._TileDropCurve).setOnComplete(lPlaceMeeple);
							}
							else
							{
								meepleToPlace.MeepleObject.gameObject.transform.localPosition = Vector3.zero;
								meepleToPlace.MeepleObject.transform.localScale = Vector3.one * 5;
								LeanTween.scale(meepleToPlace.MeepleObject.gameObject, Vector3.one, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackDuration / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackCurve).setOnComplete(lPlaceMeeple);
							}
						}
					});
				});
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}

		m_MeeplesToPlace.Clear();

		yield return new WaitForEndOfFrame();
	}

	public void AddMeepleToAnimMove(MeepleData aMeepleToMove, MeepleSlot aDestinationSlot)
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log("DEBUG GameInstance::AddMeepleToAnimMove");

		if (m_MeeplesToMove == null)
		{
			ClearMeepleToAnimMove();
		}

		m_MeeplesToMove.Add( new Eppy.Tuple<MeepleData, MeepleSlot>( aMeepleToMove, aDestinationSlot ) );
	}

	public void ClearMeepleToAnimMove()
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log("DEBUG GameInstance::ClearMeepleToAnimMove");

		if (m_MeeplesToMove != null)
		{
			m_MeeplesToMove.Clear();
		}
		else
		{
			m_MeeplesToMove = new List<Eppy.Tuple<MeepleData, MeepleSlot>>();
		}
	}

	/// <summary>
	/// Replays m_MeeplesToMove: each meeple travels from its current slot to the destination slot,
	/// and the chain of actions below picks the path. The camera first frames the source slot. The
	/// queue is cleared after the last entry.
	/// </summary>
	public IEnumerator StartAnimMoveMeeples()
	{
		if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
			Debug.Log("DEBUG GameInstance::StartAnimMoveMeeples");

		yield return new WaitForEndOfFrame();

		bool waitAnimFX = false;
		int indexAnim = 0;

		Dictionary<int, List<int>> tOwnerTreated = new Dictionary<int, List<int>>();

		DragonMeepleAnimHelper lDragonMeepleAnimHelper;

		while (indexAnim < m_MeeplesToMove.Count)
		{
			MeepleData meepleToMove 			= m_MeeplesToMove[indexAnim].Item1;
			MeepleSlot destinationMeepleSlot	= m_MeeplesToMove[indexAnim].Item2;

			if (!waitAnimFX)
			{
				yield return new WaitForEndOfFrame();

				waitAnimFX = true;

				MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(m_MeeplesToMove[indexAnim].Item1.MeepleSlot.transform.position, () =>
				{
					LeanTween.delayedCall(0.0f, () =>
					{
						MeepleBounce lBounce = meepleToMove.MeepleObject.gameObject.GetComponent<MeepleBounce>();
						if (lBounce != null)
						{
							MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().SetActiveAnimator(lBounce, false);
						}

						// Final step. The meeple leaves the root region of its old slot, which
						// MeepleSlot still holds at this point, so this removal must come before
						// Tile.PlaceMeeple. The meeple is then re-oriented and placed on the
						// destination slot, and the loop advances.
						Action moveMeepleCallback = () =>
						{

							if (Converter.ConvertMeepleSlotTypeToRegionType(meepleToMove.MeepleSlot.MeepleSlotType) != ERegion.None)
							{
								List<Region> lRegion = MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetRegionByMeepleSlot(meepleToMove.MeepleSlot);
								lRegion[0].GetRootRegion().RemoveMeepleFromRegion(meepleToMove);
							}

							meepleToMove.MeepleObject.transform.localRotation = Quaternion.identity;

							OrientMeepleTowardsCam lOMTC = meepleToMove.MeepleObject.GetComponent<OrientMeepleTowardsCam>();
							lOMTC.Slot = meepleToMove.MeepleSlot;
							lOMTC.Init();

							Tile.PlaceMeeple( destinationMeepleSlot, meepleToMove, MonoSingleton<GameManager>.Instance.Game.Board );

							waitAnimFX = false;
							++indexAnim;
						};
						
						// Captured once, so a change of camera view mid-move cannot switch between
						// height tweens and scale tweens partway through.
						bool isBirdViewWhenStartingAnim = MonoSingleton<GameManager>.Instance.CamTarget.IsBirdView;
						bool isLongDistance				= false;

						lDragonMeepleAnimHelper = meepleToMove.MeepleObject.GetComponent<DragonMeepleAnimHelper>();

						if (lDragonMeepleAnimHelper != null)
						{
							// Only dragons take long moves, meaning a tile distance greater than
							// 1. For example, an adjacent tile gives distance 1: the dragon
							// rotates, then hops. A tile three away skips the rotation, and the
							// camera jumps to the destination instead of the dragon being tweened
							// across.
							isLongDistance = (meepleToMove.MeepleSlot.TileDataRef.Distance( destinationMeepleSlot.TileDataRef ) > 1);
						}

						Action endMovementAnim = ()=>
						{
							lDragonMeepleAnimHelper.SetMoving( false, isLongDistance, isBirdViewWhenStartingAnim, null, moveMeepleCallback );
						};

						// move code is inside this action so it can either be called immediately in the default path or later on after the dragon is done rotating
						Action parentToNewMeepleSlot = () =>	
						{
							meepleToMove.MeepleObject.transform.SetParent(destinationMeepleSlot.transform);
							meepleToMove.MeepleObject.transform.localPosition = Vector3.zero;

							if (lDragonMeepleAnimHelper == null)
							{
								moveMeepleCallback();
							}
							else
							{
								endMovementAnim();
							}
						};

						Action autoMoveCameraToDestination = () =>
						{					
							MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove( destinationMeepleSlot.transform.position, parentToNewMeepleSlot );			
						};

						// X and Z tweens run in parallel, and the X tween's completion triggers
						// the reparenting. Y rises by MoveHeight for half the duration and falls
						// back for the other half; in bird view, the scale goes to MoveScale and
						// back instead. The camera follows to the destination at the same time.
						Action tweenMeeple = ()=>
						{
							LeanTween.moveX(	meepleToMove.MeepleObject.gameObject, destinationMeepleSlot.transform.position.x, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.MoveDuration / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.HorizontalMovementCurve).setOnComplete( parentToNewMeepleSlot);
							LeanTween.moveZ(	meepleToMove.MeepleObject.gameObject, destinationMeepleSlot.transform.position.z, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.MoveDuration / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.HorizontalMovementCurve);

							if (isBirdViewWhenStartingAnim == false)
							{
								LeanTween.moveY(	meepleToMove.MeepleObject.gameObject, destinationMeepleSlot.transform.position.y + MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.MoveHeight, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.MoveDuration * 0.5f / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.VerticalMovementInCurve).setOnComplete(() => LeanTween.moveY(meepleToMove.MeepleObject.gameObject, destinationMeepleSlot.transform.position.y, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.MoveDuration * 0.5f / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.VerticalMovementOutCurve));
							}
							else
							{
								LeanTween.scale(meepleToMove.MeepleObject.gameObject, Vector3.one * MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.MoveScale, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.MoveDuration * 0.5f / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.VerticalMovementInCurve).setOnComplete(() => LeanTween.scale(meepleToMove.MeepleObject.gameObject, Vector3.one, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.MoveDuration * 0.5f / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.VerticalMovementOutCurve));
							}

							MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove( destinationMeepleSlot.transform.position );
						};

						Action startTrip = ()=>
						{
							if (lDragonMeepleAnimHelper != null)
							{
								// The dragon helper enters its moving state, then continues with
								// either the camera jump for a long move or the regular tween.
								lDragonMeepleAnimHelper.SetMoving( true, isLongDistance, isBirdViewWhenStartingAnim, isLongDistance ? autoMoveCameraToDestination : tweenMeeple );
							}
							else
							{
								tweenMeeple();
							}
						};

						var lRotationHelper = meepleToMove.MeepleObject.GetComponent<DragonMeepleRotationHelper>(); 
						
						if ((lRotationHelper != null) && (!isLongDistance))
						{
							lRotationHelper.RotateDragonToFace( meepleToMove.MeepleSlot, destinationMeepleSlot, true, startTrip );
						}
						else
						{
							startTrip();
						}
					});
				});
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}

		m_MeeplesToMove.Clear();

		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Detects a missed opponent event from the server's game list. It acts only when all of these
	/// hold: the server's active player is first in next_player_ids, that player is the local
	/// online player, the local game still has someone else as current player, and no game event is
	/// pending. The entry's data is then decoded into a GameStateBase, checked, fed to the game
	/// state as an SC_GAMESTATE message, and the turn is announced.
	/// </summary>
	private void OnReceiveGameList()
	{
		if (m_NeedToReloadGame == RELOAD_GAME_REQUEST.UNDEFINED
			&& GameStarted
			&& MonoSingleton<AsmodeeManager2>.Instance.IsInOnlineGame
			&& MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList != null)
		{
			List<StatusReport> lGameList = MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.InProgressGames;
			for (int j = 0; j < lGameList.Count; j++)
			{
				if (lGameList[j].game_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails.game_id)
				{
					// Example: a server entry with active_player 3 and next_player_ids starting
					// with 3, a local online player 3, and a local current player 2 triggers the
					// resync.
					if (lGameList[j].active_player == lGameList[j].next_player_ids[0] &&
						MonoSingleton<GameManager>.Instance.GameInfo.GetMyOnlinePlayer() != null &&
						MonoSingleton<GameManager>.Instance.GameInfo.GetMyOnlinePlayer().LocalPlayerID == lGameList[j].active_player &&
						MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer != null && 
						MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.LocalPlayerID != lGameList[j].next_player_ids[0] &&
						MonoSingleton<GameManager>.Instance.GameInfo.GameState.AllGameEventDone &&
						!MonoSingleton<GameManager>.Instance.GameInfo.GameState.HasGameEventTemp)
					{
						// I miss an event message from the opponent.
						if (ApplicationManager.useDebugLog)
						{
							Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInstance::OnReceiveGameList player has missed an event, reload game");
						}

						GameStateBase lDecodeMessage = null;
						// The entry's serialized game state is decoded with the connection's game
						// data model. The stream is disposed once decoding and CheckGameState are
						// done.
						using (System.IO.MemoryStream ms = new System.IO.MemoryStream(lGameList[j].data))
						{
							lDecodeMessage = (GameStateBase)MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameDataModel.Deserialize(ms, (object)lDecodeMessage, typeof(GameStateBase));
							lDecodeMessage.CheckGameState();
						}

						// Receive event message from server.					
						MonoSingleton<GameManager>.Instance.GameInfo.GameState.ReceiveMessage(new Message(lDecodeMessage, MessageType.SC_GAMESTATE));
						MonoSingleton<GameManager>.Instance.GameInfo.WillBeMyTurn = true;
						MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerTurn, false);

					}
				}
			}
		}
	}

	/// <summary>
	/// Lifts the ginger (or scales it up in bird view), then removes it from its region and returns
	/// it to the pool. Without animation, its bounce registration is dropped and removal is
	/// immediate. After removal, the current player's HasGingerPlacement is set if the ginger's
	/// region is closed. Board.m_Ginger itself is not cleared here.
	/// </summary>
	public void MoveGingerMeepleOut(bool aAnimate = true, Action aCallback = null)
	{
		MeepleData lGinger = MonoSingleton<GameManager>.Instance.Game.Board.m_Ginger;
		if (lGinger != null && lGinger.MeepleObject.gameObject != null)
		{
			MeepleBounce lBounce = lGinger.MeepleObject.gameObject.GetComponent<MeepleBounce>();
			if (lBounce != null)
			{
				MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().SetActiveAnimator(lBounce, false);
			}
		}

		Action lRemovingMeplle = () =>
		{
			Region lRegion = RemoveMeepleGameObject(lGinger);

            CarcPlayer lCarcPlayer = (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer;
            if (!lCarcPlayer.HasGingerPlacement && lRegion.IsRegionClosed())
            {
                lCarcPlayer.HasGingerPlacement = true;
            }

            aCallback.SafeInvoke();
		};

		if (aAnimate)
		{
			if (!MonoSingleton<GameManager>.Instance.CamTarget.IsBirdView)
			{
				LeanTween.move(lGinger.MeepleObject.gameObject, lGinger.MeepleObject.gameObject.transform.position + Vector3.up * 10.0f, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackDuration / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackCurve).setOnComplete(lRemovingMeplle);
			}
			else
			{
				LeanTween.scale(lGinger.MeepleObject.gameObject, lGinger.MeepleObject.gameObject.transform.localScale + Vector3.one * 5, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackDuration / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.TakeBackCurve).setOnComplete(lRemovingMeplle);
			}
		}
		else
		{
			MeepleBounce lBounce = lGinger.MeepleObject.gameObject.GetComponent<MeepleBounce>();
			if (lBounce != null)
			{
				MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleOnBoard(lBounce);
				MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleToBounceList(lBounce);
			}

			lRemovingMeplle();
		}
	}

	/// <summary>
	/// Removes the meeple from its root region and returns that region. When an object exists, its
	/// local position, rotation and scale are reset before it goes back to the pool, undoing the
	/// lift or scale of the take-back tween.
	/// </summary>
	public static Region RemoveMeepleGameObject(MeepleData ginger)
	{
		Region lRegion = MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetRootRegionByMeepleSlot(ginger.MeepleSlot);

		lRegion.RemoveMeepleFromRegion(ginger);
		if (ginger.MeepleObject == null)
		{
			return lRegion;
		}
		ginger.MeepleObject.transform.localPosition = Vector3.zero;
		ginger.MeepleObject.transform.localRotation = Quaternion.identity;
		ginger.MeepleObject.transform.localScale = Vector3.one;

		MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(ginger.MeepleObject.gameObject);
		return lRegion;
	}

	/// <summary>
	/// Moves the board's fairy to the NeutralFairy slot on its own tile and marks it ownerless.
	/// Inside the action, the region lookup must come before the MeepleSlot reassignment, because
	/// it finds the region through the old slot. With animation, the object first tweens to the
	/// neutral slot, and the bookkeeping runs on completion.
	/// </summary>
	public void MoveFairyMeepleToNeutralSlot(bool aAnimate = true, Action aCallback = null)
	{
		MeepleData lFairy = MonoSingleton<GameManager>.Instance.Game.Board.m_Fairy;

		MeepleSlot lDestinationSlot = lFairy.MeepleSlot.TileDataRef.m_MeepleSlot.Find(m => m.MeepleSlotType == EMeepleSlotType.NeutralFairy);

		Action lMovingMplleToNeutralSlot = () =>
            {
                Region lRegion = MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetRootRegionByMeepleSlot(lFairy.MeepleSlot);
                lRegion.RemoveMeepleFromRegion(lFairy);

                lFairy.MeepleObject.transform.SetParent(lFairy.MeepleSlot.transform.parent);

                lFairy.MeepleSlot = lDestinationSlot;
                lDestinationSlot.MeepleData = lFairy;

                FairyMeepleAnimHelper lFairyAnimHelper = lFairy.MeepleObject.GetComponent<FairyMeepleAnimHelper>();
                lFairyAnimHelper.SetHasOwner(false);

                aCallback.SafeInvoke();
            };

		if (aAnimate)
		{
			LeanTween.move(lFairy.MeepleObject.gameObject, lDestinationSlot.transform.position, MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.MoveDuration / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor).setEase(MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.HorizontalMovementCurve).setOnComplete(lMovingMplleToNeutralSlot);
		}
		else
		{
			lMovingMplleToNeutralSlot();
			lFairy.MeepleObject.transform.localPosition = Vector3.zero;
			aCallback.SafeInvoke();
		}
	}

	/// <summary>
	/// Enabling records the dragon's tile as the start of its path and shows the fairy shield. It
	/// then clears and rebuilds the dragon board data, region state and AI scores, computes the
	/// best and second scores and the paths, and hides the last-played-tile FX. Disabling reverses
	/// the visuals. Outside loading, and when offline or the current player is local, it also
	/// cycles NextPlayers until the phase's starting player is first, with at most
	/// NextPlayers.Count cycle calls.
	/// </summary>
	public void OnDragonPhaseActive(bool aEnable = true)
	{
		if (aEnable)
		{
			this.Board.m_DragonPath.Add(this.Board.m_Dragon.MeepleSlot.TileDataRef.Position);

			if (this.Board.m_Fairy != null)
			{
				this.Board.m_Fairy.MeepleSlot.TileRef.ShowFairyShieldFeedback();
			}

			this.Board.DragonBoardData.Clear();

			this.Board.UpdateDragonRegionState();

			this.Board.EvaluateScoreForAi();

			this.Board.DragonBoardData.UpdateBestAndSecondScore();

			this.Board.UpdateDragonPaths();

			// Hide all last played tile fx
			ShowAllLastTileFX(false);
		}
		else
		{
			this.Board.m_DragonPath.Clear();

			this.Board.RemoveAllDragonHistoryFXObjs();

			if (this.Board.m_Fairy != null)
			{
				this.Board.m_Fairy.MeepleSlot.TileRef.HideFairyShieldFeedback();
			}

			// Show all last played tile fx
			ShowAllLastTileFX(true);

			bool lIsLoading = MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading;
			bool lIsOnline  = MonoSingleton<GameManager>.Instance.GameInfo.IsOnline;
			bool lIsMe      = MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.IsMe();

			if( !lIsLoading )
			{
				if( !lIsOnline || lIsMe )
				{
					for( int ii = 0; ii < MonoSingleton<GameManager>.Instance.GameInfo.GameState.NextPlayers.Count; ii++ )
					{
						if( MonoSingleton<GameManager>.Instance.GameInfo.GameState.NextPlayers[ 0 ] == MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.PhaseStartingPlayerLocalId )
						{
							break;
						}

						MonoSingleton<GameManager>.Instance.GameInfo.CycleNextPlayer();
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows or hides each player's last-played-tile FX object where one exists, casting every
	/// player to CarcPlayer.
	/// </summary>
	public void ShowAllLastTileFX(bool aShow)
	{
		foreach (AsmodeePlayer player in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values)
		{
			CarcPlayer carcPlayer = (CarcPlayer)player;
			if (carcPlayer.m_LastPlayedFX != null)
				carcPlayer.m_LastPlayedFX.SetActive(aShow);
		}
	}
}
