/*
 * Models a castle region on the game board and keeps its shield count, cathedral count and
 * per-resource totals. When regions merge, a child region forwards shield and resource changes up
 * to its root, and merge calls fold the child's counts into the parent. The region produces three
 * kinds of score: an exact score for rewards, a board estimate in m_ScoreOnBoard, and a potential
 * estimate in m_PotentielScore. UpdateCastleIfRuined and the potential estimate both read
 * m_ScoreOnBoard, so CompilePointsOnBoard has to run before them. Closing the region triggers
 * achievements, an event, tile animations and flag colouring. Instances are recycled through a
 * static pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class CastleRegion : MergeableRegion
{
    #region FIELDS
    /// <summary>
    /// One pool serves every CastleRegion instance. CreateNew takes instances from it and ToPool
    /// puts them back.
    /// </summary>
    private static FastPool<CastleRegion> m_Pool = new FastPool<CastleRegion>();
    
    #region Castle Resources Fields
    
    /// <summary>
    /// Holds a count per resource type. IncrementCastleResource removes an entry once its count
    /// drops to zero or below, so a missing key means zero.
    /// </summary>
    private Dictionary<ETradersResources, int> _NumberOfEachResource = new Dictionary<ETradersResources, int>();
    #endregion Castle Resources Fields
    #endregion FIELDS
    /// <summary>
    /// Only UpdateCastleIfRuined writes this flag, and only while the castle holds at least one
    /// cathedral.
    /// </summary>
    public bool RuinedCastle = false;
    public CastleRegion()
    {
        RegionType = ERegion.Castle;
        NumberOfShields = 0;
        NumberOfCathedrals = 0;
    }


    #region Getters and Setters

    //On persiste la valeur du NumberOfShields pour ne pas avoir a recalculer le nombre a chaque fois, 
    //la fonction recursive est couteuse.
    public int NumberOfShields
    {
        get; private set;
    }
    public int NumberOfCathedrals
    {
        get; private set;
    }
    #endregion


    /// <summary>
    /// Returns tiles plus shields plus one, doubled if there is a cathedral. For example, 4 tiles
    /// and 2 shields give 7, or 14 with a cathedral. NumberOfCathedral is an alias that returns the
    /// same value as NumberOfCathedrals.
    /// </summary>
    public override float PointByTileOnClose()
    {
        float point = GetNbTiles() + NumberOfShields + 1;
        if (NumberOfCathedral > 0)
        {
            point = (GetNbTiles() + NumberOfShields + 1) * 2;

        }
        return point;
    }
    #region OBJECT POOLING
    /// <summary>
    /// A pooled instance may still carry state from its last use, so ResetRegion runs before the
    /// instance is returned.
    /// </summary>
    public static CastleRegion CreateNew()
    {
        CastleRegion newInstance = m_Pool.Get(false);

        newInstance.ResetRegion();

        return newInstance;
    }

    /// <summary>
    /// Restores the castle meeple slot type and clears the shield, cathedral and resource totals
    /// after the base reset.
    /// </summary>
    public override void ResetRegion()
    {
        base.ResetRegion();
        
        m_RegionMeepleSlotType = EMeepleSlotType.Castle;

		NumberOfShields = 0;
		NumberOfCathedrals = 0;

		_NumberOfEachResource.Clear();
    }
    #endregion OBJECT POOLING

    #region CASTLE SPECIFIC LOGIC

    /// <summary>
    /// The call climbs recursively to the root region, so only the root's NumberOfShields changes.
    /// Child regions keep the value they had when they were merged.
    /// </summary>
    public void IncrementCastleRegionShield()
    {
        if (ParentRegion != null)
        {
            ((CastleRegion)ParentRegion).IncrementCastleRegionShield();
            return;
        }
        else
            NumberOfShields++;
    }

    /// <summary>
    /// Mirrors IncrementCastleRegionShield: only the root region is decremented.
    /// </summary>
    public void DecrementCastleRegionShield()
    {
        if (ParentRegion != null)
        {
            ((CastleRegion)ParentRegion).DecrementCastleRegionShield();
            return;
        }
        else
            NumberOfShields--;

    }

    /// <summary>
    /// Unlike shields, the cathedral count rises on this region and on every ancestor, so each
    /// level of the chain holds the count.
    /// </summary>
    public void AddCathedralOnCastle()
    {
        NumberOfCathedrals++;
        if (ParentRegion != null)
        {
            ((CastleRegion)ParentRegion).AddCathedralOnCastle();
            return; 
        }
    }
    /// <summary>
    /// Decrements this region and then every ancestor, in the same way AddCathedralOnCastle
    /// increments them.
    /// </summary>
    public void RemoveCathedralOnCastle()
    {
        NumberOfCathedrals--;
        if (ParentRegion != null)
        {
            ((CastleRegion)ParentRegion).RemoveCathedralOnCastle();
            return;
        }
    }
    /// <summary>
    /// Returns 0 for resource types that have no entry.
    /// </summary>
    public int GetNumberOfCastleResources(ETradersResources aResourceType)
    {
        int numberOfEachResource;
        if(_NumberOfEachResource.TryGetValue(aResourceType, out numberOfEachResource))
        {
            return numberOfEachResource;
        }
        return 0;
    }

    public void IncrementCastleResource(ETradersResources aResourceType)
    {
        IncrementCastleResource(aResourceType, 1);
    }

    public void DecrementCastleResource(ETradersResources aResourceType)
    {
        IncrementCastleResource(aResourceType, -1);
    }

    /// <summary>
    /// Forwards the change to the root region. At the root, a missing key reads as 0, and the entry
    /// is removed if the result is not positive. For example, a count of 1 with a delta of -1 gives
    /// 0 and removes the key, and an absent key with a delta of -1 also leaves no entry.
    /// </summary>
    private void IncrementCastleResource(ETradersResources aResourceType, int aDeltaNumberOfResources)
    {
        if (ParentRegion != null)
        {
            ((CastleRegion)ParentRegion).IncrementCastleResource(aResourceType, aDeltaNumberOfResources);
            return;
        }

        int lNumberOfResource;
        _NumberOfEachResource.TryGetValue(aResourceType, out lNumberOfResource);
        _NumberOfEachResource[aResourceType] = (lNumberOfResource + aDeltaNumberOfResources);

        if(_NumberOfEachResource[aResourceType] <=0)
        {
            _NumberOfEachResource.Remove(aResourceType);
        }
    }

    /// <summary>
    /// Notifies achievements and dispatches OnCastleCompleted. For each tile, it shows score
    /// feedback, gathers that tile's castle flags, reparents them under the tile's first house
    /// animation and hides them. At quality level 2 it also spawns towers on adjacent corners. It
    /// then starts the construction animation and plays a sound unless a game is loading. Later
    /// steps reorder the flags and colour them.
    /// </summary>
    public void CloseCastleRegion()
    {
        var lFlags = new List<GameObject>();
        var lOwners = GetRegionOwners();
        {
            AchievementManager.Instance.CompleteCastle(lOwners, _TileRegionData.Count, _Meeples, NumberOfShields, NumberOfCathedrals);
            GenericEventManager.Instance.Dispatch(EGlobalEvent.OnCastleCompleted, lOwners);
        }
        for (int i = 0; i < _TileRegionData.Count; i++)
        {
            Tile tmpTile = TileManager.Instance.GetTileInstance(_TileRegionData[i].m_TileDataKey);
            tmpTile.ShowScoreFeedback(lOwners);
            for (int j = 0; j < _TileRegionData[i].m_MeepleSlot.CastleFlags.Count; j++)
            {
                lFlags.Add(_TileRegionData[i].m_MeepleSlot.CastleFlags[j]);
                _TileRegionData[i].m_MeepleSlot.CastleFlags[j].transform.SetParent(tmpTile.HouseAnims[0].transform);
                _TileRegionData[i].m_MeepleSlot.CastleFlags[j].SetActive(false);
            }
            if (QualitySettings.GetQualityLevel() == 2)
            {
                List<TileSection> list;
                tmpTile.GetTileRegionAdjacentCorner(Tile.GetSection(tmpTile.m_TileData, _TileRegionData[i].m_MeepleSlot.m_AssociatedRegion), out list);
                for (int k = 0; k < list.Count; k++)
                {
                    tmpTile.TrySpawnTower(list[k]);
                }
            }
            tmpTile.BeginCastleConstructionAnimation(_TileRegionData[i].m_MeepleSlot);
			if (SoundManager.IsInstantiated && !GameManager.Instance.GameInfo.CarcGameState.IsLoading)
			{
				SoundManager.Instance.PlaySound(ESFXs.CompleteCity);
			}
        }
		// Builds a nearest-neighbour chain starting from the first collected flag, so that
		// consecutive flags sit close together. lFlags[0] requires at least one flag to have been
		// gathered from the tiles.
		List<GameObject> lSortedFlags = new List<GameObject>();
		lSortedFlags.Add(lFlags[0]);
		lFlags.RemoveAt(0);
		while (lFlags.Count > 0)
		{
			int index = GetClosestFlag(lFlags, lSortedFlags[lSortedFlags.Count - 1]);
			lSortedFlags.Add(lFlags[index]);
			lFlags.RemoveAt(index);
		}
        // Owners are assigned round-robin along the chain. With 2 owners and 5 flags, the flags
        // get owners 0, 1, 0, 1, 0. Colours are only used for the count, and the local player ids
        // choose the actual colour.
        List<Color> lColors = lOwners.Select(ow => ow.PlayerColor).ToList();
        var lLocalPlayerIds = lOwners.Select(ow => ow.LocalPlayerID).ToList();
        if (lColors.Count > 0)
        {
            int colorIndex = 0;
            foreach (var flag in lSortedFlags)
            {
                flag.SetActive(true);
                foreach (Transform child in (flag.transform))
                {
                    Renderer renderer = child.GetComponent<Renderer>();
                    if (renderer != null)
                    {
                        // Turns off shadow casting and shadow receiving on every renderer found
                        // directly under the flag.
                        renderer.shadowCastingMode = ShadowCastingMode.Off;
                        renderer.receiveShadows = false;
                        foreach (Material material in renderer.sharedMaterials)
                        {
                            // Only materials whose name contains "m_flag" are recoloured. Other
                            // materials on the same renderer are left alone.
                            if (material.name.Contains("m_flag"))
                            {
                                SetFlagColor(renderer, material, lLocalPlayerIds[colorIndex]);
                            }
                        }
                    }
                }
                colorIndex++;
                if (colorIndex >= lColors.Count)
                {
                    colorIndex = 0;
                }
            }
        }

        if (!GameManager.Instance.GameInfo.CarcGameState.IsLoading)
        {
            // Casts 0 to N-1 to resource types, which treats the enum values as running
            // consecutively from 0. The first positive count queues this region for the
            // resource-closing animation.
            for (int i = 0; i < Enum.GetValues(typeof(ETradersResources)).Length; i++)
            {
                if (GetNumberOfCastleResources((ETradersResources)i) > 0)
                {
                    GameManager.Instance.Game.AddRegionToAnimResourcesClose(this);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Caches one MaterialPropertyBlock per slot, where the slot is the local player id modulo 6.
    /// The first use builds the block from the renderer's current properties and sets _Color to
    /// that player's colour. Ids that match modulo 6, such as 1 and 7, share a block.
    /// </summary>
    private void SetFlagColor(Renderer aRenderer, Material aMaterial, int aLocalPlayerId)
    {
        //we cache a propertyblock per player instead of copying the material
        var lMPB = GameManager.Instance.Game.m_FlagMaterialPropertyBlocks[aLocalPlayerId % 6];
        if (lMPB == null)
        {

            lMPB = new MaterialPropertyBlock();
            aRenderer.GetPropertyBlock(lMPB);
            lMPB.SetColor("_Color", (GameManager.Instance.GameInfo.GetPlayerByLocalId(aLocalPlayerId) as CarcPlayer).PlayerColor);
            GameManager.Instance.Game.m_FlagMaterialPropertyBlocks[aLocalPlayerId % 6] = lMPB;
        }

        aRenderer.SetPropertyBlock(lMPB);
    }
     /// <summary>
     /// A linear scan that returns the index of the nearest flag. It returns -1 for an empty list,
     /// and on a tie the earlier index wins. Distances of 9999999 or more are never picked.
     /// </summary>
     int GetClosestFlag(List<GameObject> flags, GameObject aFlagToFindClosest)
    {
        float closestDistance = 9999999f;
        int closestIndex = -1;
        for (int i = 0; i < flags.Count; i++)
        {
            float dist = Vector3.Distance(flags[i].transform.position, aFlagToFindClosest.transform.position);
            if (closestDistance > dist)
            {
                closestDistance = dist;
                closestIndex = i;
            }
        }

        return closestIndex;
    }

    /// <summary>
    /// Adds the child's cathedrals and shields directly to this region. Resources go through
    /// IncrementCastleResource, so they end up on this region's own root if it has a parent.
    /// </summary>
    public override void MergeChildElements(Region aChildRegion)
    {
        base.MergeChildElements(aChildRegion);
        NumberOfCathedrals += ((CastleRegion)aChildRegion).NumberOfCathedrals;
        NumberOfShields += ((CastleRegion)aChildRegion).NumberOfShields;

        foreach(KeyValuePair<ETradersResources, int> iterResources in ((CastleRegion)aChildRegion)._NumberOfEachResource)
        {
            IncrementCastleResource(iterResources.Key, iterResources.Value);
        }
    }


	/// <summary>
	/// Depends on m_ScoreOnBoard from CompilePointsOnBoard. The castle counts as ruined when that
	/// score is below 1 or when its closing chance is under the global minimum.
	/// </summary>
	public void UpdateCastleIfRuined()
	{

		if (NumberOfCathedrals > 0)
        {
            RuinedCastle = (m_ScoreOnBoard < 1f || (ChanceToClose() < VariableGlobal.MinChanceToCloseValide));
		}
	}

	/// <summary>
	/// Score is (tiles + shields) × multiplier. A castle with a cathedral scores nothing while it
	/// still has open edges. For example, a closed castle with no cathedral, 3 tiles and 1 shield
	/// scores 4 × CLOSED_REGION_POINT_RULE.
	/// </summary>
	public override int GetRegionScore(bool aEndOfGame)
    {
        // This only logs the problem. The score is still computed for the child region.
        if (ParentRegion != null && ApplicationManager.useDebugLog && ApplicationManager.Instance.Configuration.UseDebugLogRegion)
        {
            Debug.LogError("ERROR: we asked a child region to evaluate its worth, this should never happen. ");
        }
        
        int lPointMultiplier = 0;
        if (NumberOfCathedrals > 0)
        {
            if (_NumberOpenEdge > 0)
            {
                lPointMultiplier = 0;
            }
            else
            {
                lPointMultiplier = Constants.CASTLE_WITH_CATHEDRALS_AND_CLOSED_POINT_RULE;
            }
        }
        else if (_NumberOpenEdge > 0)
        {
            lPointMultiplier = Constants.CASTLE_OPEN_POINT_RULE;
        }
        else
        {
            lPointMultiplier = Constants.CLOSED_REGION_POINT_RULE;
        }

        var lPointWon = ((GetNbTiles() + NumberOfShields) * lPointMultiplier);
        return lPointWon;
    }

    public override RegionReward EvaluateRegionRewards(bool aEndOfGame)
    {
        if (ParentRegion != null && ApplicationManager.useDebugLog && ApplicationManager.Instance.Configuration.UseDebugLogRegion)
        {
            Debug.LogError("ERROR: we asked a child region to evaluate its worth, this should never happen. ");
        }
        var lRegionReward = new RegionReward
        {
            m_ScoreType = EScoreType.Castle
        };
        lRegionReward.PointsWon = GetRegionScore(aEndOfGame);
        return lRegionReward;
    }
    /// <summary>
    /// Copies each resource count into the reward array, indexed by the resource's integer value.
    /// </summary>
    public RegionReward EvaluateRegionResourceRewards()
    {
        var lRegionReward = new RegionReward
        {
            m_ScoreType = EScoreType.Castle
        };
        foreach (var iterResources in _NumberOfEachResource)
        {
            lRegionReward._ResourcesGathered[(int)iterResources.Key] = iterResources.Value;
        }
        return lRegionReward;
    }

    /// <summary>
    /// When the region is closed, a resource reward is appended for the player whose turn it is,
    /// whoever owns the region.
    /// </summary>
    public override List<Eppy.Tuple<CarcPlayer, RegionReward>> GetRewardsPerRegionOwners(bool aEndOfGame = false)
    {
        var lScores = base.GetRewardsPerRegionOwners(aEndOfGame); 

        if(IsRegionClosed())
        {
            var lOwner = (CarcPlayer)GameManager.Instance.GameInfo.CurrentPlayer;
            var tuple = new Eppy.Tuple<CarcPlayer, RegionReward>(lOwner, EvaluateRegionResourceRewards());
            lScores.Add(tuple);
        }
        return lScores;
    }


    /// <summary>
    /// On a root region, removing a follower or big follower triggers a check of whether that
    /// owner's builder must also leave.
    /// </summary>
    public override void RemoveMeepleFromRegion(MeepleData aMeepleToRemoveFromRegion)
    {
        base.RemoveMeepleFromRegion(aMeepleToRemoveFromRegion);

        if (ParentRegion == null)
        { 
            if (aMeepleToRemoveFromRegion.MeepleType == EMeepleType.Follower
                || aMeepleToRemoveFromRegion.MeepleType == EMeepleType.BigFollower)
            {
                ValidateRemoveBuilderOrPigFromRegion(aMeepleToRemoveFromRegion.Owner, EMeepleType.Builder);
            }
        }
    }
    /// <summary>
    /// For an open castle with a cathedral, the multiplier is the closing chance divided by the
    /// number of free positions. For example, a chance of 0.6 with 3 free positions gives 0.2, and
    /// with 5 tiles and 1 shield the estimate is 1.2. If no free position remains, the
    /// closed-cathedral rule applies.
    /// </summary>
    public override void CompilePointsOnBoard(bool forceCompile = false)
    {
        m_ScoreOnBoard = 0;
        float pointMultiplier = 0f;
        if (NumberOfCathedrals > 0)
        {
            if (IsRegionClosed())
            {
                pointMultiplier = Constants.CASTLE_WITH_CATHEDRALS_AND_CLOSED_POINT_RULE ;
            }
            else{
                int nbFreePos = GetFreePositionsCount();
                if(nbFreePos > 0) {
                    pointMultiplier = 1f * (ChanceToClose() / nbFreePos);
                }
                else{
                    pointMultiplier = Constants.CASTLE_WITH_CATHEDRALS_AND_CLOSED_POINT_RULE;
                }
            }
        }
        else if (IsRegionClosed())
        {
            pointMultiplier = Constants.CLOSED_REGION_POINT_RULE;
            
        } else
        {
            pointMultiplier = Constants.CASTLE_OPEN_POINT_RULE;
        }

        m_ScoreOnBoard = (GetNbTiles() + NumberOfShields) * pointMultiplier;
    }

    /// <summary>
    /// When the Ginger meeple is in this region, the gingerbread points replace the base bonus
    /// rather than adding to it.
    /// </summary>
    public override float ScoreOnBoardBonus(CarcPlayer player)
    {
        float lScoreOnBoardBonus = base.ScoreOnBoardBonus(player);
        if (Board.m_Ginger != null && _Meeples.Contains(Board.m_Ginger))
        {
            lScoreOnBoardBonus = GetGingerBreadPoint(player);
        }
        return lScoreOnBoardBonus;
    }
    /// <summary>
    /// Tile count times the number of this player's followers and big followers in the region. For
    /// example, 4 tiles and 2 followers give 8.
    /// </summary>
    public float GetGingerBreadPoint(CarcPlayer regionPlayers)
    {
        float pointWon = 0f;
        var numberOfMeepleByOwner = _Meeples.Where(x => x.Owner == regionPlayers &&(x.MeepleType == EMeepleType.Follower || x.MeepleType == EMeepleType.BigFollower)).Count(); 
        pointWon = GetNbTiles() * numberOfMeepleByOwner;
        return pointWon;
    }

    /// <summary>
    /// Looks only at the first three resource types and skips those listed as dominated. Each
    /// remaining type adds its count times the closing chance.
    /// </summary>
    public virtual float PotentielForResources(List<ETradersResources> resourceDomanated)
    {
        float lpotentielScore = 0f;
        for (int i = 0; i < 3; i++)
        {
            ETradersResources res =  (ETradersResources)i;
            if(!resourceDomanated.Contains(res))
            {
                lpotentielScore += GetNumberOfCastleResources(res) *  ChanceToClose();
            }
        } 
        return lpotentielScore;
    }

    /// <summary>
    /// The copy comes from the pool with the same counters. Its resource dictionary is a separate
    /// instance, so changes to one do not affect the other.
    /// </summary>
    public override MergeableRegion CreateMergeableRegionCopy()
	{
		CastleRegion copy = CastleRegion.CreateNew();
		copy.NumberOfShields = NumberOfShields;
		copy.NumberOfCathedrals = NumberOfCathedrals;
		copy._NumberOfEachResource = new Dictionary<ETradersResources, int>(_NumberOfEachResource);
        return copy;
    }

	/// <summary>
	/// Clears the counters, resets the region and returns it to the pool. After this call the
	/// instance may be handed out again by CreateNew.
	/// </summary>
	public override void ToPool()
	{
		NumberOfCathedrals = 0;
		NumberOfShields = 0;
		_NumberOfEachResource.Clear();
		ResetRegion();
        m_Pool.Put(this);
	}

    /// <summary>
    /// A closed region returns 1. Otherwise the base chance loses 0.02 per free position, is forced
    /// to 1 when there are no open edges, and is floored at 0. For example, a base of 0.5 with 10
    /// free positions gives 0.3, and with 30 free positions it gives 0.
    /// </summary>
    public override float ChanceToClose()
    {
        if (IsRegionClosed())
            return 1f;

        float lChanceToClose = base.ChanceToClose();
        lChanceToClose -= GetFreePositionsCount() * 0.02f;
        if (_NumberOpenEdge <= 0)
        {
            lChanceToClose = 1f;
        }
        return Mathf.Max(lChanceToClose, 0f);
    }

    /// <summary>
    /// Counts free positions that have at least one adjacent free position bordered by more than
    /// one occupied position. Each position counts at most once. Both lists are borrowed from
    /// FastPoolUtil and returned to it.
    /// </summary>
    public float GetPossibleBlockingPosition()
    {
        var freePositions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(freePositions);
        int nbBlockingPos = 0;
        foreach (var pos in freePositions)
        {
            var posCopy = FastPoolUtil.GetListBoardPositions();
            global::Board.GetAllAdjacentFreePositions(Board, pos, posCopy);
            foreach (var adjPos in posCopy)
            {
                if (global::Board.GetAllAdjacentBusyPositionsCount(Board, adjPos, null) > 1)
                {
                    nbBlockingPos++;
                    break;
                }
            }
            FastPoolUtil.Put(posCopy);
        }
        FastPoolUtil.Put(freePositions);
        return nbBlockingPos;
    }
    /// <summary>
    /// The weight is 3 × chance with a cathedral, 3 when closed with a cathedral, and 2 when closed
    /// without one. An open castle without a cathedral gets 1 + chance. For example, 3 tiles, 1
    /// shield, 2 free positions and a chance of 0.5 give (3 + 1 + 1) × 1.5 = 7.5 before
    /// m_ScoreOnBoard is subtracted.
    /// </summary>
    public override void CompilePotentielPointsOnBoard()
    {
        m_PotentielScore = 0;

        float pointWon = 0f;

        float chanceToClose = ChanceToClose();
        if (_NumberOpenEdge <= 0)
        {
            chanceToClose = 1f;
        }
        if (NumberOfCathedrals > 0)
        {
            if (IsRegionClosed())
            {
                pointWon = 3f;
            }
            else
            {
                pointWon = 3f * chanceToClose;
            }
        }
        else if (IsRegionClosed())
        {
            pointWon = 2f;
        }
        else
        {
            pointWon = 2f - (1f - chanceToClose);
        }

        int nbFreePos = 0;
        var possibleFreePositions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(possibleFreePositions);
        var posAggregator = MonoSingleton<GameManager>.Instance.Game.AICanvas;
        // When the AI player owns this region, a free position is counted only if no earlier
        // castle region has already recorded it in AiFreePosByRegion, so shared positions are
        // counted once.
        if (posAggregator != null && posAggregator.AIPlayer != null && IsOwner(posAggregator.AIPlayer))
        {
            foreach (var freePos in possibleFreePositions)
            {
                if (!posAggregator.AiFreePosByRegion.ContainsKey(RegionType))
                {
                    posAggregator.AiFreePosByRegion.Add(RegionType, new List<BoardPosition>());
                }
                if (!posAggregator.AiFreePosByRegion[RegionType].Contains(freePos))
                {
                    posAggregator.AiFreePosByRegion[RegionType].Add(freePos);
                    nbFreePos++;
                }
            }
        }
        else
        {
            nbFreePos = possibleFreePositions.Count;
        }
        FastPoolUtil.Put(possibleFreePositions);
        m_PotentielScore = (GetNbTiles() + NumberOfShields + (nbFreePos * chanceToClose)) * pointWon;

        // Subtracts the board estimate, so the result is the gain still to come.
        // CompilePointsOnBoard must therefore run before this method.
        m_PotentielScore -= m_ScoreOnBoard;
        //bonus weight for castle
        if(MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders))
        {
            var allRegions = Board.BoardState.GetAllRootRegions(ERegion.Castle);
            for(int i=0;i<3;i++)
            {
                ETradersResources type = (ETradersResources)i;
                // If no resources of a type remain unclaimed, the divisor is raised to 1 to avoid
                // dividing by zero. Each held resource then adds count / unclaimed × chance.
                float r = Board.GetNumberOfUnclaimResources(type, allRegions);
                if (r <= 0) r = 1;
                if (_NumberOfEachResource.ContainsKey(type))
                {
                    m_PotentielScore += ((float)_NumberOfEachResource[type]) / (r) * chanceToClose; 
                }
            }
        }
    }

    public override int NumberTilesNeededToClose()
    {
       return 0;
     }
    #endregion CASTLE SPECIFIC LOGIC

    #region DEPRECATED
    public int NumberOfCathedral { get { return NumberOfCathedrals; } }
    #endregion DEPRECATED

}


/// <summary>
/// Maps a meeple slot type to its region type. Ginger slots count as Castle, and any unlisted slot
/// type becomes None.
/// </summary>
public static class Converter
{
    public static ERegion ConvertMeepleSlotTypeToRegionType(EMeepleSlotType meepleSlotType)
    {
        switch (meepleSlotType)
        {
            case EMeepleSlotType.Abbey:
                return ERegion.Abbey;
            case EMeepleSlotType.Castle:
                return ERegion.Castle;
            case EMeepleSlotType.Field:
                return ERegion.Field;
            case EMeepleSlotType.Garden:
                return ERegion.Garden;
            case EMeepleSlotType.Road:
                return ERegion.Road;
			case EMeepleSlotType.Ginger:
				return ERegion.Castle;
			default:
                return ERegion.None;
        }
    }
}
