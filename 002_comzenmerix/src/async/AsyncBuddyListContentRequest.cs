/*
 * Message that wraps the whole friend list in one PlayerList.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>The player's friend list.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"AsyncBuddyListContentRequest")]
    public class AsyncBuddyListContentRequest
    {
        /// <summary>
        /// Preset, so it is not null when field 1 is absent.
        /// </summary>
        [ProtoBuf.ProtoMember(1, Name = @"buddies")]
        public PlayerList buddies = new PlayerList();
    }
}
