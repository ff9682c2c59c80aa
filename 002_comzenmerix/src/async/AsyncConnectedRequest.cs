using System;
namespace com.zenmerix.async
{
    /// <summary>The server accepted the player's credentials and opened a session.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"AsyncConnectedRequest")]
    public class AsyncConnectedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"player")]
        public com.zenmerix.Player player;

        [ProtoBuf.ProtoMember(2, Name = @"session")]
        public Session session;
    }
}
