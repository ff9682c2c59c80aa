// Stand-in for the game server: accounts by the account service's tokens, lobby, chat, games, invitations, turns, clocks, friends and presence, in memory; it plays no game rules.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using com.zenmerix;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using K = RentaBex.PlayReal.Plugin.Network.ClientRequest.Kind;

namespace Server.Game
{
    public static class GameServer
    {
        private const int HISTORY_LENGTH = 50;

        private static readonly object s_Lock = new object();
        private static readonly List<GameSession> s_Sessions = new List<GameSession>();
        private static readonly Dictionary<long, ServerGame> s_Games = new Dictionary<long, ServerGame>();
        private static readonly Dictionary<int, List<int>> s_Friends = new Dictionary<int, List<int>>();
        private static readonly Dictionary<int, List<int>> s_Ignores = new Dictionary<int, List<int>>();
        private static readonly List<ChatHistoryEntry> s_LobbyChat = new List<ChatHistoryEntry>();
        private static long s_NextGameId;
        private static TcpListener s_Listener;

        /// <summary>Listens on the loopback port and returns at once; clients are served on threads of their own.</summary>
        /// <summary>Where a player's avatar image is served (the REST half's avatars), {0} the user id.</summary>
        private static string s_AvatarUrlFormat = string.Empty;

        public static void Start(int aPort, string aAvatarUrlFormat)
        {
            s_AvatarUrlFormat = aAvatarUrlFormat;
            s_Listener = new TcpListener(IPAddress.Loopback, aPort);
            s_Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            new Thread(RunClocks) { IsBackground = true }.Start();
        }

        /// <summary>Stops listening and drops every client; accounts' friends and games are kept.</summary>
        public static void Stop()
        {
            lock (s_Lock)
            {
                s_Listener?.Stop();
                s_Listener = null;
                s_Sessions.ForEach(s => s.Close());
            }
        }

        private static void Accept()
        {
            TcpListener vListener = s_Listener;
            while (vListener == s_Listener)
            {
                GameSession vSession;
                try
                {
                    vSession = new GameSession(vListener.AcceptTcpClient());
                }
                catch (SocketException)
                {
                    return;
                }
                lock (s_Lock)
                {
                    s_Sessions.Add(vSession);
                }
                new Thread(vSession.Run) { IsBackground = true }.Start();
            }
        }

        /// <summary>Every second, runs the clock of each match's active player; one at zero has timed out.</summary>
        private static void RunClocks()
        {
            TcpListener vListener = s_Listener;
            while (vListener == s_Listener)
            {
                Thread.Sleep(1000);
                lock (s_Lock)
                {
                    foreach (ServerGame vGame in new List<ServerGame>(s_Games.Values))
                    {
                        if (vGame.Status == GameStatus.ONGOING && vGame.Configuration.timeout > 0 && (vGame.Remaining[vGame.ActivePlayer] -= 1000) <= 0)
                        {
                            vGame.Remaining[vGame.ActivePlayer] = 0;
                            ToGame(vGame, new PlayerTimeoutRequest { game_id = vGame.Id, player_id = vGame.ActivePlayer });
                            Forfeit(vGame, vGame.ActivePlayer);
                        }
                    }
                }
            }
        }

        public static void Left(GameSession aSession)
        {
            lock (s_Lock)
            {
                s_Sessions.Remove(aSession);
                if (aSession.Player == null)
                {
                    return;
                }
                foreach (ServerGame vGame in new List<ServerGame>(s_Games.Values))
                {
                    if (vGame.Answers == null && vGame.Status == GameStatus.PROPOSAL && vGame.Seat(aSession.UserId) != null)
                    {
                        LeaveRoom(vGame, aSession);
                    }
                }
                if (aSession.InLobby)
                {
                    SendPlayerList();
                }
                Presence(aSession.UserId, false);
                SendStatistics();
            }
        }

        public static void Handle(GameSession aSession, ClientRequest aRequest)
        {
            lock (s_Lock)
            {
                if (aRequest.kind == K.Authenticate)
                {
                    Authenticate(aSession, aRequest);
                }
                else if (aSession.Player != null)
                {
                    HandleAuthenticated(aSession, aRequest);
                }
            }
        }

