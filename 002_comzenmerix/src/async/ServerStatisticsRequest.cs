/*
 * Message whose only figure is the count of connected players.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>Server figures.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ServerStatisticsRequest")]
    public class ServerStatisticsRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"connected_players")]
        public int connected_players;
    }
}
