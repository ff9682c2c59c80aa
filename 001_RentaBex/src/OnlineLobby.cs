/*
 * Keeps a lobby-level view of the server. On construction it builds a chat and a public game list,
 * subscribes to chat, player-list, player-info and join-denied events on the shared server
 * connection, then asks for the chat history. Chat traffic with a nonzero game_id is dropped, so
 * only lobby chat reaches the chat object, and the messages that object reports are re-dispatched
 * as global events. Each player-list event reconciles Players with the server's list: absent
 * entries are removed, known ones are updated, and new ones are added with their full info
 * requested. Dispose must be called to unsubscribe, and it leaves Chat and GameList null.
 */
using System;
using System.Collections.Generic;
using RentaBex.Common.Plugin.Manager.Event;
using com.zenmerix;
using com.zenmerix.@async;

/// <summary>
/// Lobby-scoped view of the server: chat, public game list and the players currently present, all
/// fed by server connection events subscribed until Dispose.
/// </summary>
public class OnlineLobby : IDisposable
{
    /// <summary>
    /// Holds one entry per lobby player, matched by WWWPlayerID. It is filled only by
    /// OnReceiveLobbyPlayerList, and entries get full data only when the matching info reply
    /// arrives.
    /// </summary>
    public List<AsmodeePlayer> Players { get; private set; } = new List<AsmodeePlayer>();

    /// <summary>
    /// Raised for each player newly added by a player-list update, after it is in Players and its
    /// info has been requested.
    /// </summary>
    public Action<AsmodeePlayer> OnPlayerEnterLobby;
    /// <summary>
    /// Raised for each player missing from a new player list, while it is still in Players.
    /// </summary>
    public Action<AsmodeePlayer> OnPlayerExitLobby;

    // ---------------------------------------------------------------------------
    // INIT
    // ---------------------------------------------------------------------------

    public OnlineLobby()
    {
        Chat     = new OnlineChat();

        // Messages the chat object reports come back through this handler and are forwarded as
        // lobby chat global events.
        Chat.OnMessageReceived += DispatchReceivedMessage;

        GameList = new OnlinePublicGameList();

        Players.Clear();

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClientChatHistoryEvent += OnReceiveChatHistory;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClientChatEvent         += OnReceiveChatMessage;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyPlayerListEvent    += OnReceiveLobbyPlayerList;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyPlayerInfoEvent    += OnReceivePlayerInfo;

        // The history handler is attached above, before the history request is sent, so the reply
        // can reach OnReceiveChatHistory.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GetChatHistoryRequest();

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyJoinDeniedEvent += OnJoinDenied;
    }

    public OnlineChat           Chat     { get; private set; }
    public OnlinePublicGameList GameList { get; private set; }

    // ---------------------------------------------------------------------------
    // DESTROY
    // ---------------------------------------------------------------------------

