/*
 * Models a garden region: a 3x3 block centred on MiddleTile that closes once it holds 9 tiles or
 * is forced closed. Placement helpers list the empty neighbour cells and treat any position within
 * one step of the middle as blocked. Scoring gives one point per tile. Forcing the region closed
 * freezes the current tile count in PointAtClose, which CompilePointsOnBoard then reports instead
 * of the live count. Instances come from a static pool and are reset on both ends.
 */
using System;
using System.Collections.Generic;

public class GardenRegion : Region
{
    #region Bonus multiplicateur par case sur laquelle une région est attaché
    static FastPool<GardenRegion> m_Pool = new FastPool<GardenRegion>();

    

    #endregion

    /// <summary>
    /// A 3x3 block around the middle tile: 8 neighbours plus the middle.
    /// </summary>
    protected const int NUMBER_REQUIRED_TILE = 9;
    bool isClosed;
    private float PointAtClose;

    public TileData MiddleTile { get; protected set; }

    public static float PotentialPointMultiplier = 0.9f;

    public GardenRegion()
    {
        RegionType = ERegion.Garden;
        isClosed = false;
    }

    /// <summary>
    /// Adds each of the 8 cells around MiddleTile that no tile in this region occupies yet. For
    /// example, with the middle at (5,5) the candidates range over x and y from 4 to 6, excluding
    /// (5,5). Nothing is added when closed or when no middle tile is set.
    /// </summary>
    public override void GetFreePositions(List<BoardPosition> result)
    {
        if (IsRegionClosed())
            return;

        if (MiddleTile != null)
        {
            for(int x = -1; x <= 1;x++)
            {
                for(int y = -1; y <=1; y++)
                {
                    if (x != 0 || y != 0)
                    {
                        bool isUsed = false;
                        foreach(TileRegionData pos in _TileRegionData)
                        {
                            TileData data = Board.GetTileDataByID(pos.m_TileDataKey);
                            if (data.Position.x == MiddleTile.Position.x + x && data.Position.y == MiddleTile.Position.y + y)
                            {
                                isUsed = true;
                                break;
                            }
                        }
                        if (!isUsed)
                            result.Add(new BoardPosition(MiddleTile.Position.x + x, MiddleTile.Position.y + y));
                    }
                }
            }
        }
    }

    public override int NumberOfOpenEdges()
    {
        return 9 - _TileRegionData.Count;
    }

    public override bool IsOccupied()
    {

        bool meepleOnGarden = false;
        for (int i = 0; i < _Meeples.Count; i++)
        {
            // Meeples without an owner do not make the garden occupied.
            if (_Meeples[i].Owner != null)
            {
                meepleOnGarden = true;
            }
        }

        return meepleOnGarden;
    }

    #region override du MergeableRegion
    public override void SetMiddleTile(TileData aMiddleTile)
    {
        MiddleTile = aMiddleTile;
    }

    public override bool IsRegionClosed()
    {
        // Closes at 9 tiles even without forcing. m_ForceToClose covers a closure before the block
        // is full.
        return (_TileRegionData.Count >= 9) || m_ForceToClose;
    }
    
    public override int NumberTilesNeededToClose()
    {
        return (NUMBER_REQUIRED_TILE - _TileRegionData.Count);
    }

    public override bool IsBlockedBy(Board aBoard, BoardPosition aBoardPosition)
    {
        if (MiddleTile != null)
        {
            // Blocked when both components of the distance from the middle tile are at most 1,
            // which is the 3x3 area.
            BoardPosition delta = MiddleTile.Distance(aBoardPosition);
            return (delta.x <= 1 && delta.y <= 1);
        }
        return false;
    }

    /// <summary>
    /// The copy resolves its middle tile on the target board by key and carries the frozen close
    /// points and closed state. It is flagged as a deep copy. MiddleTile must be set, as its key is
    /// read.
    /// </summary>
    public override Region CreateRegionCopy(Board aBoard)
    {
        GardenRegion copiedRegion = CreateNew();
        copiedRegion.IsDeepCopy = true;
        copiedRegion .MiddleTile = aBoard.GetTileDataByID(MiddleTile.m_Key);
        copiedRegion.PointAtClose = PointAtClose;
        copiedRegion.isClosed = isClosed;
        return copiedRegion;
    }
    #endregion

    #region Region Management
    public static GardenRegion CreateNew()
    {
        GardenRegion newGardenRegion = m_Pool.Get(false);
        newGardenRegion.ResetRegion();
        return newGardenRegion;
    }

    /// <summary>
    /// MiddleTile is cleared so a pooled instance keeps no tile from an earlier board.
    /// </summary>
    public override void ToPool()
    {
        MiddleTile = null;
        ResetRegion();
        m_Pool.Put(this, false);
    }

    public override void PartialReset()
    {
        base.PartialReset();
        isClosed = false;
        OnRegionClosed = Tile.OnRegionClose;
    }

    public override void ResetRegion()
    {
        base.ResetRegion();
        isClosed = false;
        m_RegionMeepleSlotType = EMeepleSlotType.Garden;
        PointAtClose = 0.0f;
    }

    public override void CompilePotentielPointsOnBoard()
    {
        m_PotentielScore = 0;
        if (isClosed)
            return;
        // The two terms always sum to 9, so an open garden's potential is 9 minus m_ScoreOnBoard.
        // With 6 tiles scored, that is 3.
        m_PotentielScore = _TileRegionData.Count + (9 - _TileRegionData.Count);
        m_PotentielScore -= m_ScoreOnBoard;
    }
    #endregion

    /// <summary>
    /// Score feedback is shown on every tile before the base close runs. The sound is skipped while
    /// a saved game is loading.
    /// </summary>
    protected override void CloseRegion()
    {
        for (int i = 0; i < _TileRegionData.Count; i++)
        {
            TileManager.Instance.GetTileInstance(_TileRegionData[i].m_TileDataKey).ShowScoreFeedback(GetRegionOwners());
        }

        base.CloseRegion();


        if (SoundManager.IsInstantiated)
        {
            if (!GameManager.Instance.GameInfo.CarcGameState.IsLoading)
            {
                SoundManager.Instance.PlaySound(ESFXs.CompleteCloister, null);

            }
        }
    }

    #region Gestion du score
    public override int GetRegionScore(bool aEndOfGame)
    {
        return _TileRegionData.Count;
    }

    /// <summary>
    /// One point per tile, so a full garden earns 9 and a forced close with 6 tiles earns 6.
    /// </summary>
    public override RegionReward EvaluateRegionRewards(bool aEndOfGame)
    {
        const int pointPerRegion = 1;
        RegionReward rewards = new RegionReward()
        {
            PointsWon = pointPerRegion * _TileRegionData.Count,
            m_ScoreType = EScoreType.Garden
        };

        return rewards;
    }


    public override void CompilePointsOnBoard(bool forceCompile = false)
    {
        m_ScoreOnBoard = 0;
        if (isClosed)
        {
            m_ScoreOnBoard = PointAtClose;
            return;
        }
        m_ScoreOnBoard = _TileRegionData.Count;
    }
    
    /// <summary>
    /// Freezes the score at the moment of forcing, so later tile changes do not alter what
    /// CompilePointsOnBoard reports.
    /// </summary>
    public override void ForceCloseRegion()
    {
        base.ForceCloseRegion();
        PointAtClose = GetRegionScore(false);
        isClosed = true;
    }
    #endregion
}
