/*
 * A flat record of six scalar fields with no nested messages; numeric fields read as zero and the
 * name as an empty string when absent.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>The short player figures the lobby's player list carries.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"SmallPlayer")]
    public class SmallPlayer
    {
        [ProtoBuf.ProtoMember(1, Name = @"w_w_w_id")]
        public int w_w_w_id;

        [ProtoBuf.ProtoMember(2, Name = @"name")]
        public string name = "";

        /// <summary>
        /// A float, unlike the integer rank below.
        /// </summary>
        [ProtoBuf.ProtoMember(3, Name = @"rank_score")]
        public float rank_score;

        [ProtoBuf.ProtoMember(4, Name = @"rank")]
        public int rank;

        [ProtoBuf.ProtoMember(5, Name = @"nb_games")]
        public int nb_games;

        [ProtoBuf.ProtoMember(6, Name = @"karma")]
        public int karma;
    }
}
