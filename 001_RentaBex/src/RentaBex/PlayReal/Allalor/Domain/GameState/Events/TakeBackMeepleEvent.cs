using System;

namespace RentaBex.PlayReal.Allalor.Domain.GameState.Events
{
    /// <summary> The meeple of type MeepleType on the slot at grid cell (SlotX, SlotY) of the tile TileKey went back to its owner. </summary>
    [Serializable]
    public class TakeBackMeepleEvent : GameEvent
    {
        public int TileKey = -1;
        public EMeepleType MeepleType = EMeepleType.None;
        public float SlotX;
        public float SlotY;
    }
}
