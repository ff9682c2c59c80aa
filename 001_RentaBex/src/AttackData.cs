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

/// <summary>
/// A possible merge of the open region OriginRegion into AttackedRegion by a tile placed on
/// NextTile, the free position between the Origin and Target tiles, with its effect on each player.
/// </summary>
public class AttackData
{
    public EdgeConnect EdgeConnection;
    public BoardPosition Origin;
    public BoardPosition NextTile;
    public BoardPosition Target;
    public ERegion RegionType;
    public Region OriginRegion;
    public Region AttackedRegion;
    public float OwnershipPoints;
    public Dictionary<CarcPlayer, float> ScoreGainByPlayer = new Dictionary<CarcPlayer, float>();
    public Dictionary<CarcPlayer, float> PotentielScoreGainByPlayer = new Dictionary<CarcPlayer, float>();
    public Dictionary<CarcPlayer, float> MeepleDiffByPlayer = new Dictionary<CarcPlayer, float>();
    /// <summary>
    /// Cells of the 7x7 section grid where the connection starts on the origin and target tiles.
    /// </summary>
    public UnityEngine.Vector2 OriginStartPosition;
    public UnityEngine.Vector2 TargetStartPosition;
    public List<CarcPlayer> MergedOwner = new List<CarcPlayer>();
    public List<TileData> PossibleTileToMakeConnection = new List<TileData>();
    public int NumbreOfBlockingAttack;
    public int NumberOfTilesMatchingToAttack;
    public bool IsAlreadyAttacked;
    public float ChanceToMerge;

	public AttackData ()
	{
	}
}