        private static void Authenticate(GameSession aSession, ClientRequest aRequest)
        {
            int vUserId;
            string vLogin;
            Account vAccount = Accounts.TryGetUser(aRequest.token, out vUserId, out vLogin) ? Accounts.Find(vUserId) : null;
            if (vAccount == null)
            {
                aSession.Send(new AsyncConnectionErrorRequest());
                return;
            }
            GameSession vOld = Session(vAccount.Id);
            if (vOld != null)
            {
                vOld.Send(new ErrorRequest { code = ErrorCode.DUPLICATE_SESSION });
                vOld.Player = null;
                vOld.Close();
            }
            aSession.Player = PlayerOf(vAccount);
            // The player is in the lobby before he hears that he is logged in, and hears how many are
            // online right after: the log-in opens the game list, which shows both.
            aSession.InLobby = true;
            aSession.Send(new LobbyEnteredRequest());
            aSession.Send(new AsyncConnectedRequest { player = aSession.Player, session = new Session { id = Guid.NewGuid().ToString(), created_at = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() } });
            aSession.WantsStatistics = true;
            SendStatistics();
            SendPlayerList();
            aSession.Send(PublicGames());
            Presence(vAccount.Id, true);
        }

        private static void HandleAuthenticated(GameSession aSession, ClientRequest aRequest)
        {
            ServerGame vGame;
            s_Games.TryGetValue(aRequest.game_id, out vGame);
            Player vSeat = vGame != null ? vGame.Seat(aSession.UserId) : null;
            switch (aRequest.kind)
            {
                case K.Ping:
                    aSession.Send(new PingRequest());
                    break;
                case K.UnlinkDevice:
                    aSession.Send(new AsyncDeviceUnlinkedRequest());
                    break;
                case K.EnterLobby:
                case K.ExitLobby:
                    bool vEnter = aRequest.kind == K.EnterLobby;
                    if (aSession.InLobby == vEnter)
                    {
                        aSession.Send(new ErrorRequest { code = vEnter ? ErrorCode.ALREADY_IN_THE_LOBBY : ErrorCode.NOT_IN_THE_LOBBY });
                        break;
                    }
                    aSession.InLobby = vEnter;
                    aSession.Send(vEnter ? (object)new LobbyEnteredRequest() : new LobbyExitedRequest());
                    SendPlayerList();
                    if (vEnter)
                    {
                        aSession.Send(PublicGames());
                    }
                    break;
                case K.ChatHistory:
                    if (aRequest.game_id == 0 || vSeat != null)
                    {
                        ClientChatHistoryRequest vHistory = new ClientChatHistoryRequest { game_id = aRequest.game_id };
                        vHistory.entry.AddRange(vGame != null ? vGame.Chat : s_LobbyChat);
                        aSession.Send(vHistory);
                    }
                    break;
                case K.Chat:
                    Chat(aSession, aRequest, vGame, vSeat);
                    break;
                case K.Data:
                    if (vSeat != null)
                    {
                        foreach (Player vPlayer in vGame.Players)
                        {
                            if (aRequest.ids.Contains(vPlayer.id))
                            {
                                Session(vPlayer.w_w_w_id)?.Send(new ClientDataRequest { game_id = vGame.Id, data = aRequest.data });
                            }
                        }
                    }
                    break;
                case K.PlayerInfo:
                    Account vAccount = Accounts.Find(aRequest.id);
                    if (vAccount != null)
                    {
                        aSession.Send(aSession.InLobby ? (object)new LobbyPlayerInfoRequest { player = PlayerOf(vAccount) } : new PlayerInfoRequest { player = PlayerOf(vAccount) });
                    }
                    break;
                case K.Statistics:
                    aSession.WantsStatistics = aRequest.flag;
                    SendStatistics();
                    break;
                case K.CreateGame:
                case K.CreateInvitation:
                    CreateGame(aSession, aRequest);
                    break;
                case K.JoinGame:
                    Join(aSession, vGame);
                    break;
                case K.LeaveGame:
                    if (vSeat != null && vGame.Answers == null && vGame.Status == GameStatus.PROPOSAL)
                    {
                        LeaveRoom(vGame, aSession);
                    }
                    break;
                case K.AcceptInvitation:
                case K.DeclineInvitation:
                    Answer(aSession, vGame, vSeat, aRequest.kind == K.AcceptInvitation);
                    break;
                case K.SwitchedToGame:
                    long vPrevious = aSession.CurrentGame;
                    aSession.CurrentGame = vSeat != null ? vGame.Id : 0;
                    SendPresence(vPrevious);
                    SendPresence(aSession.CurrentGame);
                    break;
                case K.WhatsNew:
                    if (vSeat != null)
                    {
                        aSession.Send(vGame.Report());
                    }
                    else if (aRequest.game_id == 0)
                    {
                        List<StatusReport> vReports = new List<StatusReport>();
                        foreach (ServerGame vMine in s_Games.Values)
                        {
                            if (vMine.Seat(aSession.UserId) != null && (vMine.Answers != null || vMine.Status != GameStatus.PROPOSAL))
                            {
                                vReports.Add(vMine.Report());
                            }
                        }
                        aSession.Send(vReports);
                    }
                    else
                    {
                        aSession.Send(new ErrorRequest { code = ErrorCode.UNKNOW_GAME, game_id = aRequest.game_id });
                    }
                    break;
                case K.Forfeit:
                    if (vSeat != null)
                    {
                        Forfeit(vGame, vSeat.id);
                    }
                    break;
                case K.Clocks:
                    if (vSeat != null)
                    {
                        ClocksStatusRequest vClocks = new ClocksStatusRequest { game_id = vGame.Id };
                        vClocks.clock.AddRange(vGame.Clocks());
                        aSession.Send(vClocks);
                    }
                    break;
                case K.Commit:
                    Commit(aSession, aRequest, vGame, vSeat);
                    break;
                case K.GameOver:
                    if (vSeat != null && vGame.Status == GameStatus.ONGOING)
                    {
                        vGame.Data = aRequest.data;
                        End(vGame, GameStatus.ENDED);
                    }
                    break;
                case K.OutcomeSeen:
                    if (vSeat != null)
                    {
                        vGame.OutcomeNotSeen.Remove(vSeat.id);
                    }
                    break;
                case K.BuddyList:
                    aSession.Send(new AsyncBuddyListContentRequest { buddies = Players(List(s_Friends, aSession.UserId)) });
                    break;
                case K.IgnoreList:
                    aSession.Send(new AsyncIgnoreListContentRequest { ignores = Players(List(s_Ignores, aSession.UserId)) });
                    break;
                case K.AddBuddy:
                case K.AddIgnore:
                    Account vOther = Accounts.Find(aRequest.id);
                    List<int> vList = List(aRequest.kind == K.AddBuddy ? s_Friends : s_Ignores, aSession.UserId);
                    if (vOther == null || vOther.Id == aSession.UserId)
                    {
                        aSession.Send(new ErrorRequest { code = ErrorCode.UNKNOW_PLAYER });
                    }
                    else if (!vList.Contains(vOther.Id))
                    {
                        vList.Add(vOther.Id);
                        aSession.Send(aRequest.kind == K.AddBuddy ? (object)new AsyncBuddyAddedRequest { added_buddy = PlayerOf(vOther) } : new AsyncIgnoreAddedRequest { added_ignore = PlayerOf(vOther) });
                        if (aRequest.kind == K.AddBuddy && aSession.Watched.Add(vOther.Id) && aSession.WantsPresence)
                        {
                            SendWatched(aSession, new List<int> { vOther.Id });
                        }
                    }
                    break;
                case K.RemoveBuddy:
                case K.RemoveIgnore:
                    if (List(aRequest.kind == K.RemoveBuddy ? s_Friends : s_Ignores, aSession.UserId).Remove(aRequest.id))
                    {
                        Buddy vBuddy = new Buddy { player_id = aRequest.id };
                        aSession.Send(aRequest.kind == K.RemoveBuddy ? (object)new AsyncBuddyRemovedRequest { removed_buddy = vBuddy } : new AsyncIgnoreRemovedRequest { removed_ignore = vBuddy });
                    }
                    break;
                case K.RegisterPresence:
                    aSession.Watched.UnionWith(aRequest.ids);
                    if (aSession.WantsPresence)
                    {
                        SendWatched(aSession, aRequest.ids);
                    }
                    break;
                case K.UnregisterPresence:
                    aSession.Watched.ExceptWith(aRequest.ids);
                    break;
                case K.SubscribePresence:
                case K.UnsubscribePresence:
                    aSession.WantsPresence = aRequest.kind == K.SubscribePresence;
                    if (aSession.WantsPresence)
                    {
                        SendWatched(aSession, new List<int>(aSession.Watched));
                    }
                    break;
            }
        }

