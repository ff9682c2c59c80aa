/*
 * Keys for pooled object kinds, numbered by position from EMeepleFollower at 0; the later meeple
 * and tile entries sit at the end, and inserting earlier would renumber them.
 */
using UnityEngine;

public enum EPooledObject
{
    EMeepleFollower,
    EMeepleSlot,
    ESelectionTile,
    EDebuggingTileMarker,
    ETileGlow,
    ECastleTower,
    ERegionScore,
    EChatEntry,
    EMeepleAbbot,
    EMeepleBigFollower,
    EMeepleTakeBack,
    EDeadTile,
    ETileLeftHud,
    EAbbotCompass,
    ELeaderboardElement,
    ELeaderboardEmptyElement,
    ERuleTextElement,
    ERuleTitleElement,
    ERuleImageElement,
    ECreditTitle,
    ECreditSubTitle,
    ECreditName,
    EPlayerType,

    EMeeplePig,
    EMeepleBuilder,

	EMeepleFairy, 
	EMeepleDragon,

	ETileFairyShield,

	ETileDragonHistory,
	ETileDragonHistoryBlack,
    EMeepleGinger,
}
