/*
 * One chat line with its sender's name, its text, a numeric player id and its time;
 * ClientChatHistoryRequest holds a list of these.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>One line of a chat history.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ChatHistoryEntry")]
    public class ChatHistoryEntry
    {
        /// <summary>
        /// Both strings start as empty strings, not null, when their fields are absent.
        /// </summary>
        [ProtoBuf.ProtoMember(1, Name = @"from")]
        public string from = "";

        [ProtoBuf.ProtoMember(2, Name = @"text")]
        public string text = "";

        [ProtoBuf.ProtoMember(3, Name = @"player_id")]
        public int player_id;

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        [ProtoBuf.ProtoMember(4, Name = @"timestamp")]
        public long timestamp;
    }
}
