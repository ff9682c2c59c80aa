using System;
using System.Collections.Generic;

namespace RentaBex.PlayReal.Allalor.Domain.GameState.Events
{
    /// <summary>
    /// The setup of a game: expansions and options (MaskFlag values), the players (one entry per
    /// player in each list), their turn order, the first player and the draw order of the tiles.
    /// </summary>
    [Serializable]
    public class StartGameEvent : GameEvent
    {
        public int FirstPlayer = -1;
        public int Expansion;
        public int Option;
        public List<int> TileList = new List<int>();
        public new List<int> PlayerLocalId = new List<int>();
        public List<int> PlayerWWWId = new List<int>();
        public List<int> PlayerType = new List<int>();
        public List<string> PlayerName = new List<string>();
        public List<int> PlayerOrder = new List<int>();
    }
}