    public void Dispose()
    {
        Chat.OnMessageReceived -= DispatchReceivedMessage;
        Chat.Dispose();
        GameList.Dispose();

        // Chat and GameList are null from here on, so the lobby must not be used once disposed.
        Chat     = null;
        GameList = null;

        Players.Clear();

        // Unsubscribing is skipped when the manager, its connection manager or the server
        // connection is gone; the chat and game list are still disposed above.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClientChatHistoryEvent -= OnReceiveChatHistory;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClientChatEvent         -= OnReceiveChatMessage;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyPlayerListEvent    -= OnReceiveLobbyPlayerList;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyPlayerInfoEvent    -= OnReceivePlayerInfo;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyJoinDeniedEvent    -= OnJoinDenied;
        }
    }

    // ---------------------------------------------------------------------------
    // CHAT
    // ---------------------------------------------------------------------------

    public void SendChatMessage(string aMessage)
    {
        // Nothing is added to Chat here; Chat only changes through received server events.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.MultiCastChatRequest(aMessage);
    }

    private void OnReceiveChatMessage(ClientChatRequest chatMessage)
    {
        // A game_id of 0 marks lobby chat; messages for a specific game arrive on the same event
        // and are ignored by the lobby.
        if (chatMessage.game_id != 0)
            return;

        Chat.ReceiveMessage(chatMessage);
    }

    private void OnReceiveChatHistory(ClientChatHistoryRequest chatHistory)
    {
        if (chatHistory.game_id != 0)
            return;

        Chat.ReceiveHistory(chatHistory, false);
    }
    private void DispatchReceivedMessage(OnlineChat.OnGameChatMessageData messageData)
    {
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnLobbyChatMessage, messageData);
    }

    // ---------------------------------------------------------------------------
    // PLAYER LIST
    // ---------------------------------------------------------------------------

    private void OnReceiveLobbyPlayerList(List<SmallPlayer> receivedPlayers)
    {
        // REMOVE ABSENT PLAYERS
        List<AsmodeePlayer> playerToBeRemoved = Players.FindAll((AsmodeePlayer x) => !receivedPlayers.Exists((SmallPlayer y) => y.w_w_w_id == x.WWWPlayerID));

        // Exit callbacks fire before removal. Example: Players {1,2,3} and received {2,4} give
        // exits for 1 and 3, then 2 is updated and 4 is created.
        playerToBeRemoved.ForEach((AsmodeePlayer p) => OnPlayerExitLobby.SafeInvoke(p));

        Players.RemoveRange(playerToBeRemoved);

        // ADD OR UPDATE RECEIVED PLAYERS
        foreach (SmallPlayer player in receivedPlayers)
        {
            // An existing player only gets its small data refreshed, with no new info request.
            AsmodeePlayer currentPlayer = Players.Find((AsmodeePlayer x) => x.WWWPlayerID == player.w_w_w_id);

            if (currentPlayer != null)
            {
                currentPlayer.SetSmallDOWPlayer(player);
            }
            else
            {
                // An unknown id becomes a new human CarcPlayer with a HumanAgent; its fuller data
                // comes only from the info request below.
                AsmodeePlayer newPlayer = new CarcPlayer(ECreatePlayerType.Human, -1, player.w_w_w_id, string.Empty)
                {
                    Agent = new HumanAgent()
                };

                Players.Add(newPlayer);

                // Info is requested once per newly added player, and OnReceivePlayerInfo handles
                // the reply.
                RequestPlayerInfo(player.w_w_w_id);

                OnPlayerEnterLobby.SafeInvoke(newPlayer);
            }
        }

        // One update event is sent per received list, after all removals and additions.
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnUpdateMainLobbyPlayerList);
    }

    private void RequestPlayerInfo(int aWWWId)
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AskPlayerInfoRequest(aWWWId);
    }

    private void OnReceivePlayerInfo(LobbyPlayerInfoRequest request)
    {
        if (request.player == null)
            return;

        // Info for a player no longer in Players is dropped, but the update event below still
        // fires.
        AsmodeePlayer myPlayer = Players.Find((AsmodeePlayer x) => x.WWWPlayerID == request.player.w_w_w_id);
        if (myPlayer != null)
        {
            myPlayer.SetDOWPlayer(request.player);
        }

        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnUpdateMainLobbyPlayerList);
    }

    // MATCH MAKING

    private void OnJoinDenied(LobbyJoinDeniedRequest request)
    {
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerJoinLobbyDenied);
    }

    public ECannotJoinReason CanJoin(IGameDetails gameDetails)
    {
        // Checks run in a fixed order and the first failure is returned. Example: a full game
        // whose rank requirement the player misses returns NotEnoughRank, not GameFull.
        if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount == null)
        {
            return ECannotJoinReason.NotConnected;
        }

        if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.karma < gameDetails.configuration.min_karma)
        {
            return ECannotJoinReason.NotEnoughKarma;
        }

        if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.rank_score < gameDetails.configuration.min_rankscore)
        {
            return ECannotJoinReason.NotEnoughRank;
        }

        if (gameDetails.GetGameAvailabeSlot() == 0)
        {
            return ECannotJoinReason.GameFull;
        }

        // A ranked game (min_rankscore above 0) also needs at least 20 games played. Example:
        // nb_games 19 with min_rankscore 1 and enough rank returns NotEnoughGamePlayed.
        if (gameDetails.configuration.min_rankscore > 0)
        {
            if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.nb_games < 20)
            {
                return ECannotJoinReason.NotEnoughGamePlayed;
            }
        }

        return ECannotJoinReason.None;
    }
}
