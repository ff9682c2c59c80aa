/*
 * Message holding one Player record, the same shape as LobbyPlayerInfoRequest.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>Details of a player.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"PlayerInfoRequest")]
    public class PlayerInfoRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"player")]
        public com.zenmerix.Player player;
    }
}
