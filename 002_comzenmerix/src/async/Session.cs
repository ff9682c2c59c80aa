using System;
namespace com.zenmerix.async
{
    /// <summary>The session the game server opened for an authenticated player.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"Session")]
    public class Session
    {
        [ProtoBuf.ProtoMember(1, Name = @"id")]
        public string id = "";

        [ProtoBuf.ProtoMember(2, Name = @"created_at")]
        public long created_at;
    }
}
