using System;
namespace com.zenmerix.async
{
    /// <summary>A game the player takes part in was created; invited_by is the inviter's local id, 0 for a public game.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"GameCreatedRequest")]
    public class GameCreatedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"invited_by")]
        public int invited_by;

        [ProtoBuf.ProtoMember(2, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(3, Name = @"details")]
        public GameDetails details;
    }
}
