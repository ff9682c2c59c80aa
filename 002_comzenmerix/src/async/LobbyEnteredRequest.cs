using System;
namespace com.zenmerix.async
{
    /// <summary>The player is now in the lobby.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"LobbyEnteredRequest")]
    public class LobbyEnteredRequest
    {
    }
}
