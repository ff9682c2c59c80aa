
/// <summary>
/// A tile that fits a free position, with the rotations that fit there.
/// </summary>
public class TilePossibleEdgesPair
{
    public TileData tile;
    public ETileEdgeFlag edges = ETileEdgeFlag.None;

    public void Reset()
    {
        tile = null;
        edges = ETileEdgeFlag.None;
    }
}
