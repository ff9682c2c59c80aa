using System;
namespace com.zenmerix.async
{
    /// <summary>The server refused to let the player join a public game.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"LobbyJoinDeniedRequest")]
    public class LobbyJoinDeniedRequest
    {
        [ProtoBuf.ProtoContract(Name = @"JoinError")]
        public enum JoinError
        {
            Unknown = 0,
            OtherPlayerCreatingMatchMakingGame = 1,
        }

        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"cause")]
        public JoinError cause;
    }
}
