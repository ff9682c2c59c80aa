using System;

namespace RentaBex.PlayReal.Allalor.Domain.GameState.Events
{
    /// <summary> The player PlayerLocalId plays with the colour Color (an index of GameManager.m_PlayerColor). </summary>
    [Serializable]
    public class PickedColorEvent : GameEvent
    {
        public int Color = -1;
    }
}
