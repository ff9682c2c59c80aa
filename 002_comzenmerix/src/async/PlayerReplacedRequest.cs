using System;
namespace com.zenmerix.async
{
    /// <summary>A seat was taken over by a robot, or given back to its player.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"PlayerReplacedRequest")]
    public class PlayerReplacedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"player_id")]
        public int player_id;

        [ProtoBuf.ProtoMember(3, Name = @"become_robot")]
        public bool become_robot;
    }
}
