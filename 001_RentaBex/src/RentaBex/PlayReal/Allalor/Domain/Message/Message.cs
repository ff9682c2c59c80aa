using RentaBex.PlayReal.Plugin.Domain.GameState;

namespace RentaBex.PlayReal.Allalor.Domain.Message
{
    /// <summary>
    /// A game state sent between the players of a game (through the server's data relay) or handed
    /// to the local game state, with what it is sent for.
    /// </summary>
    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class Message
    {
        [ProtoBuf.ProtoMember(1)]
        public GameStateBase State;

        [ProtoBuf.ProtoMember(2)]
        public MessageType Type;

        public Message()
        {
        }

        public Message(GameStateBase state, MessageType type)
        {
            State = state;
            Type = type;
        }
    }
}
