using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
        private readonly NetworkParameters m_NetworkParameters;
        private readonly ConcurrentQueue<Action> m_Received = new ConcurrentQueue<Action>();

        public ServerConnection(NetworkParameters networkParameters)
        {
            m_NetworkParameters = networkParameters;
            ConnectionState = ConnectionState.Disconnected;
            GameDataModel = new GameDataModel(ProtoBuf.Meta.RuntimeTypeModel.Default);
        }

        public ConnectionState ConnectionState { get; private set; }

        /// <summary>Duration of the last ping round trip, in seconds.</summary>
        public float CurrentPingDuration { get; private set; }

        /// <summary>The protobuf model that game data sent through the server is written and read with.</summary>
        public GameDataModel GameDataModel { get; private set; }

        public bool LogPacketEnabled { get; set; }

        #region Events
        public event Action DisconnectedAnyEvent;
        public event Action DisconnectedForcefullyEvent;
        public event Action DisconnectedOnErrorEvent;
        public event Action ConnectedToServerEvent;
        public event Action CantReconnectToServerEvent;
        public event Action SendPingEvent;
        public event Action<AsyncConnectedRequest> AsyncConnectedEvent;
        public event Action<AsyncConnectionErrorRequest> AsyncAuthenticationErrorEvent;
        public event Action<AsyncDeviceUnlinkedRequest> AsyncDeviceUnlinkedEvent;
        public event Action<PingRequest> ReceivePingEvent;
        public event Action<ErrorRequest> ErrorEvent;
        public event Action<ClientDataRequest> ClientDataEvent;
        public event Action<LobbyEnteredRequest> LobbyEnteredEvent;
        public event Action<LobbyExitedRequest> LobbyExitedEvent;
        public event Action<ClientChatHistoryRequest> ClientChatHistoryEvent;
        public event Action<ClientChatRequest> ClientChatEvent;
        public event Action<ClientChatBlockedRequest> ClientChatBlockedEvent;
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
            Action received;
            while (m_Received.TryDequeue(out received))
            {
                received();
            }
        }

        /// <summary>
        /// Drops whatever was received and not yet raised, so nothing of the game being left
        /// arrives afterwards.
        /// </summary>
        public void CleanUp()
        {
            Action dropped;
            while (m_Received.TryDequeue(out dropped))
            {
            }
        }

        #region Connection
        public void Connect()
        {
            throw new NotImplementedException();
        }

        public void Connect(Action onConnected, Action onFailed)
        {
            throw new NotImplementedException();
        }

        public void Reconnect()
        {
            throw new NotImplementedException();
        }

        public void Disconnect(bool revokeCredentials)
        {
            throw new NotImplementedException();
        }

        public void DisconnectOnError()
        {
            throw new NotImplementedException();
        }

        public void SchedulePing()
        {
            throw new NotImplementedException();
        }

        public void AuthenticateUserByToken(string userName, string accessToken, Devices.Type deviceType, byte[] pushToken)
        {
            throw new NotImplementedException();
        }

        public void AsyncUnlinkDeviceRequest(Devices.Type deviceType, byte[] pushToken)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Lobby and chat
        public void EnterLobbyRequest()
        {
            throw new NotImplementedException();
        }

        public void ExitLobbyRequest()
        {
            throw new NotImplementedException();
        }

        public void GetChatHistoryRequest()
        {
            throw new NotImplementedException();
        }

        public void GetChatHistoryRequest(long gameId)
        {
            throw new NotImplementedException();
        }

        public void MultiCastChatRequest(string text)
        {
            throw new NotImplementedException();
        }

        public void MultiCastChatRequest(string text, long gameId)
        {
            throw new NotImplementedException();
        }

        public void MultiCastDataRequest(long gameId, List<int> players, Message message)
        {
            throw new NotImplementedException();
        }

        public void AskPlayerInfoRequest(int wwwId)
        {
            throw new NotImplementedException();
        }

        public void AskServerStatisticsRequest(bool subscribe)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Games
        public void CreateOnlineGame(GameConfiguration configuration, string password)
        {
            throw new NotImplementedException();
        }

        public void LobbyJoinGameRequest(long gameId, string password, byte[] data)
        {
            throw new NotImplementedException();
        }

        public void LobbyLeaveGameRequest(long gameId)
        {
            throw new NotImplementedException();
        }

        public void CreateInvitationGame(GameConfiguration configuration, List<int> invitedWWWIds)
        {
            throw new NotImplementedException();
        }

        public void AcceptInvitation(long gameId)
        {
            throw new NotImplementedException();
        }

        public void DeclineInvitation(long gameId)
        {
            throw new NotImplementedException();
        }

        public void SwitchedToGameRequest(long? gameId)
        {
            throw new NotImplementedException();
        }

        public void ResumeSyncGameRequest(long gameId)
        {
            throw new NotImplementedException();
        }

        public void LeaveSyncGameRequest(long gameId)
        {
            throw new NotImplementedException();
        }

        public void WhatsNewPussycat()
        {
            throw new NotImplementedException();
        }

        public void WhatsNewPussycat(long gameId)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Match
        public void GameForfeitRequest(long gameId)
        {
            throw new NotImplementedException();
        }

        public void GetClocksRequest(long gameId)
        {
            throw new NotImplementedException();
        }

        public void CommitAction(long gameId, int playerId, IEnumerable<int> nextPlayers, GameStateBase gameState)
        {
            throw new NotImplementedException();
        }

        public void GameOverRequest<T>(long gameId, List<RentaBex.Common.Plugin.Utils.Tuple<int, int>> orderedPlayersAndScore, T gameState, bool isRanked)
        {
            throw new NotImplementedException();
        }

        public void GameOutcomeConfirmationRequest(long gameId, int localPlayerId)
        {
            throw new NotImplementedException();
        }

        public void GameAbortedConfirmationRequest(long gameId, int localPlayerId)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Friends and presence
        public void AsyncBuddyListRequest()
        {
            throw new NotImplementedException();
        }

        public void AsyncIgnoreListRequest()
        {
            throw new NotImplementedException();
        }

        public void AddBuddy(int wwwId)
        {
            throw new NotImplementedException();
        }

        public void RemoveBuddy(int wwwId)
        {
            throw new NotImplementedException();
        }

        public void AddToIgnore(int wwwId)
        {
            throw new NotImplementedException();
        }

        public void RemoveFromIgnore(int wwwId)
        {
            throw new NotImplementedException();
        }

        public void RegisterPresenceRequest(List<int> wwwIds)
        {
            throw new NotImplementedException();
        }

        public void UnregisterPresenceRequest(List<int> wwwIds)
        {
            throw new NotImplementedException();
        }

        public void SubscribePresenceServiceRequest()
        {
            throw new NotImplementedException();
        }

        public void UnsubscribePresenceServiceRequest()
        {
            throw new NotImplementedException();
        }

        #endregion

    }
}
