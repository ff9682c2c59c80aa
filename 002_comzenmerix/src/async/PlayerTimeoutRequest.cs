using System;
namespace com.zenmerix.async
{
    /// <summary>A player ran out of time in a game.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"PlayerTimeoutRequest")]
    public class PlayerTimeoutRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"player_id")]
        public int player_id;
    }
}
