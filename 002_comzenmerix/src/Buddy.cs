using System;
namespace com.zenmerix
{
    /// <summary>
    /// One entry of a friend or ignore list, named by the player's account id.
    /// </summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"Buddy")]
    public class Buddy
    {
        [ProtoBuf.ProtoMember(1, Name = @"player_id")]
        public int player_id;
    }
}
