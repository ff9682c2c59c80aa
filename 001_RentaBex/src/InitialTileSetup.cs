using System;
using UnityEngine;

/// <summary>
/// One tile already on the board when an expansion tutorial starts: where and how it lies, who
/// played it, and the meeple on it if any (MeepleType is an EMeepleType value).
/// </summary>
[Serializable]
public class InitialTileSetup
{
    public Vector2Int Position;
    public int Rotation;
    public bool PlayedByBot;
    public bool HaveMeeple;
    public int MeeplePositionIndex;
    public int MeepleType;
}
