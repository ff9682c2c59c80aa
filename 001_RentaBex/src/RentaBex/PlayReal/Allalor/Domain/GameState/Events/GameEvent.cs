using System;
using RentaBex.PlayReal.Plugin.Domain.GameState;

namespace RentaBex.PlayReal.Allalor.Domain.GameState.Events
{
    /// <summary>
    /// An entry of a game's event log: who recorded it (PlayerLocalId) and whose turn it was
    /// (PlayingPlayerLocalId, -1 before the first turn).
    /// </summary>
    [Serializable]
    public abstract class GameEvent : IEvent
    {
        public int PlayerLocalId = -1;
        public int PlayingPlayerLocalId = -1;
    }
}
