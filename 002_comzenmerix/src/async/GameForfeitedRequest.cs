/*
 * Message giving the forfeited game's id and a player id within it.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>A game was forfeited.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"GameForfeitedRequest")]
    public class GameForfeitedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"player_id")]
        public int player_id;
    }
}
