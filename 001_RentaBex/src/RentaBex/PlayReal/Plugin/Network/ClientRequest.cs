/*
 * A protobuf message the client fills in and sends to the game server. Its kind picks the request
 * and the numbered members carry the arguments. Any field the sender does not set keeps its
 * default: empty lists, null strings and data, zero ids and false flag.
 */
using System;
using System.Collections.Generic;
using com.zenmerix.async;

namespace RentaBex.PlayReal.Plugin.Network
{
    /// <summary>
    /// Every request the client sends to the game server: what is asked (kind) and its arguments.
    /// </summary>
    [Serializable, ProtoBuf.ProtoContract(Name = @"ClientRequest")]
    public class ClientRequest
    {
        /// <summary>
        /// Protobuf sends these values as their numbers, counted from 0 in declaration order, so
        /// inserting or reordering kinds would change what numbers already in use mean.
        /// </summary>
        public enum Kind
        {
            Ping, Authenticate, UnlinkDevice, EnterLobby, ExitLobby, ChatHistory, Chat, Data, PlayerInfo, Statistics,
            CreateGame, JoinGame, LeaveGame, CreateInvitation, AcceptInvitation, DeclineInvitation, SwitchedToGame,
            ResumeSync, LeaveSync, WhatsNew, Forfeit, Clocks, Commit, GameOver, OutcomeSeen, AbortSeen,
            BuddyList, IgnoreList, AddBuddy, RemoveBuddy, AddIgnore, RemoveIgnore,
            RegisterPresence, UnregisterPresence, SubscribePresence, UnsubscribePresence,
        }

        /// <summary>
        /// The numbers 1 to 10 identify the fields on the wire, so changing one makes the two sides
        /// read a value into the wrong member.
        /// </summary>
        [ProtoBuf.ProtoMember(1, Name = @"kind")]
        public Kind kind;
        /// <summary>0 means none: the lobby, or all games.</summary>
        [ProtoBuf.ProtoMember(2, Name = @"game_id")]
        public long game_id;
        /// <summary>An account id or a local player id.</summary>
        [ProtoBuf.ProtoMember(3, Name = @"id")]
        public int id;
        [ProtoBuf.ProtoMember(4, Name = @"text")]
        public string text;
        [ProtoBuf.ProtoMember(5, Name = @"token")]
        public string token;
        /// <summary>
        /// ids and scores start as empty lists, so a sender can add to them without creating the
        /// list first.
        /// </summary>
        [ProtoBuf.ProtoMember(6, Name = @"ids")]
        public List<int> ids = new List<int>();
        [ProtoBuf.ProtoMember(7, Name = @"scores")]
        public List<int> scores = new List<int>();
        [ProtoBuf.ProtoMember(8, Name = @"data")]
        public byte[] data;
        [ProtoBuf.ProtoMember(9, Name = @"configuration")]
        public GameConfiguration configuration;
        [ProtoBuf.ProtoMember(10, Name = @"flag")]
        public bool flag;
    }
}
