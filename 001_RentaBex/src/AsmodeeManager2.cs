/*
 * Holds the whole online session as a single scene object. Init builds the connection manager from
 * the staging or production parameters, hooks login, logout and global connection events, and
 * creates one workflow object per online stage (lobby, public room, invitation room, in-game) plus
 * the friend directory, server info and game list. Logging in creates the account and subscribes
 * to server errors and client data; logging out undoes both. Update pumps the connection and the
 * game list every frame. Incoming game data is rebroadcast only for the current game, and server
 * error codes become global events. Pause, lost connection, reconnection and duplicate sessions
 * decide whether to resume, quit or leave the online game.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System;
using System.IO;
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Network;
using com.zenmerix;
using com.zenmerix.async;
using allalor.screenmanager;
using RentaBex.PlayReal.Allalor.Domain.Message;
using Allalor.Igloo.CheatManager;
using Allalor;
using Allalor.Igloo;
using ProtoBuf.Meta;
using RentaBex.Common.Plugin.Domain.Data;

public class AsmodeeManager2 : MonoSingleton<AsmodeeManager2>
{
	/// <summary>
	/// Chooses which serialized parameter set NetworkParameters returns; Init reads it once to
	/// build ConnectionManager.
	/// </summary>
	[SerializeField] private bool m_IsStaging = false;
	[SerializeField] private NetworkParameters _ProductionNetworkParameters;
	[SerializeField] private NetworkParameters _StagingNetworkParameters;
    public EPlayerClockTimeFormat defaultPlayerClockFormat;


    /// <summary>
    /// True from the end of Init until Dispose sets ConnectionManager back to null.
    /// </summary>
    public static bool IsInitialized
    {
        get { return IsInstantiated && Instance.ConnectionManager != null;}
    }
    public ConnectionManager ConnectionManager { get; private set; }
    public OnlineAccount OnlineAccount { get; private set; }
    public OnlineLobbyWorkflow OnlineLobbyWorkflow { get; private set; }
    public OnlinePublicGameWorkflow OnlinePublicGameWorkflow { get; private set; }
    public OnlineInvitationWorkflow OnlineInvitationWorkflow { get; private set; }
    public OnlineInGameWorkflow OnlineInGameWorkflow { get; private set; }
    public OnlineUserGameList OnlineGameList { get; private set; }
    public OnlineFriendDirectory OnlineFriendDirectory { get; private set; }
    public OnlineServerInfo OnlineServerInfo { get; private set; }
    /// <summary>
    /// Needs both the connection flag and OnlineAccount, which OnLoggedIn creates and OnLoggedOut
    /// clears, so it turns false as soon as logout starts.
    /// </summary>
    public bool IsLoggedIn { get { return ConnectionManager!=null && ConnectionManager.IsLoggedIn && OnlineAccount!=null; } }
    /// <summary>
    /// An invitation room the user has not entered yet counts as invited; once inside it counts as
    /// IsInPrivateRoom instead, so the two are never both true.
    /// </summary>
    public bool IsInvited { get { return OnlineInvitationWorkflow?.GameRoom!=null && ! OnlineInvitationWorkflow.GameRoom.IsInside; } }
    
    public bool IsInPrivateRoom { get { return OnlineInvitationWorkflow?.GameRoom!=null && OnlineInvitationWorkflow.GameRoom.IsInside; } }
    public bool IsInPublicRoom { get { return OnlinePublicGameWorkflow?.GameRoom!=null; } }
    
    public bool IsInLobby {get {return OnlineLobbyWorkflow!=null && OnlineLobbyWorkflow.IsUserInLobby;}}
    public bool IsInOnlineGame { get { return OnlineInGameWorkflow != null && OnlineInGameWorkflow.IsInside; } }
    /// <summary>
    /// Checks in-game first, then private room, then public room. If the in-game workflow is inside
    /// game 42 while a room is still referenced, the details of game 42 win. IsCurrentGame and
    /// ReceiveMessage both use this to filter by game.
    /// </summary>
    public IGameDetails CurrentGameDetails
    {
		get
		{
            if(IsInOnlineGame)
            {
				return OnlineInGameWorkflow.GameDetails;
            }

            if(IsInPrivateRoom)
            {
                return OnlineInvitationWorkflow.GameRoom.GameDetails;
            }

            if (IsInPublicRoom)
            {
                return OnlinePublicGameWorkflow.GameRoom.GameDetails;
            }

            return null;
        }
    } 
    public bool IsStaging { get { return m_IsStaging; } }
    public NetworkParameters NetworkParameters
    {
        get
        {
            return m_IsStaging ? _StagingNetworkParameters : _ProductionNetworkParameters;
        }
    }


    /// <summary>
    /// Builds the connection manager first, because the event subscriptions below need it. With
    /// debug logging off, the library logger drops everything below Fatal. OnlineAccount is not
    /// created here; it waits for the OnLoggedIn callback.
    /// </summary>
    protected override void Init()
    {
        ConnectionManager = new ConnectionManager(NetworkParameters);
        RentaBex.Common.Plugin.Utils.AsmoLogger.LogLevel = ApplicationManager.Instance.Configuration.UseDebugLog ? ApplicationManager.Instance.Configuration.AsmodeeLogger : RentaBex.Common.Plugin.Utils.AsmoLogger.Severity.Fatal;
        ConnectionManager.OnLoggedIn += OnLoggedIn;
        ConnectionManager.OnLoggedOut += OnLoggedOut;

        GenericEventManager.Instance.AddListener(EGlobalEvent.OnAsyncConnectedEvent,OnReconnectedToServer);
        GenericEventManager.Instance.AddListener(EGlobalEvent.OnConnectionToServerLostEvent, OnConnectionLost);
        GenericEventManager.Instance.AddListener(EGlobalEvent.OnConnectivityRestoredEvent, OnConnectivityRestored);
        // Receives the ErrorRequest that OnServerError dispatches for DUPLICATE_SESSION.
        GenericEventManager.Instance.AddListener<ErrorRequest>(EGlobalEvent.OnDuplicateSession, OnDuplicateSession);
        OnlineLobbyWorkflow = new OnlineLobbyWorkflow();
        OnlinePublicGameWorkflow = new OnlinePublicGameWorkflow();
        OnlineInvitationWorkflow = new OnlineInvitationWorkflow();
        OnlineInGameWorkflow = new OnlineInGameWorkflow();
        OnlineFriendDirectory = new OnlineFriendDirectory();
        OnlineServerInfo = new OnlineServerInfo();
        // The game list takes a configured frequency, and Update advances it once per frame.
        OnlineGameList =new OnlineUserGameList(ApplicationManager.Instance.Configuration.FrequencyWhatsNewPussycat);
    }
    /// <summary>
    /// Pumps the server connection, then the connection manager, then the game list. The null
    /// checks let this keep running harmlessly after Dispose has cleared everything.
    /// </summary>
    public void Update()
    {
        if (ConnectionManager?._ServerConnection != null)
            ConnectionManager?._ServerConnection.Update();
        
        if (ConnectionManager != null)
            ConnectionManager.Update();
        OnlineGameList?.Update();
        
    }
   

    /// <summary>
    /// Subscribes to the server connection that exists at login, and UnregisterOnLogOut must run
    /// against that same object. Each call adds the handlers again, so every call needs a matching
    /// unregister; otherwise messages and errors are handled twice.
    /// </summary>
    public void RegisterOnLogIn()
    {
        ConnectionManager._ServerConnection.ErrorEvent += OnServerError;
        ConnectionManager._ServerConnection.ClientDataEvent += ReceiveMessage;
        
    }
    public void UnregisterOnLogOut()
    {
        ConnectionManager._ServerConnection.ErrorEvent -= OnServerError;
        ConnectionManager._ServerConnection.ClientDataEvent -= ReceiveMessage;
      
        
    }
    
    /// <summary>
    /// Unsubscribes the server handlers only when logged in, because that is when RegisterOnLogIn
    /// attached them. Clearing every workflow makes the Is* properties report false and
    /// IsInitialized false. After this, methods that dereference ConnectionManager directly, such
    /// as SendMessage or LeaveRoomOrGame, must not be called.
    /// </summary>
    public void Dispose()
    {
        if(IsLoggedIn)
        {
            UnregisterOnLogOut();
        }

        ConnectionManager.OnLoggedIn -= OnLoggedIn;
        ConnectionManager.OnLoggedOut -= OnLoggedOut;
        ConnectionManager._ServerConnection.UnsubscribePresenceServiceRequest();

        GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnAsyncConnectedEvent, OnReconnectedToServer);
        GenericEventManager.Instance.RemoveListener(EGlobalEvent.OnConnectionToServerLostEvent, OnConnectionLost);
        GenericEventManager.Instance.RemoveListener<ErrorRequest>(EGlobalEvent.OnDuplicateSession, OnDuplicateSession);

        OnlinePublicGameWorkflow = null;
        OnlineInvitationWorkflow = null;
        OnlineLobbyWorkflow = null;
        OnlineFriendDirectory = null;
        OnlineServerInfo = null;
        OnlineAccount = null;
        OnlineInGameWorkflow = null;
        OnlineGameList = null;
        ConnectionManager = null;
    }


    /// <summary>
    /// Builds the account from the player and session in the request. It registers the data and
    /// error handlers before dispatching OnUserIsConnected, so listeners reacting to that event
    /// already receive server traffic.
    /// </summary>
    public void OnLoggedIn(AsyncConnectedRequest request)
    {
        OnlineAccount = new OnlineAccount(request.player, request.session);
        RegisterOnLogIn();
        GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnUserIsConnected);
    }
    public void OnLoggedOut()
    {
        OnlineAccount = null;
        UnregisterOnLogOut();
    }

    #region  Lobby/Game management

    /// <summary>
    /// Returns false when there is no current game, so any id is rejected outside rooms and games.
    /// </summary>
    public bool IsCurrentGame(long aGameId) {
        if(CurrentGameDetails == null) {
            return false;
        }

        return aGameId == CurrentGameDetails.game_id;
    }

    
    /// <summary>
    /// Sends to every player listed in the game details, turned into a list of player ids.
    /// </summary>
    public void SendMessage(Message message, IGameDetails gameDetails)
    {
        SendMessage(message, gameDetails.players.ConvertAll<Int32>(x => x.id), gameDetails.game_id);
    }

    /// <summary>
    /// Multicasts through the server connection, addressed by game id and the given player ids.
    /// </summary>
    public void SendMessage(Message message, List<int> playerList, long gameId)
    {
        ConnectionManager._ServerConnection.MultiCastDataRequest(gameId, playerList, message);
    }

    /// <summary>
    /// Ignores payloads that are null or empty, and payloads for any game other than the current
    /// one.
    /// </summary>
    private void ReceiveMessage(ClientDataRequest clientDataRequest)
    {
        if ((clientDataRequest.data == null) || (clientDataRequest.data.Length <= 0))
        {
            return;
        }

        // If the current game is 42 and a packet arrives for game 17, the packet is dropped
        // without being deserialized.
        if(CurrentGameDetails == null || CurrentGameDetails.game_id != clientDataRequest.game_id)
        {
            return;
        }

        RentaBex.PlayReal.Allalor.Domain.Message.Message msg = null;
        using (MemoryStream ms = new MemoryStream(clientDataRequest.data))
        {
           // Deserializes through the connection's protobuf type model as a Message; the as cast
           // gives null if the model returns a different type.
           msg = ConnectionManager._ServerConnection.GameDataModel.Deserialize(ms, msg, typeof(RentaBex.PlayReal.Allalor.Domain.Message.Message)) as Message;
        }

        // Listeners are notified before the load check below, so they see LoadGame messages before
        // the game state starts loading.
        GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnReceiveCustomMessage, msg);
        if (msg.Type == MessageType.LoadGame || msg.Type == MessageType.LoadGameWithId)
        {
            // Both load message types make the game state load at once, on receipt.
            MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.LoadGameNow();
        }
    }

    /// <summary>
    /// Does nothing for offline games. For online ones it cleans up the server connection, then
    /// leaves in the same priority order as CurrentGameDetails, so only one stage is left.
    /// </summary>
    public void LeaveRoomOrGame()
    {
        if (ApplicationManager.useDebugLog) Debug.Log (Time.frameCount.ToString() + MonoSingleton<GameManager>.Instance.GetGameID() + " " + "AsmodeeManager2::QuitLobbyOrGame");
        
        if (!MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            return;
        }

		ConnectionManager._ServerConnection.CleanUp();

        if (IsInOnlineGame)
        {
			// The lobby is entered before the in-game workflow exits, so the user is back in the
			// lobby when the game is left.
			OnlineLobbyWorkflow.EnterLobby();
			OnlineInGameWorkflow.Exit();
        }
        else if(IsInPrivateRoom)
        {
            OnlineInvitationWorkflow.LeaveRoom();
        }
        else if(IsInPublicRoom)
        {
            OnlinePublicGameWorkflow.LeaveRoom();
        }
    }
    
    /// <summary>
    /// First tells whichever room the user is in to switch to the game. If the in-game workflow is
    /// already inside the same game id, only the account is refreshed. For example, details for
    /// running game 42 arriving again just call UpdateFromGameDetails. Otherwise the user enters
    /// the game and then exits the lobby.
    /// </summary>
    public void SwitchToInGame(IGameDetails gameDetails)
    {

        if(IsInPublicRoom)
        {
            OnlinePublicGameWorkflow.SwitchToInGame();
        }
        else if(IsInPrivateRoom)
        {
            OnlineInvitationWorkflow.SwitchToInGame();
        }

        if (IsInOnlineGame && OnlineInGameWorkflow.GameDetails.game_id == gameDetails.game_id)
        {
            OnlineAccount.UpdateFromGameDetails(gameDetails);
            return;
        }

        OnlineInGameWorkflow.Enter(gameDetails);
		OnlineAccount.UpdateFromGameDetails(gameDetails);
		OnlineLobbyWorkflow.ExitLobby();
	}

    #endregion

    
    /// <summary>
    /// Also runs as the callback of ConnectionManager.Reconnect. Inside an online game it resumes
    /// play, unless the end-game sequence has started, in which case it returns to the main menu.
    /// </summary>
    private void OnReconnectedToServer()
    {
        bool inOnlineGame = IsInOnlineGame && MonoSingleton<GameManager>.IsInstantiated &&
            MonoSingleton<GameManager>.Instance.GameInfo != null &&
            MonoSingleton<GameManager>.Instance.GameInfo.IsOnline;
        if (inOnlineGame)
        {
            if(!MonoSingleton<GameManager>.Instance.Game.EndGameSequenceStarted)
                MonoSingleton<GameManager>.Instance.ResumeOnlineGame(OnlineInGameWorkflow.GameDetails.game_id,false);
            else
                MonoSingleton<GameManager>.Instance.QuitGame(EScreen.MainMenuScreen);
        }
        else
        {
            // Outside the in-game workflow, an online game object that still exists means the user
            // was in a room, so the room is left.
            if (MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.Game != null && MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
                LeaveRoomOrGame();
        }
    }

    /// <summary>
    /// Reacts only when the in-game workflow is inside and the game manager reports an online game.
    /// </summary>
    private void OnConnectionLost()
    {
        bool inOnlineGame = IsInOnlineGame && MonoSingleton<GameManager>.IsInstantiated &&
            MonoSingleton<GameManager>.Instance.GameInfo != null &&
            MonoSingleton<GameManager>.Instance.GameInfo.IsOnline;

        if(inOnlineGame)
        {
            TryReconnectOnlineGame();
        }
    }

    /// <summary>
    /// Re-checks the state because the pause coroutine calls it frames later, and does nothing
    /// while the application is paused.
    /// </summary>
    private void TryReconnectOnlineGame()
    {
        bool inOnlineGame = IsInOnlineGame && MonoSingleton<GameManager>.IsInstantiated &&
            MonoSingleton<GameManager>.Instance.GameInfo != null &&
            MonoSingleton<GameManager>.Instance.GameInfo.IsOnline;

        if(!inOnlineGame || _isApplicationPaused)
        {
            return;
        }

        // Without a recorded start-game event there is nothing to rejoin, so the game is quit to
        // the main menu instead of reconnecting.
        bool gameAlreadyStarted = MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState!=null && MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.GetStartGameEvent() != null;

        if (!gameAlreadyStarted)
        {
            MonoSingleton<GameManager>.Instance.QuitGame(EScreen.MainMenuScreen);
            return;
        }

        // When an action is waiting for server confirmation, it goes through the game manager's
        // match-error handling instead of reconnecting.
        if (!OnlineInGameWorkflow.IsWaitingActionConfirmation)
        {
            ConnectionManager.Reconnect(OnReconnectedToServer);
        }
        else
        {
            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
        }
    }

    /// <summary>
    /// Resumes only if the connection manager still reports being logged in. Unlike the other
    /// handlers, this one checks Game rather than GameInfo for null.
    /// </summary>
    private void OnConnectivityRestored()
    {
        bool inOnlineGame = IsInOnlineGame && MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.Game != null && MonoSingleton<GameManager>.Instance.GameInfo.IsOnline;
        if (inOnlineGame && ConnectionManager.IsLoggedIn)
        {
            MonoSingleton<GameManager>.Instance.ResumeOnlineGame(OnlineInGameWorkflow.GameDetails.game_id,false);
        }
    }


    /// <summary>
    /// Set by OnApplicationPause and checked by TryReconnectOnlineGame to skip reconnecting while
    /// paused.
    /// </summary>
    private bool _isApplicationPaused;
    IEnumerator OnApplicationPause(bool isPaused)
    {

        if(!isPaused)
        {
            // On resume, waits up to 100 frames while either event queue still has pending events.
            // If the queues never empty, it goes on after frame 100 anyway.
            int failsafe = 100;
            while( (NordadexNet.Foundation.CoreApplication.Instance.EventManager.HasQueuedEvents || MonoSingleton<GenericEventManager>.Instance.HasPendingAsyncEvents) && failsafe>0)
            {
                yield return null;
                failsafe--;
            }
        }

        // On pause this is set at once. On resume it is cleared only after the queue wait, so
        // reconnect attempts made by those queued events are still skipped.
        _isApplicationPaused = isPaused;
        if (ApplicationManager.useDebugLog) Debug.Log("ONLINE JORDAN_APP_PAUSE AsmodeeManager::OnApplicationPause - isPaused:" + isPaused);

        // Evaluated after the wait, so it reflects any state changes made by the queued events.
        bool isInOnlineGame = MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.GameInfo != null && MonoSingleton<GameManager>.Instance.GameInfo.IsOnline && IsInOnlineGame;
        bool hasReceivedStartGameEvent = isInOnlineGame && (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState!=null && MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.GetStartGameEvent() != null);

        // Pausing stops the connectivity manager and cancels pending invite popups; resuming
        // restarts the connectivity manager.
        if (isPaused)
        {
            MonoSingleton<ConnectivityManager>.Instance.Stop();
            MonoSingleton<GameManager>.Instance.CancelAllPendingInvitePopup();
        }
        else
        {
            MonoSingleton<ConnectivityManager>.Instance.Resume();
            
        }

        if (isPaused)
        {
            // Compares enum order, so it disconnects only at READY or any later connection state.
            if (ConnectionManager._ServerConnection.ConnectionState >= ConnectionState.READY)
            {
                ConnectionManager._ServerConnection.Disconnect(true);
            }
        }
        else if(isInOnlineGame)
        {
            if (ApplicationManager.useDebugLog) Debug.Log("ONLINE JORDAN_APP_PAUSE AsmodeeManager::OnApplicationPause reconnect");

            // Waits 50 more frames before trying to reconnect; TryReconnectOnlineGame checks the
            // state again when it runs.
            for (int i = 0; i < 50; ++i)
            {
                yield return null;
            }
            TryReconnectOnlineGame();
        }
    }
    
    /// <summary>
    /// Revokes both the stored token and the password before disconnecting, so the session is not
    /// restored with the old credentials. The popup's OK handler then decides where the user goes.
    /// </summary>
    private void OnDuplicateSession(ErrorRequest aError)
    {
        if(ApplicationManager.useDebugLog) Debug.Log("AsmodeeManager2::OnDuplicateSession");
		ConnectionManager.RevokePrivateCredentials(global::ConnectionManager.CREDENTIAL_TO_REVOKE.TOKEN_AND_PASSWORD);
        ConnectionManager._ServerConnection.Disconnect(true);

        GenericPopup.Show(ELocalizationSections.Error_msg.CARC_ERROR_MAIN_MENU_POPUP_DUPLICATE_SESSION.ToString(),
			ELocalizationSection.Error_msg,
			GenericPopup.EPopupButtons.Ok,
			delegate(GenericPopup.EPopupResult result)
			{				
                // With a running game, the game is saved locally, the tutorial is quit if active,
                // and the user returns to the main menu. Otherwise every screen except loading is
                // removed and the main menu and login popup are attached.
                if(MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.Game != null)
				{
					MonoSingleton<GameManager>.Instance.SaveLocalGame(true);
					if(MonoSingleton<GameManager>.Instance.GameInfo.IsTutorial())
					{
						TutorialManager.Instance.Quit();
					}
					MonoSingleton<GameManager>.Instance.QuitGame(EScreen.MainMenuScreen);
				}
				else
				{
					List<EScreen> excludedScreens = new List<EScreen>
                    {
                        EScreen.LoadingScreen
                    };
                    MonoSingleton<ScreenManager>.Instance.RemoveAllScreen(excludedScreens);
					MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.MainMenuScreen);
					MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoginPopup);
				}
				return;
			}
			);
    }


    /// <summary>
    /// Every error is logged. Each listed code is dispatched as its own global event carrying the
    /// request, and codes not listed here are only logged.
    /// </summary>
    private void OnServerError(ErrorRequest aRequest)
    {
        Debug.LogError("Network error No: " + aRequest.code + " message:  " + aRequest.msg);

        switch (aRequest.code)
        {
            case ErrorCode.BAD_REQUEST:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnBadRequest, aRequest);
                break;
            case ErrorCode.CURRENT_PLAYER_IS_BOT:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnCurrentPlayerIsBot, aRequest);
                break;
            // Loops back to OnDuplicateSession through the listener registered in Init.
            case ErrorCode.DUPLICATE_SESSION:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnDuplicateSession, aRequest);
                break;
            case ErrorCode.INVITATION_DENIED:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnInvitationDenied, aRequest);
                break;
            case ErrorCode.MAINTENANCE_MODE:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnMaintenanceMode, aRequest);
                break;
            case ErrorCode.NOT_YOUR_INVITATION:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnNotYourInvitation, aRequest);
                break;
            case ErrorCode.NOT_YOUR_TURN:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnNotYourTurn, aRequest);
                break;
            case ErrorCode.PLAYER_ALREADY_IN_LOBBY:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnPlayerAlreadyInLobby, aRequest);
                break;
            case ErrorCode.PLAYER_NOT_IN_LOBBY:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnPlayerNotInLobby, aRequest);
                break;
            case ErrorCode.TOO_MANY_OFFERS:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnTooManyOffers, aRequest);
                break;
            case ErrorCode.UNKNOW_DEVICE_TOKEN:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnUnknowDeviceToken, aRequest);
                break;
            case ErrorCode.UNKNOW_GAME:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnUnknowGame, aRequest);
                break;
            case ErrorCode.UNKNOW_PLAYER:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnUnknowPlayer, aRequest);
                break;
            case ErrorCode.WRONG_STATE:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnWrongState, aRequest);
                break;
            case ErrorCode.YOU_FORFEITED:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnYouForfeited, aRequest);
                break;
            case ErrorCode.YOU_LEFT:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnYouLeft, aRequest);
                break;
            case ErrorCode.YOU_RAN_OUT_OF_TIME:
                GenericEventManager.Instance.DispatchAsync(EGlobalEvent.OnYouRanOutOfTime, aRequest);
                break;
        }
    }

#region Cheats

    /// <summary>
    /// Debug cheats act on the server connection directly, without the pause and reconnect checks
    /// above.
    /// </summary>
    [Cheat("Asmodee Manager", "Disconnect")]
    public static void AsmodeeManager_DisconnectCheat()
    {
        AsmodeeManager2.Instance.ConnectionManager._ServerConnection.Disconnect(true);
    }

    [Cheat("Asmodee Manager", "Connect")]
    public static void AsmodeeManager_ConnectCheat()
    {
        AsmodeeManager2.Instance.ConnectionManager._ServerConnection.Connect();
    }

    [Cheat("Asmodee Manager", "Forfeit All")]
    public static void AsmodeeManager_ForfeitAllCheat()
    {
        // Forfeits every game in the unfiltered list, one call per game id.
        foreach(com.zenmerix.async.StatusReport report in AsmodeeManager2.Instance.OnlineGameList.UnfilteredGameList)
        {
            AsmodeeManager2.Instance.OnlineGameList.Forfeit(report.game_id);
        }
    }
    #endregion
}
