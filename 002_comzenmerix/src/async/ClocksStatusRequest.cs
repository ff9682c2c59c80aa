/*
 * Message carrying one PlayerClock per seat of one game, the same entry type StatusReport keeps in
 * its clock field.
 */
using System;
using System.Collections.Generic;
namespace com.zenmerix.async
{
    /// <summary>The clocks of every seat of a game.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ClocksStatusRequest")]
    public class ClocksStatusRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        /// <summary>
        /// Empty, not null, if no clocks are sent.
        /// </summary>
        [ProtoBuf.ProtoMember(2, Name = @"clock")]
        public List<StatusReport.PlayerClock> clock = new List<StatusReport.PlayerClock>();
    }
}
