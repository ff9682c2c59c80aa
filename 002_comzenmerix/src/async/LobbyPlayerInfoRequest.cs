using System;
namespace com.zenmerix.async
{
    /// <summary>Details of a player asked for from the lobby.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"LobbyPlayerInfoRequest")]
    public class LobbyPlayerInfoRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"player")]
        public com.zenmerix.Player player;
    }
}
