using com.zenmerix;
using com.zenmerix.async;

/// <summary>
/// The waiting room of a public game: created when the player creates or joins one. The players
/// already in it and those who join later are announced, so the game knows them all when it starts.
/// </summary>
public class OnlinePublicGameRoom : OnlineBaseGameRoom, System.IDisposable
{
    public OnlinePublicGameRoom(IGameDetails gameDetails, bool isOwned) : base(gameDetails, isOwned)
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyNewPlayerEvent += OnNewPlayer;
        foreach (Player lPlayer in gameDetails.players)
        {
            DispatchPlayerJoined(lPlayer);
        }
    }

    public void Dispose()
    {
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyNewPlayerEvent -= OnNewPlayer;
        }
    }

    private void OnNewPlayer(LobbyNewPlayerRequest request)
    {
        if (GameDetails.game_id != request.game.game_id)
            return;

        Update(request.game);
        DispatchPlayerJoined(request.game.GetPlayerByWWWId(request.joining_player));
    }

    /// <summary> The local player too: its own join is what opens the room's screen. </summary>
    private static void DispatchPlayerJoined(Player aPlayer)
    {
        if (aPlayer == null)
            return;

        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerJoinedLobby, aPlayer);
    }
}
