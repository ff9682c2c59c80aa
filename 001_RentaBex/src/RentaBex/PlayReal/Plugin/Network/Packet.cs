/*
 * Frames messages for the server stream: Write serializes a message with protobuf-net and prefixes
 * its length and table index, and Read reads the same header back, uses the index to pick the type
 * and deserializes the body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.zenmerix.async;

namespace RentaBex.PlayReal.Plugin.Network
{
    /// <summary>
    /// The game server's framing, both ways: body length, message type number (its index in the
    /// table below), then the protobuf body.
    /// </summary>
    public static class Packet
    {
        /// <summary>
        /// A type's position here is its number on the wire in both directions, so the peer must
        /// use the same order; moving or inserting an entry renumbers every type after it.
        /// </summary>
        private static readonly Type[] s_Types =
        {
            typeof(ClientRequest), typeof(PingRequest), typeof(ErrorRequest), typeof(AsyncConnectedRequest),
            typeof(AsyncConnectionErrorRequest), typeof(AsyncDeviceUnlinkedRequest), typeof(ClientDataRequest),
            typeof(LobbyEnteredRequest), typeof(LobbyExitedRequest), typeof(ClientChatHistoryRequest),
            typeof(ClientChatRequest), typeof(ClientChatBlockedRequest), typeof(List<SmallPlayer>),
            typeof(LobbyPlayerInfoRequest), typeof(PlayerInfoRequest), typeof(LobbyJoinDeniedRequest), typeof(GameList),
            typeof(LobbyGameCreatedRequest), typeof(LobbyNewPlayerRequest), typeof(LobbyPlayerLeftGameRequest),
            typeof(GameCreatedRequest), typeof(InvitationAnsweredRequest), typeof(GameForfeitedRequest),
            typeof(StatusReport), typeof(List<StatusReport>), typeof(GameAbortedRequest), typeof(ClocksStatusRequest),
            typeof(PlayerReplacedRequest), typeof(PlayerTimeoutRequest), typeof(ActionRequiredRequest),
            typeof(ActionCommitedRequest), typeof(PlayerPresenceUpdateRequest), typeof(ServerStatisticsRequest),
            typeof(AsyncBuddyAddedRequest), typeof(AsyncBuddyListContentRequest), typeof(AsyncIgnoreAddedRequest),
            typeof(AsyncIgnoreListContentRequest), typeof(AsyncIgnoreRemovedRequest), typeof(AsyncBuddyRemovedRequest),
            typeof(AsyncBuddyPresencePartialUpdateRequest),
        };

        public static void Write(Stream aStream, object aMessage)
        {
            // The body is serialized first so its length is known before the header is written.
            MemoryStream vBody = new MemoryStream();
            ProtoBuf.Meta.RuntimeTypeModel.Default.Serialize(vBody, aMessage);
            BinaryWriter vWriter = new BinaryWriter(aStream);
            // Two little-endian 4-byte ints precede the body: a 10-byte PingRequest goes out as
            // length 10, index 1, then the 10 body bytes, 18 bytes in all.
            vWriter.Write((int)vBody.Length);
            vWriter.Write(Array.IndexOf(s_Types, aMessage.GetType()));
            // GetBuffer can be longer than the data, so only Length bytes are copied.
            vWriter.Write(vBody.GetBuffer(), 0, (int)vBody.Length);
            vWriter.Flush();
        }

        /// <summary>Blocks until a whole message has arrived; throws when the stream ends.</summary>
        public static object Read(BinaryReader aReader)
        {
            int vLength = aReader.ReadInt32();
            Type vType = s_Types[aReader.ReadInt32()];
            byte[] vBody = aReader.ReadBytes(vLength);
            // ReadBytes returns fewer bytes when the stream ends mid-body.
            if (vBody.Length < vLength)
            {
                throw new EndOfStreamException();
            }
            return ProtoBuf.Meta.RuntimeTypeModel.Default.Deserialize(new MemoryStream(vBody), null, vType);
        }
    }
}
