using System;
using System.Collections.Generic;
namespace com.zenmerix.async
{
    /// <summary>The answers to an invitation game so far, and how long invitees have to answer.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"InvitationDetails")]
    public class InvitationDetails
    {
        [Serializable, ProtoBuf.ProtoContract(Name = @"Confirmation")]
        public class Confirmation
        {
            /// <summary>Local id of the seat inside the game.</summary>
            [ProtoBuf.ProtoMember(1, Name = @"player_id")]
            public int player_id;

            [ProtoBuf.ProtoMember(2, Name = @"accepted")]
            public bool accepted;
        }

        [ProtoBuf.ProtoMember(1, Name = @"confirmation")]
        public List<Confirmation> confirmation = new List<Confirmation>();

        /// <summary>Seconds from creation after which the invitation lapses.</summary>
        [ProtoBuf.ProtoMember(2, Name = @"timeout")]
        public int timeout;
    }
}
