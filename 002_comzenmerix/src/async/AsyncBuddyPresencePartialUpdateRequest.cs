/*
 * Two repeated integer fields carry only the friends whose presence changed; each list starts
 * empty and stays empty when its field is absent.
 */
using System;
using System.Collections.Generic;
namespace com.zenmerix.async
{
    /// <summary>Friends (account ids) that went absent or present.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"AsyncBuddyPresencePartialUpdateRequest")]
    public class AsyncBuddyPresencePartialUpdateRequest
    {
        /// <summary>
        /// Empty, not null, when no friend went absent.
        /// </summary>
        [ProtoBuf.ProtoMember(1, Name = @"absent")]
        public List<int> absent = new List<int>();

        [ProtoBuf.ProtoMember(2, Name = @"present")]
        public List<int> present = new List<int>();
    }
}
