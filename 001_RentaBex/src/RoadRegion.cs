/*
 * A road region in the board's region graph. It counts inns on the road and reuses instances
 * through a static pool. Inn counts are pushed up to ParentRegion when they change and summed on
 * merge. Roads score 1 point per tile without an inn, 2 per tile with an inn when closed, and 0
 * with an inn when still open. The Compile methods produce estimates weighted by ChanceToClose.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NodeEditorFramework;

public class RoadRegion : MergeableRegion
{
    /// <summary>
    /// Instances come out through CreateNew and go back through ToPool, and both paths call
    /// ResetRegion.
    /// </summary>
    private static FastPool<RoadRegion> m_Pool = new FastPool<RoadRegion>();
    private int _NumberOfInn;

    public RoadRegion() : base()
    {
        RegionType = ERegion.Road;
    }

    /// <summary>
    /// This is 1 point per tile, or 2 when any inn is on the road.
    /// </summary>
    public override float PointByTileOnClose()
    {
        float lPoint = 1;

        if (_NumberOfInn > 0)
        {
            lPoint = 2;
        }

        return lPoint;
    }

    /// <summary>
    /// Only the inn count is carried over into the pooled, freshly reset instance.
    /// </summary>
    public override MergeableRegion CreateMergeableRegionCopy()
    {
        RoadRegion lRegion = RoadRegion.CreateNew();
        lRegion.ResetRegion();
        lRegion._NumberOfInn = _NumberOfInn;

        return lRegion;
    }

    public static RoadRegion CreateNew()
    {
        RoadRegion lNewRegion = m_Pool.Get();
        lNewRegion.ResetRegion();
        return lNewRegion;
    }

    public override void ResetRegion()
    {
        base.ResetRegion();
        m_RegionMeepleSlotType = EMeepleSlotType.Road;
        _NumberOfInn = 0;
    }

    public override void ToPool()
    {
        ResetRegion();
        m_Pool.Put(this);
    }

    public override int NumberTilesNeededToClose()
    {
        return 0;
    }

    /// <summary>
    /// Every ancestor reached through ParentRegion, cast as RoadRegion, gets the same change, so a
    /// root's count includes its children's inns. RemoveInnOnRoad undoes it the same way.
    /// </summary>
    public void AddInnOnRoad()
    {
        _NumberOfInn++;
        if (ParentRegion != null)
        {
            (ParentRegion as RoadRegion).AddInnOnRoad();
        }
    }

    public void RemoveInnOnRoad()
    {
        _NumberOfInn--;
        if (ParentRegion != null)
        {
            (ParentRegion as RoadRegion).RemoveInnOnRoad();
        }
    }

    public void CloseRoadRegion()
    {
        // Achievements receive the owners, the tile count and whether an inn is present. The sound
        // is skipped while a game is loading. Each tile then shows score feedback and starts road
        // construction at its meeple slot before OnRoadCompleted is dispatched.
        List<CarcPlayer> lRegionOwners = GetRegionOwners();
        MonoSingleton<AchievementManager>.Instance.CompleteRoad(lRegionOwners, GetNbTiles(), _NumberOfInn > 0);

        if (MonoSingleton<SoundManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.CompleteRoad);
        }

        for (int i = 0; i < _TileRegionData.Count; i++)
        {
            Tile lTile = MonoSingleton<TileManager>.Instance.GetTileInstance(_TileRegionData[i].m_TileDataKey);
            lTile.ShowScoreFeedback(lRegionOwners);
            lTile.BeingRoadConstruction(_TileRegionData[i].m_MeepleSlot);
        }

        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnRoadCompleted, lRegionOwners);

    }

    public override void MergeChildElements(Region aChildRegion)
    {
        base.MergeChildElements(aChildRegion);

        // The child's inns are added to this region, so a merged road keeps the total count.
        _NumberOfInn += (aChildRegion as RoadRegion)._NumberOfInn;
    }

    public override void CompilePotentielPointsOnBoard()
    {
        m_PotentielScore = 0;
        float lpggbChance = ChanceToClose();
        // No open edge means the road is complete, so the chance is forced to 1.
        if (_NumberOpenEdge <= 0)
        {
            lpggbChance = 1.0f;
        }
        int totalFreePositionsAroundRoad = 0;
        List<BoardPosition> lFreePositions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(lFreePositions);
        AICanvas graph = MonoSingleton<GameManager>.Instance.Game.AICanvas;

        // When the AI player owns this road, only free positions not yet recorded under this
        // RegionType on the canvas are counted. They are recorded as they are counted, so another
        // road region does not count them again. In every other case the open-edge count is used.
        if (null != graph && IsOwner(graph.AIPlayer))
        {
            foreach (BoardPosition pos in lFreePositions)
            {
                // Recalculate free position only for us
                if (!graph.AiFreePosByRegion.ContainsKey(RegionType))
                {
                    graph.AiFreePosByRegion.Add(RegionType, new List<BoardPosition>());
                }
                if (!graph.AiFreePosByRegion[RegionType].Contains(pos))
                {
                    graph.AiFreePosByRegion[RegionType].Add(pos);
                    totalFreePositionsAroundRoad++;
                }
            }
        }
        else
        {
            totalFreePositionsAroundRoad = _NumberOpenEdge;
        }
        FastPoolUtil.Put(lFreePositions);

        // For 4 tiles, 3 free positions and a chance of 0.5: without an inn, 4 + 1.5 = 5.5; with
        // an inn, (4 + 1.5) * 1.0 = 5.5. The latest m_ScoreOnBoard from CompilePointsOnBoard is
        // then subtracted.
        if (_NumberOfInn > 0)
        {
            m_PotentielScore = (GetNbTiles() + totalFreePositionsAroundRoad * lpggbChance) * (2 * lpggbChance);
        }
        else
        {
            m_PotentielScore = GetNbTiles() + totalFreePositionsAroundRoad * lpggbChance;
        }

        m_PotentielScore -= m_ScoreOnBoard;
    }

    public override void CompilePointsOnBoard(bool forceCompile = false)
    {
        m_ScoreOnBoard = 0;
        float lpggbChance =  ChanceToClose();

        if (_NumberOpenEdge <= 0)
        {
            lpggbChance = 1.0f;
        }

        // For 5 tiles with an inn: closed gives 10, and open with a chance of 0.4 gives 2. Without
        // an inn the result is always 5, whatever the chance.
        if (_NumberOfInn > 0)
        {
            if (IsRegionClosed())
            {
                m_ScoreOnBoard = GetNbTiles() * 2f;
            }
            else
            {
                m_ScoreOnBoard = GetNbTiles() * 1f * lpggbChance;
            }
        }
        else
        {
            m_ScoreOnBoard = GetNbTiles();
        }
    }

    public override int GetRegionScore(bool aEndOfGame)
    {
        // A child region only logs an error here and still computes a score.
        if (ParentRegion != null)
        {
            Debug.LogError("ERROR: we asked a child region to evaluate its worth, this should never happen. ");
        }
        int lPoints = 1;
        if (_NumberOfInn > 0)
        {
            if (_NumberOpenEdge > 0) 
            {
                lPoints = 0;
            }
            else
            {
                lPoints = 2;
            }
        }

        // For 3 tiles: no inn gives 3, an inn on a closed road gives 6, and an inn with an open
        // edge gives 0. aEndOfGame does not change the result.
        int lMultiplier = GetNbTiles() * lPoints;

        return lMultiplier;
    }

    public override RegionReward EvaluateRegionRewards(bool aEndOfGame)
    {
        RegionReward lReward = new RegionReward()
        {
            m_ScoreType = EScoreType.Road
        };
        lReward.PointsWon = GetRegionScore(aEndOfGame);

        return lReward;

    }

    public int NumberOnInns
    {
        get { return _NumberOfInn; }
    }

    public override void RemoveMeepleFromRegion(MeepleData aMeepleToRemoveFromRegion)
    {
        base.RemoveMeepleFromRegion(aMeepleToRemoveFromRegion);
        // Only on a root region, removing a Follower or BigFollower leads to a check of that
        // owner's Builder through ValidateRemoveBuilderOrPigFromRegion.
        if (ParentRegion == null)
        {
            if (aMeepleToRemoveFromRegion.MeepleType == EMeepleType.Follower || aMeepleToRemoveFromRegion.MeepleType == EMeepleType.BigFollower)
            {
                ValidateRemoveBuilderOrPigFromRegion(aMeepleToRemoveFromRegion.Owner, EMeepleType.Builder);
            }
        }
    }
}
