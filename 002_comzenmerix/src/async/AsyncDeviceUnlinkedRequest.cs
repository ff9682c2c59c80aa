using System;
namespace com.zenmerix.async
{
    /// <summary>The server unlinked the device from the account.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"AsyncDeviceUnlinkedRequest")]
    public class AsyncDeviceUnlinkedRequest
    {
    }
}
