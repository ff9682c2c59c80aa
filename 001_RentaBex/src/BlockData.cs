/// <summary>
/// An open region that one placement could cap with a non-matching edge, for one of its owners.
/// </summary>
public class BlockData
{
    public Region BlockedRegion;
    /// <summary>
    /// True when the owner is the player the block is not aimed at.
    /// </summary>
    public bool IsPlayerWeWontBlock;

    public BlockData(Region aRegion, bool aIsPlayerWeWontBlock)
    {
        BlockedRegion = aRegion;
        IsPlayerWeWontBlock = aIsPlayerWeWontBlock;
    }
}
