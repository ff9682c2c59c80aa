/*
 * Tracks an abbey region: the middle tile plus the tiles around it, counted toward a 3x3 block of
 * nine. The tile count drives the rest: open edges and tiles still needed are nine minus the
 * count, the region closes at nine tiles or when forced, and its score equals the count.
 * ForceCloseRegion freezes the score in PointAtClose, and CompilePointsOnBoard then reports that
 * value instead of the live count. Instances come from a static pool: CreateNew takes one and
 * resets it, and ToPool clears it and hands it back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Region is validate in Player state: Validate -> Close Region -> Status Abbey close -> Check if near region
/// </summary>
public class AbbeyRegion : Region
{
    /// <summary>
    /// The full 3x3 block centered on the middle tile. With 5 tiles in the region,
    /// NumberOfOpenEdges and NumberTilesNeededToClose both return 9 - 5 = 4.
    /// </summary>
    protected const int NUMBER_REQUIRED_TILE = 9;

    private static FastPool<AbbeyRegion> m_Pool = new FastPool<AbbeyRegion>();

    /// <summary>
    /// Score captured by ForceCloseRegion and reported by CompilePointsOnBoard while isClosed is
    /// true; ResetRegion sets it back to zero.
    /// </summary>
    public float PointAtClose;

    private bool isClosed;

    /// <summary>
    /// Center of the 3x3 block, set through SetMiddleTile and cleared by ToPool. While it is null,
    /// GetFreePositions adds nothing and IsBlockedBy returns false.
    /// </summary>
    public TileData MiddleTile
    {
        get;
        protected set;
    }

    public AbbeyRegion()
    {
        RegionType = ERegion.Abbey;
        isClosed = false;
    }

    /// <summary>
    /// Appends to result, without clearing it, each of the eight neighbours of the middle tile that
    /// no region tile occupies. Each neighbour is checked against every region tile, looked up on
    /// Board by key. Example: with the middle at (4,4) and only (3,3) and (4,5) in the region, the
    /// other six neighbour positions are added.
    /// </summary>
    public override void GetFreePositions(List<BoardPosition> result)
    {
        if (IsRegionClosed() == true)
        {
            return;
        }
        //For Region Abbey, there may be only 1 Abbey in regions:
        if (MiddleTile != null)
        {
            //Works if somehow region tiles are placed around middle without the middle: 
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (i != 0 || j != 0)
                    {
                        bool bLocatedInRange = false;
                        for (int k = 0; k < _TileRegionData.Count; k++)
                        {
                            TileData lChildTile = Board.GetTileDataByID(_TileRegionData[k].m_TileDataKey);
                            if (lChildTile.Position.x == MiddleTile.Position.x + i &&
                                lChildTile.Position.y == MiddleTile.Position.y + j)
                            {
                                bLocatedInRange = true;
                                break;
                            }
                        }

                        if (!bLocatedInRange)
                        {
                            result.Add(new BoardPosition(MiddleTile.Position.x + i, MiddleTile.Position.y + j));
                        }
                    }
                }
            }
        }
    }

    public override int NumberOfOpenEdges()
    {
        return (NUMBER_REQUIRED_TILE - _TileRegionData.Count);
    }

    public override bool IsOccupied()
    {
        bool lOccupied = false;
        for (int i = 0; i < _Meeples.Count; i++)
        {
            if (_Meeples[i].Owner != null)
            {
                lOccupied = true;
                break;
            }
        }
        return lOccupied;
    }

    public override void SetMiddleTile(TileData aMiddleTile)
    {
        MiddleTile = aMiddleTile;
    }

    public override bool IsRegionClosed()
    {
        /*
         * We need to have 8 tiles around us or we need to be forced to close */
        return (_TileRegionData.Count >= NUMBER_REQUIRED_TILE || m_ForceToClose);
    }

    public override bool IsBlockedBy(Board aBoard, BoardPosition aBoardPosition)
    {
        if (MiddleTile != null)
        {
            BoardPosition lDistance = MiddleTile.Distance(aBoardPosition);
            //occupied if not on middle tile, but within 1 tile
            return (lDistance.x <= 1) && !(lDistance.y > 1);
        }
        return false;
    }

    public override int NumberTilesNeededToClose()
    {
        return NUMBER_REQUIRED_TILE - _TileRegionData.Count;
    }

    /// <summary>
    /// MiddleTile must be set, because it is resolved by key on aBoard so that the copy points at
    /// that board's tile data. The copy comes from the pool and is marked as a deep copy.
    /// </summary>
    public override Region CreateRegionCopy(Board aBoard)
    {
        AbbeyRegion lRegion = CreateNew();
        lRegion.IsDeepCopy = true;
        lRegion.MiddleTile = aBoard.GetTileDataByID(MiddleTile.m_Key);
        lRegion.PointAtClose = PointAtClose;
        lRegion.isClosed = isClosed;
        return lRegion;
    }

    #region API Region implementation
    public override void PartialReset()
    {
        base.PartialReset();
        isClosed = false;
        OnRegionClosed = Tile.OnRegionClose;
    }

    public override void ResetRegion()
    {
        base.ResetRegion();
        m_RegionMeepleSlotType = EMeepleSlotType.Abbey;
        isClosed = false;
        PointAtClose = 0.0f;
    }
    public static AbbeyRegion CreateNew()
    {
        AbbeyRegion lNewRegion = m_Pool.Get(false);
        lNewRegion.ResetRegion();
        return lNewRegion;
    }

    /// <summary>
    /// MiddleTile is cleared here because ResetRegion leaves it untouched, so a reused instance
    /// does not keep an old center.
    /// </summary>
    public override void ToPool()
    {
        MiddleTile = null;
        ResetRegion();
        m_Pool.Put(this, false);
    }

    #endregion

    #region Points

    /// <summary>
    /// Open edges are nine minus the tile count, so the sum is always 9 and the result is 9 minus
    /// m_ScoreOnBoard: 6 tiles with 6 on board gives 3. It reads m_ScoreOnBoard as last set, so
    /// CompilePointsOnBoard must run first for a current value.
    /// </summary>
    public override void CompilePotentielPointsOnBoard()
    {
        m_PotentielScore = 0;
        if (isClosed == true)
        {
            return;
        }
        //Ajoutees les points de si elle fermait a tel moment. 
        int lOpenEdges = NumberOfOpenEdges();
        m_PotentielScore =  _TileRegionData.Count + lOpenEdges;
        m_PotentielScore -= m_ScoreOnBoard;

    }

    /// <summary>
    /// The base call runs first. The score at that moment is then stored and the region flagged
    /// closed, so later point compilations return this frozen value.
    /// </summary>
    public override void ForceCloseRegion()
    {
        base.ForceCloseRegion();
        PointAtClose = GetRegionScore(false);
        isClosed = true;
    }

    /// <summary>
    /// Achievements are notified even when there are no owners. Score feedback appears on each tile
    /// only when owners exist, and the sound is skipped while a game is loading or when no
    /// SoundManager exists.
    /// </summary>
    protected override void CloseRegion()
    {
        var lOwners = GetRegionOwners();
        MonoSingleton<AchievementManager>.Instance.CompleteAbbey(lOwners);
        if (lOwners.Count != 0)
        {
            for (int i = 0; i < _TileRegionData.Count; i++)
            {
                TileManager.Instance.GetTileInstance(_TileRegionData[i].m_TileDataKey).ShowScoreFeedback(lOwners);
            }
        }
        base.CloseRegion();
        if (MonoSingleton<SoundManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.CompleteCloister, null);
        }
    }

    public override RegionReward EvaluateRegionRewards(bool aEndOfGame)
    {
        int lEnnemyCount = 1;
        return new RegionReward { PointsWon = lEnnemyCount * _TileRegionData.Count, m_ScoreType = EScoreType.Abbey };
    }

    public override int GetRegionScore(bool aEndOfGame)
    {
        return _TileRegionData.Count;
    }

    /// <summary>
    /// A closed region reports the frozen PointAtClose. An open one reports the live tile count, so
    /// 5 tiles gives 5.
    /// </summary>
    public override void CompilePointsOnBoard(bool forceCompile = false)
    {
        m_ScoreOnBoard = 0;
        if (isClosed == true)
        {
            m_ScoreOnBoard = PointAtClose;
            return;
        }
        m_ScoreOnBoard = _TileRegionData.Count;
    }
    #endregion
}
