using System.Collections.Generic;

/// <summary>
/// One edge of a region on a tile. An open edge faces a free position (FreePosition) and Edge is the
/// side of the tile it is on. A closed edge is seen from the neighbouring tile that closes it: Edge
/// is the side on that tile, Side the side on the region's tile, FreePosition the region's tile.
/// </summary>
public class EdgeData
{
    public ETileEdge Edge = ETileEdge.None;
    public ETileEdge Side = ETileEdge.None;
    public TileSection Section;
    public int TileDataKey = -1;
    public BoardPosition FreePosition;

    public static EdgeData Create(ETileEdge aEdge, TileSection aSection, int aTileDataKey, BoardPosition aPosition, ETileEdge aSide = ETileEdge.None)
    {
        EdgeData lEdge = new EdgeData();
        lEdge.Edge = aEdge;
        lEdge.Side = aSide;
        lEdge.Section = aSection;
        lEdge.TileDataKey = aTileDataKey;
        lEdge.FreePosition = aPosition == null ? null : new BoardPosition(aPosition);
        return lEdge;
    }

    public static bool ContainsSide(List<EdgeData> aEdges, ETileEdge aSide)
    {
        for (int i = 0; i < aEdges.Count; ++i)
        {
            if (aEdges[i].Side == aSide)
            {
                return true;
            }
        }
        return false;
    }

    public static bool ContainsEdge(List<EdgeData> aEdges, ETileEdge aEdge)
    {
        for (int i = 0; i < aEdges.Count; ++i)
        {
            if (aEdges[i].Edge == aEdge)
            {
                return true;
            }
        }
        return false;
    }

    public EdgeData CreateCopy()
    {
        return Create(Edge, Section, TileDataKey, FreePosition, Side);
    }

    public override string ToString()
    {
        return "EdgeData{" + Edge + "/" + Side + " tile:" + TileDataKey + " pos:" + FreePosition + "}";
    }
}
