using System;
namespace com.zenmerix.async
{
    /// <summary>Data relayed from another player of a game.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ClientDataRequest")]
    public class ClientDataRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"data")]
        public byte[] data;
    }
}
