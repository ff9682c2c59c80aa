
/// <summary>
/// A free position where the current tile fits, with the set of rotations that fit there.
/// </summary>
public class TileConnection
{
    public BoardPosition m_Pos;
    public ETileEdgeFlag m_Rotation = ETileEdgeFlag.None;

    public TileConnection()
    {
    }

    public TileConnection(BoardPosition aPos)
    {
        m_Pos = aPos;
    }

    public override string ToString()
    {
        return "TileConnection{" + m_Pos + " " + m_Rotation + "}";
    }
}
