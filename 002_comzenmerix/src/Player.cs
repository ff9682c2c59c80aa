using System;
namespace com.zenmerix
{
    /// <summary>
    /// A player as the game server describes it: local id inside a game, account id, name and
    /// ranking figures.
    /// </summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"Player")]
    public class Player
    {
        [ProtoBuf.ProtoMember(1, Name = @"id")]
        public int id;

        [ProtoBuf.ProtoMember(2, Name = @"w_w_w_id")]
        public int w_w_w_id;

        [ProtoBuf.ProtoMember(3, Name = @"name")]
        public string name = "";

        [ProtoBuf.ProtoMember(4, Name = @"karma")]
        public int karma;

        [ProtoBuf.ProtoMember(5, Name = @"rank_score")]
        public float rank_score;

        [ProtoBuf.ProtoMember(6, Name = @"rank")]
        public int rank;

        [ProtoBuf.ProtoMember(7, Name = @"nb_games")]
        public int nb_games;

        [ProtoBuf.ProtoMember(8, Name = @"avatar")]
        public Avatar avatar;

        /// <summary>Whether the player is connected to the server.</summary>
        [ProtoBuf.ProtoMember(9, Name = @"is_active")]
        public bool is_active;
    }
}
