/*
 * Message that wraps the whole ignore list in one PlayerList, the same shape as the friend list
 * message.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>The player's ignore list.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"AsyncIgnoreListContentRequest")]
    public class AsyncIgnoreListContentRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"ignores")]
        public PlayerList ignores = new PlayerList();
    }
}
