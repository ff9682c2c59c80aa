using System;
namespace com.zenmerix.async
{
    /// <summary>A chat line was not delivered because its sender is blocked.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ClientChatBlockedRequest")]
    public class ClientChatBlockedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"sender")]
        public com.zenmerix.Player sender;
    }
}
