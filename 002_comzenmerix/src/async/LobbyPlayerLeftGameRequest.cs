/*
 * Message with the game id and the leaving player's full Player record, unlike the bare int in
 * LobbyNewPlayerRequest.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>A player left a public game.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"LobbyPlayerLeftGameRequest")]
    public class LobbyPlayerLeftGameRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"leaving_player")]
        public com.zenmerix.Player leaving_player;
    }
}
