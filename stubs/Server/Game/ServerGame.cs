// Stand-in for the game server: one game, public or by invitation, with its seats, turn, clocks and opaque state.
using System;
using System.Collections.Generic;
using com.zenmerix;
using com.zenmerix.async;

namespace Server.Game
{
    public class ServerGame
    {
        public long Id;
        public GameConfiguration Configuration;
        public readonly List<Player> Players = new List<Player>();
        public GameStatus Status = GameStatus.PROPOSAL;
        public int ActivePlayer;
        public int TurnIndex;
        /// <summary>The state the last commit stored; empty (no events yet) before the first.</summary>
        public byte[] Data = new byte[0];
        /// <summary>Answers to an invitation by local id; null for a public game.</summary>
        public Dictionary<int, bool> Answers;
        /// <summary>Players who have not seen how the match ended: all of them from its start.</summary>
        public readonly List<int> OutcomeNotSeen = new List<int>();
        /// <summary>The turn order the last commit gave, the active player first; the seats' order before one.</summary>
        public List<int> NextPlayers = new List<int>();
        public readonly List<int> Forfeiters = new List<int>();
        /// <summary>Milliseconds left by local id.</summary>
        public readonly Dictionary<int, long> Remaining = new Dictionary<int, long>();
        public readonly List<ChatHistoryEntry> Chat = new List<ChatHistoryEntry>();
        public long CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public bool IsFull
        {
            get { return Players.Count >= Configuration.max_players; }
        }

        public Player Seat(int aUserId)
        {
            return Players.Find(p => p.w_w_w_id == aUserId);
        }

        public Player Add(Player aPlayer)
        {
            Player vSeat = new Player { id = Players.Count + 1, w_w_w_id = aPlayer.w_w_w_id, name = aPlayer.name, karma = aPlayer.karma, rank_score = aPlayer.rank_score, nb_games = aPlayer.nb_games, avatar = aPlayer.avatar };
            Players.Add(vSeat);
            return vSeat;
        }

        /// <summary>Starts the match (ongoing): the first player has the turn and every clock is full.</summary>
        public void Start()
        {
            Status = GameStatus.ONGOING;
            ActivePlayer = Configuration.first_player > 0 ? Configuration.first_player : 1;
            foreach (Player vPlayer in Players)
            {
                Remaining[vPlayer.id] = Configuration.timeout * 1000L;
                OutcomeNotSeen.Add(vPlayer.id);
            }
        }

        public GameDetails Details()
        {
            GameDetails vDetails = new GameDetails { game_id = Id, configuration = Configuration };
            vDetails.players.AddRange(Players);
            return vDetails;
        }

        public List<StatusReport.PlayerClock> Clocks()
        {
            List<StatusReport.PlayerClock> vClocks = new List<StatusReport.PlayerClock>();
            foreach (Player vPlayer in Players)
            {
                long vLeft;
                Remaining.TryGetValue(vPlayer.id, out vLeft);
                vClocks.Add(new StatusReport.PlayerClock { player_id = vPlayer.id, clock = new GameClock { armed = Status == GameStatus.ONGOING && vPlayer.id == ActivePlayer, remaining = vLeft, duration = Configuration.timeout * 1000L } });
            }
            return vClocks;
        }

        public StatusReport Report()
        {
            StatusReport vReport = new StatusReport { game_id = Id, configuration = Configuration, status = Status, active_player = ActivePlayer, turn_index = TurnIndex, data = Data, game_created_at = CreatedAt };
            vReport.players.AddRange(Players);
            vReport.outcome_not_seen.AddRange(OutcomeNotSeen);
            vReport.next_player_ids.AddRange(NextPlayers.Count > 0 ? NextPlayers : Players.ConvertAll(p => p.id));
            vReport.forfeiters.AddRange(Forfeiters);
            vReport.clock.AddRange(Clocks());
            if (Answers != null)
            {
                vReport.invitation = new InvitationDetails();
                foreach (KeyValuePair<int, bool> vAnswer in Answers)
                {
                    vReport.invitation.confirmation.Add(new InvitationDetails.Confirmation { player_id = vAnswer.Key, accepted = vAnswer.Value });
                }
            }
            return vReport;
        }
    }
}
