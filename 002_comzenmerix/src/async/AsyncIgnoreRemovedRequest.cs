using System;
namespace com.zenmerix.async
{
    /// <summary>A player was removed from the ignore list.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"AsyncIgnoreRemovedRequest")]
    public class AsyncIgnoreRemovedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"removed_ignore")]
        public com.zenmerix.Buddy removed_ignore;
    }
}
