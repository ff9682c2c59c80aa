using System;

namespace RentaBex.PlayReal.Allalor.Domain.GameState.Events
{
    /// <summary> The player who created the game and will start it. </summary>
    [Serializable]
    public class FirstPlayerEvent : GameEvent
    {
    }
}
