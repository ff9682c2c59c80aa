/*
 * Carries a game's setup as a protobuf-net message, and StatusReport nests it. Each field is
 * identified on the wire by its ProtoMember number, not its name, so changing or reusing a number
 * breaks exchange with the other side.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>
    /// How a game is set up on the server: seats, entry limits, clock, mode, and the game's own
    /// opaque settings blob.
    /// </summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"GameConfiguration")]
    public class GameConfiguration
    {
        /// <summary>
        /// Enum values travel as their integers, so existing numbers must keep their values.
        /// </summary>
        [ProtoBuf.ProtoContract(Name = @"GameMode")]
        public enum GameMode
        {
            DEFAULT = 0,
            SYNC = 1,
            NORMAL = 2,
            AUTOPLAY = 3,
            online = 4,
        }

        [ProtoBuf.ProtoMember(1, Name = @"name")]
        public string name = "";

        [ProtoBuf.ProtoMember(2, Name = @"min_players")]
        public int min_players;

        [ProtoBuf.ProtoMember(3, Name = @"max_players")]
        public int max_players;

        [ProtoBuf.ProtoMember(4, Name = @"first_player")]
        public int first_player;

        [ProtoBuf.ProtoMember(5, Name = @"min_karma")]
        public int min_karma;

        [ProtoBuf.ProtoMember(6, Name = @"min_rankscore")]
        public int min_rankscore;

        /// <summary>
        /// The @ prefix lets the C# keyword serve as a field name; the wire name stays "private".
        /// </summary>
        [ProtoBuf.ProtoMember(7, Name = @"private")]
        public bool @private;

        [ProtoBuf.ProtoMember(8, Name = @"rated")]
        public bool rated;

        /// <summary>Seconds each player has on the clock.</summary>
        [ProtoBuf.ProtoMember(9, Name = @"timeout")]
        public int timeout;

        [ProtoBuf.ProtoMember(10, Name = @"lurkable")]
        public bool lurkable;

        [ProtoBuf.ProtoMember(11, Name = @"game_mode")]
        public GameMode game_mode = GameMode.DEFAULT;

        /// <summary>
        /// Opaque to this class and null until assigned.
        /// </summary>
        [ProtoBuf.ProtoMember(12, Name = @"data")]
        public byte[] data;
    }
}