        private static void Chat(GameSession aSession, ClientRequest aRequest, ServerGame aGame, Player aSeat)
        {
            if (aRequest.game_id != 0 && aSeat == null)
            {
                return;
            }
            Player vSender = aSeat ?? aSession.Player;
            List<ChatHistoryEntry> vHistory = aGame != null ? aGame.Chat : s_LobbyChat;
            vHistory.Add(new ChatHistoryEntry { from = vSender.name, text = aRequest.text, player_id = vSender.id > 0 ? vSender.id : vSender.w_w_w_id, timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
            if (vHistory.Count > HISTORY_LENGTH)
            {
                vHistory.RemoveAt(0);
            }
            ClientChatRequest vChat = new ClientChatRequest { game_id = aRequest.game_id, sender = vSender, text = aRequest.text };
            foreach (GameSession vSession in s_Sessions.ToArray())
            {
                bool vReader = aGame != null ? aGame.Seat(vSession.UserId) != null : vSession.InLobby;
                if (vReader && vSession.Player != null)
                {
                    if (List(s_Ignores, vSession.UserId).Contains(aSession.UserId))
                    {
                        vSession.Send(new ClientChatBlockedRequest { sender = aSession.Player });
                    }
                    else
                    {
                        vSession.Send(vChat);
                    }
                }
            }
        }

        private static void CreateGame(GameSession aSession, ClientRequest aRequest)
        {
            ServerGame vGame = new ServerGame { Id = ++s_NextGameId, Configuration = aRequest.configuration ?? new GameConfiguration() };
            vGame.Add(aSession.Player);
            s_Games[vGame.Id] = vGame;
            if (aRequest.kind == K.CreateGame)
            {
                aSession.Send(new LobbyGameCreatedRequest { game = vGame.Details() });
                SendGameList();
                return;
            }
            vGame.Answers = new Dictionary<int, bool> { { 1, true } };
            foreach (int vInvitee in aRequest.ids)
            {
                Account vAccount = Accounts.Find(vInvitee);
                if (vAccount != null && vGame.Seat(vInvitee) == null)
                {
                    vGame.Add(PlayerOf(vAccount));
                }
            }
            vGame.Configuration.min_players = vGame.Configuration.max_players = vGame.Players.Count;
            ToGame(vGame, new GameCreatedRequest { invited_by = 1, game_id = vGame.Id, details = vGame.Details() });
        }

        private static void Join(GameSession aSession, ServerGame aGame)
        {
            if (aGame == null || aGame.Answers != null || aGame.Status != GameStatus.PROPOSAL || aGame.IsFull || aGame.Seat(aSession.UserId) != null)
            {
                aSession.Send(new ErrorRequest { code = ErrorCode.INVALID_LOBBY_GAME, game_id = aGame != null ? aGame.Id : 0 });
                return;
            }
            aGame.Add(aSession.Player);
            ToGame(aGame, new LobbyNewPlayerRequest { joining_player = aSession.UserId, game = aGame.Details() });
            if (aGame.IsFull)
            {
                aGame.Start();
                ToGame(aGame, new GameCreatedRequest { invited_by = 0, game_id = aGame.Id, details = aGame.Details() });
            }
            SendGameList();
        }

        private static void LeaveRoom(ServerGame aGame, GameSession aSession)
        {
            Player vSeat = aGame.Seat(aSession.UserId);
            ToGame(aGame, new LobbyPlayerLeftGameRequest { game_id = aGame.Id, leaving_player = vSeat });
            aGame.Players.Remove(vSeat);
            for (int i = 0; i < aGame.Players.Count; i++)
            {
                aGame.Players[i].id = i + 1;
            }
            if (aGame.Players.Count == 0)
            {
                s_Games.Remove(aGame.Id);
            }
            SendGameList();
        }

        private static void Answer(GameSession aSession, ServerGame aGame, Player aSeat, bool aAccept)
        {
            if (aSeat != null && !aAccept && aGame.Status == GameStatus.ABORTED)
            {
                // A game already called off has nothing to decline: its notice to the inviter declines it on closing.
                return;
            }
            if (aSeat == null || aGame.Answers == null || aGame.Status != GameStatus.PROPOSAL)
            {
                aSession.Send(new ErrorRequest { code = ErrorCode.NOT_YOUR_INVITATION, game_id = aGame != null ? aGame.Id : 0 });
                return;
            }
            aGame.Answers[aSeat.id] = aAccept;
            ToGame(aGame, new InvitationAnsweredRequest { game_id = aGame.Id, accept = aAccept, invitee = aSeat });
            if (!aAccept)
            {
                aGame.Status = GameStatus.ABORTED;
                ToGame(aGame, new GameAbortedRequest { game_id = aGame.Id });
            }
            else if (aGame.Answers.Count == aGame.Players.Count)
            {
                aGame.Start();
                ToGame(aGame, aGame.Report());
            }
        }

        /// <summary>
        /// Stores the state the active player sends, hands the turn to the first of the next players
        /// and answers with the new turn index.
        /// </summary>
        private static void Commit(GameSession aSession, ClientRequest aRequest, ServerGame aGame, Player aSeat)
        {
            if (aSeat == null || aGame.Status != GameStatus.ONGOING)
            {
                aSession.Send(new ErrorRequest { code = aSeat == null ? ErrorCode.UNKNOW_GAME : ErrorCode.WRONG_STATE, game_id = aRequest.game_id });
                return;
            }
            if (aSeat.id != aGame.ActivePlayer)
            {
                aSession.Send(new ErrorRequest { code = ErrorCode.NOT_YOUR_TURN, game_id = aGame.Id });
                return;
            }
            aGame.Data = aRequest.data;
            aGame.TurnIndex++;
            if (aRequest.ids.Count > 0)
            {
                aGame.ActivePlayer = aRequest.ids[0];
                aGame.NextPlayers = aRequest.ids;
            }
            aSession.Send(new ActionCommitedRequest { game_id = aGame.Id, turn_index = aGame.TurnIndex });
            Player vNext = aGame.Players.Find(p => p.id == aGame.ActivePlayer);
            if (vNext != null)
            {
                Session(vNext.w_w_w_id)?.Send(new ActionRequiredRequest { game_id = aGame.Id, turn_index = aGame.TurnIndex });
            }
        }

        /// <summary>
        /// A player gives up; a match left with one player in it is over, and is called off for that
        /// player: a client plays on only against someone.
        /// </summary>
        private static void Forfeit(ServerGame aGame, int aPlayerId)
        {
            if (aGame.Forfeiters.Contains(aPlayerId) || aGame.Status > GameStatus.ONGOING)
            {
                return;
            }
            aGame.Forfeiters.Add(aPlayerId);
            ToGame(aGame, new GameForfeitedRequest { game_id = aGame.Id, player_id = aPlayerId });
            if (aGame.Status == GameStatus.PROPOSAL)
            {
                aGame.Status = GameStatus.ABORTED;
            }
            else if (aGame.Players.Count - aGame.Forfeiters.Count <= 1)
            {
                End(aGame, GameStatus.FORFEITED);
                aGame.Players.FindAll(p => !aGame.Forfeiters.Contains(p.id)).ForEach(p => Session(p.w_w_w_id)?.Send(new GameAbortedRequest { game_id = aGame.Id }));
            }
            else if (aGame.ActivePlayer == aPlayerId)
            {
                aGame.ActivePlayer = aGame.Players.Find(p => p.id > aPlayerId && !aGame.Forfeiters.Contains(p.id))?.id ?? aGame.Players.Find(p => !aGame.Forfeiters.Contains(p.id)).id;
            }
        }

        /// <summary>Game over: every player has played one more game (and still has the outcome to see).</summary>
        private static void End(ServerGame aGame, GameStatus aStatus)
        {
            aGame.Status = aStatus;
            foreach (Player vPlayer in aGame.Players)
            {
                Account vAccount = Accounts.Find(vPlayer.w_w_w_id);
                if (vAccount != null)
                {
                    vAccount.NbGames++;
                }
            }
            ToGame(aGame, aGame.Report());
        }

        private static void ToGame(ServerGame aGame, object aMessage)
        {
            foreach (Player vPlayer in aGame.Players)
            {
                Session(vPlayer.w_w_w_id)?.Send(aMessage);
            }
        }

        private static GameSession Session(int aUserId)
        {
            return s_Sessions.Find(s => s.Player != null && s.UserId == aUserId);
        }

        private static Player PlayerOf(Account aAccount)
        {
            return new Player { w_w_w_id = aAccount.Id, name = aAccount.Login, rank_score = aAccount.Score, nb_games = aAccount.NbGames, avatar = new Avatar { location = string.Format(s_AvatarUrlFormat, aAccount.Id) }, is_active = Session(aAccount.Id) != null };
        }

        private static PlayerList Players(List<int> aIds)
        {
            PlayerList vList = new PlayerList();
            foreach (int vId in aIds)
            {
                vList.player.Add(PlayerOf(Accounts.Find(vId)));
            }
            return vList;
        }

        private static List<int> List(Dictionary<int, List<int>> aLists, int aUserId)
        {
            List<int> vList;
            if (!aLists.TryGetValue(aUserId, out vList))
            {
                aLists[aUserId] = vList = new List<int>();
            }
            return vList;
        }

        private static GameList PublicGames()
        {
            GameList vList = new GameList();
            foreach (ServerGame vGame in s_Games.Values)
            {
                if (vGame.Answers == null && vGame.Status == GameStatus.PROPOSAL)
                {
                    vList.games.Add(vGame.Details());
                }
            }
            return vList;
        }

        private static void SendGameList()
        {
            GameList vList = PublicGames();
            s_Sessions.FindAll(s => s.InLobby).ForEach(s => s.Send(vList));
        }

        private static void SendPlayerList()
        {
            List<SmallPlayer> vPlayers = new List<SmallPlayer>();
            List<GameSession> vInLobby = s_Sessions.FindAll(s => s.InLobby && s.Player != null);
            vInLobby.ForEach(s => vPlayers.Add(new SmallPlayer { w_w_w_id = s.UserId, name = s.Player.name, rank_score = s.Player.rank_score, nb_games = s.Player.nb_games, karma = s.Player.karma }));
            vInLobby.ForEach(s => s.Send(vPlayers));
        }

        private static void SendStatistics()
        {
            ServerStatisticsRequest vStats = new ServerStatisticsRequest { connected_players = s_Sessions.FindAll(s => s.Player != null).Count };
            s_Sessions.FindAll(s => s.WantsStatistics && s.Player != null).ForEach(s => s.Send(vStats));
        }

        private static void SendWatched(GameSession aSession, List<int> aIds)
        {
            AsyncBuddyPresencePartialUpdateRequest vUpdate = new AsyncBuddyPresencePartialUpdateRequest();
            aIds.ForEach(id => (Session(id) != null ? vUpdate.present : vUpdate.absent).Add(id));
            aSession.Send(vUpdate);
        }

        /// <summary>Tells those who follow a player that he came or went.</summary>
        private static void Presence(int aUserId, bool aPresent)
        {
            AsyncBuddyPresencePartialUpdateRequest vUpdate = new AsyncBuddyPresencePartialUpdateRequest();
            (aPresent ? vUpdate.present : vUpdate.absent).Add(aUserId);
            s_Sessions.FindAll(s => s.WantsPresence && s.Watched.Contains(aUserId)).ForEach(s => s.Send(vUpdate));
        }

        /// <summary>Tells the players of a game which of them are connected and which look at it.</summary>
        private static void SendPresence(long aGameId)
        {
            ServerGame vGame;
            if (!s_Games.TryGetValue(aGameId, out vGame))
            {
                return;
            }
            PlayerPresenceUpdateRequest vUpdate = new PlayerPresenceUpdateRequest { game_id = aGameId };
            foreach (Player vPlayer in vGame.Players)
            {
                GameSession vSession = Session(vPlayer.w_w_w_id);
                (vSession == null ? vUpdate.absent : vSession.CurrentGame == aGameId ? vUpdate.in_game : vUpdate.present).Add(vPlayer.id);
            }
            ToGame(vGame, vUpdate);
        }
    }
}
