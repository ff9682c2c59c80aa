// A count of meeples, as held in CarcPlayer.MeeplesLeft.
global using MeepleQuantity = System.Int32;
