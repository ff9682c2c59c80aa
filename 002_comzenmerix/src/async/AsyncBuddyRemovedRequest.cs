/*
 * Message naming the removed friend as a Buddy record, not the Player type that the add message
 * uses.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>A friend was removed.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"AsyncBuddyRemovedRequest")]
    public class AsyncBuddyRemovedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"removed_buddy")]
        public com.zenmerix.Buddy removed_buddy;
    }
}
