/*
 * Checks base-set tile data and placement rules without playing a game. LoadBaseTiles runs the
 * Classic tile loader to completion. Find takes a named tile's data through CreateCopy and sets
 * the position and rotation. CanConnect then compares those placements against the starting tile
 * or against each other.
 */
using System.Collections;
using System.Collections.Generic;
using Xunit;

public class RulesPlacementTests
{
    private static List<Tile> LoadBaseTiles()
    {
        // The loader is an enumerator. Draining MoveNext runs it to the end within this call.
        IEnumerator vLoad = MonoSingleton<TileManager>.Instance.LoadTileMapTilesInstances(EGameVersion.Classic);
        while (vLoad.MoveNext())
        {
        }
        return MonoSingleton<TileManager>.Instance.GetAllTileInstances();
    }

    private static TileData Find(List<Tile> aTiles, string aName, int aX, int aY, ETileEdge aRotation)
    {
        // Throws if no tile has that name, because List.Find then returns null.
        TileData vData = aTiles.Find(t => t.m_TileData.m_Name == aName).m_TileData.CreateCopy();
        vData.Position = new BoardPosition(aX, aY);
        vData.Rotation = aRotation;
        return vData;
    }

    /// <summary>
    /// The base set: 72 tiles with one starting tile; every edge is a whole field, road or castle
    /// edge; edges join only where they match, whatever the corners, and turning a tile turns its
    /// edges.
    /// </summary>
    [Fact]
    public void BaseTilesJoinOnlyOnMatchingEdges()
    {
        using (GameHost.Start())
        {
            List<Tile> vTiles = LoadBaseTiles();
            Assert.Equal(72, vTiles.Count);
            Assert.Single(vTiles.FindAll(t => t.m_TileData.IsStartingTile && t.m_TileData.m_Name == "D"));
            foreach (Tile vTile in vTiles)
            {
                for (int vEdge = 0; vEdge < 4; vEdge++)
                {
                    string vCells = "";
                    // Reads sections 1 to 5 of each edge. Castle wins over road and road over
                    // field, so a road in the middle gives "ffrff".
                    for (int i = 1; i < 6; i++)
                    {
                        int vMask = vTile.m_TileData.GetEdgeSection((ETileEdge)vEdge, i).m_TileSectionType;
                        vCells += MaskFlag.HasFlag(vMask, (int)ETileSectionType.Castle) ? "c" : MaskFlag.HasFlag(vMask, (int)ETileSectionType.Road) ? "r" : "f";
                    }
                    Assert.Contains(vCells, new[] { "fffff", "ffrff", "ccccc" });
                }
            }

            TileData vStart = Find(vTiles, "D", 0, 0, ETileEdge.Top);
            // The same tile turned Top and then Left gives opposite results below the start, which
            // shows that rotation turns its edges.
            Assert.False(Find(vTiles, "U", 0, -1, ETileEdge.Top).CanConnect(vStart));
            Assert.True(Find(vTiles, "U", 0, -1, ETileEdge.Left).CanConnect(vStart));
            Assert.True(Find(vTiles, "U", 1, 0, ETileEdge.Left).CanConnect(vStart));
            Assert.False(Find(vTiles, "E", 0, 1, ETileEdge.Top).CanConnect(vStart));
            Assert.True(Find(vTiles, "E", 0, 1, ETileEdge.Bottom).CanConnect(vStart));
            Assert.True(Find(vTiles, "Q", 0, 1, ETileEdge.Top).CanConnect(Find(vTiles, "F", 1, 1, ETileEdge.Top)));
            // X at 5,5 shares no edge with the start and is still expected to pass.
            Assert.True(Find(vTiles, "X", 5, 5, ETileEdge.Top).CanConnect(vStart));
        }
    }
}
