
/// <summary>
/// What a selection on the board is for; listeners attach to one of these.
/// </summary>
public enum EInputSelectionOrder
{
    None,
    TilePlacement,
    TileRotation,
    PlaceMeeple,
    TakeBackMeeple,
}
