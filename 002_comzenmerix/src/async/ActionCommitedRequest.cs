using System;
namespace com.zenmerix.async
{
    /// <summary>The server stored a move; turn_index is the new turn.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ActionCommitedRequest")]
    public class ActionCommitedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"turn_index")]
        public int turn_index;
    }
}
