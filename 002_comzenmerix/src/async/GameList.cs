using System;
using System.Collections.Generic;
namespace com.zenmerix.async
{
    /// <summary>The public games open in the lobby.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"GameList")]
    public class GameList
    {
        [ProtoBuf.ProtoMember(1, Name = @"games")]
        public List<GameDetails> games = new List<GameDetails>();
    }
}
