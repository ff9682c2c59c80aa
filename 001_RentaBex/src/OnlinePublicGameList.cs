/*
 * Holds the latest public game list pushed through LobbyGameListEvent and replaces it whole on
 * each event. Each change is announced both as a global event and through OnGameListUpdated, which
 * is queued on EventManager. Dispose detaches the handler.
 */
using System;
using System.Collections.Generic;
using RentaBex.Common.Plugin.Manager.Event;
using com.zenmerix.@async;

public class OnlinePublicGameList : IDisposable
{
    public List<GameDetails> Games { get; private set; } = new List<GameDetails>();

    public Action OnGameListUpdated;

    public OnlinePublicGameList()
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyGameListEvent += OnLobbyGameListEvent;
    }

    public void Dispose()
    {
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyGameListEvent -= OnLobbyGameListEvent;
        }
    }

    private void OnLobbyGameListEvent(GameList gameList)
    {
        // A message with null games keeps the previous list and raises nothing.
        if (gameList.games == null)
            return;

        Games = gameList.games;

        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnReceiveLobbyGameList);

        // The callback is queued rather than invoked, so listeners run when EventManager processes
        // its queue.
        EventManager.Instance.QueueEvent(OnGameListUpdated);
    }
}
