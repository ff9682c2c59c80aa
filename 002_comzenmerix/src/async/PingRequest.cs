using System;
namespace com.zenmerix.async
{
    /// <summary>A ping, and the server's answer to one.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"PingRequest")]
    public class PingRequest
    {
    }
}
