using System.Collections.Generic;

/// <summary>
/// The edges and sections through which a free position would join a region on an origin tile
/// to a region on a target tile (used by the AI).
/// </summary>
public class EdgeConnect
{
    public ETileEdge TileEdgeOrigine = ETileEdge.None;
    public ETileEdge TileEdgeTarget = ETileEdge.None;
    public TileSection TileSectionOrigin;
    public TileSection TileSectionTarget;
    public List<TileSection> TileSectionOrigins = new List<TileSection>();
    public List<TileSection> TileSectionTargets = new List<TileSection>();
}
