using System;
using System.Collections.Generic;
namespace com.zenmerix.async
{
    /// <summary>
    /// The full state of one of the player's games: seats, whose turn, the game's opaque state
    /// blob, invitation answers and clocks.
    /// </summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"StatusReport")]
    public class StatusReport : com.zenmerix.IGameDetails
    {
        [Serializable, ProtoBuf.ProtoContract(Name = @"PlayerClock")]
        public class PlayerClock
        {
            [ProtoBuf.ProtoMember(1, Name = @"player_id")]
            public int player_id;

            [ProtoBuf.ProtoMember(2, Name = @"clock")]
            public GameClock clock;
        }

        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id { get; set; }

        [ProtoBuf.ProtoMember(2, Name = @"players")]
        public List<com.zenmerix.Player> players { get; } = new List<com.zenmerix.Player>();

        [ProtoBuf.ProtoMember(3, Name = @"configuration")]
        public GameConfiguration configuration { get; set; }

        [ProtoBuf.ProtoMember(4, Name = @"status")]
        public GameStatus status;

        /// <summary>Local id of the player whose turn it is.</summary>
        [ProtoBuf.ProtoMember(5, Name = @"active_player")]
        public int active_player;

        [ProtoBuf.ProtoMember(6, Name = @"turn_index")]
        public int turn_index;

        [ProtoBuf.ProtoMember(7, Name = @"data")]
        public byte[] data;

        [ProtoBuf.ProtoMember(8, Name = @"invitation")]
        public InvitationDetails invitation;

        [ProtoBuf.ProtoMember(9, Name = @"outcome_not_seen")]
        public List<int> outcome_not_seen = new List<int>();

        [ProtoBuf.ProtoMember(10, Name = @"forfeiters")]
        public List<int> forfeiters = new List<int>();

        [ProtoBuf.ProtoMember(11, Name = @"clock")]
        public List<PlayerClock> clock = new List<PlayerClock>();

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        [ProtoBuf.ProtoMember(12, Name = @"game_created_at")]
        public long game_created_at;

        [ProtoBuf.ProtoMember(13, Name = @"next_player_ids")]
        public List<int> next_player_ids = new List<int>();

        /// <summary>Local ids of the players who left the game.</summary>
        [ProtoBuf.ProtoMember(14, Name = @"left_players")]
        public List<int> left_players = new List<int>();
    }
}
