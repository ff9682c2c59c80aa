using System;
namespace com.zenmerix.async
{
    /// <summary>The server waits for the player's move in a game.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ActionRequiredRequest")]
    public class ActionRequiredRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"turn_index")]
        public int turn_index;
    }
}
