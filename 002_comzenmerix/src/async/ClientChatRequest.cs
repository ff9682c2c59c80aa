using System;
namespace com.zenmerix.async
{
    /// <summary>A chat line, in the lobby (game id 0) or in a game.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ClientChatRequest")]
    public class ClientChatRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"sender")]
        public com.zenmerix.Player sender;

        [ProtoBuf.ProtoMember(3, Name = @"text")]
        public string text = "";
    }
}
