using System.Collections.Generic;

namespace RentaBex.PlayReal.Plugin.Domain.GameState
{
    /// <summary>
    /// The state of a game as it travels to and from the game server: the event log so far and
    /// the local ids of the players expected to act next.
    /// </summary>
    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class GameStateBase
    {
        [ProtoBuf.ProtoMember(1)]
        public List<IEvent> Events = new List<IEvent>();

        [ProtoBuf.ProtoMember(2)]
        public List<int> NextPlayers = new List<int>();

        /// <summary>
        /// Mends what decoding leaves behind: lists the wire left out become empty lists.
        /// </summary>
        public virtual void CheckGameState()
        {
            if (Events == null)
            {
                Events = new List<IEvent>();
            }
            if (NextPlayers == null)
            {
                NextPlayers = new List<int>();
            }
        }
    }
}
