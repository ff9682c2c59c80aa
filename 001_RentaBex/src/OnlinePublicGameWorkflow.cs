/*
 * Tracks whether the local player sits in a public lobby room, by listening to server connection
 * events from the constructor and removing those handlers in the finalizer. Create and Join only
 * send requests. The room is set later, when the server answers through OnPublicGameRoomCreated
 * for a room this player created or OnPlayerJoinPublicGameRoom for one it joined. Leaving,
 * switching to the game, a disconnect or a cancelled-lobby error clear GameRoom, and its setter
 * disposes the previous room. Outcomes reach the UI as global events dispatched asynchronously.
 */
using com.zenmerix.async;
using UnityEngine;

public class OnlinePublicGameWorkflow
{
    /// <summary>
    /// Subscribes seven handlers, and most of them check GameRoom to decide whether this player is
    /// currently in a lobby room.
    /// </summary>
    public OnlinePublicGameWorkflow()
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyGameCreatedEvent += OnPublicGameRoomCreated;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyNewPlayerEvent += OnPlayerJoinPublicGameRoom;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameCreatedEvent += OnGameStarted;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyPlayerLeftGameEvent += OnPlayerLeavePublicGameRoom;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyJoinDeniedEvent += OnPlayerJoinGameRoomDenied;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ErrorEvent += OnError;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent += OnDisconnected;
    }

    ~OnlinePublicGameWorkflow()
    {
        // Each link is checked because the manager or its connection may already be gone when the
        // finalizer runs; if any is missing, no handler is removed.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated &&
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null &&
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyGameCreatedEvent -= OnPublicGameRoomCreated;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyNewPlayerEvent -= OnPlayerJoinPublicGameRoom;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameCreatedEvent -= OnGameStarted;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyPlayerLeftGameEvent -= OnPlayerLeavePublicGameRoom;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyJoinDeniedEvent -= OnPlayerJoinGameRoomDenied;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ErrorEvent -= OnError;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent -= OnDisconnected;
        }
    }
    
    /// <summary>
    /// Null while the player is in no lobby room; every write in this class goes through GameRoom
    /// so the old room is disposed first.
    /// </summary>
    private OnlinePublicGameRoom m_GameRoom;
    /// <summary>The room left or replaced is disposed, so it stops handling server events.</summary>
    public OnlinePublicGameRoom GameRoom { get { return m_GameRoom; } private set { m_GameRoom?.Dispose(); m_GameRoom = value; } }

    /// <summary>
    /// Does nothing without an online account; otherwise it sends a public, non-lurkable
    /// configuration, and the room itself only appears later in OnPublicGameRoomCreated.
    /// </summary>
    public void Create(int aPlayerCount, GameConfiguration.GameMode aGameMode, int aMinKarma, int aMinRank,
        int aGameClock, GameInfo gameInfo)
    {
        if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount == null)
        {
            return;
        }
        
        GameConfiguration gameConfiguration = new GameConfiguration();

        gameConfiguration.name = string.Format(
            LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_LOBBY_BROWSER_GAME_NAME")
            , MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.name);
        // Min and max are equal, so the room fills at exactly aPlayerCount players; for example, 3
        // gives a room that needs three players.
        gameConfiguration.min_players = aPlayerCount;
        gameConfiguration.max_players = aPlayerCount;
        gameConfiguration.first_player = 1;
        gameConfiguration.min_karma = aMinKarma;
        gameConfiguration.min_rankscore = aMinRank;
        gameConfiguration.@private = false;
        gameConfiguration.rated = gameInfo.IsRanked;
        gameConfiguration.timeout = aGameClock;
        gameConfiguration.lurkable = false;
        gameConfiguration.game_mode = aGameMode;

        // The game-specific data travels inside the configuration as bytes, serialized only after
        // PrivateGameCreator has been set.
        CarcGameConfigurationData carcGameConfigurationData = gameInfo.GetGameData() as CarcGameConfigurationData;
        carcGameConfigurationData.PrivateGameCreator = -1;
        
        gameConfiguration.data = ByteConverter.ObjectToByteArray(carcGameConfigurationData);
        string password = string.Empty;

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.CreateOnlineGame(gameConfiguration, password);
    }

    /// <summary>
    /// Sends the request only when logged in; GameRoom is set later by OnPlayerJoinPublicGameRoom,
    /// or a denial arrives through OnPlayerJoinGameRoomDenied.
    /// </summary>
    public void Join(long aGameId)
    {
        if (!MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.IsLoggedIn)
        {
            return;
        }

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyJoinGameRequest(aGameId, string.Empty, null);
    }

    public void LeaveRoom()
    {
        if (GameRoom == null)
        {
            return;
        }
        // The room id is read before GameRoom is cleared, because clearing sets it to null.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyLeaveGameRequest(GameRoom.GameDetails.game_id);
        GameRoom = null;
    }

    /// <summary>
    /// Drops the lobby room without sending a leave request, unlike LeaveRoom.
    /// </summary>
    public void SwitchToInGame()
    {
        GameRoom = null;
    }

    private void OnPublicGameRoomCreated(com.zenmerix.async.LobbyGameCreatedRequest aRequest)
    {
        // The second argument is true here and false in OnPlayerJoinPublicGameRoom, which
        // separates rooms this player created from rooms it joined; the account is updated before
        // the UI hears that the lobby exists.
        GameRoom = new OnlinePublicGameRoom(aRequest.game, true);
        MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.UpdateFromGameDetails(GameRoom.GameDetails);
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnLobbyCreated);
    }

    // In case of "2 games quick join pb", the winner's game will send a OnGameStarted...
    // In the other one, nothing will (since game is no longer available) we can client's game is also started on server) ; we only have '_lobbyPlayerLeftGame' received by server for us
    private void OnGameStarted(com.zenmerix.async.GameCreatedRequest request)
    {
        // Games with an invited_by above zero are ignored here, as are starts when no lobby room
        // is held.
        if (request.invited_by > 0)
        {
            return; 
        }
        
        if (GameRoom == null)
        {
            return;
        }
        // Only signals that the lobby is full; GameRoom stays set until SwitchToInGame or another
        // clearing path runs.
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnMatchMakingLobbyFull);
    }
    

    private void OnPlayerJoinPublicGameRoom(com.zenmerix.async.LobbyNewPlayerRequest request)
    {
        // Could maybe happen if multiple players queued us at the same time
        if (request.joining_player != MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id)
        {
            return;
        }

        // Replaces any room already held, which disposes it.
        GameRoom = new OnlinePublicGameRoom(request.game, false);
        MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.UpdateFromGameDetails(request.game);
    }

    private void OnPlayerLeavePublicGameRoom(com.zenmerix.async.LobbyPlayerLeftGameRequest request)
    {
        // Only the local player's own departure matters; other players leaving are ignored here.
        bool isMe = request.leaving_player.w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id;
        if (!isMe)
        {
            return;
        }
        
        // Dispatched before clearing, with the leaving player's id as the argument.
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerLeftLobby, request.leaving_player.w_w_w_id);
        GameRoom = null;
    }

    private void OnPlayerJoinGameRoomDenied(com.zenmerix.async.LobbyJoinDeniedRequest request)
    {
        // Forwards the server's cause unchanged and leaves GameRoom as it is.
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerJoinLobbyDenied, request.cause);
    }

    private void OnError(com.zenmerix.async.ErrorRequest request)
    {
        // Only two codes are handled; any other error code is ignored.
        switch (request.code)
        {
            case ErrorCode.COULD_NOT_CREATE_GAME:
                // A failed create reaches the UI as a join denial, with the same cause used for an
                // invalid lobby that is not ours.
                MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerJoinLobbyDenied, LobbyJoinDeniedRequest.JoinError.OtherPlayerCreatingMatchMakingGame);
                break;
            case ErrorCode.INVALID_LOBBY_GAME:
                // We were in lobby, but service got restarted, our game has been cancelled
                if (GameRoom != null && GameRoom.GameDetails.game_id == request.game_id)
                {
                    MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerLeftLobby, MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id);
                    GameRoom = null;
                }
                else
                {
                    MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerJoinLobbyDenied, LobbyJoinDeniedRequest.JoinError.OtherPlayerCreatingMatchMakingGame);
                }
                break;
        }
    }

    /// <summary>
    /// Any disconnect clears and disposes the held room without sending a leave request.
    /// </summary>
    private void OnDisconnected()
    {
        if (GameRoom == null) {
            return;
        }
        GameRoom = null;
        // No event, nothing to inform UI, since we manually chose to log out
    }
}
