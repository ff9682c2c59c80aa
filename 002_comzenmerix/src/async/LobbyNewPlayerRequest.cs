/*
 * Message pairing the joined game's details with the joining player, given as a bare int.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>A player joined a public game.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"LobbyNewPlayerRequest")]
    public class LobbyNewPlayerRequest
    {
        /// <summary>
        /// An int, not a Player record as in LobbyPlayerLeftGameRequest.
        /// </summary>
        [ProtoBuf.ProtoMember(1, Name = @"joining_player")]
        public int joining_player;

        [ProtoBuf.ProtoMember(2, Name = @"game")]
        public GameDetails game;
    }
}
