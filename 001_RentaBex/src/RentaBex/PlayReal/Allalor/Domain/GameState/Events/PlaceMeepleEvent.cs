using System;

namespace RentaBex.PlayReal.Allalor.Domain.GameState.Events
{
    /// <summary> A meeple of type MeepleType was placed on the slot at grid cell (SlotX, SlotY) of the tile TileKey. </summary>
    [Serializable]
    public class PlaceMeepleEvent : GameEvent
    {
        public float SlotX;
        public float SlotY;
        public EMeepleType MeepleType = EMeepleType.None;
        public int TileKey = -1;
    }
}
