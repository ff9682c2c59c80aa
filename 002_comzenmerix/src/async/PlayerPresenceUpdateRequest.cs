using System;
using System.Collections.Generic;
namespace com.zenmerix.async
{
    /// <summary>Which seats of a game are absent, present, or in the game (local ids).</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"PlayerPresenceUpdateRequest")]
    public class PlayerPresenceUpdateRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        [ProtoBuf.ProtoMember(2, Name = @"absent")]
        public List<int> absent = new List<int>();

        [ProtoBuf.ProtoMember(3, Name = @"present")]
        public List<int> present = new List<int>();

        [ProtoBuf.ProtoMember(4, Name = @"in_game")]
        public List<int> in_game = new List<int>();
    }
}
