using System;
namespace com.zenmerix.async
{
    /// <summary>An error the game server reports for a request.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ErrorRequest")]
    public class ErrorRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"code")]
        public ErrorCode code;

        [ProtoBuf.ProtoMember(2, Name = @"msg")]
        public string msg = "";

        [ProtoBuf.ProtoMember(3, Name = @"game_id")]
        public long game_id;
    }
}
