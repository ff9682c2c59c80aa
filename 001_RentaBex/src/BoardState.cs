/*
 * Owns every region on a board, keyed by GUID, and acts as their factory, query service and merge
 * coordinator. CreateNewRegion takes a pooled region of the matching kind, registers it and binds
 * it to the board, and Reset sends all regions back to their pools. Merged regions form a
 * parent/child tree, so most queries can keep only roots: regions that are not mergeable, or
 * mergeable ones without a parent. MergeRegions builds a new parent over the distinct roots of the
 * given regions and reports it through MergeRegionEvent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class BoardState
{
    /// <summary>
    /// Raised by MergeRegions with the new parent region and the roots placed under it. The parent
    /// is null when its creation failed.
    /// </summary>
    public Action<MergeableRegion, List<MergeableRegion>> MergeRegionEvent;

    /// <summary>
    /// Rebuilt in place by CalculateAllRegionsOwnedForAllPlayer: the same dictionary is cleared and
    /// refilled, so references held elsewhere see the new contents. Whether it holds only roots
    /// depends on the argument of that call.
    /// </summary>
    public Dictionary<CarcPlayer, List<Region>> m_RegionsOwnedByPlayerOnlyRoot = new Dictionary<CarcPlayer, List<Region>>();

    /// <summary>
    /// Every registered region by GUID. Reset hands all of them back to their pools.
    /// </summary>
    Dictionary<int, Region> _Regions;
    bool _IsCopy;

    public BoardState(bool aIsCopy = false)
    {
        _Regions = new Dictionary<int, Region>();
        IsCopy = aIsCopy;
    }

    public void RaiseMergeRegionEvent(MergeableRegion aParentRegion, List<MergeableRegion> aRegionsMerged)
    {
        if(MergeRegionEvent != null)
        {
            MergeRegionEvent(aParentRegion, aRegionsMerged);
        }
    }

    /// <summary>
    /// Set by the constructor and cleared by Reset.
    /// </summary>
    public bool IsCopy
    {
        get
        {
            return _IsCopy;
        }
        set
        {
            _IsCopy = value;
        }
    }

    /// <summary>
    /// Regions go back to their pools before the dictionary is cleared. Any reference kept to them
    /// afterwards points at pooled, reset objects.
    /// </summary>
    public void Reset()
    {
        foreach (var kvp in _Regions)
        {
            kvp.Value.ToPool();
        }
        _Regions.Clear();
        _IsCopy = false;
    }


    /// <summary>
    /// Returns null for an unknown GUID.
    /// </summary>
    public Region GetRegion(int aRegionGuid)
    {
        return _Regions.ContainsKey(aRegionGuid) ? _Regions[aRegionGuid] : null;
    }

    /// <summary>
    /// Returns a new list, so callers may change it without touching the registry.
    /// </summary>
    public List<Region> GetAllRegions()
    {
        return _Regions.Values.ToList();
    }
    /// <summary>
    /// A slot matches through its tile key and the slot itself. Children and parents that both hold
    /// the slot are all returned.
    /// </summary>
    public List<Region> GetRegionByMeepleSlot(MeepleSlot aSlot)
    {
        List<Region> result = new List<Region>();
        foreach (Region region in _Regions.Values)
        {
            if (region.TileRegionExist(aSlot.TileDataRef.m_Key, aSlot))
            {
                result.Add(region);
            }
        }
        return result;
    }

    /// <summary>
    /// Takes the first region holding the slot, in dictionary enumeration order, and climbs to its
    /// root. Returns null if no region holds it.
    /// </summary>
    public Region GetRootRegionByMeepleSlot(MeepleSlot aSlot)
    {
        Region regionToReturn = null;
        foreach (Region region in _Regions.Values)
        {
            if (region.TileRegionExist(aSlot.TileDataRef.m_Key, aSlot))
            {
                regionToReturn = region.GetRootRegion();
                break;
            }
        }
        return regionToReturn;
    }

    public List<Region> GetRegionByTile(int aTileDataKey, MeepleSlot aSlot = null)
    {
        List<Region> result = new List<Region>();
        foreach (Region region in _Regions.Values)
        {
            if (region.TileRegionExist(aTileDataKey, aSlot))
            {
                result.Add(region);
            }
        }
        return result;
    }

    public List<Region> GetRootRegionByTile(int aTileDataKey, MeepleSlot aSlot = null)
    {
        List<Region> results = new List<Region>();
        foreach (Region region in _Regions.Values)
        {
            if (region.TileRegionExist(aTileDataKey, aSlot))
            {
                // && binds before ||, so this keeps roots: a mergeable region without a parent, or
                // any region that is not mergeable.
                if (region is MergeableRegion && (region as MergeableRegion).ParentRegion == null || !(region is MergeableRegion))
                {
                    results.Add(region);
                }
            }
        }
        return results;
    }

    /// <summary>
    /// Every player in PlayersBySlotIndex gets an entry, with an empty list when they own nothing.
    /// aOnlyRootRegions is passed through to GetRegionsOwnedByPlayer.
    /// </summary>
    public void CalculateAllRegionsOwnedForAllPlayer(bool aOnlyRootRegions)
    {
        Dictionary<CarcPlayer, List<Region>> lNewDic = m_RegionsOwnedByPlayerOnlyRoot;
        lNewDic.Clear();
        foreach (KeyValuePair<int, AsmodeePlayer> item in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex)
        {
            List<Region> regionsOwned = GetRegionsOwnedByPlayer((CarcPlayer)(object)item.Value, aOnlyRootRegions);
            lNewDic.Add((CarcPlayer)(object)item.Value, regionsOwned);
        }
    }
    /// <summary>
    /// Uses the same root filter as GetRegionsOwnedByPlayer, but tests past ownership through
    /// WasPlayerPreviouslyOwner.
    /// </summary>
    public List<Region> GetRegionsPreviouslyOwnedByPlayer(CarcPlayer aPlayer, bool aOnlyRootRegions = true)
    {
        List<Region> regionOwned = new List<Region>(_Regions.Count);
        Region region = null;
        foreach (var kvp in _Regions)
        {
            region = kvp.Value;
            if (region.WasPlayerPreviouslyOwner(aPlayer))
            {
                if (!aOnlyRootRegions || !(region is MergeableRegion) || ((MergeableRegion)region).ParentRegion == null)
                {
                    regionOwned.Add(region);
                }
            }
        }
        return regionOwned;
    }
    public List<Region> GetRegionsOwnedByPlayer(CarcPlayer aPlayer, bool aOnlyRootRegions = true)
    {
        List<Region> regionOwned = new List<Region>(_Regions.Count);
        Region region = null;
        foreach (var kvp in _Regions)
        {
            region = kvp.Value;
            if (region.IsPlayerOwnerOfRegion(aPlayer))
            {
                if (!aOnlyRootRegions || !(region is MergeableRegion) || ((MergeableRegion)region).ParentRegion == null)
                {
                    regionOwned.Add(region);
                }
            }
        }
        return regionOwned;
    }

    /// <summary>
    /// A region qualifies when it has at least one owner, aMe is not among them, its type is in
    /// aTypeList and it is still open. A null aTypeList yields an empty result.
    /// </summary>
    public List<Region> GetRegionsOfTypesOwnedByOtherPlayers(CarcPlayer aMe, List<ERegion> aTypeList, bool aOnlyRootRegions = true)
    {
        List<Region> regionOwned = new List<Region>(_Regions.Count);
        foreach (var kvp in _Regions)
        {
            if (!kvp.Value.GetRegionOwners().Contains(aMe) && kvp.Value.GetRegionOwners().Count > 0)//verify that the region is not owned by me and has some owners
            {
                if (aTypeList != null && aTypeList.Contains(kvp.Value.RegionType))//verify that the region type is one of the requested types
                {
                    if (!kvp.Value.IsRegionClosed())//check that this region is not closed
                    {
                        if (!aOnlyRootRegions || !(kvp.Value is MergeableRegion) || ((MergeableRegion)kvp.Value).ParentRegion == null)
                        {
                            regionOwned.Add(kvp.Value);
                        }
                    }
                }
            }
        }
        return regionOwned;
    }
    /// <summary>
    /// Compares exact runtime types, so a subclass of regionType is not matched.
    /// </summary>
    public List<Region> GetRegionsOfTypeOwnedByPlayer(CarcPlayer aPlayer, Type regionType, bool aOnlyRootRegions = true)
    {
        List<Region> regionOwned = new List<Region>(_Regions.Count);
        foreach (var kvp in _Regions)
        {
            if (regionType == kvp.Value.GetType())
            {
                if (kvp.Value.GetRegionOwners().Contains(aPlayer))
                {
                    if (!aOnlyRootRegions || !(kvp.Value is MergeableRegion) || ((MergeableRegion)kvp.Value).ParentRegion == null)
                    {
                        regionOwned.Add(kvp.Value);
                    }
                }
            }
        }
        return regionOwned;
    }
    public List<Region> GetAllNonClosedRegions(bool aOnlyRootRegions = true)
    {
        List<Region> regionNotClosed = new List<Region>();
        foreach (var kvp in _Regions)
        {
            if (kvp.Value.IsRegionClosed() == false)
            {
                if (!aOnlyRootRegions || !(kvp.Value is MergeableRegion) || ((MergeableRegion)kvp.Value).ParentRegion == null)
                {
                    regionNotClosed.Add(kvp.Value);
                }
            }
        }
        return regionNotClosed;
    }
    /// <summary>
    /// Indexer assignment replaces any region already stored under that GUID, whereas
    /// CreateNewRegion uses Add and throws on a duplicate.
    /// </summary>
    public void AddRegion(Region aRegionToAdd)
    {
        _Regions[aRegionToAdd.GUID] = aRegionToAdd;
    }

    /// <summary>
    /// Removes a region from the board state and handles de-ref any links from parent or child merge regions
    /// </summary>
    /// <param name="aRegionToRemove"></param>
    public void RemoveRegion(Region aRegionToRemove)
    {
        // The region is unregistered and unlinked but not returned to its pool. Its first entry in
        // the parent's child list is removed, and each of its children loses its parent. Children
        // are fetched through GetRegion, so every child GUID must still be registered.
        if (aRegionToRemove == null)
        {
            return;
        }
        _Regions.Remove(aRegionToRemove.GUID);
        if (aRegionToRemove is MergeableRegion)
        {
            MergeableRegion lMergeableToRemove = (MergeableRegion)aRegionToRemove;
            //check if region we must remove has a parent
            //if it does: search the parent and remove the child region from the parent list of children regions
            if (lMergeableToRemove.ParentRegion != null)
            {
                for (int i = 0; i < lMergeableToRemove.ParentRegion._ChildRegions.Count; i++)
                {
                    if (lMergeableToRemove.ParentRegion._ChildRegions[i] == lMergeableToRemove.GUID)
                    {
                        lMergeableToRemove.ParentRegion._ChildRegions.RemoveAt(i);
                        break;
                    }
                }
            }
            //for every single children that the region we must remove has, fix them to not be a child of this region
            for (int i = 0; i < lMergeableToRemove._ChildRegions.Count; i++)
            {
                ((MergeableRegion)GetRegion(lMergeableToRemove._ChildRegions[i])).ParentRegion = null;
            }
        }
    }

    /// <summary>
    /// Remove all the regions in the aRegionListToRemove from the board state
    /// </summary>
    /// <param name="aRegionListToRemove"></param>
    public void RemoveRegionList(List<Region> aRegionListToRemove)
    {
        // Each entry goes through RemoveRegion, so null entries are skipped.
        for(int i = 0; i < aRegionListToRemove.Count; i++)
        {
            RemoveRegion(aRegionListToRemove[i]);
        }
    }

    /// <summary>
    /// Every region gets CheckCloseRegion, merged children included.
    /// </summary>
    public void CloseRegions()
    {
        foreach (var region in _Regions.Values)
        {
            region.CheckCloseRegion();
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins: castle flags 2, 5 or 8, then field 0,
    /// road 1 or 7, abbey 3, garden 6. An attribute set holding both flags 1 and 2 gives a castle.
    /// The new region is registered with Add, bound to aBoard and given the board's deep-copy
    /// state. When nothing matches, an error is logged and null is returned.
    /// </summary>
    public Region CreateNewRegion(int aRegionAttributes, Board aBoard)//pas testable via test case->faire ce test dans les cas d'utilisation
    {
        Region region = null;
        if (MaskFlag.HasFlag(aRegionAttributes, 2) || MaskFlag.HasFlag(aRegionAttributes, 5)
            || MaskFlag.HasFlag(aRegionAttributes, 8))//because castle has shield and banner
        {
            region = CastleRegion.CreateNew();
        }
        else if (MaskFlag.HasFlag(aRegionAttributes, 0))
        {
            region = FieldRegion.CreateNew();
        }
        else if (MaskFlag.HasFlag(aRegionAttributes, 1) ||
            MaskFlag.HasFlag(aRegionAttributes, 7))//because gate has road
        {
            region = RoadRegion.CreateNew();
        }
        else if (MaskFlag.HasFlag(aRegionAttributes, 3))
        {
            region = AbbeyRegion.CreateNew();
        }
        else if (MaskFlag.HasFlag(aRegionAttributes, 6))
        {
            region = GardenRegion.CreateNew();
        }

        if (region != null)
        {
            _Regions.Add(region.GUID, region);
            region.Board = aBoard;      
            region.IsDeepCopy = aBoard.IsDeepCopy;
        }
        else
        {
            Debug.LogError("ERROR: Trying to create a region with no valid field attribute. ");
        }
        return region;
    }

    /// <summary>
    /// Compares exact types, so a derived or unlisted type logs an error and returns null without
    /// registering anything.
    /// </summary>
    public Region CreateNewRegion(Type aRegionType, Board aBoard)
    {
        Region region = null;
    
        if (aRegionType == typeof(CastleRegion))
        {
            region = CastleRegion.CreateNew();
        }
        else if (aRegionType == typeof(FieldRegion))
        {
            region = FieldRegion.CreateNew();
        }
        else if (aRegionType == typeof(RoadRegion))
        {
            region = RoadRegion.CreateNew();
        }
        else if (aRegionType == typeof(AbbeyRegion))
        {
            region = AbbeyRegion.CreateNew();
        }
        else if (aRegionType == typeof(GardenRegion))
        {
            region = GardenRegion.CreateNew();
        }


        if (region != null)
        {
           _Regions.Add(region.GUID, region);
           region.Board = aBoard;
           region.IsDeepCopy = aBoard.IsDeepCopy;
        }
        else
        {
            Debug.LogError("ERROR: Region type is not valid. ");
        }
        return region;
    }

    #region Region API for Board and GameEngine
    /// <summary>
    /// Unknown GUIDs count as unoccupied.
    /// </summary>
    public bool IsRegionOccupied(int aUid)
    {
        if (_Regions.ContainsKey(aUid))
        {
            return _Regions[aUid].IsOccupied();
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Unknown GUIDs count as open.
    /// </summary>
    public bool IsRegionClosed(int aUid)
    {
        if (_Regions.ContainsKey(aUid) )
        {
            return _Regions[aUid].IsRegionClosed();
        }
        else
        {
            return false;
        }
    }
    
    /// <summary>
    /// Fields are skipped. Other regions are listed only when they are roots with
    /// mRegionAlreadyClosed set, as IsRegionAlreadyClosed decides.
    /// </summary>
    public List<Region> GetAllClosedRegions(ERegion regionTypeFilter = ERegion.None)
    {
        List<Region> resultsRegion = new List<Region>();
        foreach (KeyValuePair<int, Region> region in _Regions)
        {
            //Check if specific filter is wanted
            if (regionTypeFilter != ERegion.None && region.Value.RegionType != regionTypeFilter)
            {
                continue;
            }

            //Field are never closed
            if (region.Value is FieldRegion)
            {
                continue;
            }
            //as the closed state pass at unmredged, we must verify the closed state 
            //this region is already closed and should not be calculated again. We do not care of closed regions
            if (IsRegionAlreadyClosed(region.Value))
                {
                resultsRegion.Add(region.Value);
            }
        }
        return resultsRegion;
    }

    /// <summary>
    /// This function will check if a region is closed.
    /// Only a root region can be reported as closed; a merged child region always returns false.
    /// </summary>
    /// <param name="region"></param>
    /// <returns></returns>
    public bool IsRegionAlreadyClosed(Region region)
    {
        return !(region is MergeableRegion) || ((MergeableRegion)region).ParentRegion == null ? region.mRegionAlreadyClosed : false;
    }

    /// <summary>
    /// Uses the same root rule as GetRootRegionByTile, narrowed by type when regionTypeFilter is
    /// not None.
    /// </summary>
    public List<Region> GetAllRootRegions(ERegion regionTypeFilter = ERegion.None)
    {
        List<Region> resultsRegion = new List<Region>();
        foreach (Region region in _Regions.Values)
        {
            //Check if specific filter is wanted
            if(regionTypeFilter != ERegion.None && region.RegionType != regionTypeFilter)
            {
                continue;
            }

            if(region is MergeableRegion)
            {
                if(((MergeableRegion)region).ParentRegion == null)
                {
                    resultsRegion.Add(region);
                }
            }
            else
            {
                resultsRegion.Add(region);
            }  
        }
        return resultsRegion;
    }
    #endregion

    #region API to handle region mergers

    /// <summary>
    /// Tries to merge all the regions in aGuidsOfRegionsToMerge together
    /// </summary>
    /// <param name="aGuidsOfRegionsToMerge"></param>
    /// <returns>A reference to the newly created parent region result of the merge (will return null if no merge happened)</returns>
    public Region MergeRegions(Board aBoard, List<int> aGuidsOfRegionsToMerge)
    {
        // GUIDs that are unknown or not mergeable are dropped, and at least one must remain
        // because the type check reads the first entry. All remaining regions must share one exact
        // type. Inputs collapse to their distinct roots, and fewer than two roots means no merge.
        // Example: GUIDs 10, 11 and 12, where 11's parent is 10 and 12 has no parent, give roots
        // 10 and 12, which become children of one new region of the same type.
        if(aGuidsOfRegionsToMerge.Count == 0)
        {
            Debug.LogError("Why would you send an empty list to merge regions together???");
            return null;
        }

        List<MergeableRegion> regionsToMerge = new List<MergeableRegion>();
        for(int i = 0; i < aGuidsOfRegionsToMerge.Count; i++)
        {
            if(_Regions.ContainsKey(aGuidsOfRegionsToMerge[i]) && _Regions[aGuidsOfRegionsToMerge[i]] is MergeableRegion)
            {
                regionsToMerge.Add((MergeableRegion)_Regions[aGuidsOfRegionsToMerge[i]]);
            }
        }

        Type regionsType = regionsToMerge[0].GetType();
        if(!regionsToMerge.TrueForAll((MergeableRegion r) => { return r.GetType() == regionsType; }))
        {
            StringBuilder errorMessageBuilder = new StringBuilder();
            errorMessageBuilder.Append("You are trying to merge regions that are not all of the same type:\n");
            for(int i = 0; i < regionsToMerge.Count; i++)
            {
                errorMessageBuilder.Append("\tRegion " + i + " has type " + regionsToMerge[i].GetType() + "\n");
            }
            Debug.LogError(errorMessageBuilder.ToString());
            return null;
        }

        List<MergeableRegion> regionsToMergeRoot = new List<MergeableRegion>();
        MergeableRegion currentRoot = null;
        for(int i = 0; i < regionsToMerge.Count; i++)
        {
            currentRoot = (MergeableRegion)regionsToMerge[i].GetRootRegion();
            // Contains compares references, so a root reached from several inputs is listed once.
            if(!regionsToMergeRoot.Contains(currentRoot))
            {
                regionsToMergeRoot.Add(currentRoot);
            }
        }

        //If we only have a single root region then we haven't merged anything
        if(regionsToMergeRoot.Count <= 1)
        {
            return null;
        }

        MergeableRegion resultOfMerge = null;
        // Created through CreateNewRegion, so the parent is registered like any other region. The
        // event below fires even when creation returned null.
        resultOfMerge = (MergeableRegion)CreateNewRegion(regionsType, aBoard);
        if(resultOfMerge != null)
        {
            resultOfMerge.AddChildRegions(regionsToMergeRoot);
        }
        RaiseMergeRegionEvent(resultOfMerge, regionsToMergeRoot);

        return resultOfMerge;
    }

    #endregion
}
