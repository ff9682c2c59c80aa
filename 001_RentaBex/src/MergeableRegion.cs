/*
 * Regions that can be nested under a parent of the same runtime type form a tree whose links are
 * GUIDs, resolved through Board.BoardState on each access. Changes made on any node to open-edge
 * counts, open edges, meeples, tiles and attributes are forwarded up the parent chain, so the root
 * accumulates the whole merged region. Closure and chance queries read the root, and ChanceToClose
 * caches its estimate there, keyed on the board's last placed tile. UpdateMergeData walks the
 * root's free positions to find and rate possible attacks, then fills m_AttackPotentielScore with
 * per-player gains. Lists borrowed from FastPoolUtil are handed back on every return path of the
 * method that borrowed them.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MergeableRegion : Region
{
    /// <summary>
    /// GUID of the parent region, or -1 when detached; the setter writes -1 for a null parent and
    /// ResetRegion restores it.
    /// </summary>
    protected int      _ParentRegionGuid;

    /// <summary>
    /// Resolved anew on every get, so the parent seen is whatever BoardState holds under the stored
    /// GUID, and the result is null when that region isn't a MergeableRegion.
    /// </summary>
    public MergeableRegion ParentRegion
    {
        get
        {
            return Board.BoardState.GetRegion(_ParentRegionGuid) as MergeableRegion;
        }
        set
        {
            // Parent and child must share the exact runtime type, compared with GetType, so a
            // subclass doesn't match; a mismatch is logged only when both debug switches are on
            // and leaves the stored GUID unchanged.
            if (this != null && value != null && GetType() != value.GetType())
            {
                if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
                    Debug.LogError("ERROR: Trying to add a region of type "
                        + value.GetType() + " to a region of type "
                        + GetType());
                return;
            }

            _ParentRegionGuid = value == null ? -1 : value.GUID;
        }
    }

    /// <summary>
    /// GUIDs of direct children only; grandchildren stay listed on their own parents.
    /// AddChildRegion, HasSameChildRegions, ContainsGUIDS and CloseRegion iterate it without a null
    /// check, so ResetRegion or CreateRegionCopy must have created it first.
    /// </summary>
    public List<int>    _ChildRegions { get; protected set; }
    public int          _TotalNumberEdge { get; protected set; }
    /// <summary>
    /// This counter is kept apart from _OpenEdges: IncrementNumberOfEdges and
    /// DecrementNumberOfEdges change it, while OpenEdges and CloseEdges change the list, so callers
    /// must update both. IsRegionClosed reads the counter, and NumberOfOpenEdges reads the list.
    /// </summary>
    public int          _NumberOpenEdge { get; protected set; }
    public List<EdgeData> _OpenEdges = new List<EdgeData>();

    public List<AttackData> AllPossibleAttack = new List<AttackData>();

    /// <summary>
    /// The key, position and rotation of Board.LastTilePlaced when _ChanceToClose was last
    /// computed; -1 in both the chance and the key marks "not computed". ChanceToClose reads only
    /// the root's copies.
    /// </summary>
    int     _LastTilePlacedKeyAfterCalculateChanceToClose;
    BoardPosition _LastTilePlacedPositionAfterCalculateChanceToClose;
    ETileEdge _LastTilePlacedRotationAfterCalculateChanceToClose;
    float   _ChanceToClose = -1;

    /// <summary>
    /// Recurses up the parent chain, resolving one GUID per level, and returns the first region
    /// with no parent; a detached region is its own root.
    /// </summary>
    public override Region GetRootRegion()
    {
        return ParentRegion == null ? this : ParentRegion.GetRootRegion();
    }

    public abstract MergeableRegion CreateMergeableRegionCopy();
    /// <summary>
    /// Produces a subclass copy through CreateMergeableRegionCopy and copies the tree state onto
    /// it: the same parent GUID, a new child list with the same GUIDs, a new open-edge list with
    /// the same EdgeData entries, and both counters.
    /// </summary>
    public override Region CreateRegionCopy(Board aBoard)
    {
        MergeableRegion lCopyRegion = CreateMergeableRegionCopy();
        // Marks the copy so that ValidateRemoveBuilderOrPigFromRegion won't send meeples back to
        // players or pools from it.
        lCopyRegion.IsDeepCopy = true;
        lCopyRegion.ParentRegion = ParentRegion;
        // The source's own list is created if missing, so the copy loop below can iterate it.
        if(_ChildRegions == null)
        {
            _ChildRegions = new List<int>();
        }
        if(lCopyRegion._ChildRegions != null)
        {
            lCopyRegion._ChildRegions.Clear();
        }
        else
        {
            lCopyRegion._ChildRegions = new List<int>();
        }
        foreach (int lRegion in _ChildRegions)
        {
            lCopyRegion._ChildRegions.Add(lRegion);
        }

        if(lCopyRegion._OpenEdges != null)
        {
            lCopyRegion._OpenEdges.Clear();
        }
        else
        {
            lCopyRegion._OpenEdges = new List<EdgeData>();
        }
        foreach (EdgeData lEdgeData in _OpenEdges)
        {
            lCopyRegion._OpenEdges.Add(lEdgeData);
        }
        lCopyRegion._NumberOpenEdge = _NumberOpenEdge;
        lCopyRegion._TotalNumberEdge = _TotalNumberEdge;

        // The copy takes the source's cached chance along with its last-tile key, so neither
        // will recompute until another tile is placed.
        lCopyRegion._ChanceToClose = _ChanceToClose;
        lCopyRegion._LastTilePlacedKeyAfterCalculateChanceToClose = _LastTilePlacedKeyAfterCalculateChanceToClose;
        lCopyRegion._LastTilePlacedPositionAfterCalculateChanceToClose = _LastTilePlacedPositionAfterCalculateChanceToClose;
        lCopyRegion._LastTilePlacedRotationAfterCalculateChanceToClose = _LastTilePlacedRotationAfterCalculateChanceToClose;
        return lCopyRegion;
    }

    /// <summary>
    /// Returns the region to an empty, parentless state. Children, counters, open edges and attacks
    /// are cleared, and the close-chance cache is set back to the markers that ChanceToClose
    /// compares against the board's last tile.
    /// </summary>
    public override void ResetRegion()
    {
        if(_ChildRegions != null)
        {
            _ChildRegions.Clear();
        }
        else
        {
            _ChildRegions = new List<int>();
        }
        _NumberOpenEdge = 0;
        _TotalNumberEdge = 0;
        _OpenEdges.Clear();
        _ParentRegionGuid = -1;
        _OpenEdges.Clear();
        _ChanceToClose = -1;
        _LastTilePlacedKeyAfterCalculateChanceToClose = -1;
        _LastTilePlacedPositionAfterCalculateChanceToClose = null;
        _LastTilePlacedRotationAfterCalculateChanceToClose = ETileEdge.None;
        base.ResetRegion();
        AllPossibleAttack.Clear();
	}

    /// <summary>
    /// Counts this node's list, which also holds edges forwarded from children by OpenEdges; unlike
    /// IsRegionClosed, it doesn't consult the root.
    /// </summary>
    public override int NumberOfOpenEdges()
    {
        return _OpenEdges != null ? _OpenEdges.Count : 0;
    }

    /// <summary>
    /// One-way subset test: true when every child GUID here also appears in aOtherRegion. Extra
    /// children there are ignored, and an empty list here gives true. Example: {3,5} against
    /// {3,5,8} is true, while {3,5,8} against {3,5} is false.
    /// </summary>
    public bool HasSameChildRegions(MergeableRegion aOtherRegion)
    {
        foreach (int lChildRegion in _ChildRegions)
        {
            if (!aOtherRegion._ChildRegions.Exists(r => r == lChildRegion))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Falls back to the direct child GUIDs only when the base check fails; grandchildren are not
    /// searched.
    /// </summary>
    public override bool ContainsGUIDS(int guid)
    {
        bool lResult = base.ContainsGUIDS(guid);
        if(!lResult)
        {
            foreach (int lChildRegion in _ChildRegions)
            {
                lResult = lChildRegion == guid;
                if (lResult)
                {
                    break;
                }
            }
        }
        return lResult;
    }

    /// <summary>
    /// Always judged on the root's counter, so every node of a merged tree reports the same state;
    /// a count driven below zero also reads as closed.
    /// </summary>
    public override bool IsRegionClosed()
    {
        return ((MergeableRegion)GetRootRegion())._NumberOpenEdge <= 0;
    }

    /// <summary>
    /// The estimate lives on the root, so all nodes of a tree share one cached value. It is
    /// recomputed only when the key, position or rotation of Board.LastTilePlaced differs from what
    /// the root recorded; between placements, repeated calls reuse it.
    /// </summary>
    public override float ChanceToClose()
    {
        MergeableRegion lRootRegion = ((MergeableRegion)GetRootRegion());
        if(Board.LastTilePlaced.m_Key != lRootRegion._LastTilePlacedKeyAfterCalculateChanceToClose
        || Board.LastTilePlaced.Position != lRootRegion._LastTilePlacedPositionAfterCalculateChanceToClose
        || Board.LastTilePlaced.Rotation != lRootRegion._LastTilePlacedRotationAfterCalculateChanceToClose)
        {
            lRootRegion._ChanceToClose = lRootRegion.CalculateChanceToClose();
            lRootRegion._LastTilePlacedKeyAfterCalculateChanceToClose = Board.LastTilePlaced.m_Key;
            lRootRegion._LastTilePlacedPositionAfterCalculateChanceToClose = Board.LastTilePlaced.Position;
            lRootRegion._LastTilePlacedRotationAfterCalculateChanceToClose = Board.LastTilePlaced.Rotation;
        }
        return lRootRegion._ChanceToClose;
    }

    /// <summary>
    /// Scores how likely the root's free positions are to be filled by fitting tiles. Reading
    /// Combinaison(n, k) as n choose k, each position contributes 1 − C(n−b, k)/C(n, k), the chance
    /// that k draws from n tiles include one of b fitting tiles. The factors are multiplied, then
    /// reduced by half the largest block chance recorded on the board for those positions.
    /// </summary>
    float CalculateChanceToClose()
    {
        Region lRootRegion = GetRootRegion();
        if (IsRegionClosed())
        {
            return 1.0f;
        }

        // One less than the board's remaining tile count; when that is zero or below, the region
        // is scored 0.
        int lTileLeftCount = MonoSingleton<GameManager>.Instance.Game.Board.TileLeftCount - 1;
        if (lTileLeftCount <= 0)
        {
            return 0.0f;
        }

        // Holds the remaining tiles divided by the player count with integer division, used as the
        // number of draws k; for 9 tiles and 3 players it is 3.
        int lPlayerCount = lTileLeftCount / MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount;

        List<BoardPosition> lFreePositions = FastPoolUtil.GetListBoardPositions();
        lRootRegion.GetFreePositions(lFreePositions);
        // A region with more free-position entries than k draws is scored 0 straight away.
        if (lFreePositions.Count > lPlayerCount)
        {
            FastPoolUtil.Put(lFreePositions);
            return 0.0f;
        }

        float lChance = 1;
        float lChanceToBlockAtSameSpotMod = 0.0f;
        foreach (BoardPosition lPos in lFreePositions)
        {
            float lSubChance = 0.0f;
            // A position that no remaining tile fits makes the whole chance 0, returned at once.
            float lSpotNumber = Board.GetPossibleTilesCount(lPos);
            if (lSpotNumber == 0)
            {
                FastPoolUtil.Put(lFreePositions);
                return 0.0f;
            }

            // The fitting-tile count is divided by 1.1 and truncated later, when subtracted from
            // n. Example: n 9, k 3 and lSpotNumber 3 give b ≈ 2.727 and (int)(9 − 2.727) = 6.
            // C(9,3) is 84 and C(6,3) is 20, so the factor is (84−20)/84 ≈ 0.762.
            float lAdjacentBlockingTileAllPlayerCount = lSpotNumber / 1.1f;

            ulong lTotalTileCombinaison = MathUtil.Combinaison(lTileLeftCount, lPlayerCount);
            ulong lBlockedTileCombinaison = 0;
            // When C(n,k) reaches long.MaxValue, both n and k are halved by integer division, and
            // the blocked count uses (n − b)/2, keeping the ulong values in range while only
            // approximating the ratio.
            if (lTotalTileCombinaison >= (ulong)long.MaxValue)
            {
                lTotalTileCombinaison = MathUtil.Combinaison(lTileLeftCount/2, lPlayerCount/2);
                lBlockedTileCombinaison = MathUtil.Combinaison((int)(lTileLeftCount - lAdjacentBlockingTileAllPlayerCount) / 2, lPlayerCount/2);
            }
            else
            {
                lBlockedTileCombinaison = MathUtil.Combinaison((int)(lTileLeftCount - lAdjacentBlockingTileAllPlayerCount), lPlayerCount);
            } 
            // A zero total would divide by zero below, so 0 is returned, with the pooled list
            // handed back first.
            if (lTotalTileCombinaison == 0)
            {
                FastPoolUtil.Put(lFreePositions);
                return 0.0f;
            }
                
            lSubChance = (float)(lTotalTileCombinaison - lBlockedTileCombinaison) / (float)lTotalTileCombinaison;
            lChance *= lSubChance;

            // Only the largest m_ChanceToBlockPos value among the free positions is kept, not a
            // sum.
            if (Board.m_ChanceToBlockPos.ContainsKey(lPos))
            {
                float lValue = Board.m_ChanceToBlockPos[lPos];
                if (lValue > lChanceToBlockAtSameSpotMod)
                    lChanceToBlockAtSameSpotMod = lValue;
            }
        }

        FastPoolUtil.Put(lFreePositions);

        // Example: a product of 0.76 and a largest block value of 0.4 give 0.76 − 0.2 = 0.56;
        // Mathf.Max keeps the result from going negative.
        lChance -= (lChanceToBlockAtSameSpotMod / 2);

        return Mathf.Max(lChance,0.0f);
    }


    /// <summary>
    /// True when aBoardPosition is among the free positions adjacent to any tile of this region,
    /// checked only while this node's own counter shows open edges. Coordinates are compared by x
    /// and y directly, and each tile's pooled list is handed back before the next tile or the early
    /// return.
    /// </summary>
    public override bool IsBlockedBy(Board aBoard, BoardPosition aBoardPosition)
    {
        if (_NumberOpenEdge > 0)
        {
            for (int lTileDataIndex = 0; lTileDataIndex < _TileRegionData.Count; lTileDataIndex++)
            {
                List<BoardPosition> lFreePositions = FastPoolUtil.GetListBoardPositions();
                Board.GetAllAdjacentFreePositions(
                    aBoard, aBoard.GetTileDataByID(_TileRegionData[lTileDataIndex].m_TileDataKey).Position,
                    lFreePositions);

                for (int lFreePositionsIndex = 0; lFreePositionsIndex < lFreePositions.Count; lFreePositionsIndex++)
                {
                    if (lFreePositions[lFreePositionsIndex].x == aBoardPosition.x
                        && lFreePositions[lFreePositionsIndex].y == aBoardPosition.y)
                    {
                        FastPoolUtil.Put(lFreePositions);
                        return true;
                    }
                }
                FastPoolUtil.Put(lFreePositions);
            }
        }
        return false;
    }

    /// <summary>
    /// Maps the offset from aTileData to aBoardPosition onto the edge they share. Only the four
    /// offsets one step along a single axis give an edge: (0,1) is Top and (−1,0) is Left, while
    /// (1,1), (0,0) or (2,0) give None. Which way each axis points is set by TileData.Distance.
    /// </summary>
    protected ETileEdge GetTouchingEdge(TileData aTileData, BoardPosition aBoardPosition)
    {
        BoardPosition lDistance = aTileData.Distance(aBoardPosition);
        ETileEdge lEdge = ETileEdge.None;
        int lX = lDistance.x;
        int lY = lDistance.y;

        if (lX >= -1 && lX <= 1
            && lY >= -1 && lY <= 1)
        {
            if (lX == 0)
            {
                if (lY == 1)
                {
                    lEdge = ETileEdge.Top;
                }
                else if (lY == -1)
                {
                    lEdge = ETileEdge.Bottom;
                }
            }
            else if (lY == 0)
            {
                if (lX == 1)
                {
                    lEdge = ETileEdge.Right;
                }
                else if (lX == -1)
                {
                    lEdge = ETileEdge.Left;
                }
            }
        }

        return lEdge;
    }

    /// <summary>
    /// Changes this node's counter and every ancestor's by the same amount, so the root's counter
    /// carries the sum of all contributions below it.
    /// </summary>
    public void IncrementNumberOfEdges(int aEdgeIncrement)
    {
        _NumberOpenEdge += aEdgeIncrement;
        if(ParentRegion != null)
        {
            ParentRegion.IncrementNumberOfEdges(aEdgeIncrement);
        }
    }
    /// <summary>
    /// Mirror of IncrementNumberOfEdges: it subtracts from this node and from each ancestor in
    /// turn.
    /// </summary>
    public void DecrementNumberOfEdges(int aEdgeDecrement)
    {
        _NumberOpenEdge -= aEdgeDecrement;
        if (ParentRegion != null)
        {
            ParentRegion.DecrementNumberOfEdges(aEdgeDecrement);
        }
    }

    /// <summary>
    /// Sets only this node's total; unlike the open-edge counter, it is not forwarded to ancestors.
    /// </summary>
    public void SetTotalEdge(int aTotal)
    {
        _TotalNumberEdge= aTotal;
    }

    /// <summary>
    /// Forwards the close to each direct child, which in turn forwards to its own children;
    /// base.CloseRegion is not called here.
    /// </summary>
    protected override void CloseRegion()
    {
        foreach (int childRegion in _ChildRegions)
        {
            GetRegion(childRegion).CloseRegion();
        }
    }

    /// <summary>
    /// Adds the regions in list order through AddChildRegion, so each child's counts and edges
    /// reach this node and its ancestors.
    /// </summary>
    public virtual void AddChildRegions(List<MergeableRegion> aNewChildrenRegions)
    {
        for (int lIndex = 0; lIndex < aNewChildrenRegions.Count; lIndex++)
        {
            AddChildRegion(aNewChildrenRegions[lIndex]);
        }
    }

    /// <summary>
    /// Links the child by GUID and parent, then folds its meeples, tiles, attribute flags,
    /// open-edge count, open edges and attack entries into this node. The count and the edge list
    /// go through IncrementNumberOfEdges and OpenEdges, which forward to ancestors.
    /// MergeChildElements and CombineFlags act on this node only.
    /// </summary>
    public virtual void AddChildRegion(MergeableRegion aNewChild)
    {
        _ChildRegions.Add(aNewChild.GUID);
        aNewChild.ParentRegion = this;
        MergeChildElements(aNewChild);
        RegionAttributes.CombineFlags(aNewChild.RegionAttributes.FlagValue);
        IncrementNumberOfEdges(aNewChild._NumberOpenEdge);
        OpenEdges(aNewChild._OpenEdges);

        if (aNewChild.AttackedRegion.Count != 0)
        {
            AttackedRegion.AddRange(aNewChild.AttackedRegion);
        }
    }

    /// <summary>
    /// Skips duplicates, meeples by Contains and tile entries by tile key plus meeple slot, so
    /// merging overlapping children adds each entry once.
    /// </summary>
    public virtual void MergeChildElements(Region aChildRegion)
    {
        foreach (MeepleData meeple in aChildRegion._Meeples)
        {
            if (!_Meeples.Contains(meeple))
            {
                _Meeples.Add(meeple);
            }
        }

        foreach (TileRegionData tileRegion in aChildRegion._TileRegionData)
        {
            if (!TileRegionExist(tileRegion.m_TileDataKey, tileRegion.m_MeepleSlot))
            {
                Add_TileRegionData(tileRegion);
            }
        }
    }

    /// <summary>
    /// Returns null when Board is null, logging only under both debug switches, or when the stored
    /// region isn't a MergeableRegion.
    /// </summary>
    protected MergeableRegion GetRegion(int aRegionGuid)
    {
        if (Board != null)
        {
            return Board.BoardState.GetRegion(aRegionGuid) as MergeableRegion;
        }
        else if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
        {
            Debug.LogError("Board is null");
        }
        return null;
    }

    /// <summary>
    /// The flag is set here if absent, and the call is forwarded upward regardless, so every
    /// ancestor ends up with it even when this node already had it.
    /// </summary>
    public override void AddRegionAttribute(ETileAttribute aAttributeToAdd)
    {
        int lAttributeToAdd = (int)aAttributeToAdd;
        if (!RegionAttributes.HasFlag(lAttributeToAdd))
        {
            RegionAttributes.AddFlag(lAttributeToAdd);
        }
        if (ParentRegion != null)
        {
            ParentRegion.AddRegionAttribute(aAttributeToAdd);
        }
    }

    /// <summary>
    /// A duplicate stops at this node without forwarding. Otherwise the meeple is added and
    /// forwarded, and an ancestor that already holds it, for example through MergeChildElements,
    /// ends the chain there with the same log.
    /// </summary>
    public override void AddMeepleToRegion(MeepleData aMeepleToAddToRegion)
    {
        if (_Meeples.Contains(aMeepleToAddToRegion))
        {
            if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
                Debug.LogError("!!! Meeple already added to this region, this should never happen !!!");
            return;
        }

        _Meeples.Add(aMeepleToAddToRegion);
        if (ParentRegion != null)
        {
            ParentRegion.AddMeepleToRegion(aMeepleToAddToRegion);
        }
    }

    /// <summary>
    /// A meeple missing here ends the chain. Before removal, a board fairy whose MeepleSlot matches
    /// the meeple's slot loses its owner; this check repeats at each ancestor as the removal is
    /// forwarded upward.
    /// </summary>
    public override void RemoveMeepleFromRegion(MeepleData aMeepleToRemoveFromRegion)
    {
        if (!_Meeples.Contains(aMeepleToRemoveFromRegion))
        {
            if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
                Debug.LogError("!!! Meeple is not in this region, call to this function should never happen !!!");
            return;
        }

        if (Board.m_Fairy != null && Board.m_Fairy.MeepleSlot == aMeepleToRemoveFromRegion.MeepleSlot)
        {
            Board.m_Fairy.Owner = null;
        }

        _Meeples.Remove(aMeepleToRemoveFromRegion);
        if (ParentRegion != null)
        {
            ParentRegion.RemoveMeepleFromRegion(aMeepleToRemoveFromRegion);
        }
    }

    /// <summary>
    /// Acts only on a root region and only for Pig or Builder. It takes the first meeple of that
    /// type owned by carcPlayer and, if the player has no Follower or BigFollower here and this
    /// isn't a deep copy, sends it back. The final break means at most one meeple is handled per
    /// call.
    /// </summary>
    protected void ValidateRemoveBuilderOrPigFromRegion(CarcPlayer carcPlayer, EMeepleType meepleType)
    {
        // This is the child who was just removed from merge
        if (ParentRegion != null || (meepleType != EMeepleType.Pig && meepleType != EMeepleType.Builder))
        {
            return;
        }

        foreach (MeepleData aMeeple in _Meeples)
        {
            if (aMeeple.MeepleType != meepleType || aMeeple.Owner != carcPlayer)
            {
                continue;
            }

            bool lMeepleFound = false;
            foreach (MeepleData aMeepleData in _Meeples)
            {
                if (aMeepleData != aMeeple && aMeepleData.Owner == carcPlayer
                    && (aMeepleData.MeepleType == EMeepleType.Follower || aMeepleData.MeepleType == EMeepleType.BigFollower))
                {
                    lMeepleFound = true;
                    break;
                }
            }

            // While loading, or with full animation off, the meeple is removed and returned at
            // once; otherwise Game queues it for an animated return.
            if (!lMeepleFound && IsDeepCopy == false)
            {
                if (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading ||
                    MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation == false)
                {
                    RemoveMeepleFromRegion(aMeeple);
                    // The matched meeple's Owner equals carcPlayer, so the else branch runs when
                    // carcPlayer is null; there, the bounce component, if present, is dropped from
                    // the anim manager's board and bounce lists.
                    if (aMeeple.Owner != null)
                    {
                        aMeeple.Owner.ReturnMeepleToPlayer(aMeeple.MeepleObject);
                    }
                    else
                    {
                        MeepleBounce lMeepleBounce = aMeeple.MeepleObject.gameObject.GetComponent<MeepleBounce>();
                        if (lMeepleBounce != null)
                        {
                            MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleOnBoard(lMeepleBounce);
                            MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleToBounceList(lMeepleBounce);
                        }
                    }
                    // In both branches, the meeple's game object goes back to the game pool.
                    MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(aMeeple.MeepleObject.gameObject);
                }
                else
                {
                    MonoSingleton<GameManager>.Instance.Game.AddMeepleToAnimReturn(aMeeple);
                }
            }

            break;
        }
    }

    /// <summary>
    /// Removes the entry here through the base class, then from each ancestor in turn.
    /// </summary>
    public override void RemoveTileFromRegion(int aTileDataKeyToAddToRegion, MeepleSlot aMeepleSlot)
    {
        base.RemoveTileFromRegion(aTileDataKeyToAddToRegion, aMeepleSlot);
        if (ParentRegion != null)
        {
            ParentRegion.RemoveTileFromRegion(aTileDataKeyToAddToRegion, aMeepleSlot);
        }
    }
    /// <summary>
    /// Adds the entry here through the base class, then to each ancestor in turn.
    /// </summary>
    public override void AddTileToRegion(int aTileDataKeyToAddToRegion, MeepleSlot aMeepleSlot)
    {
        base.AddTileToRegion(aTileDataKeyToAddToRegion, aMeepleSlot);
        if (ParentRegion != null)
        {
            ParentRegion.AddTileToRegion(aTileDataKeyToAddToRegion, aMeepleSlot);
        }
    }

    // Return true if atleast a meeple is on the region
    public override bool IsOccupied()
    {
        // Checks the root's meeples, so every node of a tree answers alike; meeples without an
        // owner and Ginger meeples don't count.
        bool lIsOccupied = false;
        foreach (var meepleData in GetRootRegion()._Meeples)
        {
            if (meepleData.Owner != null && meepleData.MeepleType != EMeepleType.Ginger)
            {
                lIsOccupied = true;
            }
        }

        return lIsOccupied;
    }

    /// <summary>
    /// Appends every edge to this node and each ancestor without checking for duplicates, and
    /// leaves _NumberOpenEdge untouched; AddChildRegion pairs it with IncrementNumberOfEdges.
    /// </summary>
    public void OpenEdges(List<EdgeData> tEdgeList)
    {
        for (int lIndex = 0; lIndex < tEdgeList.Count; lIndex++)
        {
            _OpenEdges.Add(tEdgeList[lIndex]);
        }
        if (ParentRegion != null)
        {
            ParentRegion.OpenEdges(tEdgeList);
        }
    }

    /// <summary>
    /// Appends one position per open edge without clearing result, so a free square touched by two
    /// open edges appears twice; CalculateChanceToClose counts these entries against k.
    /// </summary>
    public override void GetFreePositions(List<BoardPosition> result)
    {
        for (int index = 0; index < _OpenEdges.Count; index++)
        {
            result.Add(_OpenEdges[index].FreePosition);
        }
    }

    /// <summary>
    /// Adds each root tile position that has at least one empty side, and the break adds it only
    /// once. The loop casts 0 to 3 to ETileEdge, so it relies on the four sides having those
    /// values.
    /// </summary>
    public void GetOnCloseEdgePosition(List<BoardPosition> result)
    {
        List<BoardPosition> lList = FastPoolUtil.GetListBoardPositions();
        GetRootRegion().GetAllTilePosition(Board, lList);
        foreach(var lPos in lList)
        {
            for(int i = 0; i < 4; i++)
            {
                TileData lTileData = Board.GetAdjacentTile(lPos, (ETileEdge)i);
                if(lTileData == null)
                {
                    result.Add(lPos);
                    break;
                }
            }
        }
        FastPoolUtil.Put(lList);
    }

    /// <summary>
    /// Each incoming edge removes every open edge with the same free position and tile key. Matches
    /// are gathered first and removed afterwards, so indexing isn't disturbed. The full list is
    /// then forwarded to the parent, and the counter is left for DecrementNumberOfEdges.
    /// </summary>
    public void CloseEdges(List<EdgeData> tCloseEdge)
    {
        for (int lIndex = 0; lIndex < tCloseEdge.Count; lIndex++)
        {
            List<EdgeData> lListToRemove = FastPoolUtil.GetListEdgeData();
            for (int lIndex2 = 0; lIndex2 < _OpenEdges.Count; lIndex2++)
            {
                if (_OpenEdges[lIndex2].FreePosition.Equals(tCloseEdge[lIndex].FreePosition)
                    && _OpenEdges[lIndex2].TileDataKey == tCloseEdge[lIndex].TileDataKey)
                {
                    lListToRemove.Add(_OpenEdges[lIndex2]);
                }
            }

            for (int lIndex2 = 0; lIndex2 < lListToRemove.Count; lIndex2++)
            {
                _OpenEdges.Remove(lListToRemove[lIndex2]);
            }
            FastPoolUtil.Put(lListToRemove);
        }
        if (ParentRegion != null)
        {
            ParentRegion.CloseEdges(tCloseEdge);
        }
    }

    /// <summary>
    /// Rebuilds this node's AttackedRegion from the root's geometry. Candidate attacks start from
    /// free positions next to root border tiles. Each one is kept if enough tiles fit it relative
    /// to its blocking count, is rated with the same draw formula as CalculateChanceToClose, and
    /// feeds per-player meeple differences into Board.GetCompiledPotentielScoreGainByPlayer.
    /// </summary>
    public void UpdateMergeData()
    {
        AttackedRegion.Clear();
        MergeableRegion lRootRegion = (MergeableRegion)GetRootRegion();
        List<BoardPosition> lFreePositions = FastPoolUtil.GetListBoardPositions();
        lRootRegion.GetFreePositions(lFreePositions);

        List<BoardPosition> lOnCloseEdgePos = FastPoolUtil.GetListBoardPositions();
        lRootRegion.GetOnCloseEdgePosition(lOnCloseEdgePos);

        List<AttackData> lAttackCount = new List<AttackData>();
        for (int lFreePositionsCount = lFreePositions.Count, lFreePositionsIndex = 0; lFreePositionsIndex < lFreePositionsCount; lFreePositionsIndex++)
        {
            BoardPosition lFreePositions_I = lFreePositions[lFreePositionsIndex];
            List<BoardPosition> lPositions = FastPoolUtil.GetListBoardPositions();
            Board.GetAllAdjacentBusyPositions(Board, lFreePositions_I, lPositions);
            for (int lOnCloseEdgePosCount = lOnCloseEdgePos.Count, lOnCloseEdgePosIndex = 0; lOnCloseEdgePosIndex < lOnCloseEdgePosCount; lOnCloseEdgePosIndex++)
            {
                BoardPosition lOnCloseEdgePos_I = lOnCloseEdgePos[lOnCloseEdgePosIndex];
                // Only a free position that touches one of the root's border tiles can start an
                // attack.
                if (lPositions.Contains(lOnCloseEdgePos_I))
                {
                    for (int lPositionsCount = lPositions.Count, lPositionIndex = 0; lPositionIndex < lPositionsCount; lPositionIndex++)
                    {
                        BoardPosition lPosition = lPositions[lPositionIndex];
                        // Each busy neighbour that isn't a root border tile is paired with the
                        // border tile found here and queried for attacks, and only while the root
                        // has at least one player.
                        if (!lOnCloseEdgePos.Contains(lPosition) && lRootRegion.GetRegionPlayersCount() > 0)
                        {
                            List<AttackData> lAttackData = Board.GetAllPossibleAttackTileConnection(lOnCloseEdgePos_I, lFreePositions_I, lPosition, lRootRegion);
                            if (lAttackData == null || lAttackData.Count == 0)
                            {
                                continue;
                            }
				            for(int lCountIndex=0; lCountIndex < lAttackData.Count; ++lCountIndex)
				            {
					            lAttackCount.Add(lAttackData[lCountIndex]);
				            }
                        }
                    }
                }
            }
            FastPoolUtil.Put(lPositions);
        }
        FastPoolUtil.Put(lFreePositions);
        FastPoolUtil.Put(lOnCloseEdgePos);

        Dictionary<CarcPlayer, int> lDiffByPlayer = FastPoolUtil.GetDictPlayerToInt();
        List<Region> lListAttackedRegions = FastPoolUtil.GetListRegion();
        int[] lPlayerScores = FastPoolUtil.GetArrayPlayerScores();
        GetMeeplesPointByCarcPlayer(lPlayerScores);
        for (int lAttackCountCount = lAttackCount.Count, lAttackCountIndex = 0; lAttackCountIndex < lAttackCountCount; lAttackCountIndex++)
        {
            AttackData lAttackCount_I = lAttackCount[lAttackCountIndex];
            int lNumberOfMatchingTileToMerge = Board.GetCountAllPosibleNextTileForAttack(lAttackCount_I);
            int lNumberOfBlockingAttack = lAttackCount_I.NumbreOfBlockingAttack;
            // Keeps an attack only when at least one tile fits it and that count is at least
            // NumbreOfBlockingAttack times MinBlockChanceToNegateAttack. For example, 4 fitting
            // tiles against 2 blocking attacks pass with a factor of 2 and fail with 3.
            if (lNumberOfMatchingTileToMerge > 0
                && lNumberOfMatchingTileToMerge >= lNumberOfBlockingAttack * VariableGlobal.MinBlockChanceToNegateAttack)
            {
                lAttackCount_I.NumberOfTilesMatchingToAttack = lNumberOfMatchingTileToMerge;

                bool lCanAdd = true;
                // The region-level IsAlreadyAttacked is reset for each candidate that passes, so
                // after the loop it reflects only the last one. A candidate with the same Origin
                // and Target as an entry already added is marked and skipped, so only the first
                // survives.
                IsAlreadyAttacked = false;
                for (int lIndexAttackedRegion = 0, lAttackedRegionCount = AttackedRegion.Count; lIndexAttackedRegion < lAttackedRegionCount; lIndexAttackedRegion++)
                {
                    AttackData lAttackData = AttackedRegion[lIndexAttackedRegion];
                    if (lAttackData.Origin == lAttackCount_I.Origin
                        && lAttackData.Target == lAttackCount_I.Target)
                    {
                        IsAlreadyAttacked = true;
                        lCanAdd = false;
                        break;
                    }
                }
                lAttackCount_I.IsAlreadyAttacked = IsAlreadyAttacked;

                if (lCanAdd)
                {
                    float lChance = 0.0f;
                    float lBadTilePlayableCount = lAttackCount_I.NumberOfTilesMatchingToAttack;
                    int lTileLeftCount = MonoSingleton<GameManager>.Instance.Game.Board.TileLeftCount - 1;
                    if (lTileLeftCount > 0)
                    {
                        int lPlayerCount = lTileLeftCount / MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount;
                        if (lBadTilePlayableCount == 0 || lPlayerCount == 0)
                        {
                            lChance = 0.0f;
                        }
                        else
                        {
                            // Same formula as in CalculateChanceToClose, with b as the matching
                            // tile count. For n 9, k 3 and 2 matching tiles, C(9,3) is 84 and
                            // C(7,3) is 35, so the chance is (84−35)/84 ≈ 0.583. No tiles left, or
                            // k of 0, gives 0.
                            ulong lTotalTileCombinaison = MathUtil.Combinaison(lTileLeftCount, lPlayerCount);
                            ulong lBadTileCombination = 0;
                            if (lTotalTileCombinaison >= (ulong)long.MaxValue)
                            {
                                lTotalTileCombinaison = MathUtil.Combinaison(lTileLeftCount/2, lPlayerCount/2);
                                lBadTileCombination = MathUtil.Combinaison((int)(lTileLeftCount - lBadTilePlayableCount)/2, lPlayerCount/2);
                            }
                            else
                            {
                                lBadTileCombination = MathUtil.Combinaison((int)(lTileLeftCount - lBadTilePlayableCount), lPlayerCount);
                            }
                            if (lTotalTileCombinaison == 0)
                            {
                                lChance= 0.0f;
                            }
                            lChance = (float)(lTotalTileCombinaison - lBadTileCombination) / (float)lTotalTileCombinaison;
                        }
                    }
                    else
                    {
                        lChance = 0.0f;
                    }

                    lAttackCount_I.ChanceToMerge = lChance;


                    AttackedRegion.Add(lAttackCount_I);
                    // Each attacked region is collected once for the score compilation, even when
                    // several attacks target it.
                    ListExtensions.AddUnique(lListAttackedRegions, lAttackCount_I.AttackedRegion);
                }
            }
        }

        int lCountAttackedRegion = AttackedRegion.Count;
        List<int> IDHistory = new List<int>(lCountAttackedRegion);
        for (int i = 0; i < lCountAttackedRegion; i++)
        {

            AttackData lAttackData_I = AttackedRegion[i];

            // Only the first attack per attacked region GUID contributes. For each player it
            // lists, the diff is truncated to int (1.7 becomes 1) and added, and that player's
            // positive value from lPlayerScores is subtracted.
            if (IDHistory.Contains(lAttackData_I.AttackedRegion.GUID))
                continue;
            IDHistory.Add(lAttackData_I.AttackedRegion.GUID);
            foreach (KeyValuePair<CarcPlayer, float> keyValuePair in lAttackData_I.MeepleDiffByPlayer)
            {
                CarcPlayer player = keyValuePair.Key;
                int diff = (int)keyValuePair.Value;
                if (lDiffByPlayer.ContainsKey(player))
                    lDiffByPlayer[player] += diff;
                else
                    lDiffByPlayer.Add(player, diff);
                if (lPlayerScores[player.LocalPlayerID] > 0)
                {
                    lDiffByPlayer[player] -= lPlayerScores[player.LocalPlayerID];
                }
            }
        }
        // Each player's value is then added back once, and players without attacks get just that
        // value. Example: a player with 3 and diffs of 2 and 1 from two regions ends at 2 + 1 − 3
        // − 3 + 3 = 0.
        for (int i = 0; i < lPlayerScores.Length; i++)
        {
            CarcPlayer lCarcPlayer = MonoSingleton<GameManager>.Instance.GameInfo.GetCarcPlayer(i);
            if (lCarcPlayer == null)
            {
                continue;
            }
            if (lDiffByPlayer.ContainsKey(lCarcPlayer))
            {
                lDiffByPlayer[lCarcPlayer] += lPlayerScores[i];
            }
            else
            {
                lDiffByPlayer.Add(lCarcPlayer, lPlayerScores[i]);
            }
        }

        // This node's potential-score dictionary is cleared and refilled from the root, the
        // collected attacked regions and these per-player totals. The pooled containers go back
        // afterwards, while lAttackCount is a plain list.
        m_AttackPotentielScore.Clear();
        Board.GetCompiledPotentielScoreGainByPlayer (m_AttackPotentielScore, lDiffByPlayer, GetRootRegion(), lListAttackedRegions);
        FastPoolUtil.Put(lListAttackedRegions);
        FastPoolUtil.Put(lPlayerScores);
        FastPoolUtil.Put(lDiffByPlayer);
    }
}
