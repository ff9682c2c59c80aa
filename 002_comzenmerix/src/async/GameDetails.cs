/*
 * Lobby listing of one game, implementing IGameDetails through the same three tagged properties
 * that StatusReport uses.
 */
using System;
using System.Collections.Generic;
namespace com.zenmerix.async
{
    /// <summary>A game as listed in the lobby.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"GameDetails")]
    public class GameDetails : com.zenmerix.IGameDetails
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id { get; set; }

        /// <summary>
        /// Get-only: decoding adds players into this list, which is never null.
        /// </summary>
        [ProtoBuf.ProtoMember(2, Name = @"players")]
        public List<com.zenmerix.Player> players { get; } = new List<com.zenmerix.Player>();

        [ProtoBuf.ProtoMember(3, Name = @"configuration")]
        public GameConfiguration configuration { get; set; }
    }
}
