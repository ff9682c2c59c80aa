using System.Collections.Generic;

/// <summary>
/// A free square from which an attack could be made, with the count of tiles that fit it.
/// </summary>
public class AttackAnchor
{
    public BoardPosition position;//Position unoccupied
    public int fittingTileToAttackCount;

	public AttackAnchor ()
	{
	}
}

/// <summary>
/// Groups the attack anchors and attacks that start from one tile.
/// </summary>
public class AttackSlotData
{
    public TileData tileData;
    public List<AttackAnchor> AssositeAttackAnchor = new List<AttackAnchor>();
    public List<AttackData> currentAttack = new List<AttackData>();

	public AttackSlotData ()
	{
	}
}
