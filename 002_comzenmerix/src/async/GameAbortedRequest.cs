/*
 * Message naming only the aborted game, by its id.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>A game was aborted.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"GameAbortedRequest")]
    public class GameAbortedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;
    }
}
