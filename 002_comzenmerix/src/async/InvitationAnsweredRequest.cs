/*
 * Message with one invitee's answer: the game id, whether it was accepted, and that invitee's
 * Player record.
 */
using System;
namespace com.zenmerix.async
{
    /// <summary>An invitee answered an invitation.</summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"InvitationAnsweredRequest")]
    public class InvitationAnsweredRequest
    {
        [ProtoBuf.ProtoMember(1, Name = @"game_id")]
        public long game_id;

        /// <summary>
        /// False when field 2 is absent.
        /// </summary>
        [ProtoBuf.ProtoMember(2, Name = @"accept")]
        public bool accept;

        [ProtoBuf.ProtoMember(3, Name = @"invitee")]
        public com.zenmerix.Player invitee;
    }
}
