using System;

/// <summary>
/// One row of a tile's 7x7 grid of sections (row 0 is the top edge, column 0 the left edge).
/// </summary>
[Serializable]
public class TileLine
{
    public TileSection[] m_TileLine = new TileSection[TileData.GRID_SIZE];
}
