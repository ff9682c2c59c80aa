using System;
namespace com.zenmerix.async
{
    /// <summary>The player has left the lobby.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"LobbyExitedRequest")]
    public class LobbyExitedRequest
    {
    }
}
