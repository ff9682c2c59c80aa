using System;
using System.Collections.Generic;
namespace com.zenmerix.async
{
    /// <summary>A list of players, as in friend and ignore lists.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"PlayerList")]
    public class PlayerList
    {
        [ProtoBuf.ProtoMember(1, Name = @"player")]
        public List<com.zenmerix.Player> player = new List<com.zenmerix.Player>();
    }
}
