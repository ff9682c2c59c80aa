using System;
namespace com.zenmerix.async
{
    /// <summary>A player was added to the ignore list.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"AsyncIgnoreAddedRequest")]
    public class AsyncIgnoreAddedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"added_ignore")]
        public com.zenmerix.Player added_ignore;
    }
}
