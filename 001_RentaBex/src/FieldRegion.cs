/*
 * Models a field region that scores from the castles it touches, not from its own size. Each field
 * keeps the GUIDs of the root castles it borders in _CastleGuidsOwnedByField. AddCastleToField
 * fills that list, and merges (AddChildRegion, MergeChildElements) carry it from child fields into
 * the parent. Two walks, CompileFieldScoreHierarchy and CompileRewardOnFieldHierarchyForPlayer,
 * run from a field down through its child regions. They share visited lists so each root castle
 * counts once, and they turn closed castles into on-board scores or per-player rewards. Instances
 * come from a static pool and are reset both on the way out and on the way back.
 */
using System.Collections.Generic;
using UnityEngine;
using Eppy;

public class FieldRegion : MergeableRegion
{

    /// <summary>
    /// Filled only by CompileFieldScoreHierarchy, which splits the root castles reached from this
    /// field into closed and unclosed. ResetRegion empties both lists.
    /// </summary>
    public List<CastleRegion> _ClosedCastle = new List<CastleRegion>();
    public List<CastleRegion> _UnclosedCastle = new List<CastleRegion>();

    #region Bonus multiplicateur par case sur laquelle une région est attaché
    /// <summary>
    /// Shared by every FieldRegion. CreateNew takes from it and ToPool returns to it, and both
    /// paths run ResetRegion.
    /// </summary>
    static FastPool<FieldRegion> m_Pool = new FastPool<FieldRegion>();
    /// <summary>
    /// Points for each closed castle a field owner gets. The pig value applies per player when that
    /// player has a pig in the root field.
    /// </summary>
    public static int CLOSE_CASTLE_IN_FIELD_PTS = 3;
    public static int CLOSE_CASTLE_IN_FIELD_PTS_WITH_PIG = 4;
    #endregion

    #region Data Members
    /// <summary>
    /// Holds root castle GUIDs, added at most once each through AddCastleToField. It is created
    /// lazily there, and also by ResetRegion, so a field from CreateNew always has a list.
    /// </summary>
    public List<int> _CastleGuidsOwnedByField { get; protected set; }

    // renvoi les CastleRegion possedant la region de Field en milieu de chemin
    // utilisé pour l'affichage des bonus de pigeons dans le field
    public List<CastleRegion> _CastleRegionsOwnedByField
    {
        // Turns each stored GUID into its root CastleRegion. GUIDs that do not resolve to a
        // mergeable region are logged and skipped. Results are deduplicated by reference, so two
        // stored GUIDs of castles merged into one root give a single entry.
        get
        {
            List<CastleRegion> regionList = new List<CastleRegion>();

            foreach(int castleID in _CastleGuidsOwnedByField)
            {
                MergeableRegion castleRegion = Board.BoardState.GetRegion(castleID) as MergeableRegion;
                if(castleRegion == null)
                {
                    Debug.LogError("FieldRegion :: _CastleRegionsOwnedByField ERROR : catleID = " + castleID);
                    continue;
                }

                CastleRegion revealedCastleRegion = castleRegion.GetRootRegion() as CastleRegion;
                if (!regionList.Contains(revealedCastleRegion))
                {
                    regionList.Add(revealedCastleRegion);

                }
            }

            return regionList;
        }
    }
    #endregion

    #region Constructor
    public FieldRegion()
    {
        // The type is fixed here. Pool reuse keeps it because ResetRegion does not touch
        // RegionType.
        RegionType = ERegion.Field;
    }
    #endregion

    /// <summary>
    /// Returns 0 regardless of tiles, because a field's closed state comes from its parent in
    /// IsRegionClosed, not from a tile count.
    /// </summary>
    public override int NumberTilesNeededToClose()
    {
        return 0;
    }

    public override float GetMeeplesValue(CarcPlayer player)
    {
        // A meeple in a field is worth half of what the base region computes. For example, a base
        // value of 2 gives 1.
        float meeplesValue = base.GetMeeplesValue(player) * 0.5f;
        return meeplesValue;
    }

