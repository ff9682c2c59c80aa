using System;
using System.Collections.Generic;
namespace com.zenmerix.async
{
    /// <summary>The recent chat lines of the lobby (game id 0) or of a game.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ClientChatHistoryRequest")]
    public class ClientChatHistoryRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"entry")]
        public List<ChatHistoryEntry> entry = new List<ChatHistoryEntry>();
    }
}
