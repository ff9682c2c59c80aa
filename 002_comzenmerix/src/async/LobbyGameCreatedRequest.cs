using System;
namespace com.zenmerix.async
{
    /// <summary>A public game was created in the lobby.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"LobbyGameCreatedRequest")]
    public class LobbyGameCreatedRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game")]
        public GameDetails game;
    }
}