    /// <summary>
    /// Resolves the given castle to its root and records that root's GUID once in this field, then
    /// hands the castle on to the parent field. aVisitedRegionList is shared across these nested
    /// calls. A castle already in it ends the call, which prevents loops through region parents. A
    /// null castle, or one whose root is not a CastleRegion, returns without changes.
    /// </summary>
    public void AddCastleToField(CastleRegion aFinishedCastleToAdd, List<Region> aVisitedRegionList = null, int aRecursiveCall = 0)
    {
        if(aFinishedCastleToAdd == null)
        {
            return;
        }

        CastleRegion castle = aFinishedCastleToAdd.GetRootRegion() as CastleRegion;

        if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " FieldRegion::AddCastleToField Region Guid:" + GUID + " CastlesGuid:" + castle.GUID);

        if (aVisitedRegionList == null)
        {
            aVisitedRegionList = new List<Region>();
        }

        if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " FieldRegion::AddCastleToField Recursive call #" + aRecursiveCall);
        
        // Created before the null castle check, so even a call with an unresolvable castle leaves
        // the list non-null.
        if (_CastleGuidsOwnedByField == null)
        {
            _CastleGuidsOwnedByField = new List<int>();
        }

        if (castle == null)
        {
            return;
        }

        if (!aVisitedRegionList.Contains((Region)castle))
        {
            aVisitedRegionList.Add((Region)castle);

            // A root castle that still reports a different parent is sent back through this method
            // rather than being stored directly.
            if (castle.ParentRegion != null && castle.ParentRegion.GUID != castle.GUID)
            {
                AddCastleToField(castle, aVisitedRegionList, aRecursiveCall++);
            }
            else
            {
                if (!_CastleGuidsOwnedByField.Contains((int)castle.GUID))
                {
                    _CastleGuidsOwnedByField.Add((int)castle.GUID);

                    if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
                    {
                        if (!this.IsDeepCopy)
                        {
                            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " FieldRegion::AddCastleToField Field " + GUID + " is NOT copy");
                            
                            if (!castle.IsDeepCopy)
                                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " FieldRegion::AddCastleToField Castle " + castle.GUID + " is NOT a copy");
                            else
                                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " FieldRegion::AddCastleToField Castle " + castle.GUID + " is a copy");
                        }
                        else
                        {
                            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " FieldRegion::AddCastleToField Field " + GUID + " is a copy");

                            if (!castle.IsDeepCopy)
                                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " FieldRegion::AddCastleToField Castle " + castle.GUID + " is NOT a copy");
                            else
                                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " FieldRegion::AddCastleToField Castle " + castle.GUID + " is a copy");
                        }
                    }
                }
                // Skipped when the parent is this region itself, so a self-parented field cannot
                // call itself forever.
                if (ParentRegion != null && ParentRegion.GUID != GUID)
                {
                    if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
                        Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " FieldRegion::AddCastleToField Parent Guid:" + ParentRegion.GUID);

                    ((FieldRegion)ParentRegion).AddCastleToField(castle, aVisitedRegionList, aRecursiveCall++);
                }
            }
        }
        else
        {
            return;
        }
    }
    /// <summary>
    /// Mirrors AddCastleToField. It follows castle parents up to one with no parent, drops that
    /// GUID from this field, then repeats the removal on the parent field so every ancestor loses
    /// it too.
    /// </summary>
    public void RemoveCastleToField(CastleRegion aFinishedCastleToRemove)
    {
        CastleRegion castle = aFinishedCastleToRemove.GetRootRegion() as CastleRegion;

        if(castle.ParentRegion != null)
        {
            RemoveCastleToField(castle.ParentRegion as CastleRegion);
            return;
        }
                    
        if (_CastleGuidsOwnedByField.Contains(castle.GUID))
        {
            _CastleGuidsOwnedByField.Remove(castle.GUID);
        }

        if (ParentRegion != null)
        {
            ((FieldRegion)ParentRegion).RemoveCastleToField(castle);
        }

    }

    public override int GetRegionScore(bool aEndOfGame)
    {
        // Recomputes m_HighestRewards before reading it, so the score always reflects the current
        // rewards.
        UpdateRewards();

        return m_HighestRewards.PointsWon;
    }

    public override RegionReward EvaluateRegionRewards(bool aEndOfGame)
    {
        UpdateRewards();

        return m_HighestRewards;
    }

    /// <summary>
    /// A field with no parent is never closed. Otherwise it takes its parent's answer, recursively
    /// up the chain.
    /// </summary>
    public override bool IsRegionClosed()
    {
        bool result = ParentRegion == null ? false : ParentRegion.IsRegionClosed();
        return result;
    }

    /// <summary>
    /// Only the field at the root of its hierarchy produces rewards. Any field with a parent
    /// returns an empty list, so a merged field is scored once, from the top. As a side effect,
    /// m_HighestRewards is raised to the best single player reward found. It is never lowered here.
    /// </summary>
    public override List<Tuple<CarcPlayer, RegionReward>> GetRewardsPerRegionOwners(bool aEndOfGame = false)
    {
        if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
            Debug.Log("FieldRegion::GetRewardsPerRegionOwners " + aEndOfGame);
        List<Tuple<CarcPlayer, RegionReward>> regionRewardsTuplesList = new List<Tuple<CarcPlayer, RegionReward>>();

        // A field that never received a castle and was not reset has no list. It can earn nothing,
        // so an empty list is returned before any owner lookup.
        if (_CastleGuidsOwnedByField == null)
        {
            return regionRewardsTuplesList;
        }

        FieldRegion finalFieldRegion = this;

        if (_ParentRegionGuid != -1 && ParentRegion != null)
        {

            
            // Two regions naming each other as parent would make GetRootRegion ambiguous, so
            // scoring is abandoned for this case.
            if(ParentRegion.ParentRegion != null && ParentRegion.ParentRegion.GUID == GUID)
            {
                if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
                    Debug.LogError("FieldRegion::GetRewardsPerRegionOwners cette region a un parent et le parent a cette region comme parent !!!");
                return regionRewardsTuplesList;
            }

            finalFieldRegion = (FieldRegion)GetRootRegion();
            if (finalFieldRegion != this)
            {
                if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
                    Debug.LogError("FieldRegion::GetRewardsPerRegionOwners cette region a un parent donc ce n'est pas a elle de compter les points !!!");
                return regionRewardsTuplesList;
            }
            
        }
        

        List<CarcPlayer> owners = GetRegionOwners();
        int currentMeepleCount = owners.Count;

        // With no owners nothing is compiled. The rewards list stays empty and m_HighestRewards
        // keeps its previous value.
        if(currentMeepleCount > 0)
        {
            regionRewardsTuplesList = CompileRewardOnFieldHierarchyForPlayer(owners, null, null);
            if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
            {
                for (int i = 0; i < regionRewardsTuplesList.Count; i++)
                {
                    Debug.Log("REWARDS Region: " + GUID + " " + regionRewardsTuplesList[i].Item1.Name + " has " + regionRewardsTuplesList[i].Item2.PointsWon + " points");
                }
            }
        }else if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
        {
            Debug.Log("FieldRegion::GetRewardsPerRegionOwners la region appartien a aucun des joueurs");
        }

        for (int i = 0; i < regionRewardsTuplesList.Count; i++)
        {
            if (regionRewardsTuplesList[i].Item2.PointsWon > m_HighestRewards.PointsWon)
            {
                m_HighestRewards = regionRewardsTuplesList[i].Item2;
            }
        }

        return regionRewardsTuplesList;
    }

    /// <summary>
    /// Walks this field and, recursively, every child region, giving each owner points for every
    /// distinct closed root castle. Both visited lists are shared by all calls in one walk, so a
    /// castle reached through several sub-fields scores once. For example, owners A (with a pig in
    /// the root field) and B, with two closed castles, give A 8 and B 6.
    /// </summary>
    public List<Tuple<CarcPlayer, RegionReward>> CompileRewardOnFieldHierarchyForPlayer(List<CarcPlayer> aOwners, List<int> aGuidRegionVisited, List<int> aGuidCastleVisited)
    {
        List<Tuple<CarcPlayer, RegionReward>> regionRewardsTuplesInSubRegion = new List<Tuple<CarcPlayer, RegionReward>>();
        if (aGuidRegionVisited == null)
        {
            aGuidRegionVisited = new List<int>();
        }
        if (aGuidCastleVisited == null)
        {
            aGuidCastleVisited = new List<int>();
        }

        // A field already visited contributes no castles again, but its children are still walked
        // below.
        if (!aGuidRegionVisited.Contains(GUID))
        {
            if (_CastleGuidsOwnedByField.Count > 0)
            {
                for (int j = 0; j < _CastleGuidsOwnedByField.Count; j++)
                {
                    MergeableRegion castle = (MergeableRegion)Board.BoardState.GetRegion(_CastleGuidsOwnedByField[j]);
                    if (castle == null)
                        continue;
                    MergeableRegion region = castle;
                    
                    // Castles are deduplicated by their root, so two merged castle pieces count as
                    // one castle.
                    MergeableRegion castleHead = (MergeableRegion)region.GetRootRegion();

                    if (!aGuidCastleVisited.Contains(castleHead.GUID))
                    {
                        if (castleHead.IsRegionClosed() &&(aOwners != null && aOwners.Count > 0))
                        {
                            for (int i = 0; i < aOwners.Count; i++)
                            {
                                int pointsWon = CLOSE_CASTLE_IN_FIELD_PTS;
                                if(HasPigMeepleInRootField(aOwners[i]))
                                {
                                    pointsWon = CLOSE_CASTLE_IN_FIELD_PTS_WITH_PIG;
                                }

                                RegionReward tmpReward = new RegionReward();
                                tmpReward.PointsWon = pointsWon;
                                tmpReward.m_ScoreType = EScoreType.Field;
                                List<Tuple<CarcPlayer, RegionReward>> tmpReverRewardTupleList = new List<Tuple<CarcPlayer, RegionReward>>();
                                tmpReverRewardTupleList.Add(new Tuple<CarcPlayer, RegionReward>(aOwners[i],tmpReward));
                                regionRewardsTuplesInSubRegion = CombineRewardsByPlayers(regionRewardsTuplesInSubRegion, tmpReverRewardTupleList);
                            }

                        }

                        // Marked visited even when the castle is open or there are no owners. A
                        // later sub-field therefore cannot score it either.
                        aGuidCastleVisited.Add(castleHead.GUID);
                    }
                }
            }

            aGuidRegionVisited.Add(GUID);
        }

        if (_ChildRegions.Count > 0)
        {
            for (int i = 0; i < _ChildRegions.Count; i++)
            {
                // Children are resolved by GUID from the board state and cast to FieldRegion. Each
                // child gets the same visited lists so deduplication spans the whole hierarchy.
                List<Tuple<CarcPlayer, RegionReward>> subregionChildRegionVisitedList = ((FieldRegion)Board.BoardState.GetRegion(_ChildRegions[i])).CompileRewardOnFieldHierarchyForPlayer(aOwners, aGuidRegionVisited, aGuidCastleVisited);

                regionRewardsTuplesInSubRegion = CombineRewardsByPlayers(regionRewardsTuplesInSubRegion, subregionChildRegionVisitedList);
            }
        }

        return regionRewardsTuplesInSubRegion;
    }

    /// <summary>
    /// Merges list B into list A by LocalPlayerID. A matching entry in A has B's reward combined
    /// into it through CombineReward, and an unmatched player is appended. A null list is treated
    /// as empty, and A, which is changed in place, is returned.
    /// </summary>
    private List<Tuple<CarcPlayer, RegionReward>> CombineRewardsByPlayers(List<Tuple<CarcPlayer, RegionReward>> aRewardsA, List<Tuple<CarcPlayer, RegionReward>> aRewardsB)
    {
        if (aRewardsA == null)
        {
            aRewardsA = new List<Tuple<CarcPlayer, RegionReward>>();
        }
        if (aRewardsB == null)
        {
            aRewardsB = new List<Tuple<CarcPlayer, RegionReward>>();
        }

        for (int i = 0; i < aRewardsB.Count; i++)
        {
            if (aRewardsA.Count <= 0)
            {
                aRewardsA.Add(new Tuple<CarcPlayer, RegionReward>(aRewardsB[i].Item1, aRewardsB[i].Item2));
                continue;
            }

            int listIndexOfRegionRewardForPlayer = -1;

            for (int j = 0; j < aRewardsA.Count; j++)
            {
                // No break, so if A ever held two entries for the same player, the later one
                // receives the combined reward.
                if (aRewardsA[j].Item1.LocalPlayerID == aRewardsB[i].Item1.LocalPlayerID)
                {
                    listIndexOfRegionRewardForPlayer = j;
                }
            }

            if (listIndexOfRegionRewardForPlayer != -1)
            {
                aRewardsA[listIndexOfRegionRewardForPlayer].Item2.CombineReward(aRewardsB[i].Item2);
            }
            else
            {
                aRewardsA.Add(new Tuple<CarcPlayer, RegionReward>(aRewardsB[i].Item1, aRewardsB[i].Item2));
            }
        }

        return aRewardsA;
    }

    bool HasPigMeepleInField(AsmodeePlayer aPlayer)
    {
        return _Meeples.Exists(m => m.Owner == aPlayer && m.MeepleType == EMeepleType.Pig);
    }

    /// <summary>
    /// Pig presence is always checked on the root field, so a pig placed anywhere in a merged field
    /// counts for every sub-field.
    /// </summary>
    public bool HasPigMeepleInRootField(AsmodeePlayer aPlayer)
    {
        return (this.GetRootRegion() as FieldRegion).HasPigMeepleInField(aPlayer);
    }

    /// <summary>
    /// On-board bonus for the pig. m_ScoreOnBoard is 3 per closed castle (set by
    /// CompileFieldScoreHierarchy), so dividing by CLOSE_CASTLE_IN_FIELD_PTS adds 1 per closed
    /// castle. With two closed castles, 6 / 3 adds 2, matching the 4-instead-of-3 pig rate.
    /// </summary>
    public override float ScoreOnBoardBonus(CarcPlayer player)
    {
        float _ScoreOnBoard = base.ScoreOnBoardBonus(player);
        if (HasPigMeepleInRootField(player))
        {
            _ScoreOnBoard += m_ScoreOnBoard / CLOSE_CASTLE_IN_FIELD_PTS;
        }
        return _ScoreOnBoard;
    }

    #region copie des fonctions de merge
    public override void AddTileToRegion(int aTileDataKeyToAddToRegion, MeepleSlot aMeepleSlot)
    {
        base.AddTileToRegion(aTileDataKeyToAddToRegion, aMeepleSlot);
    }
    public override void RemoveTileFromRegion(int aTileDataKeyToAddToRegion, MeepleSlot aMeepleSlot)
    {
        base.RemoveTileFromRegion(aTileDataKeyToAddToRegion, aMeepleSlot);
    }

    /// <summary>
    /// Copies the child's castles into this field before the base merge re-parents the child. After
    /// the merge it only logs castle GUIDs of the child's new parent that do not resolve, or copied
    /// castles attached to a non-copy field.
    /// </summary>
    public override void AddChildRegion(MergeableRegion aNewChild)
    {
        List<CastleRegion> castlesOwnedByChild = ((FieldRegion)aNewChild)._CastleRegionsOwnedByField;
        for (int i = 0; i < castlesOwnedByChild.Count; i++)
        {
            AddCastleToField(castlesOwnedByChild[i]);
        }

        base.AddChildRegion(aNewChild);

        CastleRegion castle = null;
        for (int j = 0; j < ((FieldRegion)aNewChild.ParentRegion)._CastleGuidsOwnedByField.Count; j++)
        {
            castle = GetCastleRegion(((FieldRegion)aNewChild.ParentRegion)._CastleGuidsOwnedByField[j]);
            if (castle == null)
            {
                if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
                    Debug.LogError("FieldRegion::AddChildRegion castle " + ((FieldRegion)aNewChild.ParentRegion)._CastleGuidsOwnedByField[j] + " is null");

                continue;
            }
            // DEBUG
            if (castle.IsDeepCopy && !IsDeepCopy && ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
            {
                Debug.LogError("try to merge castle " + ((FieldRegion)aNewChild.ParentRegion)._CastleGuidsOwnedByField[j] + " copy on the real field region");
            }
        }
    }

    
    /// <summary>
    /// After the base merge, feeds each castle GUID of the child through AddCastleToField.
    /// Unresolvable GUIDs become null and are ignored there.
    /// </summary>
    public override void MergeChildElements(Region aChildRegion)
    {
        base.MergeChildElements(aChildRegion);
        if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
            Debug.Log("FieldRegion::MergeChildElements merge castle from "+aChildRegion.GUID+" in "+GUID);
        for (int j = 0; j < ((FieldRegion)aChildRegion)._CastleGuidsOwnedByField.Count; j++)
        {
            if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
                Debug.Log("FieldRegion::MergeChildElements guid castle " + ((FieldRegion)aChildRegion)._CastleGuidsOwnedByField[j]);
            AddCastleToField(GetCastleRegion(((FieldRegion)aChildRegion)._CastleGuidsOwnedByField[j]));
        }
        
    }

    /// <summary>
    /// Collects the castles of this field plus those of every child of its direct parent, or of its
    /// own children when it has no parent. Entries are deduplicated by reference.
    /// </summary>
    public List<CastleRegion> GetAllCastleRegionsOwnedByFild()
    {
        List<CastleRegion> retour = new List<CastleRegion>();
        foreach(CastleRegion castlefield in _CastleRegionsOwnedByField)
        {
            if (!retour.Contains(castlefield))
            {
                retour.Add(castlefield);
            }
        }
        MergeableRegion fieldroot = ParentRegion;
        if(fieldroot == null)
        {
            fieldroot = this;
        }

        foreach (int childReg in fieldroot._ChildRegions)
        {
            FieldRegion subfield = GetRegion(childReg) as FieldRegion;
            foreach (CastleRegion castlefield in subfield._CastleRegionsOwnedByField)
            {
                if (!retour.Contains(castlefield))
                {
                    retour.Add(castlefield);
                }
            }
        }

        return retour;
    }

    #endregion

    #region copie des fonctions de castle
    /// <summary>
    /// m_ScoreOnBoard of -1 is the not-yet-computed marker set by ResetRegion. Without
    /// forceCompile, a cached score is kept.
    /// </summary>
    public override void CompilePointsOnBoard(bool forceCompile = false)
    {
        if (m_ScoreOnBoard == -1 || forceCompile)
        {
            CompileFieldScoreHierarchy(null, null);
        }
    }

    private CastleRegion GetCastleRegion(int aRegionGUID)
    {
        return this.Board.BoardState.GetRegion(aRegionGUID) as CastleRegion;
    }
    
    #endregion

    #region Region Management
    /// <summary>
    /// Clears pooled state so a reused instance starts with an empty castle list, empty closed and
    /// unclosed lists, and both score caches back at the -1 marker.
    /// </summary>
    public override void ResetRegion()
    {
        base.ResetRegion();
        if (_CastleGuidsOwnedByField == null)
        {
            _CastleGuidsOwnedByField = new List<int>();
        }
        else
        {
            _CastleGuidsOwnedByField.Clear();

        }

        m_RegionMeepleSlotType = EMeepleSlotType.Field;
        _ClosedCastle.Clear();
        _UnclosedCastle.Clear();
        m_PotentielScore = -1;
        m_ScoreOnBoard = -1;
    }

    /// <summary>
    /// The copy is a fresh pooled field carrying only the castle GUID list. ResetRegion in
    /// CreateNew guarantees the list exists before AddRange.
    /// </summary>
    public override MergeableRegion CreateMergeableRegionCopy()
    {
        FieldRegion clonedFieldRegion = CreateNew();
        clonedFieldRegion._CastleGuidsOwnedByField.AddRange(_CastleGuidsOwnedByField);
        return clonedFieldRegion;
    }

    public static FieldRegion CreateNew()
    {
        FieldRegion newFieldRegion = m_Pool.Get(false);
        newFieldRegion.ResetRegion();
        return newFieldRegion;
    }

    public override void ToPool()
    {
        ResetRegion();
        m_Pool.Put(this, false);
    }

    /// <summary>
    /// Ensures the closed and unclosed split exists, then values each unclosed castle at 1.25. For
    /// example, 4 unclosed castles give a potential of 5.
    /// </summary>
    public override void CompilePotentielPointsOnBoard()
    {
        if (m_ScoreOnBoard == -1 )
        {
            CompileFieldScoreHierarchy(null, null);
        }

        m_PotentielScore = _UnclosedCastle.Count * 1.25f;
    }

    #endregion

    protected override void RemoveAt_TileRegionData(int aIndex)
    {
        base.RemoveAt_TileRegionData(aIndex);
    }

    /// <summary>
    /// Only a root field reacts: when a follower or big follower leaves, that owner's pig is passed
    /// to the base validation for removal.
    /// </summary>
    public override void RemoveMeepleFromRegion(MeepleData aMeepleToRemoveFromRegion)
    {
        base.RemoveMeepleFromRegion(aMeepleToRemoveFromRegion);

        if (ParentRegion == null)
        {
            if(aMeepleToRemoveFromRegion.MeepleType == EMeepleType.Follower || aMeepleToRemoveFromRegion.MeepleType == EMeepleType.BigFollower)
            {
                ValidateRemoveBuilderOrPigFromRegion(aMeepleToRemoveFromRegion.Owner, EMeepleType.Pig);
            }
        }
    }

    /// <summary>
    /// Appends a field block to the base log: GUID, parent, child GUIDs, tile-data count and owned
    /// castle GUIDs, each on its own line.
    /// </summary>
    public override void LogRegionsStats()
    {
        base.LogRegionsStats();

        System.Text.StringBuilder log = new System.Text.StringBuilder();
        log.Append("--Field--");
        log.AppendLine();
        log.Append("GUI:").Append(GUID);
        log.AppendLine();
        if (ParentRegion != null)
        {
            log.Append("Has Parent: true").Append(" GUID Parent").Append(_ParentRegionGuid);
        }
        else
        {
            log.Append("Has Parent: false");
        }
        log.AppendLine();
        if (_ChildRegions.Count > 0)
        {
            log.Append("Has child data: true ").Append("GUID child: ");
            for (int i = 0; i < _ChildRegions.Count; i++)
            {
                log.Append(_ChildRegions[i]).Append(" ");
            }
        }
        else
        {
            log.Append("Has child data: false");
        }
        log.AppendLine();
        if (_TileRegionData.Count > 0)
        {
            log.Append("Has Tile region data: ").Append(_TileRegionData.Count);
        }
        else
        {
            log.Append("Has Tile region data: 0");
        }
        log.AppendLine();
        if (_CastleGuidsOwnedByField.Count > 0)
        {
            log.Append("Has Castle: ").Append(_CastleGuidsOwnedByField.Count).Append(" Guid:");
            for (int i = 0; i < _CastleGuidsOwnedByField.Count; i++)
            {
                log.Append(_CastleGuidsOwnedByField[i]).Append(" ");
            }
        }
        else
        {
            log.Append("Has Castle: 0");
        }

        Debug.Log(log);
    }

    /// <summary>
    /// Gathers each distinct root castle reachable from this field and its children, tagged closed
    /// or not, using shared visited lists like the reward walk. It then rebuilds this region's
    /// _ClosedCastle, _UnclosedCastle and m_ScoreOnBoard from the gathered list. For example, 2
    /// closed and 1 open castle give a score of 6. Each child also overwrites its own cache with
    /// its partial result during the recursion.
    /// </summary>
    public List<Tuple<CastleRegion, bool>> CompileFieldScoreHierarchy(List<int> aGuidRegionVisited, List<int> aGuidCastleVisited)
    {
        List<Tuple<CastleRegion, bool>> result = new List<Tuple<CastleRegion, bool>>();


        if (aGuidRegionVisited == null)
        {
            aGuidRegionVisited = new List<int>();
        }
        if (aGuidCastleVisited == null)
        {
            aGuidCastleVisited = new List<int>();
        }

        if (!aGuidRegionVisited.Contains(GUID))
        {
            if (_CastleGuidsOwnedByField.Count > 0)
            {
                for (int j = 0; j < _CastleGuidsOwnedByField.Count; j++)
                {
                    MergeableRegion castle = (MergeableRegion)Board.BoardState.GetRegion(_CastleGuidsOwnedByField[j]);
                    if (castle == null)
                        continue;
                    MergeableRegion region = castle;
                    MergeableRegion castleHead = (MergeableRegion)region.GetRootRegion();
                    if (!aGuidCastleVisited.Contains(castleHead.GUID))
                    {
                        if (castleHead.IsRegionClosed())
                        {
                            result.Add(new Tuple<CastleRegion, bool>(castleHead as CastleRegion, true));
                        }
                        else
                        {
                            result.Add(new Tuple<CastleRegion, bool>(castleHead as CastleRegion, false));
                        }

                        aGuidCastleVisited.Add(castleHead.GUID);
                    }
                }
            }

            aGuidRegionVisited.Add(GUID);
        }

        if (_ChildRegions.Count > 0)
        {
            for (int i = 0; i < _ChildRegions.Count; i++)
            {
                result.AddRange(((FieldRegion)Board.BoardState.GetRegion(_ChildRegions[i])).CompileFieldScoreHierarchy(aGuidRegionVisited, aGuidCastleVisited));
            }
        }

        // The score is rebuilt from zero on each call, so repeated compiles never accumulate.
        m_ScoreOnBoard = 0.0f;

        _ClosedCastle.Clear();
        _UnclosedCastle.Clear();
        
        foreach (Tuple<CastleRegion,bool> tuple in result)
        {
            if (tuple.Item2 == true)
            {
                _ClosedCastle.Add(tuple.Item1);
                m_ScoreOnBoard += CLOSE_CASTLE_IN_FIELD_PTS;
            }
            else
            {
                _UnclosedCastle.Add(tuple.Item1);
            }
        }

        return result;
    }
}
