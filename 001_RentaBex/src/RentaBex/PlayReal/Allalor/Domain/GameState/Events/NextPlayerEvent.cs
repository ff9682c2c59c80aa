using System;

namespace RentaBex.PlayReal.Allalor.Domain.GameState.Events
{
    /// <summary> The turn goes to NextPlayerLocalId. </summary>
    [Serializable]
    public class NextPlayerEvent : GameEvent
    {
        public int NextPlayerLocalId = -1;
    }
}
