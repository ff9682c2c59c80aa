/*
 * Numbered error codes read from the code field of ErrorRequest; the numbers, not the names,
 * travel on the wire.
 */
namespace com.zenmerix.async
{
    /// <summary>Error codes the game server sends in an ErrorRequest.</summary>
    [ProtoBuf.ProtoContract(Name = @"ErrorCode")]
    public enum ErrorCode
    {
        /// <summary>
        /// Zero is the enum default, so an ErrorRequest without a code reads as this value.
        /// </summary>
        UNKNOWN_ERROR = 0,
        /// <summary>
        /// Renumbering any member changes how the codes the server sends are decoded.
        /// </summary>
        BAD_REQUEST = 1,
        CURRENT_PLAYER_IS_BOT = 2,
        DUPLICATE_SESSION = 3,
        INVITATION_DENIED = 4,
        INVITATION_FORBIDDEN = 5,
        MAINTENANCE_MODE = 6,
        NOT_YOUR_INVITATION = 7,
        NOT_YOUR_TURN = 8,
        PLAYER_ALREADY_IN_LOBBY = 9,
        PLAYER_NOT_IN_LOBBY = 10,
        TOO_MANY_OFFERS = 11,
        UNKNOW_DEVICE_TOKEN = 12,
        UNKNOW_GAME = 13,
        UNKNOW_PLAYER = 14,
        WRONG_STATE = 15,
        YOU_FORFEITED = 16,
        YOU_LEFT = 17,
        YOU_RAN_OUT_OF_TIME = 18,
        ALREADY_DISCONNECTED = 19,
        ALREADY_IN_THE_LOBBY = 20,
        NOT_IN_THE_LOBBY = 21,
        COULD_NOT_CREATE_GAME = 22,
        INVALID_LOBBY_GAME = 23,
    }
}
