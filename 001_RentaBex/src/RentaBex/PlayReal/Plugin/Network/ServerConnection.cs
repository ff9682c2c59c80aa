/*
 * Keeps one TCP link to the game server and turns its traffic into events. Each Connect attempt
 * and each Close moves the link counter m_Link on; work finishing on other threads (the connect
 * task, the read thread) is queued on m_Received together with the link it belonged to, and
 * Update, called on the main thread, runs it only while that link is still current. Outgoing
 * requests are ClientRequest messages framed by Packet under a lock; incoming ones are read by
 * Packet on a background thread and raised by Dispatch. Received messages, connect results and
 * read failures reach callers only through Update.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using com.zenmerix.async;
using com.zenmerix.game.push;
using RentaBex.Common.Plugin.Domain.Data;
using RentaBex.Common.Plugin.Utils;
using RentaBex.PlayReal.Allalor.Domain.Message;
using RentaBex.PlayReal.Plugin.Domain.GameState;

namespace RentaBex.PlayReal.Plugin.Network
{
    /// <summary>
    /// The client's one lasting link to the game server: requests go out as protobuf messages,
    /// and what the server sends back is raised as events on the main thread, from Update.
    /// </summary>
    public class ServerConnection
    {
        /// <summary>How long after a request frames keep to real time, so its answer comes within them.</summary>
        private const int ANSWER_WINDOW_MS = 300;

        /// <summary>
        /// Supplies the host name, the port and the connect timeout in seconds.
        /// </summary>
        private readonly NetworkParameters m_NetworkParameters;
        /// <summary>
        /// Filled from the connect task and the read thread, drained on the main thread by Update
        /// or discarded by CleanUp.
        /// </summary>
        private readonly ConcurrentQueue<Action> m_Received = new ConcurrentQueue<Action>();
        /// <summary>
        /// Keeps each frame's bytes together on the stream if Send is reached from more than one
        /// thread.
        /// </summary>
        private readonly object m_SendLock = new object();
        /// <summary>
        /// The open client, or null while there is no link; Send refuses to write without it.
        /// </summary>
        private TcpClient m_Client;
        /// <summary>
        /// Link generation: every Connect attempt and every Close adds one. Queued work compares
        /// the value it captured, so a connect begun as link 3 that finishes after a Close made it
        /// 4 is disposed of without callbacks.
        /// </summary>
        private int m_Link;
        /// <summary>
        /// Stamped by SchedulePing and read when the PingRequest answer is dispatched.
        /// </summary>
        private DateTime m_PingSentAt;

        public ServerConnection(NetworkParameters networkParameters)
        {
            m_NetworkParameters = networkParameters;
            ConnectionState = ConnectionState.Disconnected;
            GameDataModel = new GameDataModel();
        }

        /// <summary>
        /// Changed only inside this class: by Connect, OnConnectDone, Close and, on
        /// AsyncConnectedRequest, Dispatch.
        /// </summary>
        public ConnectionState ConnectionState { get; private set; }

        /// <summary>Duration of the last ping round trip, in seconds.</summary>
        public float CurrentPingDuration { get; private set; }

        /// <summary>The protobuf model that game data sent through the server is written and read with.</summary>
        public GameDataModel GameDataModel { get; private set; }

        /// <summary>
        /// When set, the type or request kind of every sent and dispatched message is logged.
        /// </summary>
        public bool LogPacketEnabled { get; set; }

        #region Events
        /// <summary>
        /// Raised after each of the other disconnect events, and on its own by Disconnect.
        /// </summary>
        public event Action DisconnectedAnyEvent;
        /// <summary>
        /// Raised when the read thread of the current link fails, not when Close ends the link.
        /// </summary>
        public event Action DisconnectedForcefullyEvent;
        public event Action DisconnectedOnErrorEvent;
        /// <summary>
        /// Raised only through Reconnect, on success or when already connected;
        /// CantReconnectToServerEvent is its failure counterpart.
        /// </summary>
        public event Action ConnectedToServerEvent;
        public event Action CantReconnectToServerEvent;
        /// <summary>
        /// Raised only when the ping frame was written.
        /// </summary>
        public event Action SendPingEvent;
        /// <summary>
        /// ConnectionState is already Authenticated when this is raised.
        /// </summary>
        public event Action<AsyncConnectedRequest> AsyncConnectedEvent;
        public event Action<AsyncConnectionErrorRequest> AsyncAuthenticationErrorEvent;
        public event Action<AsyncDeviceUnlinkedRequest> AsyncDeviceUnlinkedEvent;
        /// <summary>
        /// CurrentPingDuration is updated before this is raised.
        /// </summary>
        public event Action<PingRequest> ReceivePingEvent;
        public event Action<ErrorRequest> ErrorEvent;
        public event Action<ClientDataRequest> ClientDataEvent;
        public event Action<LobbyEnteredRequest> LobbyEnteredEvent;
        public event Action<LobbyExitedRequest> LobbyExitedEvent;
        public event Action<ClientChatHistoryRequest> ClientChatHistoryEvent;
        public event Action<ClientChatRequest> ClientChatEvent;
        public event Action<ClientChatBlockedRequest> ClientChatBlockedEvent;
        /// <summary>
        /// The lobby player list arrives as a bare List&lt;SmallPlayer&gt;, one of the framed
        /// types.
        /// </summary>
        public event Action<List<SmallPlayer>> LobbyPlayerListEvent;
        public event Action<LobbyPlayerInfoRequest> LobbyPlayerInfoEvent;
        public event Action<PlayerInfoRequest> PlayerInfoEvent;
        public event Action<LobbyJoinDeniedRequest> LobbyJoinDeniedEvent;
        public event Action<GameList> LobbyGameListEvent;
        public event Action<LobbyGameCreatedRequest> LobbyGameCreatedEvent;
        public event Action<LobbyNewPlayerRequest> LobbyNewPlayerEvent;
        public event Action<LobbyPlayerLeftGameRequest> LobbyPlayerLeftGameEvent;
        public event Action<GameCreatedRequest> GameCreatedEvent;
        public event Action<InvitationAnsweredRequest> InvitationAnsweredEvent;
        public event Action<GameForfeitedRequest> GameForfeitedEvent;
        public event Action<StatusReport> GameStatusReportEvent;
        public event Action<List<StatusReport>> GameStatusReportAllEvent;
        public event Action<GameAbortedRequest> GameAbortedEvent;
        public event Action<ClocksStatusRequest> ClocksStatusEvent;
        public event Action<PlayerReplacedRequest> PlayerReplacedEvent;
        public event Action<PlayerTimeoutRequest> PlayerTimeoutEvent;
        public event Action<ActionRequiredRequest> ActionRequiredEvent;
        public event Action<ActionCommitedRequest> ActionCommitedEvent;
        public event Action<PlayerPresenceUpdateRequest> PlayerPresenceUpdatedEvent;
        public event Action<ServerStatisticsRequest> ServerStatisticsEvent;
        public event Action<AsyncBuddyAddedRequest> AsyncBuddyAddedEvent;
        public event Action<AsyncBuddyListContentRequest> AsyncBuddyListContentEvent;
        public event Action<AsyncIgnoreAddedRequest> AsyncIgnoreAddedEvent;
        public event Action<AsyncIgnoreListContentRequest> AsyncIgnoreListContentEvent;
        public event Action<AsyncIgnoreRemovedRequest> AsyncIgnoreRemovedEvent;
        public event Action<AsyncBuddyRemovedRequest> AsyncBuddyRemovedEvent;
        public event Action<AsyncBuddyPresencePartialUpdateRequest> AsyncBuddyPresencePartialUpdateEvent;
        #endregion

        /// <summary>
        /// Raises, on the calling (main) thread, the events of every message received since the
        /// last call.
        /// </summary>
        public void Update()
        {
            // TryDequeue keeps taking until the queue is momentarily empty, so actions the read
            // thread adds meanwhile run in this same call.
            Action received;
            while (m_Received.TryDequeue(out received))
            {
                // Handlers run here, on the caller's thread; one that throws stops the drain and
                // leaves the rest queued for the next call.
                received();
            }
        }

        /// <summary>
        /// Drops whatever was received and not yet raised, so nothing of the game being left
        /// arrives afterwards.
        /// </summary>
        public void CleanUp()
        {
            // Discards every queued action, including a pending connect result or read-failure
            // notice, not only game messages.
            Action dropped;
            while (m_Received.TryDequeue(out dropped))
            {
            }
        }

        #region Connection
        public void Connect()
        {
            // Same as Connect with no callbacks.
            Connect(null, null);
        }

        /// <summary>
        /// Opens the link; the outcome is reported from Update. A link already open or opening is
        /// kept and counts as a success.
        /// </summary>
        public void Connect(Action onConnected, Action onFailed)
        {
            // Only Connected, READY and Authenticated count as open. While Connecting (1 < 2), a
            // new attempt starts and moves m_Link on, so the earlier attempt's result is disposed
            // of unseen and its callbacks never run.
            if (ConnectionState >= ConnectionState.Connected)
            {
                // Runs at once on the caller's thread, not from Update.
                onConnected?.Invoke();
                return;
            }
            ConnectionState = ConnectionState.Connecting;
            // The attempt's generation, checked by OnConnectDone and handed to the read thread for
            // every message of this link.
            int vLink = ++m_Link;
            TcpClient vClient = new TcpClient();
            // Paired with the EndIO below, which is reached whether the connect succeeds, times
            // out or throws.
            UnityEngine.EngineLoop.BeginIO();
            Task.Run(() =>
            {
                bool vOpen;
                try
                {
                    // Wait returns false once ReachServerTimeout seconds pass; a refused or failed
                    // connect throws out of Wait and is caught below.
                    vOpen = vClient.ConnectAsync(m_NetworkParameters.GameServerHostName, m_NetworkParameters.GameServerPort)
                        .Wait(TimeSpan.FromSeconds(m_NetworkParameters.ReachServerTimeout));
                }
                catch (Exception)
                {
                    vOpen = false;
                }
                UnityEngine.EngineLoop.EndIO();
                // The result travels through the queue so OnConnectDone runs on the main thread,
                // from Update.
                m_Received.Enqueue(() => OnConnectDone(vClient, vLink, vOpen, onConnected, onFailed));
            });
        }

        private void OnConnectDone(TcpClient aClient, int aLink, bool aOpen, Action onConnected, Action onFailed)
        {
            // A Connect or Close happened since this attempt began: the socket is dropped and
            // neither callback runs.
            if (aLink != m_Link)
            {
                aClient.Dispose();
                return;
            }
            if (!aOpen)
            {
                aClient.Dispose();
                // Failure sends the state from Connecting back to Disconnected before onFailed
                // runs.
                ConnectionState = ConnectionState.Disconnected;
                onFailed?.Invoke();
                return;
            }
            m_Client = aClient;
            ConnectionState = ConnectionState.Connected;
            // One background read thread per opened link; as a background thread it does not keep
            // the process alive.
            new System.Threading.Thread(() => ReadLoop(aClient, aLink)) { IsBackground = true }.Start();
            onConnected?.Invoke();
        }

        /// <summary>
        /// Blocks on Packet.Read in a loop and leaves it only by an exception: the stream ending,
        /// the socket being disposed by Close, or a frame with an unknown type index.
        /// </summary>
        private void ReadLoop(TcpClient aClient, int aLink)
        {
            try
            {
                BinaryReader vReader = new BinaryReader(aClient.GetStream());
                while (true)
                {
                    object vMessage = Packet.Read(vReader);
                    m_Received.Enqueue(() =>
                    {
                        // Messages read before a Close but run after it are dropped here.
                        if (aLink == m_Link)
                        {
                            Dispatch(vMessage);
                        }
                    });
                }
            }
            catch (Exception)
            {
                m_Received.Enqueue(() =>
                {
                    // After a Close of our own the link has already moved on, so the read failure
                    // it causes raises no disconnect event; only an unexpected failure closes and
                    // reports.
                    if (aLink == m_Link)
                    {
                        Close();
                        DisconnectedForcefullyEvent?.Invoke();
                        DisconnectedAnyEvent?.Invoke();
                    }
                });
            }
        }

        public void Reconnect()
        {
            // When already connected, ConnectedToServerEvent fires at once.
            Connect(() => ConnectedToServerEvent?.Invoke(), () => CantReconnectToServerEvent?.Invoke());
        }

        /// <summary>Closes the link; the server forgets the session with it.</summary>
        public void Disconnect(bool revokeCredentials)
        {
            // Unlike the read-failure path, the events are raised immediately on the caller's
            // thread; messages still queued for this link are dropped when Update reaches them.
            Close();
            DisconnectedAnyEvent?.Invoke();
        }

        public void DisconnectOnError()
        {
            Close();
            DisconnectedOnErrorEvent?.Invoke();
            DisconnectedAnyEvent?.Invoke();
        }

        private void Close()
        {
            // Bumping the link first turns anything queued for the old link into a no-op; with no
            // client open, only the counter and the state change.
            m_Link++;
            if (m_Client != null)
            {
                m_Client.Dispose();
                m_Client = null;
            }
            ConnectionState = ConnectionState.Disconnected;
        }

        public void SchedulePing()
        {
            // Stamped even when the send below fails, in which case SendPingEvent is not raised.
            m_PingSentAt = DateTime.UtcNow;
            if (Send(new ClientRequest { kind = ClientRequest.Kind.Ping }))
            {
                SendPingEvent?.Invoke();
            }
        }

        public void AuthenticateUserByToken(string userName, string accessToken, Devices.Type deviceType, byte[] pushToken)
        {
            // Success comes back as AsyncConnectedRequest, which Dispatch turns into the
            // Authenticated state.
            Send(new ClientRequest { kind = ClientRequest.Kind.Authenticate, text = userName, token = accessToken });
        }

        public void AsyncUnlinkDeviceRequest(Devices.Type deviceType, byte[] pushToken)
        {
            // The device type travels as its integer value in id, the push token in data.
            Send(new ClientRequest { kind = ClientRequest.Kind.UnlinkDevice, id = (int)deviceType, data = pushToken });
        }

        /// <summary>
        /// Writes one message; a request made while there is no link is dropped, as it would be
        /// by a client with no connection.
        /// </summary>
        private bool Send(object aMessage)
        {
            // Read once so the same client is checked and written to.
            TcpClient vClient = m_Client;
            // Requires at least Connected; nothing is queued or retried.
            if (vClient == null || ConnectionState < ConnectionState.Connected)
            {
                return false;
            }
            if (LogPacketEnabled)
            {
                UnityEngine.Debug.Log("[ServerConnection] send " + (aMessage is ClientRequest ? ((ClientRequest)aMessage).kind.ToString() : aMessage.GetType().Name));
            }
            try
            {
                // Only the framing write is locked; logging and the answer window stay outside.
                lock (m_SendLock)
                {
                    Packet.Write(vClient.GetStream(), aMessage);
                }
                UnityEngine.EngineLoop.BeginIO();
                // Each successful send opens an answer window: BeginIO now, and EndIO on a timer
                // ANSWER_WINDOW_MS (300 ms) later.
                Task.Delay(ANSWER_WINDOW_MS).ContinueWith(t => UnityEngine.EngineLoop.EndIO());
                return true;
            }
            catch (Exception)
            {
                // A write failure only returns false; the link is left as it is.
                return false;
            }
        }

        /// <summary>
        /// For requests carrying just a kind, a game id and an id, both 0 when omitted.
        /// </summary>
        private void Send(ClientRequest.Kind aKind, long aGameId = 0, int aId = 0)
        {
            Send(new ClientRequest { kind = aKind, game_id = aGameId, id = aId });
        }

        private byte[] Serialize(object aValue)
        {
            MemoryStream vStream = new MemoryStream();
            // A null value gives an empty array, which GameDataModel.Deserialize on the reading
            // side turns into the value passed in or a new instance of the expected type.
            if (aValue != null)
            {
                GameDataModel.Serialize(vStream, aValue);
            }
            return vStream.ToArray();
        }

        /// <summary>Raises the event that matches a received message.</summary>
        private void Dispatch(object aMessage)
        {
            if (LogPacketEnabled)
            {
                UnityEngine.Debug.Log("[ServerConnection] received " + aMessage.GetType().Name);
            }
            // Matches on the message's runtime type; a type with no case here is dropped without
            // an event.
            switch (aMessage)
            {
                case PingRequest m:
                    // E.g. a ping stamped at t and answered at t + 0.085 s gives 0.085.
                    CurrentPingDuration = (float)(DateTime.UtcNow - m_PingSentAt).TotalSeconds;
                    ReceivePingEvent?.Invoke(m);
                    break;
                case AsyncConnectedRequest m:
                    // Set before the handlers run so they already see Authenticated.
                    ConnectionState = ConnectionState.Authenticated;
                    AsyncConnectedEvent?.Invoke(m);
                    break;
                case AsyncConnectionErrorRequest m: AsyncAuthenticationErrorEvent?.Invoke(m); break;
                case AsyncDeviceUnlinkedRequest m: AsyncDeviceUnlinkedEvent?.Invoke(m); break;
                case ErrorRequest m: ErrorEvent?.Invoke(m); break;
                case ClientDataRequest m: ClientDataEvent?.Invoke(m); break;
                case LobbyEnteredRequest m: LobbyEnteredEvent?.Invoke(m); break;
                case LobbyExitedRequest m: LobbyExitedEvent?.Invoke(m); break;
                case ClientChatHistoryRequest m: ClientChatHistoryEvent?.Invoke(m); break;
                case ClientChatRequest m: ClientChatEvent?.Invoke(m); break;
                case ClientChatBlockedRequest m: ClientChatBlockedEvent?.Invoke(m); break;
                case List<SmallPlayer> m: LobbyPlayerListEvent?.Invoke(m); break;
                case LobbyPlayerInfoRequest m: LobbyPlayerInfoEvent?.Invoke(m); break;
                case PlayerInfoRequest m: PlayerInfoEvent?.Invoke(m); break;
                case LobbyJoinDeniedRequest m: LobbyJoinDeniedEvent?.Invoke(m); break;
                case GameList m: LobbyGameListEvent?.Invoke(m); break;
                case LobbyGameCreatedRequest m: LobbyGameCreatedEvent?.Invoke(m); break;
                case LobbyNewPlayerRequest m: LobbyNewPlayerEvent?.Invoke(m); break;
                case LobbyPlayerLeftGameRequest m: LobbyPlayerLeftGameEvent?.Invoke(m); break;
                case GameCreatedRequest m: GameCreatedEvent?.Invoke(m); break;
                case InvitationAnsweredRequest m: InvitationAnsweredEvent?.Invoke(m); break;
                case GameForfeitedRequest m: GameForfeitedEvent?.Invoke(m); break;
                case StatusReport m: GameStatusReportEvent?.Invoke(m); break;
                // A list of reports is its own framed type, distinct from a single StatusReport.
                case List<StatusReport> m: GameStatusReportAllEvent?.Invoke(m); break;
                case GameAbortedRequest m: GameAbortedEvent?.Invoke(m); break;
                case ClocksStatusRequest m: ClocksStatusEvent?.Invoke(m); break;
                case PlayerReplacedRequest m: PlayerReplacedEvent?.Invoke(m); break;
                case PlayerTimeoutRequest m: PlayerTimeoutEvent?.Invoke(m); break;
                case ActionRequiredRequest m: ActionRequiredEvent?.Invoke(m); break;
                case ActionCommitedRequest m: ActionCommitedEvent?.Invoke(m); break;
                case PlayerPresenceUpdateRequest m: PlayerPresenceUpdatedEvent?.Invoke(m); break;
                case ServerStatisticsRequest m: ServerStatisticsEvent?.Invoke(m); break;
                case AsyncBuddyAddedRequest m: AsyncBuddyAddedEvent?.Invoke(m); break;
                case AsyncBuddyListContentRequest m: AsyncBuddyListContentEvent?.Invoke(m); break;
                case AsyncIgnoreAddedRequest m: AsyncIgnoreAddedEvent?.Invoke(m); break;
                case AsyncIgnoreListContentRequest m: AsyncIgnoreListContentEvent?.Invoke(m); break;
                case AsyncIgnoreRemovedRequest m: AsyncIgnoreRemovedEvent?.Invoke(m); break;
                case AsyncBuddyRemovedRequest m: AsyncBuddyRemovedEvent?.Invoke(m); break;
                case AsyncBuddyPresencePartialUpdateRequest m: AsyncBuddyPresencePartialUpdateEvent?.Invoke(m); break;
            }
        }

        #endregion

        #region Lobby and chat
        public void EnterLobbyRequest()
        {
            Send(ClientRequest.Kind.EnterLobby);
        }

        public void ExitLobbyRequest()
        {
            Send(ClientRequest.Kind.ExitLobby);
        }

        public void GetChatHistoryRequest()
        {
            // This form sends game id 0; the overload below sends the given game's id.
            Send(ClientRequest.Kind.ChatHistory);
        }

        public void GetChatHistoryRequest(long gameId)
        {
            Send(ClientRequest.Kind.ChatHistory, gameId);
        }

        public void MultiCastChatRequest(string text)
        {
            // Game id 0 is sent with the text.
            MultiCastChatRequest(text, 0);
        }

        public void MultiCastChatRequest(string text, long gameId)
        {
            Send(new ClientRequest { kind = ClientRequest.Kind.Chat, game_id = gameId, text = text });
        }

        /// <summary>Relays a game message to the given players (local ids) of a game.</summary>
        public void MultiCastDataRequest(long gameId, List<int> players, Message message)
        {
            // The message is written by GameDataModel (BinaryFormatter) into the data bytes, not
            // by protobuf like the request around it.
            Send(new ClientRequest { kind = ClientRequest.Kind.Data, game_id = gameId, ids = players, data = Serialize(message) });
        }

        public void AskPlayerInfoRequest(int wwwId)
        {
            // The www id travels in id, with game id 0; the same layout serves the buddy and
            // ignore requests below.
            Send(ClientRequest.Kind.PlayerInfo, 0, wwwId);
        }

        public void AskServerStatisticsRequest(bool subscribe)
        {
            // subscribe travels in flag.
            Send(new ClientRequest { kind = ClientRequest.Kind.Statistics, flag = subscribe });
        }

        #endregion

        #region Games
        public void CreateOnlineGame(GameConfiguration configuration, string password)
        {
            // The password travels in text.
            Send(new ClientRequest { kind = ClientRequest.Kind.CreateGame, configuration = configuration, text = password });
        }

        public void LobbyJoinGameRequest(long gameId, string password, byte[] data)
        {
            // data is passed through unchanged, not serialized here.
            Send(new ClientRequest { kind = ClientRequest.Kind.JoinGame, game_id = gameId, text = password, data = data });
        }

        public void LobbyLeaveGameRequest(long gameId)
        {
            Send(ClientRequest.Kind.LeaveGame, gameId);
        }

        public void CreateInvitationGame(GameConfiguration configuration, List<int> invitedWWWIds)
        {
            // Invited players are given by www id, unlike the local ids of MultiCastDataRequest.
            Send(new ClientRequest { kind = ClientRequest.Kind.CreateInvitation, configuration = configuration, ids = invitedWWWIds });
        }

        public void AcceptInvitation(long gameId)
        {
            Send(ClientRequest.Kind.AcceptInvitation, gameId);
        }

        public void DeclineInvitation(long gameId)
        {
            Send(ClientRequest.Kind.DeclineInvitation, gameId);
        }

        /// <summary>Tells the server which game the player looks at; null: none.</summary>
        public void SwitchedToGameRequest(long? gameId)
        {
            // null is sent as game id 0.
            Send(ClientRequest.Kind.SwitchedToGame, gameId ?? 0);
        }

        public void ResumeSyncGameRequest(long gameId)
        {
            Send(ClientRequest.Kind.ResumeSync, gameId);
        }

        public void LeaveSyncGameRequest(long gameId)
        {
            Send(ClientRequest.Kind.LeaveSync, gameId);
        }

        /// <summary>Asks for the status reports of all the player's games.</summary>
        public void WhatsNewPussycat()
        {
            // Game id 0 here; the overload names one game.
            Send(ClientRequest.Kind.WhatsNew);
        }

        public void WhatsNewPussycat(long gameId)
        {
            Send(ClientRequest.Kind.WhatsNew, gameId);
        }

        #endregion

        #region Match
        public void GameForfeitRequest(long gameId)
        {
            Send(ClientRequest.Kind.Forfeit, gameId);
        }

        public void GetClocksRequest(long gameId)
        {
            Send(ClientRequest.Kind.Clocks, gameId);
        }

        /// <summary>Ends a turn: the server stores the state and hands the turn to the next players.</summary>
        public void CommitAction(long gameId, int playerId, IEnumerable<int> nextPlayers, GameStateBase gameState)
        {
            // nextPlayers is enumerated into a new list at call time; the state goes out as
            // GameDataModel bytes, empty when null.
            Send(new ClientRequest { kind = ClientRequest.Kind.Commit, game_id = gameId, id = playerId, ids = new List<int>(nextPlayers), data = Serialize(gameState) });
        }

        public void GameOverRequest<T>(long gameId, List<RentaBex.Common.Plugin.Utils.Tuple<int, int>> orderedPlayersAndScore, T gameState, bool isRanked)
        {
            ClientRequest vRequest = new ClientRequest { kind = ClientRequest.Kind.GameOver, game_id = gameId, data = Serialize(gameState), flag = isRanked };
            foreach (RentaBex.Common.Plugin.Utils.Tuple<int, int> vEntry in orderedPlayersAndScore)
            {
                // Players and scores are appended in pairs, so position i of ids matches position
                // i of scores: [(2, 40), (0, 31)] gives ids 2, 0 and scores 40, 31.
                vRequest.ids.Add(vEntry.Item1);
                vRequest.scores.Add(vEntry.Item2);
            }
            Send(vRequest);
        }

        public void GameOutcomeConfirmationRequest(long gameId, int localPlayerId)
        {
            // The local player id travels in id.
            Send(ClientRequest.Kind.OutcomeSeen, gameId, localPlayerId);
        }

        public void GameAbortedConfirmationRequest(long gameId, int localPlayerId)
        {
            Send(ClientRequest.Kind.AbortSeen, gameId, localPlayerId);
        }

        #endregion

        #region Friends and presence
        public void AsyncBuddyListRequest()
        {
            Send(ClientRequest.Kind.BuddyList);
        }

        public void AsyncIgnoreListRequest()
        {
            Send(ClientRequest.Kind.IgnoreList);
        }

        public void AddBuddy(int wwwId)
        {
            Send(ClientRequest.Kind.AddBuddy, 0, wwwId);
        }

        public void RemoveBuddy(int wwwId)
        {
            Send(ClientRequest.Kind.RemoveBuddy, 0, wwwId);
        }

        public void AddToIgnore(int wwwId)
        {
            Send(ClientRequest.Kind.AddIgnore, 0, wwwId);
        }

        public void RemoveFromIgnore(int wwwId)
        {
            Send(ClientRequest.Kind.RemoveIgnore, 0, wwwId);
        }

        public void RegisterPresenceRequest(List<int> wwwIds)
        {
            // The list is serialized as it is at the time of the call.
            Send(new ClientRequest { kind = ClientRequest.Kind.RegisterPresence, ids = wwwIds });
        }

        public void UnregisterPresenceRequest(List<int> wwwIds)
        {
            Send(new ClientRequest { kind = ClientRequest.Kind.UnregisterPresence, ids = wwwIds });
        }

        public void SubscribePresenceServiceRequest()
        {
            // Carries only the kind.
            Send(ClientRequest.Kind.SubscribePresence);
        }

        public void UnsubscribePresenceServiceRequest()
        {
            Send(ClientRequest.Kind.UnsubscribePresence);
        }

        #endregion
    }
}
