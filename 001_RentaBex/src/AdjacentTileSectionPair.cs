
/// <summary>
/// A section met in a walk over sections (a) and the section it was reached from (b).
/// </summary>
public class AdjacentTileSectionPair
{
    public TileSection a;
    public TileSection b;
}
