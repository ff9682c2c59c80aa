using System;

namespace RentaBex.PlayReal.Allalor.Domain.GameState.Events
{
    /// <summary> The current tile was placed at (X, Y) with the rotation Rotation. </summary>
    [Serializable]
    public class PlaceTileEvent : GameEvent
    {
        public int X;
        public int Y;
        public ETileEdge Rotation = ETileEdge.Top;
    }
}
