/*
 * Message with one field: the whole Player record of the newly added friend.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>A friend was added.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"AsyncBuddyAddedRequest")]
    public class AsyncBuddyAddedRequest
    {
        /// <summary>
        /// Null when the message omits field 1.
        /// </summary>
        [ProtoBuf.ProtoMember(1, Name = @"added_buddy")]
        public com.zenmerix.Player added_buddy;
    }
}
