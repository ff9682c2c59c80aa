
/// <summary>
/// Rule values shared by the scoring code.
/// </summary>
public static class Constants
{
    /// <summary> Points per tile and shield of a closed castle. </summary>
    public const int CLOSED_REGION_POINT_RULE = 2;

    /// <summary> Points per tile and shield of a castle still open at the end of the game. </summary>
    public const int CASTLE_OPEN_POINT_RULE = 1;

    /// <summary> Points per tile and shield of a closed castle with a cathedral. </summary>
    public const int CASTLE_WITH_CATHEDRALS_AND_CLOSED_POINT_RULE = 3;
}
