using System;
namespace com.zenmerix.async
{
    /// <summary>The server refused the player's credentials.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"AsyncConnectionErrorRequest")]
    public class AsyncConnectionErrorRequest
    {
    }
}
