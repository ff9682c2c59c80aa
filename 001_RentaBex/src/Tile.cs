using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using LorvaTor.TutorialModule;

/// <summary>
/// All the game logic is in this class
///		- Getting matching sections
///		- Creation of regions
///		- Merging, closing, cleaning
///		- Placing new tile
///		- Placing meeple
///		- ....
/// </summary>
public class Tile : MonoBehaviour
{
    /// <summary>
    /// Board-logic data of this tile; TileUniqueId, CurrentRotation, SetRotation and the
    /// corner-tower code all read it, so it has to be assigned before any of them run.
    /// </summary>
    public TileData m_TileData = null;    // Save the tile data
    /// <summary>
    /// First Animation found under the tile in Awake, used for the hover loop; StopTileHover
    /// destroys the component and nulls this field, after which PlayHoverAnim and StopTileHover do
    /// nothing.
    /// </summary>
    private Animation m_tileHoveAnimation;
    /// <summary>
    /// Root of the vegetation props; TrimVegetation destroys a random share of the renderers
    /// beneath it and does nothing at all while this is null.
    /// </summary>
    public GameObject m_VegetationObj;
    [Tooltip("For any indicator on the tile that should rotate towards the camera in the Game Board or Tiles Remaining view. This can be a Shield (pennant) or a Resource (good).")]
    public GameObject m_ShieldCastle;
    /// <summary>
    /// Each entry gets ForceUpdateNextFrame after SetRotation turns the tile, so camera-facing
    /// indicators re-align on the next frame instead of keeping the old heading.
    /// </summary>
    public OrientTowardsCam[] m_OrientTowardsCams;
    /// <summary>
    /// Pooled shield effect held between ShowFairyShieldFeedback, which takes it from the pool, and
    /// HideFairyShieldFeedback, which hands it back.
    /// </summary>
    private GameObject m_FairyShieldFX;
    /// <summary>
    /// True while a drop or hover tween is moving the tile; set before the tween starts and cleared
    /// in its completion callback, or at once when full animation is off.
    /// </summary>
    public bool m_IsDropingToGround;
    /// <summary>
    /// LeanTween id of a running drop tween; -1 means none, and StopDropTileToPosAnim returns early
    /// on any negative id.
    /// </summary>
    private int m_dropTileAnimId = -1;
    /// <summary>
    /// Selects the long drop height and time for the tile's first drop and the short ones for every
    /// later drop; cleared when a move tween is built, or directly in TileToHover when animation is
    /// off.
    /// </summary>
    private bool m_isFirstDrop = true;

    /// <summary>
    /// Visual groups switched by the construction methods: WallAnims, HouseAnims and FXs show a
    /// finished castle, ConstructionAnims and BridgeConstructionAnims hold scaffolding that Awake
    /// hides and the Begin methods play backward, and RoadRenderers and BridgeAnims show finished
    /// roads and bridges.
    /// </summary>
    public List<Animation> WallAnims = new List<Animation>();
    public List<Animation> HouseAnims = new List<Animation>();
    public List<GameObject> FXs = new List<GameObject>();
    public List<Animation> ConstructionAnims = new List<Animation>();
    public List<Animation> BridgeAnims = new List<Animation>();
    public List<Animation> BridgeConstructionAnims = new List<Animation>();
    public List<Renderer> RoadRenderers = new List<Renderer>();
    public List<GameObject> GeneralFXs = new List<GameObject>();

    /// <summary>
    /// Key of m_TileData, the same key PlaceTile, RemoveTile and the tile manager use to identify
    /// this tile; reading it throws while m_TileData is unset.
    /// </summary>
    public int TileUniqueId {
        get {
            return m_TileData.m_Key;
        }
    }

    /// <summary>
    /// Lightens a tile's model. A HUD tile loses every MeepleSlot object and all shadow casting and
    /// receiving; then any tile, HUD or board, loses a quality-dependent random share of its
    /// vegetation and construction props.
    /// </summary>
    public void OptimizeVisual(bool aIsHudTile)
    {
        if (aIsHudTile)
        {
            // The true argument includes inactive children, so hidden slots are removed as well;
            // Destroy takes effect at the end of the frame, not immediately.
            MeepleSlot[] meepleSlots = gameObject.GetComponentsInChildren<MeepleSlot>(true);
            for (int ind = 0; ind < meepleSlots.Length; ++ind)
            {
                Destroy(meepleSlots[ind].gameObject);
            }

            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
            for (int ind = 0; ind < renderers.Length; ++ind)
            {
                renderers[ind].shadowCastingMode = ShadowCastingMode.Off;
                renderers[ind].receiveShadows = false;
            }
        }

        // Both trims run for board and HUD tiles alike; aIsHudTile only decides the block above.
        TrimVegetation(aIsHudTile);
        TrimConstruction(aIsHudTile);
    }

    /// <summary>
    /// Caches the first object named Vegetation anywhere in this tile's hierarchy, inactive ones
    /// included; later matches are ignored because the loop breaks on the first.
    /// </summary>
    private void FindVegetationObject(GameObject aGameObject)
    {
        Transform[] transforms = gameObject.GetComponentsInChildren<Transform>(true);
        for (int ind = 0; ind < transforms.Length; ++ind)
        {
            if (transforms[ind].gameObject.name == "Vegetation")
            {
                m_VegetationObj = transforms[ind].gameObject;
                break;
            }
        }
    }

    public void TrimVegetation(bool aIsHudTile)
    {
        // Quality level 0 removes about half the props, level 1 about 35 percent and level 2 about
        // 20 percent. Any other level leaves the ratio at 0, and since Random.Range never returns
        // a value below 0, nothing is destroyed.
        float trimRatio = 0.0f;
        switch (QualitySettings.GetQualityLevel())
        {
            case 0:
                trimRatio = 0.5f;
                break;
            case 1:
                trimRatio = 0.35f;
                break;
            case 2:
                trimRatio = 0.2f;
                break;
        }

        if (m_VegetationObj != null)
        {
            Renderer[] renderers = m_VegetationObj.GetComponentsInChildren<Renderer>(true);
            for (int ind = 0; ind < renderers.Length; ++ind)
            {
                // Each renderer is dropped on its own coin toss, so the removed share only
                // averages the ratio. Destroying a renderer's GameObject also removes its
                // children, which can hold renderers listed later in the same array.
                if (Random.Range(0.0f, 1.0f) < trimRatio)
                {
                    Destroy(renderers[ind].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Same random trimming as TrimVegetation, applied below the first object named Construction;
    /// the hierarchy is searched on every call instead of using a cached reference.
    /// </summary>
    public void TrimConstruction(bool aIsHudTile)
    {
        float trimRatio = 0.0f;
        switch (QualitySettings.GetQualityLevel())
        {
            case 0:
                trimRatio = 0.5f;
                break;
            case 1:
                trimRatio = 0.35f;
                break;
            case 2:
                trimRatio = 0.2f;
                break;
        }

        Transform[] transforms = gameObject.GetComponentsInChildren<Transform>(true);
        for (int ind = 0; ind < transforms.Length; ++ind)
        {
            if (transforms[ind].gameObject.name == "Construction")
            {
                Renderer[] renderers = transforms[ind].GetComponentsInChildren<Renderer>(true);
                for (int rendererInd = 0; rendererInd < renderers.Length; ++rendererInd)
                {
                    if (Random.Range(0.0f, 1.0f) < trimRatio)
                    {
                        Destroy(renderers[rendererInd].gameObject);
                    }
                }
                // Only the first object named Construction is trimmed; any later one keeps all its
                // renderers.
                break;
            }
        }
    }

    /// <summary>
    /// Board tiles only: every object whose name contains p_flag gets a uniform local scale of 2.5,
    /// replacing whatever scale it had, while HUD tiles keep the model's own scale.
    /// </summary>
    public void ScaleFlags(bool aIsHudTile)
    {
        if (aIsHudTile)
            return;

        Transform[] transforms = gameObject.GetComponentsInChildren<Transform>(true);
        for (int ind = 0; ind < transforms.Length; ++ind)
        {
            if (transforms[ind].gameObject.name.Contains("p_flag"))
            {
                transforms[ind].gameObject.transform.localScale = Vector3.one * 2.5f;
            }
        }
    }

    //------------------------------------------------------------------------/
    // Placement
    //------------------------------------------------------------------------/
    public static void GetFreeMeepleSlot(TileData aTileData, Board aBoard, List<MeepleSlot> result, ref List<MeepleSlot> aMeeplePigSlot, ref List<MeepleSlot> aMeepleBuilderSlot, bool isPrincessAndDragonsPortal = false)
    {
        // Sorts the tile's slots into three outputs: result gets slots whose connected area
        // touches no occupied region, aMeeplePigSlot and aMeepleBuilderSlot get slots whose area
        // reaches a region the current player already occupies (field, or castle and road), and
        // other slots are dropped. All three lists are appended to and never cleared here. Field
        // slots are skipped entirely when the Fields option is off.
        for (int meepleIndex = 0; meepleIndex < aTileData.m_MeepleSlot.Count; ++meepleIndex)
        {
            // Meeple is in a field section when the field option (aug) is disable
            if (aTileData.m_MeepleSlot[meepleIndex].MeepleSlotType == EMeepleSlotType.Field && !MonoSingleton<GameManager>.Instance.GameInfo.IsOptionEnabled(EGameOption.Fields))
                continue;

            // Grid coordinate of the slot on the tile, used to find the section it stands on.
            Vector2 pos = aTileData.m_MeepleSlot[meepleIndex].m_AssociatedRegion;
            TileSection section = GetSection(aTileData, pos);
            // Pooled lists taken per slot and returned at the bottom of the same iteration.
            List<int> adjacentRegion = FastPoolUtil.GetListInt();
            List<int> adjacentCastle = FastPoolUtil.GetListInt();
            // Neutral fairy and dragon slots start out as not free, so they never reach result in
            // the normal mode.
            bool isFreeSlot = (aTileData.m_MeepleSlot[meepleIndex].MeepleSlotType != EMeepleSlotType.NeutralFairy && aTileData.m_MeepleSlot[meepleIndex].MeepleSlotType != EMeepleSlotType.Dragon);
            bool isDragonOrVolcan = (aTileData.m_MeepleSlot[meepleIndex].MeepleSlotType == EMeepleSlotType.Dragon);
            
            isFreeSlot = isFreeSlot && !isDragonOrVolcan;

            // When the volcano is placed we want to place the meeple inside the mountain, not like a dragon
            if (aTileData.SpecialTileType == ETileSpecialType.Volcano)
                isFreeSlot = isFreeSlot && isPrincessAndDragonsPortal;
          
            // Portal mode lists targets for the dragon: the pig and builder lists are never filled
            // in this mode, and only the conditions below plus the neighbor checks decide the
            // slot.
            if (isPrincessAndDragonsPortal) // Check if the dragon can move on this portal
            {
                bool isPortalEdgeClosed = aBoard.BoardState.IsRegionClosed(section.RegionId);
                // A portal target must be open, unoccupied, and not the tile the dragon already
                // stands on (by position: the AI's boards hold copies of the tiles).
                isFreeSlot = isFreeSlot && !aBoard.BoardState.IsRegionOccupied(section.RegionId) && !isPortalEdgeClosed && (aBoard.m_Dragon == null || !aBoard.m_Dragon.MeepleSlot.TileDataRef.Position.Equals(aTileData.Position));
            }

            // Verify if all adjacent region is free
            if (isFreeSlot)
            {
                // Collects the ids of regions on neighboring tiles that this slot's section
                // connects to; edge lists are not needed here, so null is passed for both.
                GetAdjacentTileRegion(aTileData, aBoard, section, ref adjacentRegion, ref adjacentCastle, null, null);

                for (int regionIndex = 0; regionIndex < adjacentRegion.Count; ++regionIndex)
                {
                    // The first occupied neighbor region decides the slot: it is never free from
                    // then on, and it may be recorded as a pig or builder slot before the loop
                    // ends.
                    if (aBoard.BoardState.IsRegionOccupied(adjacentRegion[regionIndex]))
                    {
                        // Ownership is read from the root region of the merge tree, as in
                        // HasMeepleInAdjacentRegions, so a follower anywhere in the merged region
                        // counts.
                        MergeableRegion root = (MergeableRegion)aBoard.BoardState.GetRegion(adjacentRegion[regionIndex]).GetRootRegion();

                        // Faster method with pooling, IsRegionOccupiedByPlayer method calls GetRegionPlayers
                        bool isRegionOccupiedByPlayer = false;
                        var owners = FastPoolUtil.GetListPlayer();
                        root.GetRegionPlayers(owners);

                        // Only the current player matters; a region shared with other players
                        // still qualifies as long as the current player is among the owners.
                        if (owners.Contains((CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer))
                            isRegionOccupiedByPlayer = true;

                        // The owner list goes back to the pool before the switch, so it must not
                        // be read after this point.
                        FastPoolUtil.Put(owners);

                        // Example: a field slot whose field already holds a current-player
                        // follower goes to aMeeplePigSlot; a castle or road slot in the same
                        // situation goes to aMeepleBuilderSlot; any other region type goes to
                        // neither list.
                        if (isRegionOccupiedByPlayer && !isPrincessAndDragonsPortal) // Add the meeple in the right category, for optimization
                        {
                            switch (root.RegionType)
                            {
                                case ERegion.Field: // Pig
                                    aMeeplePigSlot.Add(aTileData.m_MeepleSlot[meepleIndex]);
                                    break;

                                case ERegion.Castle: // Builder
                                case ERegion.Road:
                                    aMeepleBuilderSlot.Add(aTileData.m_MeepleSlot[meepleIndex]);
                                    break;

                                default:
                                    break;
                            }
                        }
                        isFreeSlot = false;
                        break;      // Fast exit no need to verify other regions
                    }
                    // Check if the river portal is closed, if yes the dragon cannot walk inside
                    else if (isPrincessAndDragonsPortal && aBoard.BoardState.IsRegionClosed(adjacentRegion[regionIndex]))
                    {
                        isFreeSlot = false;
                    }
                }
            }

            // Special method to decide if we add or not the meeple slot
            if (isFreeSlot)
            {
                result.Add(aTileData.m_MeepleSlot[meepleIndex]);
            }

            // Both pooled lists are returned on every path that took them; the field-option
            // continue happens before they are taken.
            FastPoolUtil.Put(adjacentRegion);
            FastPoolUtil.Put(adjacentCastle);
        }
    }

    // Retrieve free slots without any meeple on the adjacent tiles
    public static void GetFreeMeepleSlot(List<MeepleSlot> result, TileData aTileData, Board aBoard, EMeepleType aMeepleType)
    {
        // Type-driven variant: pig and builder slots are kept only when a neighboring region holds
        // a current-player meeple standing on another tile, and slots for any other type are kept
        // only when no neighboring region holds a meeple from another tile. Results are appended
        // to result, in slot order.
        for (int meepleIndex = 0; meepleIndex < aTileData.m_MeepleSlot.Count; ++meepleIndex)
        {
            // Not our meeple type continue
            if (!aTileData.m_MeepleSlot[meepleIndex].MeepleType.HasFlag((int)aMeepleType))
                continue;

            switch (aMeepleType)
            {
                case EMeepleType.Pig:
                case EMeepleType.Builder:
                    // Verify if the region is free for all meeple and I'm the owner, this need to proceed meeple by order
                    if (HasMeepleInAdjacentRegions(aTileData, aBoard, meepleIndex, (e) => { return e.Owner == MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer; }))
                        result.Add(aTileData.m_MeepleSlot[meepleIndex]);
                    break;
                default:
                    // Verify if the region is free for all meeple and I'm the owner, this need to proceed meeple by order
                    if (!HasMeepleInAdjacentRegions(aTileData, aBoard, meepleIndex))
                        result.Add(aTileData.m_MeepleSlot[meepleIndex]);
                    break;
            }
        }
    }

    // Check if there is any occupier in adjacent regions (including neutral) from the tile itself
    public static bool HasMeepleInAnyAdjacentRegions(TileData aTileData, Board aBoard, System.Predicate<MeepleData> aMatch = null)
    {
        // True as soon as any slot of the tile finds a matching meeple in a neighboring region;
        // false for a tile without slots or when no slot finds one.
        for (int meepleIndex = 0; meepleIndex < aTileData.m_MeepleSlot.Count; ++meepleIndex)
        {
            if (HasMeepleInAdjacentRegions(aTileData, aBoard, meepleIndex, aMatch))
                return true;
        }

        return false;
    }

    // Check if the meeple slot of the tile in param has an occupier in adjacent regions (including neutral)
    public static bool HasMeepleInAdjacentRegions(TileData aTileData, Board aBoard, int aMeepleSlotIndex, System.Predicate<MeepleData> aMatch = null)
    {
        // The slot is looked up by index, so aMeepleSlotIndex must lie within the tile's slot
        // list.
        Vector2 pos = aTileData.m_MeepleSlot[aMeepleSlotIndex].m_AssociatedRegion;
        TileSection section = GetSection(aTileData, pos);
        List<int> adjacentRegion = FastPoolUtil.GetListInt();
        List<int> adjacentCastle = FastPoolUtil.GetListInt();

        // Meeples standing on this very tile are ignored, so only followers reached through
        // neighboring tiles count; the test compares TileData references.
        System.Predicate<MeepleData> isMeepleInAdjacentRegion = (e) => { return e.MeepleSlot.TileDataRef != aTileData; };

        System.Predicate<MeepleData> match;
        // A caller predicate is combined with the tile test with a logical and, so both have to
        // hold for a meeple to count.
        if (aMatch != null)
            match = (e) => { return isMeepleInAdjacentRegion(e) && aMatch(e); };
        else
            match = isMeepleInAdjacentRegion;

        // Get all adjacent region
        GetAdjacentTileRegion(aTileData, aBoard, section, ref adjacentRegion, ref adjacentCastle, null, null);

        bool hasMeepleInAdjacentRegions = false;
        for (int regionIndex = 0; regionIndex < adjacentRegion.Count; ++regionIndex)
        {
            // The cast yields null for regions that are not MergeableRegion; those, and regions
            // that are not occupied, are skipped.
            MergeableRegion mergeableRegion = aBoard.BoardState.GetRegion(adjacentRegion[regionIndex]) as MergeableRegion;

            if (mergeableRegion != null && aBoard.BoardState.IsRegionOccupied(adjacentRegion[regionIndex]))
            {
                // If the adjacent region has a meeple, return true
                MeepleData meeple = mergeableRegion.GetRootRegion()._Meeples.Find(match);
                if (meeple != null)
                {
                    hasMeepleInAdjacentRegions = true;
                    break;
                }
            }
        }

        FastPoolUtil.Put(adjacentRegion);
        FastPoolUtil.Put(adjacentCastle);
        return hasMeepleInAdjacentRegions;
    }

    public static bool CanPlaceMeeple(TileData aTileData, Board aBoard, EMeepleType aMeepleType)
    {
        // Pooled lists filled by the main GetFreeMeepleSlot overload with portal mode off and
        // released right after the decision.
        var slotList = FastPoolUtil.GetListMeepleSlot();
        var slotMeeplePigList = FastPoolUtil.GetListMeepleSlot();
        var slotMeepleBuilderList = FastPoolUtil.GetListMeepleSlot();

        GetFreeMeepleSlot(aTileData, aBoard, slotList, ref slotMeeplePigList, ref slotMeepleBuilderList, false);

        // The list-based overload below makes the actual decision; this one only gathers the three
        // lists for it.
        bool canPlace = Tile.CanPlaceMeeple(aMeepleType, slotList, slotMeeplePigList, slotMeepleBuilderList);

        FastPoolUtil.Put(slotMeeplePigList);
        FastPoolUtil.Put(slotMeepleBuilderList);
        FastPoolUtil.Put(slotList);

        return canPlace;
    }

    /// <summary>
    /// Pig needs at least one pig slot and Builder at least one builder slot; any other type needs
    /// a free slot whose AcceptMeepleType accepts it. Example: with an empty builder list, Builder
    /// gives false even when result holds free slots.
    /// </summary>
    public static bool CanPlaceMeeple(EMeepleType aMeepleType, List<MeepleSlot> aFreeMeepleSlots, List<MeepleSlot> aMeeplePigSlots, List<MeepleSlot> aMeepleBuilderSlots)
    {
        bool canPlace = false;
        switch (aMeepleType)
        {
            case EMeepleType.Pig:
                canPlace = aMeeplePigSlots.Count > 0;
                break;

            case EMeepleType.Builder:
                canPlace = aMeepleBuilderSlots.Count > 0;
                break;

            default:
                for (int slot_I = 0; slot_I < aFreeMeepleSlots.Count; ++slot_I)
                {
                    if (aFreeMeepleSlots[slot_I].AcceptMeepleType(aMeepleType))
                    {
                        canPlace = true;
                        break;
                    }
                }
                break;
        }

        return canPlace;
    }

    //------------------------------------------------------------------------/
    // Getter
    //------------------------------------------------------------------------/
    // Retrieve the adjacent section from the section of the meeple slot
    public static void GetAdjacentRegion(ref List<int> aResult, TileData aTileData, MeepleSlot aMeepleSlot, Board aBoard)
    {
        // Appends to aResult the ids of neighbor-tile regions connected to the slot's section; the
        // castle list that GetAdjacentTileRegion also fills is a pooled scratch list thrown away
        // here, and no edges are gathered.
        Vector2 pos = aMeepleSlot.m_AssociatedRegion;
        TileSection section = GetSection(aTileData, pos);
        List<int> UnusedOpenEdge = FastPoolUtil.GetListInt();
        GetAdjacentTileRegion(aTileData, aBoard, section, ref aResult, ref UnusedOpenEdge, null, null);
        FastPoolUtil.Put(UnusedOpenEdge);

    }

    // Check if the adjacent region of the tile in param has a region with the guid in param
    public static bool HasAdjacentTileRegionWithGUID(int aGuid, TileData aTileData, MeepleSlot aMeepleSlot, Board aBoard)
    {
        Vector2 pos = aMeepleSlot.m_AssociatedRegion;
        TileSection section = GetSection(aTileData, pos);

        List<TileSection> visited = FastPoolUtil.GetListTileSection();
        // The walk starts from the slot's own section with value -1 and returns the first region
        // id it meets that equals aGuid, or -1; because the starting value is -1, a search for -1
        // succeeds immediately.
        int value = CheckAdjacentTileRegionWithGUID(aGuid, -1, aTileData, aBoard, section, section, ref visited);
        FastPoolUtil.Put(visited);

        // Any value other than -1 means the id was found.
        return (value != -1);
    }

    /// <summary>
    /// Depth-first walk: each call receives the RegionId of the section it stands on as aValue and
    /// stops with it when it equals the search value. Sections sharing the start's Owner but no
    /// type flag end the branch, visited sections are skipped, and sections of another Owner are
    /// checked for the id but not expanded. Bridges are expanded like any section, through
    /// GetAdjacentSections.
    /// </summary>
    private static int CheckAdjacentTileRegionWithGUID(	int aSearchValue,
											int aValue,
											TileData aTileData, 
											Board aBoard,
											TileSection aFirstSection, 
											TileSection aCurSection,
											ref List<TileSection> aVisited)
    {
        // Guid found return valid guid
        if (aValue == aSearchValue) {
            return aValue;
        }

        // Owner change No type => not same region stop recursivity
        if (
			aCurSection.Owner == aFirstSection.Owner && 
			(aCurSection.m_TileSectionType & aFirstSection.m_TileSectionType) == 0) {
			return -1;
		}
        // Block recursivity
        if (aVisited.Contains(aCurSection))
        {
            return -1;
        }

        // Flag
        aVisited.Add(aCurSection);


        // A section of another Owner got here only after its id failed the check at the top, so
        // the walk stops at it without looking further.
        if (aCurSection.Owner != aFirstSection.Owner)
            return -1;
		
        // Get all adjacent region
        List<TileSection> adjacent = FastPoolUtil.GetListTileSection();
        GetAdjacentSections(ref adjacent, aTileData, aBoard, aCurSection);

		// The first hit ends the whole search; the pooled list of neighbors is returned on both
		// exits.
		for (int i = 0 ; i < adjacent.Count ; i++) {
            int value = CheckAdjacentTileRegionWithGUID(aSearchValue, adjacent[i].RegionId, aTileData, aBoard, aFirstSection, adjacent[i], ref aVisited);
            if (value != -1)
            {
                FastPoolUtil.Put(adjacent);
                return value;
            }
        }
        FastPoolUtil.Put(adjacent);
        return -1;
    }

    // Search all adjacent tiles
    // We need to return a list because two regions can be adjacent and we need to merge them all (circle on a tile for example forest that merged together)
    public static void GetAdjacentTileRegion(TileData aTileData, Board aBoard, TileSection aFirstSection, ref List<int> aAdjacentRegion, ref List<int> aAdjacentCastle, List<EdgeData> aOpenEdge, List<EdgeData> aCloseEdge)
    {
        // Breadth-first queue of (section, section it was reached from) pairs; the second element
        // tells a bridge which way the walk is going. Pairs come from a pool and go back as soon
        // as they leave the queue, while the queue itself is a new list on each call.
        List<AdjacentTileSectionPair> next = new List<AdjacentTileSectionPair>();
        List<TileSection> visited = FastPoolUtil.GetListTileSection();

        List<TileSection> adjacent = FastPoolUtil.GetListTileSection();

        // Push FIRST section , -1 Bug
        AdjacentTileSectionPair firstPair = FastPoolUtil.GetAdjacentSectionPair();
        firstPair.a = aFirstSection;
        firstPair.b = aFirstSection;
        next.Add(firstPair);

        while (next.Count > 0)
        {
            // Taking index 0 and removing it makes the list a FIFO queue, so nearer sections are
            // handled first.
            AdjacentTileSectionPair pair = next[0];
            TileSection current = pair.a;
            TileSection old = pair.b;
            FastPoolUtil.Put(pair);
            next.RemoveAt(0);

            // Visited check, this time safe
            if (visited.Contains(current)) { 
                continue;
            }

            // Check if adjacent is castle
            if (MaskFlag.HasFlag(aFirstSection.m_TileSectionType, (int)ETileSectionType.Field) && MaskFlag.HasFlag(current.m_TileSectionType, (int)ETileSectionType.Castle)) {
                Region region = aBoard.BoardState.GetRegion(current.RegionId);
                if (region != null && !aAdjacentCastle.Contains(current.RegionId)) {
                    aAdjacentCastle.Add(current.RegionId);
                }
            }

            // Owner change No type => not same region
            if (current.Owner == aFirstSection.Owner)
            {
                // Type change => not same region
                if ((current.m_TileSectionType & aFirstSection.m_TileSectionType) == 0)
                    continue;
            }
            // Different owner
            else 
            { 
                if (current.RegionId != -1 && ! aAdjacentRegion.Contains(current.RegionId) && aBoard.BoardState.GetRegion(current.RegionId) != null)
                {
                    // Add Region to result
                    aAdjacentRegion.Add(current.RegionId);
                }
            }

            visited.Add(current);

            // Check not same region
            if (current.Owner != aFirstSection.Owner)
                continue;

            adjacent.Clear();

            // If the section is a bridge we need to change a little bit since it's a weird section type wise !
            if (MaskFlag.HasFlag(current.m_TileSectionType, (int)(ETileSectionType.Road | ETileSectionType.Bridge)))
            {
                int currentSectionTypes = current.m_TileSectionType;
                MaskFlag.RemoveFlag(ref currentSectionTypes, (int)(ETileSectionType.Road | ETileSectionType.Bridge));

                if (MaskFlag.HasAllFlags(old.m_TileSectionType, currentSectionTypes))
                {
                    adjacent.Add(GetConnectionFromBridge(aTileData, old, current, currentSectionTypes));
                }
            }
            else // Add adjacent section
            {
                // Only here are open and closed edges gathered, by GetAdjacentSections when a step
                // leaves this tile.
                GetAdjacentSections(ref adjacent, aTileData, aBoard, current, aOpenEdge, aCloseEdge);
            }

            for (int section_I = 0; section_I < adjacent.Count; ++section_I)
            {
                AdjacentTileSectionPair pairToAdd = FastPoolUtil.GetAdjacentSectionPair();
                pairToAdd.a = adjacent[section_I];
                pairToAdd.b = current;
                next.Add(pairToAdd);
            }
        }

        FastPoolUtil.Put(adjacent);
        FastPoolUtil.Put(visited);
    }

    //------------------------------------------------------------------------/
    // LocalPlayer Tile placement
    //------------------------------------------------------------------------/
    public static void RemoveTile(TileData aTileData, Board aBoard)
    {
        // Remove meeple if existing, add check
        // no need to check if any meeple slot in the tile because it's checked directly in the RemoveLastMeeple() method
        RemoveLastMeeple(aBoard);

        // Order all meeple slot to get the field section, this prevent duplicate region removal
        OrderMeepleSlot(aTileData, ETileSectionType.Field);
        // Order region to get the field region, this prevent duplicate edge removal
        OrderRegionsBySection(aBoard.m_LastRegion, ERegion.Field);

        // Reverses PlaceTile for the last placed tile, which must still be aBoard.LastTilePlaced
        // with m_LastRegion, m_NewRegion and m_MergeRegion as PlaceTile left them; SetRotation
        // calls it just before re-placing. Each m_LastRegion entry is paired by index with a
        // region slot, the tile is taken out of it, and shields, cathedrals, resources, inns,
        // abbeys, gardens, castles and edges are rolled back. The edge rollback mirrors PlaceTile:
        // open edges lower the count, closed edges raise it, and the two edge sets swap their open
        // and closed state.
        if (aBoard.m_LastRegion.Count > 0)
        {
            List<int> adjacentRegion	= FastPoolUtil.GetListInt();
            List<int> adjacentCastle	= FastPoolUtil.GetListInt();
        	// Pooled scratch lists shared by all iterations and cleared at the start of each;
        	// every one goes back to the pool after the loop.
        	List<int> adjacent 			= FastPoolUtil.GetListInt();
            // Fix in order to match different scenario
            List<TileSection> AdjacentSection = FastPoolUtil.GetListTileSection();

            List<EdgeData> aOpenEdge = FastPoolUtil.GetListEdgeData();
            List<EdgeData> aCloseEdge = FastPoolUtil.GetListEdgeData();

            // Retrieve only normal meeple slot, the one below check for the spawning region types (void, grassland, ...)
            // this is the insurance that we won't remove regions multiple times
            var MeepleRegionSlot = aTileData.m_MeepleSlot.FindAll(m => Converter.ConvertMeepleSlotTypeToRegionType(m.MeepleSlotType) != ERegion.None && m.MeepleSlotType != EMeepleSlotType.Ginger);

            for (int regionIndex = 0; regionIndex < aBoard.m_LastRegion.Count; ++regionIndex)
            {
                // Pairing by index needs exactly one region per region slot; on a count mismatch
                // every iteration logs and skips, so nothing is rolled back for any region.
                if (aBoard.m_LastRegion.Count != MeepleRegionSlot.Count)
                {
                    Debug.LogError("A bug in the LastregionTile as occur, this patch lets you play, ask Sam " + 
                                   aBoard.m_LastRegion[regionIndex]._TileRegionData[0].m_TileDataKey + " " +
                                   aTileData.m_Name);
                    continue;
                }

                // Remove tile reference from region (Meeples are also removed from there)
                aBoard.m_LastRegion[regionIndex].RemoveTileFromRegion(aBoard.LastTilePlaced.m_Key, MeepleRegionSlot[regionIndex]);

                // Pre-Fetch
                Region RegionToRemove = aBoard.m_LastRegion[regionIndex];
                // The slot's section is the starting point for both the id reset and the adjacency
                // walk that follow.
                Vector2 pos = MeepleRegionSlot[regionIndex].m_AssociatedRegion;
                TileSection section = GetSection(aTileData, pos);

                // Cleared per region because GetAdjacentTileRegion only appends. The order below
                // matters: the tile's section ids go back to -1 first, then the walk reports the
                // neighbor regions, castles and open and closed edges this tile contributed, the
                // same sets PlaceTile counted when it added the tile.
                adjacentRegion.Clear();
                adjacentCastle.Clear();
                aOpenEdge.Clear();
                aCloseEdge.Clear();

                // reset RegionId from default
                SetRegionGuid(aTileData, aBoard, section, -1);

                // Retrieve all the adjacent regions from the most advanced region
                GetAdjacentTileRegion(aTileData, aBoard, section, ref adjacentRegion, ref adjacentCastle, aOpenEdge, aCloseEdge);


                // Remove shield from castle or cathedral
                if (MaskFlag.HasFlag(section.m_TileSectionType, (int)ETileSectionType.CastleShield) && RegionToRemove is CastleRegion) {
                    (RegionToRemove as CastleRegion).DecrementCastleRegionShield();
                }

                // Remove Cathedral From Castle
                if (MaskFlag.HasFlag(section.m_TileSectionType, (int)ETileSectionType.Cathedral) && RegionToRemove is CastleRegion) {
                    (RegionToRemove as CastleRegion).RemoveCathedralOnCastle();
                }

                // Remove Resource From Castle
                if (MaskFlag.HasFlag(section.m_TileSectionType, (int)ETileSectionType.CastleWine) && RegionToRemove is CastleRegion) {
                    (RegionToRemove as CastleRegion).DecrementCastleResource(ETradersResources.Wine);
                }
                // Each castle resource flag on the section takes back one unit of that resource,
                // matching the unit PlaceTile added.
                if (MaskFlag.HasFlag(section.m_TileSectionType, (int)ETileSectionType.CastleGrain) && RegionToRemove is CastleRegion) {
                    (RegionToRemove as CastleRegion).DecrementCastleResource(ETradersResources.Grain);
                }
                if (MaskFlag.HasFlag(section.m_TileSectionType, (int)ETileSectionType.CastleCloth) && RegionToRemove is CastleRegion) {
                    (RegionToRemove as CastleRegion).DecrementCastleResource(ETradersResources.Cloth);
                }

                // Remove Inn From Road
                if (MaskFlag.HasFlag(section.m_TileSectionType, (int)ETileSectionType.Inn) && RegionToRemove is RoadRegion) {
                    (RegionToRemove as RoadRegion).RemoveInnOnRoad();
                }

                // Ids of the abbey regions on the surrounding tiles; each one drops this tile,
                // undoing the addition PlaceTile made. This runs once per region slot, as the
                // addition does in PlaceTile.
                GetAdjacent8Tiles(aTileData, aBoard, EMeepleSlotType.Abbey, adjacent);
                for (int i = 0; i < adjacent.Count; ++i)
                {
                    // The cast throws if a region found under an abbey slot is not an AbbeyRegion;
                    // a missing region only logs a warning.
                    AbbeyRegion region = (AbbeyRegion)aBoard.BoardState.GetRegion(adjacent[i]);

                    if (region != null) {
                        region.RemoveTileFromRegion(aTileData.m_Key, null);
                    } else {
                        Debug.LogWarning("Tile::RemoveTile abbey adjacent is null WIERD!!!");
                    }
                }

                // Garden
                if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag((int)EGameVersion.Abbot))
                {
                    // Garden regions are rolled back only when the Abbot game version flag is on.
                    GetAdjacent8Tiles(aTileData, aBoard, EMeepleSlotType.Garden, adjacent);
                    for (int i = 0; i < adjacent.Count; ++i)
                    {
                        GardenRegion region = (GardenRegion)aBoard.BoardState.GetRegion(adjacent[i]);

                        if (region != null) {
                            region.RemoveTileFromRegion(aTileData.m_Key, null);
                        }
                    }
                }

                // Merging of Field with castles
                if (RegionToRemove is FieldRegion && adjacentCastle.Count > 0) {
                    // Rebuilds the castles the field still borders once this tile is gone: each
                    // tile entry left in the field is walked with GetAdjacentCastles into
                    // tmpcastles. Castles this tile's field part touched that no longer appear are
                    // unlinked. Example: if only this tile touched castle 12, 12 is missing from
                    // tmpcastles and is removed from the field; if another field tile also borders
                    // it, the link stays.
                    List<int> tmpcastles = new List<int>();
                    for (int tileregionIndex = 0; tileregionIndex < RegionToRemove._TileRegionData.Count; tileregionIndex++) {
                        TileData data = aBoard.GetTileDataByID(RegionToRemove._TileRegionData[tileregionIndex].m_TileDataKey);
                        pos = RegionToRemove._TileRegionData[tileregionIndex].m_MeepleSlot.m_AssociatedRegion;
                        section = GetSection(data, pos);
                        // AdjacentSection is the visited list of each walk and is cleared per
                        // tile, while tmpcastles keeps accumulating over all tiles of the field.
                        AdjacentSection.Clear();
                        GetAdjacentCastles(data, aBoard, section, section, ref tmpcastles, ref AdjacentSection);
                    }

                    FieldRegion FieldRegionToRemove = RegionToRemove as FieldRegion;
                    for (int CastleIndex = 0; CastleIndex < adjacentCastle.Count; ++CastleIndex) {
                        if(!tmpcastles.Contains(adjacentCastle[CastleIndex])) {
                            FieldRegionToRemove.RemoveCastleToField((CastleRegion)aBoard.BoardState.GetRegion(adjacentCastle[CastleIndex]));
                        }
                    }
                }

                // Edge system update
                if (RegionToRemove is MergeableRegion) {
                    (RegionToRemove as MergeableRegion).DecrementNumberOfEdges(aOpenEdge.Count);
                    (RegionToRemove as MergeableRegion).IncrementNumberOfEdges(aCloseEdge.Count);
                    (RegionToRemove as MergeableRegion).OpenEdges(aCloseEdge);
                    (RegionToRemove as MergeableRegion).CloseEdges(aOpenEdge);
                }
            }

            FastPoolUtil.Put(adjacentRegion);
            FastPoolUtil.Put(adjacentCastle);
            FastPoolUtil.Put(AdjacentSection);
            FastPoolUtil.Put(adjacent);
            FastPoolUtil.Put(aOpenEdge);
            FastPoolUtil.Put(aCloseEdge);
        }

        // Clean
        aBoard.BoardState.RemoveRegionList(aBoard.m_NewRegion);
        aBoard.BoardState.RemoveRegionList(aBoard.m_MergeRegion);
    }
    
    /// <summary>
    /// Recursive counterpart of the castle collection in GetAdjacentTileRegion, usable on any tile
    /// of a field: it walks the same-Owner area sharing a type with the start, records castle
    /// sections touched when the start is a field, and does not expand sections of another Owner.
    /// Bridges are not jumped here, and aVisited has to be cleared between independent walks.
    /// </summary>
    private static void GetAdjacentCastles(TileData aTileData, Board aBoard, TileSection aFirstSection, TileSection aCurSection, ref List<int> aAdjacentCastle, ref List<TileSection> aVisited)
    {
        // Block recursivity
        if (aVisited.Contains(aCurSection))
        {
            return;
        }

        // Check if adjacent is castle
        if (MaskFlag.HasFlag(aFirstSection.m_TileSectionType, (int)ETileSectionType.Field) && MaskFlag.HasFlag(aCurSection.m_TileSectionType, (int)ETileSectionType.Castle))
        {
            Region region = aBoard.BoardState.GetRegion(aCurSection.RegionId);
            if (region != null && !aAdjacentCastle.Contains(aCurSection.RegionId))
            {
                aAdjacentCastle.Add(aCurSection.RegionId);
            }
        }

        // Owner change No type => not same region stop recursivity
        if (aCurSection.Owner == aFirstSection.Owner)
        {
            if ((aCurSection.m_TileSectionType & aFirstSection.m_TileSectionType) == 0)
                return;
        }

        // Flag
        aVisited.Add(aCurSection);

        // Check not same region
        if (aCurSection.Owner != aFirstSection.Owner)
            return;

        // Get all adjacent region
        List<TileSection> adjacent = FastPoolUtil.GetListTileSection();

        GetAdjacentSections(ref adjacent, aTileData, aBoard, aCurSection);
        for (int i = 0; i < adjacent.Count; ++i)
        {
            GetAdjacentCastles(aTileData, aBoard, aFirstSection, adjacent[i], ref aAdjacentCastle, ref aVisited);
        }

        FastPoolUtil.Put(adjacent);
    }

    /// <summary>
    /// Adds a tile to the region graph. For each region slot the neighbor regions connected to its
    /// section are found: none gives a new region, several are merged into one, one is reused. The
    /// tile joins that region, section flags adjust shields, cathedrals, resources and inns,
    /// neighboring abbeys and gardens gain the tile, a field links the castles it borders, open
    /// edges raise the edge count while closed ones lower it and the total is set to their sum, and
    /// finally the tile's sections get the region's GUID.
    /// </summary>
    public static void PlaceTile(TileData aTileData, Board aBoard)
    {
        // Diagnostics only: flags a real tile placed on a board copy or a copy placed on the real
        // board, and logs who placed what; nothing in this block changes state.
        if (ApplicationManager.useDebugLog) {
            if (aBoard.IsDeepCopy) {
                if (!aTileData.IsCopy && ApplicationManager.useDebugLog) {
                    Debug.LogError("Tile::PlaceTile try to place a real tile on the board copy");
                }
            } else {
                if (aTileData.IsCopy && ApplicationManager.useDebugLog) {
                    Debug.LogError("Tile::PlaceTile try to place a tile copy on the real board");
                }
            }

            if (MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer != null) {
                if (MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogAI && MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent.PlayerType == EPlayerType.AI) {
                    if (!aBoard.IsDeepCopy && !aTileData.IsCopy) {
                        Debug.Log("Tile::PlaceTile AI " + MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Name + " place " + aTileData.m_Name + " on the board --ONLINE:" + MonoSingleton<GameManager>.Instance.GameInfo.IsOnline);
                    }
                    if (aBoard.IsDeepCopy && aTileData.IsCopy) {
                        Debug.Log("Tile::PlaceTile AI " + MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Name + " try move " + aTileData.m_Name + " on the board copy --ONLINE:" + MonoSingleton<GameManager>.Instance.GameInfo.IsOnline);
                    }
                }
                if (MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent.PlayerType == EPlayerType.Human) {
                    Debug.Log("Tile::PlaceTile " + MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Name + " place " + aTileData.m_Name + " on the board --ONLINE:" + MonoSingleton<GameManager>.Instance.GameInfo.IsOnline);
                }
            } else {
                if (ApplicationManager.useDebugLog) {
                    Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " Tile::PlaceTile First Tile " + aTileData.m_Name + " place on the board --ONLINE:" + MonoSingleton<GameManager>.Instance.GameInfo.IsOnline);
                }
            }
        }

        // Reset
        aBoard.m_MergeRegion.Clear();
        // Per-placement records read later by RemoveTile and ConfirmTilePlacement; clearing them
        // here means only the most recent placement can be undone.
        aBoard.m_NewRegion.Clear();
        aBoard.m_LastRegion.Clear();

        // Save Last Tile
        aBoard.LastTilePlaced = aTileData;

        // Sort Slot by Castle First, to get the New/merge Region computed first
        // Then all region will be up-to-date
        OrderMeepleSlot(aTileData, ETileSectionType.Castle);
        // Order Region by Castle First
        OrderRegionsBySection(aBoard.m_LastRegion, ERegion.Castle);

        // Analyze all meepleSlot
        if (aTileData.m_MeepleSlot.Count > 0)
        {
            // Region slots only: slot types that convert to no region, and ginger slots, are left
            // out; their count has to equal the regions added for RemoveTile to pair them again.
            var MeepleRegionSlot = aTileData.m_MeepleSlot.FindAll(m => Converter.ConvertMeepleSlotTypeToRegionType(m.MeepleSlotType) != ERegion.None && m.MeepleSlotType != EMeepleSlotType.Ginger);

            List<int> adjacent_Region = FastPoolUtil.GetListInt();
            List<int> adjacentCastle = FastPoolUtil.GetListInt();
            List<TileSection> AdjacentSection = FastPoolUtil.GetListTileSection();
            List<EdgeData> aOpenEdge = FastPoolUtil.GetListEdgeData();
            List<EdgeData> aCloseEdge = FastPoolUtil.GetListEdgeData();
            List<TileData> aAdjacentTileData = FastPoolUtil.GetListTileData();

            // Carries the region id chosen for the current slot into AddTileToRegion and
            // SetRegionGuid.
            int RegionFoundGUID = -1;
            TileSection RegionCurrentSection;

            // All region can be created from multiple section, meaning there can be multiple identicatl region.
            // Hence why so complex
            for (int meepleIndex = 0; meepleIndex < MeepleRegionSlot.Count; ++meepleIndex)
            {
                // Get the current free section
                Vector2 pos = MeepleRegionSlot[meepleIndex].m_AssociatedRegion;
                RegionCurrentSection = GetSection(aTileData, pos);

                // Reset containers
                adjacent_Region.Clear();
                // All four lists are cleared per slot because the walk only appends to them.
                adjacentCastle.Clear();
                aOpenEdge.Clear();
                aCloseEdge.Clear();

                // Retrieve adjacent regions
                GetAdjacentTileRegion(aTileData, aBoard, RegionCurrentSection, ref adjacent_Region, ref adjacentCastle, aOpenEdge, aCloseEdge);

                // Tiles around this one, fetched again for each slot; used both to seed a new
                // abbey or garden region and to add this tile to existing ones.
                aBoard.GetAllAdjacentTileData(aAdjacentTileData, aTileData.Position);

                // Retrieve or Create region
                // Check for new region
                if (adjacent_Region.Count == 0) {
                    // No connected neighbor region: a new region of the section's type is created
                    // and recorded in m_NewRegion for ConfirmTilePlacement and RemoveTile.
                    RegionFoundGUID = aBoard.BoardState.CreateNewRegion(RegionCurrentSection.m_TileSectionType, aBoard).GUID;
                    Region NewRegion = aBoard.BoardState.GetRegion(RegionFoundGUID);
                    aBoard.m_NewRegion.Add(NewRegion);
                    // Some regions need to have the middle tiles explicitly set
                    if (NewRegion is AbbeyRegion || NewRegion is GardenRegion) {
                        // A new abbey or garden region starts with the tiles already around it,
                        // plus this tile set as its middle tile.
                        if (aAdjacentTileData.Count > 0) {
                            NewRegion.AddTileListToRegion(aAdjacentTileData);
                        }
                        NewRegion.SetMiddleTile(aTileData);
                    }
                }
                else {
                    // Example: a road slot whose section reaches regions 4 and 9 on two neighbors
                    // merges them, and the merged region's GUID replaces index 0 and is used
                    // below; if MergeRegions returns null, region 4 is used as it is.
                    if (adjacent_Region.Count > 1) {
                        Region mergeRegion = aBoard.BoardState.MergeRegions(aBoard, adjacent_Region);

                        if (mergeRegion != null)
                            adjacent_Region[0] = mergeRegion.GUID;

                        if (mergeRegion != null && !aTileData.IsEndTile) // River don't need to be called for feedback AND end tile don't reach the board
                            aBoard.m_MergeRegion.Add(mergeRegion);
                    }

                    // With one region, or after a merge, the first id is the one the tile joins.
                    RegionFoundGUID = adjacent_Region[0];
                }

                // Add Tile to region
                Region tmp_region = aBoard.BoardState.GetRegion(RegionFoundGUID);
                // Recorded in slot order, which is castle first because of OrderMeepleSlot above;
                // RemoveTile reorders both lists field-first before pairing them.
                aBoard.m_LastRegion.Add(tmp_region);
                // The tile joins the region through this slot; the casts below expect a section
                // with castle flags to land in a CastleRegion and an inn section in a RoadRegion.
                tmp_region.AddTileToRegion (aTileData.m_Key, MeepleRegionSlot[meepleIndex]);

                // Add shield to castle or cathedral
                if (MaskFlag.HasFlag(RegionCurrentSection.m_TileSectionType, (int)ETileSectionType.CastleShield)) {
                    (tmp_region as CastleRegion).IncrementCastleRegionShield();
                }

                // Add Cathedral on Castle if needed  Aug v3
                if (MaskFlag.HasFlag(RegionCurrentSection.m_TileSectionType, (int)ETileSectionType.Cathedral)) {
                    (tmp_region as CastleRegion).AddCathedralOnCastle();
                }

                // Add Resources on Castle if needed  Aug v3
                if (MaskFlag.HasFlag(RegionCurrentSection.m_TileSectionType, (int)ETileSectionType.CastleWine)) {
                    (tmp_region as CastleRegion).IncrementCastleResource(ETradersResources.Wine);
                }
                // Each castle resource flag on the section adds one unit of that resource to the
                // castle.
                if (MaskFlag.HasFlag(RegionCurrentSection.m_TileSectionType, (int)ETileSectionType.CastleGrain)) {
                    (tmp_region as CastleRegion).IncrementCastleResource(ETradersResources.Grain);
                }
                if (MaskFlag.HasFlag(RegionCurrentSection.m_TileSectionType, (int)ETileSectionType.CastleCloth)) {
                    (tmp_region as CastleRegion).IncrementCastleResource(ETradersResources.Cloth);
                }

                //Add Inn if needed  Aug v3
                if (MaskFlag.HasFlag(RegionCurrentSection.m_TileSectionType, (int)ETileSectionType.Inn)) {
                    (tmp_region as RoadRegion).AddInnOnRoad();
                }
                

                // Add element such as abbey or garden
                for (int i = 0; i < aAdjacentTileData.Count; ++i)
                {
                    // Only the first abbey or garden slot of each neighboring tile is used; its
                    // section's RegionId names the region that gains this tile, and that region
                    // has to exist.
                    for (int j = 0; j < aAdjacentTileData[i].m_MeepleSlot.Count; ++j)
                    {
                        EMeepleSlotType type = aAdjacentTileData[i].m_MeepleSlot[j].MeepleSlotType;
                        if (type == EMeepleSlotType.Abbey || type == EMeepleSlotType.Garden)
                        {
                            Vector2 adjacentPos = aAdjacentTileData[i].m_MeepleSlot[j].m_AssociatedRegion;
                            TileSection adjacentSection = GetSection(aAdjacentTileData[i], adjacentPos);
                            Region adjacentRegion = aBoard.BoardState.GetRegion(adjacentSection.RegionId);
                            adjacentRegion.AddTileToRegion(aTileData.m_Key, null);
                            break;
                        }
                    }
                }

                // Merging of Field with castles
                if (tmp_region is FieldRegion)
                {
                    // Each castle the field borders is linked to it; an id without a CastleRegion
                    // only logs an error and is skipped.
                    FieldRegion FieldRegionTmp = tmp_region as FieldRegion;
                    for (int CastleIndex = 0; CastleIndex < adjacentCastle.Count; ++CastleIndex)
                    {
                        CastleRegion CastleRegionTmp = aBoard.BoardState.GetRegion(adjacentCastle[CastleIndex]) as CastleRegion;
                        if (CastleRegionTmp != null)
                        {
                            FieldRegionTmp.AddCastleToField(CastleRegionTmp);
                        }
                        else
                        {
                            Debug.LogError("Castle is null");
                        }
                    }
                }

                // Edge system update
                if (tmp_region is MergeableRegion)
                {
                    (tmp_region as MergeableRegion).IncrementNumberOfEdges(aOpenEdge.Count);
                    (tmp_region as MergeableRegion).DecrementNumberOfEdges(aCloseEdge.Count);
                    (tmp_region as MergeableRegion).SetTotalEdge(aCloseEdge.Count + aOpenEdge.Count);
                    (tmp_region as MergeableRegion).OpenEdges(aOpenEdge);
                    (tmp_region as MergeableRegion).CloseEdges(aCloseEdge);
                }
                // GUID New region
                SetRegionGuid(aTileData, aBoard, RegionCurrentSection, RegionFoundGUID);
            }

            FastPoolUtil.Put(aAdjacentTileData);
            FastPoolUtil.Put(adjacent_Region);
            FastPoolUtil.Put(AdjacentSection);
            FastPoolUtil.Put(adjacentCastle);
            FastPoolUtil.Put(aOpenEdge);
            FastPoolUtil.Put(aCloseEdge);
        }

        // The region viewer is refreshed once per placement, after all slots are processed.
        MonoSingleton<GameManager>.Instance.Game.RefreshRegionViewer();
    }

    //------------------------------------------------------------------------/
    // Construction animation
    //------------------------------------------------------------------------/
    public void SetCastleInConstructionMode() {
        // Puts every castle part of the tile in its unbuilt look: walls, houses and effects
        // hidden, scaffolding shown; BeginCastleConstructionAnimation later reverses this for one
        // city or for all of them.
        for (int i = 0; i < WallAnims.Count; i++) {
            WallAnims[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < ConstructionAnims.Count; i++) {
            ConstructionAnims[i].gameObject.SetActive(true);
        }
        for (int i = 0; i < FXs.Count; i++) {
            FXs[i].SetActive(false);
        }
        for (int i = 0; i < HouseAnims.Count; i++) {
            HouseAnims[i].gameObject.SetActive(false);
        }
    }

    public void SetRoadInConstructionMode() {
        // Road counterpart: road meshes and finished bridges hidden, bridge scaffolding shown,
        // reversed later by BeingRoadConstruction.
        for (int i = 0; i < RoadRenderers.Count; i++) {
            RoadRenderers[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < BridgeAnims.Count; i++) {
            BridgeAnims[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < BridgeConstructionAnims.Count; i++) {
            BridgeConstructionAnims[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Deactivates the object after aWaitTime seconds of scaled game time; started once for each
    /// scaffolding animation that runs backward.
    /// </summary>
    private IEnumerator WaitAndHide(GameObject aGO, float aWaitTime) {
        yield return new WaitForSeconds(aWaitTime);
        aGO.SetActive(false);
    }

    /// <summary>
    /// Plays construction for the city linked to the slot, or for every city part when the slot has
    /// no AssociatedCityTransform. Walls and houses play the clip forward while scaffolding plays
    /// it backward and is hidden afterwards. With full animation off, forward clips jump to their
    /// end so the finished look appears at once.
    /// </summary>
    public void BeginCastleConstructionAnimation(MeepleSlot meepleSlotObj) {
        for (int i = 0; i < WallAnims.Count; i++) {
            Animation anim = WallAnims[i];
            if (meepleSlotObj.AssociatedCityTransform == null || meepleSlotObj.AssociatedCityTransform == anim.transform.parent) {
                anim.gameObject.SetActive(true);
                // Clip speed follows the animation speed factor from the saved settings.
                anim["a_cityrise"].speed = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor;
                anim.Play("a_cityrise");
                if (!MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
                    anim["a_cityrise"].time = anim["a_cityrise"].length;
                }
            }
        }
        for (int i = 0; i < ConstructionAnims.Count; i++) {
            Animation anim = ConstructionAnims[i];
            if (meepleSlotObj.AssociatedCityTransform == null || meepleSlotObj.AssociatedCityTransform == anim.transform.parent) {
                anim.gameObject.SetActive(true);
                // Played backward to remove the construction
                anim["a_cityrise"].speed = -MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor;
                anim.Play("a_cityrise");
                // Backward playback starts from the clip's end only when full animation is on; the
                // wait given to WaitAndHide is that start time, so with a 2-second clip the
                // scaffolding disappears after 2 seconds.
                if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
                    anim["a_cityrise"].time = anim["a_cityrise"].length;
                }
                StartCoroutine(WaitAndHide(anim.gameObject, anim["a_cityrise"].time));
            }
        }
        // Effects under the matching city, or under every city when the slot names none, are
        // switched on without animation.
        for (int i = 0; i < FXs.Count; i++) {
            if (meepleSlotObj.AssociatedCityTransform == null || meepleSlotObj.AssociatedCityTransform == FXs[i].transform.parent) {
                FXs[i].SetActive(true);
            }
        }
        for (int i = 0; i < HouseAnims.Count; i++) {
            Animation anim = HouseAnims[i];
            if (meepleSlotObj.AssociatedCityTransform == null || meepleSlotObj.AssociatedCityTransform == anim.transform.parent) {
                anim.gameObject.SetActive(true);
                anim["a_cityrise"].speed = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor;
                anim.Play("a_cityrise");
                if (!MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
                    anim["a_cityrise"].time = anim["a_cityrise"].length;
                }
            }
        }
    }

    /// <summary>
    /// Road version: road renderers match on their own transform and bridges on their parent. A
    /// slot without AssociatedRoadTransform shows every road renderer, while a slot without
    /// AssociatedBridgeTransform leaves all bridges untouched.
    /// </summary>
    public void BeingRoadConstruction(MeepleSlot meepleSlotObj) {
        for (int i = 0; i < RoadRenderers.Count; i++) {
            if (meepleSlotObj.AssociatedRoadTransform == null || meepleSlotObj.AssociatedRoadTransform == RoadRenderers[i].transform) {
                RoadRenderers[i].gameObject.SetActive(true);
            }
        }
        for (int i = 0; i < BridgeAnims.Count; i++) {
            Animation anim = BridgeAnims[i];
            if (meepleSlotObj.AssociatedBridgeTransform != null && meepleSlotObj.AssociatedBridgeTransform == anim.transform.parent) {
                anim.gameObject.SetActive(true);
                anim["a_cityrise"].speed = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor;
                anim.Play("a_cityrise");
                if (!MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
                    anim["a_cityrise"].time = anim["a_cityrise"].length;
                }
            }
        }
        for (int i = 0; i < BridgeConstructionAnims.Count; i++) {
            Animation anim = BridgeConstructionAnims[i];
            if (meepleSlotObj.AssociatedBridgeTransform != null && meepleSlotObj.AssociatedBridgeTransform == anim.transform.parent) {
                anim.gameObject.SetActive(true);
                // Played backward to remove the construction
                anim["a_cityrise"].speed = -MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor;
                anim.Play("a_cityrise");
                if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
                    anim["a_cityrise"].time = anim["a_cityrise"].length;
                }
                StartCoroutine(WaitAndHide(anim.gameObject, anim["a_cityrise"].time));
            }
        }
    }

    /// <summary>
    /// Scaffolding starts hidden, so a tile looks finished until SetCastleInConstructionMode or
    /// SetRoadInConstructionMode is called.
    /// </summary>
    private void Awake() {
        for (int i = 0; i < ConstructionAnims.Count; i++) {
            ConstructionAnims[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < BridgeConstructionAnims.Count; i++) {
            BridgeConstructionAnims[i].gameObject.SetActive(false);
        }

        // GetComponentInChildren checks this object first and returns the first active Animation
        // in hierarchy order; a missing one only logs, and the hover methods then do nothing.
        m_tileHoveAnimation = gameObject.transform.GetComponentInChildren<Animation>();

        if (m_tileHoveAnimation == null) {
            Debug.LogError("Tile::Awake - Hover animation not found on tile children");
            return;
        }
    }

    /// <summary>
    /// Yaw in degrees for the tile model: 90 per step of Rotation plus a fixed 45. Example: a
    /// Rotation whose integer value is 2 gives 2 * 90 + 45 = 225.
    /// </summary>
    public float CurrentRotation { 
        get {
            return (float)m_TileData.Rotation * 90.0f + 45.0f;
        }
    }

    // Set initial rotation
    public void SetRotation(ETileEdge aRotation, bool aPlaceTile = true)
    {
        // Region data is taken off the board while the old rotation is still set, because the
        // section walks turn coordinates with m_TileData.Rotation; placing again after the change
        // rebuilds it for the new one. With aPlaceTile false only the rotation value and the
        // model's heading change.
        if (aPlaceTile) {
            RemoveTile(m_TileData, MonoSingleton<GameManager>.Instance.Game.Board);
        }

        m_TileData.Rotation = aRotation;
        transform.rotation = Quaternion.Euler(new Vector3(0.0f, CurrentRotation, 0.0f));

        // A rotation event is sent whenever a tutorial is running.
        if (TutorialManager.Instance != null) {
            MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnTutorialRotateTile);
        }

        for (int i = 0; i < m_OrientTowardsCams.Length; ++i) {
            m_OrientTowardsCams[i].ForceUpdateNextFrame();
        }

        if (aPlaceTile) {
            PlaceTile(m_TileData, MonoSingleton<GameManager>.Instance.Game.Board);
        }
    }

    //------------------------------------------------------------------------/
    // Tile drop and hover
    //------------------------------------------------------------------------/
    public void DropTile(System.Action aCallback = null, bool aForceToDropTile = false)
    {
        // Chooses how a tile arrives: off the main thread or while loading it does not animate and
        // the callback runs at once; on the local player's turn, unless forced, it drops to hover
        // height; otherwise it drops to the ground.
        if (this == null && ApplicationManager.useDebugLog) {
            Debug.LogError(Time.frameCount + " DropTile this == null");
        }
        if (aCallback == null && ApplicationManager.useDebugLog) {
            Debug.LogError(Time.frameCount + " DropTile aCallback == null");
        }

        // Returning before any animation keeps the model still during loading and off the main
        // thread, while the callback still runs so the caller's sequence goes on.
        if (!MonoSingleton<GameManager>.Instance.Game.IsMainThread || MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading) {
            if (aCallback != null) {
                aCallback();
            }
            return;
        }

        if (MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.GameInfo != null && MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer == null && ApplicationManager.useDebugLog) {
            Debug.LogError(Time.frameCount + " DropTile GameManager.Instance.GameInfo.CurrentPlayer == null");
        }

        // Example: the local player's new tile hovers for positioning, while another player's
        // tile, or any tile with aForceToDropTile, lands on the ground.
        if (!aForceToDropTile && MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer != null && MonoSingleton<GameManager>.Instance.GameInfo.IsMyPlayerTurn()) {
            TileToHover(null, aCallback);
        } else {
            DropTileToGround(aCallback);
        }
    }

    private void DropTileToGround(System.Action aCallback = null)
    {
        if (this == null && ApplicationManager.useDebugLog) {
            Debug.LogError(Time.frameCount + " DropTileToGround this == null");
        }
        if (MonoSingleton<TileManager>.Instance._TileDropAnimParam == null && ApplicationManager.useDebugLog) {
            Debug.LogError(Time.frameCount + " DropTileToGround TileManager.Instance._TileDropAnimParam == null");
        }

        TileDropAnimParam animData = MonoSingleton<TileManager>.Instance._TileDropAnimParam;
        if (animData == null && ApplicationManager.useDebugLog) {
            Debug.LogError(Time.frameCount + " DropTileToGround animData == null");
        }
        if (gameObject == null && ApplicationManager.useDebugLog) {
            Debug.LogError(Time.frameCount + " DropTileToGround gameObject == null");
        }
        if (transform == null && ApplicationManager.useDebugLog) {
            Debug.LogError(Time.frameCount + " DropTileToGround transform == null");
        }

        // The tile is first lifted to the long height on its first drop and to the short height
        // afterwards, then moved down to y 0.
        Vector3 startPos = transform.position;
        startPos.y = m_isFirstDrop ? animData._LongDropHeight : animData._ShortDropHeight;
        m_IsDropingToGround = true;
        gameObject.transform.position = startPos;

        // Read after the lift, so the end point keeps x and z and only y changes.
        Vector3 endPos = transform.position;
        endPos.y = 0.0f;

        if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings == null) {
            Debug.LogError(Time.frameCount + " DropTileToGround IglooSaveGameManager.Instance.DataSettings == null");
        }

        if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
            // Example: a drop time of 1 second with a speed factor of 2 takes 0.5 seconds.
            float time = (m_isFirstDrop ? animData._LongDropTime : animData._ShortDropTime) / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor;
            // On completion the landing (shake, effect, sound) runs before the caller's callback.
            GetMoveTileToPosAnim(endPos, time).setOnComplete(() => {
                m_IsDropingToGround = false;
                HoverToGround();
                if (aCallback != null) {
                    aCallback();
                }
            });
        } else {
            // Without full animation the tile snaps: HoverToGround sets y to 0 directly.
            m_IsDropingToGround = false;
            HoverToGround();
            if (aCallback != null) {
                aCallback();
            }
        }
    }

    /// <summary>
    /// Same lift as DropTileToGround unless startPos is given, but the move ends at hover height
    /// with the hover curve and then starts the hover loop.
    /// </summary>
    private void TileToHover(Vector3? startPos = null, System.Action aCallback = null)
    {
        TileDropAnimParam animData = MonoSingleton<TileManager>.Instance._TileDropAnimParam;

        Vector3 position = transform.position;
        if (startPos.HasValue) {
            position = startPos.Value;
        } else {
            position.y = m_isFirstDrop ? animData._LongDropHeight : animData._ShortDropHeight;
        }
        gameObject.transform.position = position;

        Vector3 endPos = transform.position;
        endPos.y = animData._HoverHeight;
        m_IsDropingToGround = true;

        if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
            float time = (m_isFirstDrop ? animData._LongDropTime : animData._ShortDropTime) / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor;
            GetMoveTileToPosAnim(endPos, time, MonoSingleton<TileManager>.Instance._TileDropAnimParam._HoverCurve).setOnComplete(() => {
                m_IsDropingToGround = false;
                PlayHoverAnim();
                if (aCallback != null) {
                    aCallback();
                }
            });
        } else {
            // Without full animation the tile snaps to hover height and the first-drop flag is
            // cleared here, since no tween is built.
            gameObject.transform.position = endPos;
            m_isFirstDrop = false;
            m_IsDropingToGround = false;
            PlayHoverAnim();
            if (aCallback != null) {
                aCallback();
            }
        }
    }

    /// <summary>
    /// Builds the drop tween with the drop curve unless another is given; any earlier tween tracked
    /// by m_dropTileAnimId is stopped first. Building it counts as the first drop, so every later
    /// drop uses the short height and time.
    /// </summary>
    private LTDescr GetMoveTileToPosAnim(Vector3 endPos, float time, AnimationCurve curve = null)
    {
        if (m_dropTileAnimId > 0) {
            StopDropTileToPosAnim();
        }

        if (curve == null) {
            curve = MonoSingleton<TileManager>.Instance._TileDropAnimParam._TileDropCurve;
        }

        LTDescr anim = LeanTween.move(gameObject, endPos, time).setEase(curve);
        m_isFirstDrop = false;
        return anim;
    }

    /// <summary>
    /// Pauses and cancels the tracked tween; a negative id, or an id LeanTween no longer knows,
    /// returns without doing anything.
    /// </summary>
    public void StopDropTileToPosAnim()
    {
        if (m_dropTileAnimId < 0) {
            return;
        }

        LTDescr anim = LeanTween.descr(m_dropTileAnimId);
        if (anim == null) {
            return;
        }

        anim.pause();
        LeanTween.cancel(gameObject, m_dropTileAnimId, false);
    }

    private void PlayDropTileFX()
    {
        // One shared particle system is moved to this tile and replayed; a missing one only logs.
        ParticleSystem dropFX = MonoSingleton<TileManager>.Instance._TileDropAnimParam._TileDropFX;
        if (dropFX == null) {
            Debug.LogError("Drop tile particule system not set in TileManager");
            return;
        }

        dropFX.transform.position = transform.position;
        dropFX.Play();
    }

    /// <summary>
    /// Does not restart a hover already playing, and does nothing once StopTileHover has destroyed
    /// the animation.
    /// </summary>
    private void PlayHoverAnim()
    {
        if (m_tileHoveAnimation == null) {
            return;
        }
        if (m_tileHoveAnimation.isPlaying) {
            return;
        }
        m_tileHoveAnimation.Play();
    }

    /// <summary>
    /// Ends hovering for good: the animation is stopped, the animated transform's local rotation
    /// reset, and the Animation component destroyed, so later PlayHoverAnim calls are ignored.
    /// </summary>
    public void StopTileHover()
    {
        if (ApplicationManager.useDebugLog) {
            Debug.Log("DEBUG Tile::StopTileHover");
        }

        if (m_tileHoveAnimation == null) {
            return;
        }

        m_tileHoveAnimation.Stop();
        m_tileHoveAnimation.transform.localRotation = Quaternion.identity;
        Destroy(m_tileHoveAnimation);
        m_tileHoveAnimation = null;

        Vector3 position = transform.position;
        // 0.0005 sits just above y 0; HoverToGround sets y to exactly 0 right after calling this.
        position.y = 0.0005f;
        transform.position = position;
    }

    /// <summary>
    /// Lands the tile: stops hover, sets y to 0, and with full animation plays the drop effect and
    /// a fading shake; the placement sound plays unless the game is loading.
    /// </summary>
    public void HoverToGround()
    {
        if (ApplicationManager.useDebugLog) {
            Debug.Log("DEBUG Tile::HoverToGround");
        }

        StopTileHover();

        Vector3 groundPos = transform.position;
        groundPos.y = 0.0f;
        transform.position = groundPos;

        if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
            TileDropAnimParam animData = MonoSingleton<TileManager>.Instance._TileDropAnimParam;
            PlayDropTileFX();

            // Shake the tile around its ground position
            LeanTween.value(gameObject, 1.0f, 0.0f, animData._ShakeTime / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor)
                .setOnCompleteParam(groundPos)
                .setOnUpdateParam(groundPos)
                .setOnUpdate((float aValue, object aOriginalPos) => {
                    // aValue falls from 1 to 0 over _ShakeTime divided by the speed factor, so the
                    // shake fades out. The tile moves only on frames that are a multiple of
                    // _FrameBetweenShake, each time in a random horizontal direction of length
                    // _ShakeRadius times aValue. Example: a radius of 0.1 halfway through gives an
                    // offset of 0.05.
                    Vector3 originalPos = (Vector3)aOriginalPos;
                    if (Time.frameCount % animData._FrameBetweenShake != 0) {
                        return;
                    }
                    Vector2 offset = Random.insideUnitCircle.normalized * animData._ShakeRadius * aValue;
                    transform.position = new Vector3(originalPos.x + offset.x, originalPos.y, originalPos.z + offset.y);
                }, null)
                .setOnComplete((object aPos) => {
                    // The ground position captured before the shake is restored exactly, whatever
                    // offset the last update left.
                    transform.position = (Vector3)aPos;
                });
        }

        if (MonoSingleton<SoundManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading) {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.TilePlaced);
        }
    }

    /// <summary>
    /// Lifts the tile to hover height and tries to restart hovering, which only changes the height
    /// once StopTileHover has run.
    /// </summary>
    public void GroundToHover()
    {
        Vector3 position = transform.position;
        position.y = MonoSingleton<TileManager>.Instance._TileDropAnimParam._HoverHeight;
        transform.position = position;
        PlayHoverAnim();
    }

    //------------------------------------------------------------------------/
    // Confirm Placement
    //------------------------------------------------------------------------/
    public static void ConfirmTilePlacement(TileData aTileData, Board aBoard, MeepleSlot aMeepleSlotTaken, MeepleData aMeeple, System.Action<Region> aRegionClosedCallback, bool aForcePlaceTile = false)
    {
        // Commits the placed tile and meeple for the turn: bookkeeping lists, region-closed
        // callbacks, shared-region and meeple events, region closing when the dragon and ginger
        // rules allow it, camera focus, recorded events for the local turn, and finally the reset
        // of all per-turn board fields, after which RemoveTile can no longer undo the placement.
        if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread) {
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG Tile::ConfirmTilePlacement " + aTileData.m_Name);
        }

        // Movable & endtile
        aBoard.PlayedTiles.Add(aTileData);
        // The tile moves from remaining to played; the per-type lists below store the scene Tile
        // instance looked up by key, not the data.
        aBoard.RemainingTiles.Remove(aTileData);

        // If any abbey -> add to list
        if (HasSectionOfType(ETileSectionType.Abbey, aTileData)) {
            aBoard.PlacedAbbeyTile.Add(MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key));
        }
        // If any garden -> add to list
        if (HasSectionOfType(ETileSectionType.Garden, aTileData)) {
            aBoard.PlacedGardenTile.Add(MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key));
        }
        // If any river -> add to list
        if (HasSectionOfType(ETileSectionType.River, aTileData)) {
            aBoard.PlacedRiverTile.Add(MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key));
        }
        // If any castle -> add to list
        if (HasSectionOfType(ETileSectionType.Castle, aTileData) || HasSectionOfType(ETileSectionType.CastleShield, aTileData) || HasSectionOfType(ETileSectionType.Cathedral, aTileData)) {
            // A tile counts as castle if any section has a castle, shield or cathedral flag, and
            // as road if any has a road or inn flag; one tile can land in several lists.
            aBoard.PlacedCastleTile.Add(MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key));
        }
        // If any road -> add to list
        if (HasSectionOfType(ETileSectionType.Road, aTileData) || HasSectionOfType(ETileSectionType.Inn, aTileData)) {
            aBoard.PlacedRoadTile.Add(MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key));
        }

        // Add callback for region closed on new region
        for (int newRegion_I = 0; newRegion_I < aBoard.m_NewRegion.Count; ++newRegion_I) {
            // Callbacks are attached before CloseRegions below, so regions this placement closes
            // report through aRegionClosedCallback; regions that were only extended, neither
            // created nor merged, get no callback here.
            aBoard.m_NewRegion[newRegion_I].OnRegionClosed = aRegionClosedCallback;
        }

        // Add callback for region closed on merged region
        for (int mergeRegion_I = 0; mergeRegion_I < aBoard.m_MergeRegion.Count; ++mergeRegion_I) {
            aBoard.m_MergeRegion[mergeRegion_I].OnRegionClosed = aRegionClosedCallback;
        }

        // Notify when a merged region is shared between several owners
        if (aBoard.m_MergeRegion.Count > 0 && MonoSingleton<GameManager>.Instance.Game.IsMainThread) {
            for (int mergeRegion_I = 0; mergeRegion_I < aBoard.m_MergeRegion.Count; ++mergeRegion_I) {
                // The shared-region event fires once per merged region with more than one owner,
                // so one placement can send it several times.
                if (aBoard.m_MergeRegion[mergeRegion_I].GetRegionOwners().Count > 1) {
                    MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnRegionShared);
                }
            }
        }

        // If there is a meeple placed on the tile, fire an Carc event
        if (!aBoard.IsDeepCopy && aBoard.m_LastMeepleSlotPlaced != null && aMeeple != null) {
            // When the meeple is confirmed enable possible slots for the new current player
            if (LHTutorialManager.Instance != null) {
                LHTutorialManager.Instance.CurrentTutorial.CurrentStep.ShowPossibleMeepleSlots();
            }

            // Confirmation of a real meeple on the real board: bounce bookkeeping is reset and
            // this meeple is registered with the anim manager; a fairy switches to its hovering
            // idle.
            MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().ResetBounce();
            if (aMeeple.MeepleObject.gameObject != null)
            {
                var bounceComp = aMeeple.MeepleObject.gameObject.GetComponent<MeepleBounce>();
                if(bounceComp != null)
                {
                    aMeeple.MeepleObject.gameObject.GetComponent<MeepleBounce>().ResetStartValues();
                    MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().SetActiveAnimator(aMeeple.MeepleObject.gameObject.GetComponent<MeepleBounce>(), true);
                    MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().AddMeepleOnBoard(aMeeple.MeepleObject.gameObject.GetComponent<MeepleBounce>());
                    MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().AddMeepleToBounceList(aMeeple.MeepleObject.gameObject.GetComponent<MeepleBounce>());
                }
                if (aMeeple.MeepleType == EMeepleType.Fairy)
                {
                    FairyMeepleAnimHelper animHelper = aMeeple.MeepleObject.gameObject.GetComponent<FairyMeepleAnimHelper>();
                    animHelper.SetHoverIdle(true);
                }
            }
            MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnMeeplePlacedConfirmed);
        }

        // Reads the game's own board, not aBoard, to know whether the last tile was a volcano.
        bool isVolcanoTilePlay = MonoSingleton<GameManager>.Instance.Game.Board.LastTilePlaced.SpecialTileType == ETileSpecialType.Volcano;
        CarcPlayer player = MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer as CarcPlayer;
        // True when that tile is a volcano, a current player exists and that player's
        // IsAutoPlacingDragon flag is not set yet.
        bool isAutoPlacingDragon = isVolcanoTilePlay && player != null && !player.IsAutoPlacingDragon;

        bool isPhaseActive = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive;
        bool isLocalCurrentPlayerOriginalPlayer = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsCurrentPlayerOriginalPlayer();
        bool isOriginalPlayersTurnComplete = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsOriginalPlayersTurnComplete;
        bool canStartDragonPhase = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.CanStartDragonPhase(aBoard);

        bool hasGingerToPlace = player != null && player.HasGingerPlacement;
        // Regions close now only when no such dragon placement is pending, no dragon phase runs,
        // no ginger placement waits, and either the original player is current with the turn not
        // yet complete or no dragon phase can start. Example: an ordinary tile with no phase
        // possible and no ginger closes at once; a volcano still awaiting its dragon does not.
        if (!isAutoPlacingDragon && !isPhaseActive && ((!isOriginalPlayersTurnComplete && isLocalCurrentPlayerOriginalPlayer) || !canStartDragonPhase) && !hasGingerToPlace) {
            aBoard.BoardState.CloseRegions(); // All "dragon phase completion" sensitive code has been moved to CarcGame
        }

        // Camera focus and event recording need a current player; the focus step skips end tiles
        // and tiles played during a dragon phase or before a ginger placement.
        if (MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer != null) {
            // End of turn play only created a visual effect on the end tile
            if (MonoSingleton<GameManager>.Instance.Game.IsMainThread && !aTileData.IsEndTile && !isPhaseActive && !hasGingerToPlace) {
                // You should not put null as the parameter for SpawnTileCamTarget/FocusOnTile
                if (MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key) == null) {
                    Debug.LogError(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "Tile::ConfirmTilePlacement Tile instance of " + aTileData.m_Name + " is null");
                }

                (MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer as CarcPlayer).TilePlaced(MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key).transform);
            }

            // Events are recorded only on the local turn, in the confirm state or when forced. The
            // tile event waits until the original player's turn is complete outside a dragon
            // phase; a placed meeple is recorded with its slot coordinates and tile key, otherwise
            // a pending take-back is recorded, and an abbot placement is also remembered on the
            // agent.
            if (MonoSingleton<GameManager>.Instance.GameInfo.MyTurn) {
                // Save and send event
                if (MonoSingleton<GameManager>.Instance.Game.GameFlow.GetGameState() == GAMEFLOW_STATE.CONFIRMTURN || aForcePlaceTile) {
                    if (!isPhaseActive && isOriginalPlayersTurnComplete && !player.IsAutoPlacingDragon && !hasGingerToPlace) {
                        MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.AddPlaceTileEvent(MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.LocalPlayerID, MonoSingleton<GameManager>.Instance.GameInfo.GetPlayingPlayerLocalId(), aTileData.Position, aTileData.Rotation);
                    }
                    
                    if (aBoard.m_LastMeepleSlotPlaced != null && aMeeple != null)
                    {
                        if (aMeeple.MeepleType == EMeepleType.Abbot)
                            (MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent as CarcAgent).MeepleSlotWithAbbot = aBoard.m_LastMeepleSlotPlaced;

                        MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.AddPlaceMeepleEvent(MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.LocalPlayerID, MonoSingleton<GameManager>.Instance.GameInfo.GetPlayingPlayerLocalId(), aBoard.m_LastMeepleSlotPlaced.m_AssociatedRegion.x, aBoard.m_LastMeepleSlotPlaced.m_AssociatedRegion.y, aMeeple.MeepleType, false, aBoard.m_LastMeepleSlotPlaced.TileDataRef.m_Key);
                    }
                    else if (aBoard.m_LastMeepleTakenBackTileKey != -1) {
                        // The take-back slot is read unchecked; TakeBackMeeple and TakeBackAbbot
                        // always set it together with the tile key tested here.
                        MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.AddTakeBackMeepleEvent(MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.LocalPlayerID, MonoSingleton<GameManager>.Instance.GameInfo.GetPlayingPlayerLocalId(), aBoard.m_LastMeepleTakenBackTileKey, aBoard.m_LastMeepleTakenBackType, aBoard.m_LastMeepleTakenBackSlot.m_AssociatedRegion.x, aBoard.m_LastMeepleTakenBackSlot.m_AssociatedRegion.y);
                    }
                }
            }
        }

        // Per-turn state is reset so the next placement or take-back starts empty; -1 and None
        // mean no take-back.
        aBoard.m_MergeRegion.Clear();
        aBoard.m_NewRegion.Clear();
        aBoard.m_LastRegion.Clear();
        aBoard.m_LastMeepleSlotPlaced = null;

        aBoard.m_LastMeepleTakenBackTileKey = -1;
        aBoard.m_LastMeepleTakenBackSlot = null;
        aBoard.m_LastMeepleTakenBackType = EMeepleType.None;
    }

    //------------------------------------------------------------------------/
    // Remove Meeple
    //------------------------------------------------------------------------/
    public static void RemoveLastMeeple(Board aBoard)
    {
        // Undoes the pending meeple placed by PlaceMeeple. Both fields must be set, otherwise
        // nothing happens; the meeple leaves its root region only when its slot type maps to a
        // region, and both fields are cleared either way.
        if (aBoard.m_LastMeepleSlotPlaced == null || aBoard.m_LastMeeplePlaced == null)
        {
            return;
        }

        // If Last Meeple Slot is free remove from region close
        if (Converter.ConvertMeepleSlotTypeToRegionType(aBoard.m_LastMeeplePlaced.MeepleSlot.MeepleSlotType) != ERegion.None)
        {
            Region region = aBoard.BoardState.GetRootRegionByMeepleSlot(aBoard.m_LastMeepleSlotPlaced);
            region.RemoveMeepleFromRegion(aBoard.m_LastMeeplePlaced);
        }

        aBoard.m_LastMeepleSlotPlaced = null;
        aBoard.m_LastMeeplePlaced = null;
        MonoSingleton<GameManager>.Instance.Game.RefreshRegionViewer();
    }

    //------------------------------------------------------------------------/
    // Setter
    //------------------------------------------------------------------------/
    public static void PlaceMeeple(MeepleSlot aMeepleSlot, MeepleData aMeeple, Board aBoard)
    {
        if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread) {
            Debug.Log("DEBUG Tile::PlaceMeeple Slot:" + GetMeepleSlotIndex(aMeepleSlot, aBoard) + " X:" + aMeepleSlot.m_AssociatedRegion.x + " Y:" + aMeepleSlot.m_AssociatedRegion.y);
        }

        // Any pending meeple is undone first, so picking another slot moves the choice; a dragon
        // is exempt, so moving it keeps the player's pending meeple in place.
        if (aMeeple.MeepleType != EMeepleType.Dragon) {
            RemoveLastMeeple(aBoard);
        }

        // Ajout du meeple dans la bonne valeur
        aMeeple.MeepleSlot = aMeepleSlot;


        // Fairy and ginger are tracked on board fields and the slot's MeepleData is left as it
        // was. A new ginger replaces the old one's scene object on the real board, records the
        // root region of its slot and has no owner.
        if (aMeeple.MeepleType == EMeepleType.Fairy) {
            aBoard.m_Fairy = aMeeple;
        } else if (aMeeple.MeepleType == EMeepleType.Ginger) {
            if (!aBoard.IsDeepCopy && aBoard.m_Ginger != null && aBoard.m_Ginger != aMeeple && aBoard.m_Ginger.MeepleObject != null) {
                GameInstance.RemoveMeepleGameObject(aBoard.m_Ginger);
            }
            aBoard.m_Ginger = aMeeple;
            aBoard.m_LastGingerRegion = aBoard.BoardState.GetRootRegionByMeepleSlot(aBoard.m_Ginger.MeepleSlot);
            aBoard.m_Ginger.Owner = null;
        } else {
            aMeepleSlot.MeepleData = aMeeple;
        }

        // Recorded as the pending meeple for RemoveLastMeeple, RemoveTile and
        // ConfirmTilePlacement.
        aBoard.m_LastMeepleSlotPlaced = aMeepleSlot;
        aBoard.m_LastMeeplePlaced = aMeeple;

        // Add Meeple to region
        if (Converter.ConvertMeepleSlotTypeToRegionType(aMeepleSlot.MeepleSlotType) != ERegion.None)
        {
            // Added to the root region so ownership checks on any merged part see the meeple.
            Region region = aBoard.BoardState.GetRootRegionByMeepleSlot(aMeepleSlot);
            region.AddMeepleToRegion(aMeeple);
        }

        if (MonoSingleton<SoundManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading && MonoSingleton<GameManager>.Instance.Game.IsMainThread) {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.MeeplePlaced);
        }

        MonoSingleton<GameManager>.Instance.Game.RefreshRegionViewer();
    }

    /// <summary>
    /// Removes a meeple from a slot. With EvaluateMove only region data changes. Otherwise the
    /// take-back is recorded on the board for ConfirmTilePlacement's event, and the scene meeple is
    /// either removed at once when loading or with animations off, or queued for a return
    /// animation.
    /// </summary>
    public static void TakeBackMeeple(Board aBoard, MeepleSlot aMeepleSlot, EMeepleType aMeepleType, bool EvaluateMove = false) {
        Region region = null;

        MeepleData meeple = aMeepleSlot.MeepleData;

        // A fairy is taken from the board field, since its slot does not hold it.
        if (aMeepleType == EMeepleType.Fairy) {
            meeple = aBoard.m_Fairy;
        }

        if (EvaluateMove) {
            // This path calls GetRootRegionByMeepleSlot without checking the slot type, so the
            // slot has to belong to a region.
            region = aBoard.BoardState.GetRootRegionByMeepleSlot(aMeepleSlot);
            region.RemoveMeepleFromRegion(meeple);
        } else {
            aBoard.m_LastMeepleTakenBackTileKey = aMeepleSlot.TileDataRef.m_Key;
            aBoard.m_LastMeepleTakenBackSlot = aMeepleSlot;
            aBoard.m_LastMeepleTakenBackType = aMeepleType;

            // Used when loading a game from the carcGame current state
            // Or disable animations from the cheat code
            if (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading || !MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
                if (Converter.ConvertMeepleSlotTypeToRegionType(aMeepleSlot.MeepleSlotType) != ERegion.None) {
                    region = aBoard.BoardState.GetRootRegionByMeepleSlot(aMeepleSlot);
                    region.RemoveMeepleFromRegion(meeple);
                }

                // Return the meeple to the player and destroy the gameObject
                if (meeple.Owner != null) {
                    meeple.Owner.ReturnMeepleToPlayer(meeple.MeepleObject);
                } else {
                    MeepleBounce meepleBounce = meeple.MeepleObject.gameObject.GetComponent<MeepleBounce>();
                    if (meepleBounce != null) {
                        MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleOnBoard(meepleBounce);
                        MonoSingleton<GameManager>.Instance.Game.GetComponent<MeepleAnimManager>().RemoveMeepleToBounceList(meepleBounce);
                    }
                }


                // The scene object returns to the pool in both cases, after ReturnMeepleToPlayer
                // for owned meeples.
                MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(meeple.MeepleObject.gameObject);

                if (!MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading) {
                    MonoSingleton<GameManager>.Instance.Game.RefreshRegionViewer();
                }
            } else {
                // Save Animation Datas
                MonoSingleton<GameManager>.Instance.Game.AddMeepleToAnimReturn(meeple);
            }

            // m_Fairy is cleared only on this path; with EvaluateMove the board keeps it.
            if (aMeepleType == EMeepleType.Fairy) {
                aBoard.m_Fairy = null;
            }
        }
    }

    public static void PlaceMeepleAfterConfirmTurn(Board aBoard, MeepleData aMeepleDestination) {
        // Instant path for loading or animations off: a pooled meeple object is taken, initialized
        // for its owner, placed through PlaceMeeple on the game's board, parented to the slot at
        // zero offset and oriented; otherwise the meeple is queued for a place animation.
        if (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading || !MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
            // Generate a new meeple
            aMeepleDestination.MeepleObject = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(CarcAgent.GetMeeplePoolObject(aMeepleDestination.MeepleType)).GetComponent<Meeple>();
            aMeepleDestination.MeepleObject.Initialize(aMeepleDestination.Owner);

            // Placed on the game's own board rather than on aBoard.
            PlaceMeeple(aMeepleDestination.MeepleSlot, aMeepleDestination, MonoSingleton<GameManager>.Instance.Game.Board);
            aMeepleDestination.MeepleObject.transform.SetParent(aMeepleDestination.MeepleSlot.transform);
            aMeepleDestination.MeepleObject.transform.localPosition = Vector3.zero;
            aMeepleDestination.MeepleObject.transform.localRotation = Quaternion.identity;

            OrientMeepleTowardsCam orient = aMeepleDestination.MeepleObject.GetComponent<OrientMeepleTowardsCam>();
            orient.Slot = aMeepleDestination.MeepleSlot;
            orient.Init();

            FairyMeepleAnimHelper fairyHelper = aMeepleDestination.MeepleObject.GetComponent<FairyMeepleAnimHelper>();
            if (fairyHelper != null) {
                // A fairy object is told it now has an owner.
                fairyHelper.SetHasOwner(true);
            }
        } else {
            // Get a waiting meeple and save its animation datas
            MonoSingleton<GameManager>.Instance.Game.AddMeepleToAnimPlace(aMeepleDestination);
        }	
    }

    /// <summary>
    /// Moves the meeple in aMeepleSlot to aDestinationSlot; a fairy is read from the board field,
    /// since fairy slots do not hold it.
    /// </summary>
    public static void MoveMeeple(Board aBoard, MeepleSlot aMeepleSlot, MeepleSlot aDestinationSlot) {
        // Ajout du meeple dans la bonne valeur
        MeepleData meeple = (aMeepleSlot.MeepleData.MeepleType == EMeepleType.Fairy) ? aBoard.m_Fairy : aMeepleSlot.MeepleData;

        // Used when loading a game from the carcGame current state
        // Or disable animations from the cheat code
        if (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading || !MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation) {
            // Add Meeple to region if previous section isn't void
            List<Region> regions = null;
            // The first region found for the old slot gives the root the meeple leaves;
            // PlaceMeeple then adds it to the destination's root and makes it the pending meeple.
            if (Converter.ConvertMeepleSlotTypeToRegionType(aMeepleSlot.MeepleSlotType) != ERegion.None) {
                regions = aBoard.BoardState.GetRegionByMeepleSlot(aMeepleSlot);
                regions[0].GetRootRegion().RemoveMeepleFromRegion(meeple);
            }

            // Finally we want to add the Meeple back to the region, whether its the abbot, dragon or else
            PlaceMeeple(aDestinationSlot, meeple, aBoard);

            // Setup the parent of the meeple
            meeple.MeepleObject.transform.SetParent(meeple.MeepleSlot.transform);

            // Stick it the the spot
            meeple.MeepleObject.transform.localPosition = Vector3.zero;
            meeple.MeepleObject.transform.localRotation = Quaternion.identity;
            OrientMeepleTowardsCam orientHelper = meeple.MeepleObject.GetComponent<OrientMeepleTowardsCam>();
            orientHelper.Slot = meeple.MeepleSlot;
            orientHelper.Init();

            // A dragon turns from its old slot toward the new one.
            DragonMeepleRotationHelper dragonRotationHelper = meeple.MeepleObject.GetComponent<DragonMeepleRotationHelper>();
            if (dragonRotationHelper != null)
            {
                dragonRotationHelper.RotateDragonToFace(aMeepleSlot, aDestinationSlot, false, null);
            }
        } else {
            MonoSingleton<GameManager>.Instance.Game.AddMeepleToAnimMove(meeple, aDestinationSlot);
        }
    }

    /// <summary>
    /// Two-step move between meeple records: take back the origin through TakeBackMeeple, then
    /// place the destination through PlaceMeepleAfterConfirmTurn.
    /// </summary>
    public static void MoveMeeple(Board aBoard, MeepleData aMeepleOrigin, MeepleData aMeepleDestination) {
        TakeBackMeeple(aBoard, aMeepleOrigin.MeepleSlot, aMeepleOrigin.MeepleType);
        PlaceMeepleAfterConfirmTurn(aBoard, aMeepleDestination);
    }

    /// <summary>
    /// Records the take-back like TakeBackMeeple but does not remove the meeple; the region found
    /// by FindRegionWithAbbot is force-closed instead, and a missing region only logs.
    /// </summary>
    public static void TakeBackAbbot(Board aBoard, MeepleSlot aMeepleSlot) {
        aBoard.m_LastMeepleTakenBackTileKey = aMeepleSlot.TileDataRef.m_Key;
        aBoard.m_LastMeepleTakenBackSlot = aMeepleSlot;
        aBoard.m_LastMeepleTakenBackType = EMeepleType.Abbot;

        // Force the regions to close so that the player doesn't get double points working
        Region region = FindRegionWithAbbot(aBoard, aMeepleSlot.TileDataRef);
        if (region != null) {
            region.ForceCloseRegion();
        } else {
            Debug.Log("Region is null");
        }
        MonoSingleton<GameManager>.Instance.Game.RefreshRegionViewer();
    }

    /// <summary>
    /// Finds the region the tile's abbot belongs to. The tile must hold an abbot, since the first
    /// abbot slot is read unchecked. With one region for that slot it is returned directly; with
    /// several, the open abbey or garden region whose entry for this tile uses that slot is chosen,
    /// or null if none fits.
    /// </summary>
    public static Region FindRegionWithAbbot(Board aBoard, TileData aData) {
        List<MeepleSlot> abbotMeepleSlots = FastPoolUtil.GetListMeepleSlot();
        aData.GetMeepleSlotsUsed(abbotMeepleSlots, EMeepleType.Abbot);

        // Will return more than one region if a bridge is used
        List<Region> rootRegions = aBoard.BoardState.GetRegionByMeepleSlot(abbotMeepleSlots[0]);
        if (rootRegions.Count == 1) {
            FastPoolUtil.Put(abbotMeepleSlots);
            return rootRegions[0];
        }

        for (int rootRegionIndex = 0; rootRegionIndex < rootRegions.Count; rootRegionIndex++) {
            if (rootRegions[rootRegionIndex].RegionType == ERegion.Garden || rootRegions[rootRegionIndex].RegionType == ERegion.Abbey) {
                for (int tileRegionIndex = 0; tileRegionIndex < rootRegions[rootRegionIndex]._TileRegionData.Count; tileRegionIndex++) {
                    if (rootRegions[rootRegionIndex]._TileRegionData[tileRegionIndex].m_MeepleSlot == abbotMeepleSlots[0] &&
                        aData.m_Key == rootRegions[rootRegionIndex]._TileRegionData[tileRegionIndex].m_TileDataKey &&
                        !rootRegions[rootRegionIndex].IsRegionClosed()) {
                        FastPoolUtil.Put(abbotMeepleSlots);
                        return rootRegions[rootRegionIndex];
                    }
                }
            }
        }

        FastPoolUtil.Put(abbotMeepleSlots);
        return null;
    }

    /// <summary>
    /// Delegates to the coordinate lookup on the tile data.
    /// </summary>
    public MeepleSlot GetMeepleSlotByCoords(float aX, float aY) {
        return m_TileData.GetMeepleSlotByCoords(aX, aY);
    }

    /// <summary>
    /// Position of the slot within its own tile's slot list, matched by exact coordinates; -1 with
    /// an error log when no slot matches.
    /// </summary>
    public static int GetMeepleSlotIndex(MeepleSlot aMeepleSlot, Board aBoard) {
        for (int meepleIndex = 0; meepleIndex < aMeepleSlot.TileDataRef.m_MeepleSlot.Count; ++meepleIndex) {
            if (aMeepleSlot.TileDataRef.m_MeepleSlot[meepleIndex].m_AssociatedRegion.x != aMeepleSlot.m_AssociatedRegion.x ||
                 aMeepleSlot.TileDataRef.m_MeepleSlot[meepleIndex].m_AssociatedRegion.y != aMeepleSlot.m_AssociatedRegion.y) {
                continue;
            } else {
                return meepleIndex;
            }
        }

        Debug.LogError("DEBUG Tile::GetMeepleSlotIndex returned value -1 We did not find the meeple slot: TO INVESTIGATE");
        return -1;
    }

    //------------------------------------------------------------------------/
    // From Board
    //------------------------------------------------------------------------/
    public static void StartCamMovement(TileData aTileData, System.Action aCallback)
    {
        // Hides the tile and flies the camera to it; when the move ends, ActivateTile shows the
        // tile again and runs every callback added since. The state is static, so a second call
        // before a move ends replaces m_CurrentTileData and only the later tile is shown again.
        if (aTileData == null) {
            Debug.LogError(Time.frameCount + " StartCamMovement aTileData == null");
        }
        if (aCallback == null) {
            Debug.LogError(Time.frameCount + " StartCamMovement aCallback == null");
        }
        if (ApplicationManager.useDebugLog) {
            Debug.Log("DEBUG Tile::StartCamMovement");
            if (aCallback != null) {
                Debug.Log("DEBUG Tile::StartCamMovement has " + aCallback.Method.Name);
            } else {
                Debug.Log("DEBUG Tile::StartCamMovement has not Callback");
            }
        }

        // Added with += so callbacks from earlier calls stay until ActivateTile runs them.
        m_CamMovementDoneCallback += aCallback;
        DeactivateTile(aTileData);

        if (MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key) == null) {
            Debug.LogError(Time.frameCount + " StartCamMovement TileManager.Instance.GetTileInstance(aTileData.Key) == null");
        }

        // ActivateTile removes itself from OnAutoMoveDone when called, so each subscription here
        // yields one activation.
        MonoSingleton<GameManager>.Instance.CamTarget.OnAutoMoveDone += ActivateTile;
        MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key).transform.position);
    }

    /// <summary>
    /// Drops the callbacks of a camera move that never ended: a game left during the move must not
    /// run them in the next game.
    /// </summary>
    public static void ClearCamMovementCallbacks() {
        m_CamMovementDoneCallback = null;
    }

    private static void ActivateTile() {
        if (ApplicationManager.useDebugLog) {
            Debug.Log(Time.frameCount + "DEBUG Tile::ActivateTile");
        }

        // Unsubscribed first so this handler does not run again on a later camera move.
        MonoSingleton<GameManager>.Instance.CamTarget.OnAutoMoveDone -= ActivateTile;

        MonoSingleton<GameManager>.Instance.Game.RefreshRegionViewer();

        if (m_CurrentTileData == null) {
            Debug.LogError(Time.frameCount + " ActivateTile m_CurrentTileData == null");
        }

        // The tile instance is looked up by the key saved in DeactivateTile and shown again; the
        // saved tile is then forgotten.
        if (m_CurrentTileData != null) {
            Tile tile = MonoSingleton<TileManager>.Instance.GetTileInstance(m_CurrentTileData.m_Key);

            // Unlock event queue only if online AND end tile
            if ((MonoSingleton<GameManager>.Instance.GameInfo.IsOnline && tile.m_TileData.IsEndTile)) {
                if (ApplicationManager.useDebugLog) {
                    Debug.Log("ONLINE Tile::ActivateTile unlock queue");
                }
                MonoSingleton<GameManager>.Instance.GameInfo.GameState.m_IsEventQueueBlockedForRiver = false;
            }

            tile.gameObject.SetActive(true);
            m_CurrentTileData = null;
        }

        if (ApplicationManager.useDebugLog) {
            Debug.Log("ONLINE Tile::ActivateTile call callback");
        }

        if (m_CamMovementDoneCallback == null) {
            Debug.LogError(Time.frameCount + " ActivateTile m_CamMovementDoneCallback == null");
        }

        // Every accumulated callback runs once, and the event is cleared right after.
        m_CamMovementDoneCallback.SafeInvoke();
        m_CamMovementDoneCallback = null;
    }

    /// <summary>
    /// Remembers the tile for ActivateTile and hides its scene object; aTileData has to be
    /// non-null, as the check only logs.
    /// </summary>
    private static void DeactivateTile(TileData aTileData) {
        if (aTileData == null) {
            Debug.LogError(Time.frameCount + " DeactivateTile aTileData == null");
        }

        m_CurrentTileData = aTileData;

        if (MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key) == null) {
            Debug.LogError(Time.frameCount + " DeactivateTile TileManager.Instance.GetTileInstance(aTileData.Key) == null");
        }

        MonoSingleton<TileManager>.Instance.GetTileInstance(aTileData.m_Key).gameObject.SetActive(false);
    }

    /// <summary>
    /// Static, so pending callbacks outlive any single tile and stay until ActivateTile runs them
    /// or ClearCamMovementCallbacks drops them.
    /// </summary>
    private static event System.Action m_CamMovementDoneCallback;

    //------------------------------------------------------------------------/
    // Tile Section
    //------------------------------------------------------------------------/
    public static void GetAdjacentSections(ref List<TileSection> aResult, TileData aTileData, Board aBoard, TileSection aSection, List<EdgeData> aOpenEdge = null, List<EdgeData> aCloseEdge = null)
    {
        // Finds the orthogonal neighbors of a section. Inside the 7x7 grid the neighbor comes from
        // the same tile. A step off the grid crosses an edge: the cell is clamped back, turned
        // into board orientation, its side found, mirrored to the facing edge, and if a tile lies
        // on that side the matching section is read from it in that tile's orientation. Closed
        // edges are recorded when a neighbor exists, open edges when none does.
        Vector2 pos = GetPos(aTileData, aSection);
        Vector2 adjacentPos = new Vector2();
        TileSection adjacentSection = null;
        bool isAdjacentTile = false;

        // Loop order is (-1,0), (0,-1), (0,1), (1,0); zero and diagonal steps are skipped below.
        for (int xInc = -1; xInc <= 1; ++xInc)
        {
            for (int yInc = -1; yInc <= 1; ++yInc)
            {
                if (Mathf.Abs(xInc) == Mathf.Abs(yInc)) { continue; }

                adjacentSection = null;
                adjacentPos.x = pos.x + xInc;
                adjacentPos.y = pos.y + yInc;
                isAdjacentTile = false;

                // Check out of range
                if (adjacentPos.x < 0 || adjacentPos.x >= 7 || adjacentPos.y < 0 || adjacentPos.y >= 7)
                {
                    // Compute the new coordonates
                    isAdjacentTile = true;

                    // Clamping brings the step back to the edge cell itself: a step left from
                    // (0,3) gives (-1,3), clamped to (0,3), whose side is worked out next. For a
                    // corner section the method returns at the first step that leaves the grid, so
                    // corners never link across tiles and later steps of the loop are not tried.
                    adjacentPos.x = Mathf.Clamp(adjacentPos.x, 0, 6);
                    adjacentPos.y = Mathf.Clamp(adjacentPos.y, 0, 6);
                }

                // Precomputed values, so direct check possibilities, for adjacent tile 
                if (isAdjacentTile)
                {
                    // Possibility that directions are opposite
                    if (IsPosInCorner(pos))
                    {
                        // Directions are completely opposite here
                        return;
                    }

                    // Convert from local pos to world pos ---------------------
                    adjacentPos = RotateToWorldPos(aTileData, adjacentPos);

                    // Get edge from (diagonal) Section coordonates ------------
                    // Get in which side tile is adjacent from the section
                    ETileEdge adjacentSide = GetSide(adjacentPos);

                    // The direction of the adjacent tile, technically the oppoisite of the direction determined by the section
                    if (adjacentSide == ETileEdge.Left)
                    {
                        // The cell is mirrored to the facing edge of the neighbor: leaving on the
                        // left means arriving in its right column (x 6), leaving at the top means
                        // its bottom row (y 6), and so on. Example: board-oriented (0,3) on the
                        // Left side becomes (6,3).
                        adjacentPos.x = 6;	// RIGHT
                    } else if (adjacentSide == ETileEdge.Right)
                    {
                        adjacentPos.x = 0;						// LEFT
                    } else if (adjacentSide == ETileEdge.Top)
                    {
                        adjacentPos.y = 6;	// BOTTOM
                    } else if (adjacentSide == ETileEdge.Bottom)
                    {
                        adjacentPos.y = 0;						// TOP
                    }

                    // Check if there is a adjacent tile to the side ------------
                    TileData AdjacentTileData = (aBoard != null) ? aBoard.GetAdjacentTile(aTileData.Position, adjacentSide) : null;

                    // A null board, as SetDefaultRegionGuid passes, never finds a neighbor tile,
                    // so such walks stay on one tile.
                    if (AdjacentTileData != null)
                    {
                        // Convert from world pos to local pos ---------------------
                        Vector2 AdjacentLocalPos = RotateToLocalPos(AdjacentTileData, adjacentPos);

                        // Rotate the side to be in good orientation ------------
                        ETileEdge LocalAdjacentSide = GetSide(AdjacentLocalPos);

                        // Get adjacent Section on the other tile
                        adjacentSection = GetSection(AdjacentTileData, AdjacentLocalPos);

                        // Each board side is recorded at most once in the closed list, even when
                        // several sections of the area touch it.
                        if (aCloseEdge != null && !EdgeData.ContainsSide(aCloseEdge, adjacentSide))
                        {
                            EdgeData newSection = EdgeData.Create(LocalAdjacentSide, aSection, AdjacentTileData.m_Key, aTileData.Position, adjacentSide);
                            aCloseEdge.Add(newSection);
                        }
                    } else // no adjacent tile
                    { 
                        // Open edges are recorded at most once per side as well, together with the
                        // board position beyond that side; no section is returned for an open
                        // side.
                        if (aOpenEdge != null && !EdgeData.ContainsEdge(aOpenEdge, adjacentSide))
                        {
                            BoardPosition adjacentBoardPos = GetAdjacentPositionOnSide(aTileData.Position, adjacentSide);
                            EdgeData newSection = EdgeData.Create(adjacentSide, aSection, aTileData.m_Key, adjacentBoardPos);
                            aOpenEdge.Add(newSection);
                        }
                    }
                } else // New tile
                {
                    // Get region existing
                    adjacentSection = GetSection(aTileData, adjacentPos);
                }

                // Add Section to result
                if (adjacentSection != null)
                {
                    aResult.Add(adjacentSection);
                }
                
            } //for yInc
        } //for xInc
    }

    /// <summary>
    /// New BoardPosition one step from aPosition: Top adds 1 to y, Bottom subtracts 1, Right adds 1
    /// to x, Left subtracts 1, and any other side returns an unchanged copy. A null position
    /// reports a match error and returns null.
    /// </summary>
    public static BoardPosition GetAdjacentPositionOnSide(BoardPosition aPosition, ETileEdge aSide) {
        if (aPosition == null) {
            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
            return null;
        }

        BoardPosition adjecentPos = new BoardPosition(aPosition.x, aPosition.y);
        
        if (adjecentPos == null) {
            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
            return null;
        }

        switch (aSide) {
            case ETileEdge.Top:
                adjecentPos.y++;
                break;
            case ETileEdge.Bottom:
                adjecentPos.y--;
                break;
            case ETileEdge.Right:
                adjecentPos.x++;
                break;
            case ETileEdge.Left:
                adjecentPos.x--;
                break;
        }

        return adjecentPos;
    }


    /// <summary>
    /// Walks in a straight line from the bridge, in the direction it was entered, to the first
    /// section carrying all the given flags. Example: entered from (3,2) at (3,3), it checks (3,4),
    /// then (3,5), then (3,6). If the walk leaves the grid first, the last cell checked is returned
    /// even though it lacks the flags.
    /// </summary>
    private static TileSection GetConnectionFromBridge(TileData aTileData, TileSection aPreviousSection, TileSection aBridgeSection, int currentSectionTypes)
    {
        Vector2 bridgePos = GetPos(aTileData, aBridgeSection);
        Vector2 direction = (bridgePos - GetPos(aTileData, aPreviousSection)).normalized;
        Vector2 finalPos = bridgePos + direction;

        TileSection finalSection = GetSection(aTileData, finalPos);

        while (!MaskFlag.HasAllFlags(finalSection.m_TileSectionType, currentSectionTypes))
        {
            finalPos += direction;

            if (finalPos.x < 0 || finalPos.x >= 7 || finalPos.y < 0 || finalPos.y >= 7)
            {
                break;
            }

            finalSection = GetSection(aTileData, finalPos);
        }

        return finalSection;
    }

    /// <summary>
    /// Returns the opposite side; None, or any other value, gives None.
    /// </summary>
    private static ETileEdge GetOppositeEdge(ETileEdge aSide)
    {
        switch (aSide)
        {
            case ETileEdge.Top: return ETileEdge.Bottom;
            case ETileEdge.Bottom: return ETileEdge.Top;
            case ETileEdge.Right: return ETileEdge.Left;
            case ETileEdge.Left: return ETileEdge.Right;
        }

        return ETileEdge.None;
    }

    /// <summary>
    /// Side of a border cell: column 0 is Left, column 6 Right, row 0 Top, row 6 Bottom. Columns
    /// are tested first, so corner cells count as Left or Right, and inner cells give None.
    /// </summary>
    private static ETileEdge GetSide(Vector2 aPosition)
    {
        if (aPosition.x <= 0.0f) return ETileEdge.Left;
        if (aPosition.x >= 6.0f) return ETileEdge.Right;
        if (aPosition.y <= 0.0f) return ETileEdge.Top;
        if (aPosition.y >= 6.0f) return ETileEdge.Bottom;
        return ETileEdge.None;
    }

    //------------------------------------------------------------------------/
    // Order
    //------------------------------------------------------------------------/
    private static void OrderMeepleSlot(TileData aTileData, ETileSectionType aFirstTileSecton)
    {
        // Single front-swap pass: every slot whose section carries the flag moves to the front in
        // its original order; dragon, neutral fairy and ginger slots are never chosen but can be
        // swapped away from the front. The tile's own slot list is reordered in place. Example:
        // [road, castle, field, castle] with Castle becomes [castle, castle, field, road].
        int firstMeepleIndex = 0;
        for (int meepleIndex = 0; meepleIndex < aTileData.m_MeepleSlot.Count; ++meepleIndex)
        {
            // Special slots are not ordered
            if (aTileData.m_MeepleSlot[meepleIndex].MeepleSlotType == EMeepleSlotType.Dragon || 
                aTileData.m_MeepleSlot[meepleIndex].MeepleSlotType == EMeepleSlotType.NeutralFairy || 
                aTileData.m_MeepleSlot[meepleIndex].MeepleSlotType == EMeepleSlotType.Ginger)
                continue;

            Vector2 pos = aTileData.m_MeepleSlot[meepleIndex].m_AssociatedRegion;
            TileSection section = GetSection(aTileData, pos);
            if (!MaskFlag.HasFlag(section.m_TileSectionType, (int)aFirstTileSecton))
                continue;

            // Swap
            MeepleSlot tmp = aTileData.m_MeepleSlot[firstMeepleIndex];
            aTileData.m_MeepleSlot[firstMeepleIndex] = aTileData.m_MeepleSlot[meepleIndex];
            aTileData.m_MeepleSlot[meepleIndex] = tmp;

            // Update Index
            ++firstMeepleIndex;
        }
    }

    /// <summary>
    /// Same front-swap pass on regions by RegionType: regions of the given type end up first in
    /// their original order, the others follow in a changed order.
    /// </summary>
    private static void OrderRegionsBySection(List<Region> aRegions, ERegion aFirstRegion)
    {
        int firstRegionIndex = 0;
        for (int regionIndex = 0; regionIndex < aRegions.Count; ++regionIndex)
        {
            if (aRegions[regionIndex].RegionType != aFirstRegion)
                continue;

            // Swap
            Region tmp = aRegions[firstRegionIndex];
            aRegions[firstRegionIndex] = aRegions[regionIndex];
            aRegions[regionIndex] = tmp;

            // Update Index
            ++firstRegionIndex;
        }
    }

    //------------------------------------------------------------------------/
    // Tile Section
    //------------------------------------------------------------------------/

    public void GetTileRegionAdjacentCorner(TileSection aFirstSection, out List<TileSection> aCorners)
    {
        // Depth-first flood over this tile's grid from aFirstSection through cells of the same
        // Owner sharing a type flag, collecting every corner cell it reaches. A corner is added
        // before the type test, so a corner bordering the area is collected even when it is not
        // part of it; cells are marked visited when pushed, the start cell excepted.
        aCorners = new List<TileSection>();

        Stack<Vector2> stack = new Stack<Vector2>();
        stack.Push(GetPos(m_TileData, aFirstSection));

        bool[,] isVisited = new bool[7, 7];
        while (stack.Count > 0)
        {
            Vector2 curPos = stack.Pop();

            // Check for corner
            if (curPos.x == 0 || curPos.x == 6)
            {
                if (curPos.y == 0 || curPos.y == 6)
                {
                    // The grid is indexed row first, [y] then [x].
                    aCorners.Add(m_TileData.m_TileGrid[(int)curPos.y].m_TileLine[(int)curPos.x]);
                }
            }

            // Check for some centainty
            if ((aFirstSection.m_TileSectionType & m_TileData.m_TileGrid[(int)curPos.y].m_TileLine[(int)curPos.x].m_TileSectionType) == 0)
                continue;

            if (aFirstSection.Owner != m_TileData.m_TileGrid[(int)curPos.y].m_TileLine[(int)curPos.x].Owner)
                continue;

            // Get adjacent
            AddPosToStack((int)curPos.x, (int)curPos.y + 1, ref stack, ref isVisited);		// TOP
            AddPosToStack((int)curPos.x - 1, (int)curPos.y, ref stack, ref isVisited);      // LEFT
            AddPosToStack((int)curPos.x + 1, (int)curPos.y, ref stack, ref isVisited);      // RIGHT
            AddPosToStack((int)curPos.x, (int)curPos.y - 1, ref stack, ref isVisited);		// BOTTOM
        }

        return;
    }

    /// <summary>
    /// Pushes an in-range cell not seen before and marks it, so each cell enters the stack at most
    /// once; isVisited is indexed [x, y], the reverse of the grid.
    /// </summary>
    private void AddPosToStack(int aXPos, int aYPos, ref Stack<Vector2> aStack, ref bool[,] aIsVisited)
    {
        if (aXPos >= 7 || aYPos >= 7) return;
        if (aXPos < 0 || aYPos < 0) return;
        if (aIsVisited[aXPos, aYPos]) return;

        aIsVisited[aXPos, aYPos] = true;
        aStack.Push(new Vector2(aXPos, aYPos));
    }

    /// <summary>
    /// Adds a castle tower at a corner cell when one of its in-grid neighbors, at most three, lacks
    /// the castle flag. Towers are registered by board-grid vertex in the board's m_towers; when
    /// Add reports false a tower is already recorded at that vertex, possibly from another tile
    /// sharing it, and nothing is built.
    /// </summary>
    public void TrySpawnTower(TileSection aCorner)
    {
        Vector2 position = GetPos(m_TileData, aCorner);
        // Cells that are not corners return at once.
        if (position.x != 0 && position.x != 6) return;
        if (position.y != 0 && position.y != 6) return;

        for (int xIncrement = -1; xIncrement <= 1; ++xIncrement)
        {
            for (int yIncrement = -1; yIncrement <= 1; ++yIncrement)
            {
                if (xIncrement == 0 && yIncrement == 0) continue;

                int checkPositionX = (int)position.x + xIncrement;
                int checkPositionY = (int)position.y + yIncrement;

                if (checkPositionX < 0 || checkPositionX >= 7) continue;
                if (checkPositionY < 0 || checkPositionY >= 7) continue;

                if (!MaskFlag.HasFlag(m_TileData.m_TileGrid[checkPositionY].m_TileLine[checkPositionX].m_TileSectionType, (int)ETileSectionType.Castle))
                {
                    Vector2 gridCoords = ToGridCornerPos(position);

                    if (!MonoSingleton<GameManager>.Instance.Game.Board.m_towers.Add(gridCoords))
                    {
                        return;
                    }

                    GameObject castleTowerObject = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.ECastleTower);
                    castleTowerObject.transform.localScale = Vector3.one * MonoSingleton<TileManager>.Instance._TileDropAnimParam._CornerTowerScale;
                    // Local placement on the tile: column 0 gives x -0.5 and column 6 gives 0.5
                    // (min(2, 6) - 1 = 1, times 0.5); row 0 gives z 0.5 and row 6 gives -0.5, so
                    // row 0 sits on the positive local z side.
                    float towerXCoord = (Mathf.Min(2f, position.x) - 1f) * 0.5f;
                    float towerYCoord = -(Mathf.Min(2f, position.y) - 1f) * 0.5f;
                    castleTowerObject.transform.SetParent(this.transform);
                    castleTowerObject.transform.localPosition = new Vector3(
                        towerXCoord,
                        MonoSingleton<TileManager>.Instance._TileDropAnimParam._CornerTowerHeight,
                        towerYCoord
                    );

                    // The tower rises with the same clip as castle parts, snapped to its end when
                    // full animation is off.
                    Animation anim = castleTowerObject.GetComponentInChildren<Animation>();
                    anim["a_cityrise"].speed = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor;
                    anim.Play("a_cityrise");

                    if (!MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation)
                        anim["a_cityrise"].time = anim["a_cityrise"].length;

                    // At most one tower per call, whichever neighbor triggers it first.
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Maps a corner cell of this tile to a board-grid vertex. Columns and rows 0 and 6 become -0.5
    /// and 0.5 around the tile centre, are rotated a quarter turn per step of Rotation, shifted by
    /// 0.5 and rounded to 0 or 1; y is then flipped and the tile's board position added. Example
    /// with rotation value 0: cell (6,0) gives (0.5,-0.5), then (1,0), flipped to (1,1), so
    /// Position + (1,1); cell (0,6) gives Position + (0,0).
    /// </summary>
    private Vector2 ToGridCornerPos(Vector2 cornerPos)
    {

		cornerPos.x = Mathf.Min(1, cornerPos.x) - 0.5f;
		cornerPos.y = Mathf.Min(1, cornerPos.y) - 0.5f;
		var rotation = 0.5f * Mathf.PI * (int)m_TileData.Rotation;
		var x = cornerPos.x * Mathf.Cos(rotation) - cornerPos.y * Mathf.Sin(rotation);
		var y = cornerPos.x * Mathf.Sin(rotation) + cornerPos.y * Mathf.Cos(rotation);
		x = Mathf.RoundToInt(x + 0.5f);
		y = Mathf.RoundToInt(y + 0.5f);
		y = 1.0f - y;
        var currentX = m_TileData.Position.x + (int)x;
        var currentY = m_TileData.Position.y + (int)y;
		return new Vector2(currentX, currentY);
    }

    /// <summary>
    /// True if any of the 49 sections carries the flag; the loop assumes a full 7x7 grid.
    /// </summary>
    public static bool HasSectionOfType(ETileSectionType aType, TileData aTileData)
    {
        TileLine[] aTilegrid = aTileData.m_TileGrid;
        for (int secionY = 0; secionY < 7; ++secionY)
        {
            for (int secionX = 0; secionX < 7; ++secionX)
            {
                if (MaskFlag.HasFlag(aTilegrid[secionY].m_TileLine[secionX].m_TileSectionType, (int)aType))
                { 
                    return true; 
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Clears result, then lists the RegionId of every slot of aType on the tiles
    /// Board.GetAllAdjacentTiles returns around aTileData; a tile with several such slots adds
    /// several ids, and ids can repeat.
    /// </summary>
    private static void GetAdjacent8Tiles(TileData aTileData, Board aBoard, EMeepleSlotType aType, List<int> result) {
        List<TileData> adjacentTiles = FastPoolUtil.GetListTileData();
        Board.GetAllAdjacentTiles(aBoard, aTileData.Position, adjacentTiles);

        result.Clear();
        for (int i = 0; i < adjacentTiles.Count; i++) {
            for (int j = 0; j < adjacentTiles[i].m_MeepleSlot.Count; j++) {
                if (adjacentTiles[i].m_MeepleSlot[j].MeepleSlotType == aType) {
                    Vector2 pos = adjacentTiles[i].m_MeepleSlot[j].m_AssociatedRegion;
                    TileSection section = GetSection(adjacentTiles[i], pos);
                    result.Add(section.RegionId);
                }
            }
        }

        FastPoolUtil.Put(adjacentTiles);
    }

    /// <summary>
    /// Recursive, tile-local flood writing aRegionGuid into DefaultRegionId of every same-Owner
    /// section sharing a type with the start, jumping bridges like the other walks. A null board is
    /// passed to GetAdjacentSections, so it never reaches another tile. On the first call
    /// aPreviousSection is what a bridge start compares against, and aVisited has to start empty
    /// for a complete flood.
    /// </summary>
    public static void SetDefaultRegionGuid(TileData aTileData, TileSection aFirstSection, TileSection aPreviousSection, TileSection aCurSection, int aRegionGuid, ref List<TileSection> aVisited)
    {
        // Block recursivity
        if (aVisited.Contains(aCurSection))
        {
            return;
        }
        // Owner change No type => not same region stop recursivity
        if ((aCurSection.m_TileSectionType & aFirstSection.m_TileSectionType) == 0)
        { return; }
        // Check not same region
        if (aCurSection.Owner != aFirstSection.Owner)
            return;
        // Set region quid on adjacent region
        aCurSection.DefaultRegionId = aRegionGuid;

        // Flag
        aVisited.Add(aCurSection);

        // Get all adjacent region
        List<TileSection> adjacent = FastPoolUtil.GetListTileSection();

        // If the section is a bridge we need to change a little bit since it's a weird section type wise !
        if (MaskFlag.HasFlag(aCurSection.m_TileSectionType, (int)(ETileSectionType.Road | ETileSectionType.Bridge)))
        {
            int currentSectionTypes = aCurSection.m_TileSectionType;
            MaskFlag.RemoveFlag(ref currentSectionTypes, (int)(ETileSectionType.Road | ETileSectionType.Bridge));

            if (MaskFlag.HasAllFlags(aPreviousSection.m_TileSectionType, currentSectionTypes))
            {
                adjacent.Add(GetConnectionFromBridge(aTileData, aPreviousSection, aCurSection, currentSectionTypes));
            }
        }
        else // Add adjacent section
        {
            GetAdjacentSections(ref adjacent, aTileData, null, aCurSection);
        }

        for (int i = 0; i < adjacent.Count; ++i)
        {
            SetDefaultRegionGuid(aTileData, aFirstSection, aCurSection, adjacent[i], aRegionGuid, ref aVisited);
        }

        FastPoolUtil.Put(adjacent);
    }

    /// <summary>
    /// Breadth-first flood setting RegionId on every section reachable from aFirstSection with the
    /// same Owner and a shared type flag, jumping bridges as GetAdjacentTileRegion does. PlaceTile
    /// passes the chosen region's GUID, RemoveTile passes -1 before recomputing adjacency. Sections
    /// are marked visited when queued, so each one is written once.
    /// </summary>
    private static void SetRegionGuid(TileData aTileData, Board aBoard, TileSection aFirstSection, int aRegionGuid)
    {
        // Contains tile
        List<AdjacentTileSectionPair> next = new List<AdjacentTileSectionPair>();
        List<TileSection> visited = FastPoolUtil.GetListTileSection();
        List<TileSection> adjacent = FastPoolUtil.GetListTileSection();

        // Push FIRST section , -1 Bug
        AdjacentTileSectionPair firstPair = FastPoolUtil.GetAdjacentSectionPair();
        firstPair.a = aFirstSection;
        firstPair.b = aFirstSection;
        next.Add(firstPair);
        visited.Add(aFirstSection);

        while (next.Count > 0)
        {
            AdjacentTileSectionPair pair = next[0];
            TileSection current = pair.a;
            TileSection old = pair.b;
            FastPoolUtil.Put(pair);
            
            next.RemoveAt(0);

            // Change adjacent region guid
            current.RegionId = aRegionGuid;

            // Get all adjacent region
            adjacent.Clear();

            // If the section is a bridge we need to change a little bit since it's a weird section type wise !
            if (MaskFlag.HasFlag(current.m_TileSectionType, (int)(ETileSectionType.Road | ETileSectionType.Bridge)))
            {
                int currentSectionTypes = current.m_TileSectionType;
                MaskFlag.RemoveFlag(ref currentSectionTypes, (int)(ETileSectionType.Road | ETileSectionType.Bridge));

                if (MaskFlag.HasAllFlags(old.m_TileSectionType, currentSectionTypes))
                {
                    adjacent.Add(GetConnectionFromBridge(aTileData, old, current, currentSectionTypes));
                }
            }
            else // Add adjacent section
            {
                GetAdjacentSections(ref adjacent, aTileData, aBoard, current);
            }

            // Add all adjacent to queue
            for (int section_I = 0; section_I < adjacent.Count; ++section_I)
            {
                TileSection section = adjacent[section_I];

                // Check owner
                if (section.Owner != aFirstSection.Owner)
                    continue;

                // Type change => not same region
                if ((section.m_TileSectionType & aFirstSection.m_TileSectionType) == 0)
                    continue;

                // Visited
                if (visited.Contains(section))
                    continue;

                // Add for next iteration
                AdjacentTileSectionPair pairToAdd = FastPoolUtil.GetAdjacentSectionPair();
                pairToAdd.a = section;
                pairToAdd.b = current;
                next.Add(pairToAdd);
                visited.Add(section);
            }
        }

        FastPoolUtil.Put(visited);
        FastPoolUtil.Put(adjacent);
    }


    // Tile Section calcul
    // Static public helper function
    public static TileSection GetSection(TileData aTileData, Vector2 aPos)
    {
        // Row first: aPos.y picks the TileLine and aPos.x the column; fractional coordinates are
        // truncated, and coordinates outside the grid throw.
        return aTileData.m_TileGrid[(int)aPos.y].m_TileLine[(int)aPos.x];
    }

    /// <summary>
    /// Reverse lookup by reference through the whole grid, returning (column, row); a section that
    /// is not on this tile logs an error and returns (0,0).
    /// </summary>
    private static Vector2 GetPos(TileData aTileData, TileSection aSection)
    {
        for (int line = 0; line < aTileData.m_TileGrid.Length; ++line)
        {
            for (int column = 0; column < aTileData.m_TileGrid[line].m_TileLine.Length; ++column)
            {
                if (aSection != aTileData.m_TileGrid[line].m_TileLine[column])
                    continue;

                return new Vector2(column, line);
            }
        }
        Debug.LogError("Tile Section Not Found");
        return Vector2.zero;
    }

    static Vector2 RotateToLocalPos(TileData aTileData, Vector2 aPos)
    {
        // Inverse of RotateToWorldPos: Top and Bottom pass unchanged, as no turn and a half turn
        // undo themselves, while Left and Right go through (value + 2) % 4 before RotatePos
        // applies the turn.
        ETileEdge invertDir = aTileData.Rotation;
        if (invertDir == ETileEdge.Left || invertDir == ETileEdge.Right)
        {
            invertDir = (ETileEdge)(((int)invertDir + 2) % 4);
        }

        return RotatePos(aPos, invertDir);
    }

    static Vector2 RotateToWorldPos(TileData aTileData, Vector2 aPos)
    {
        return RotatePos(aPos, aTileData.Rotation);
    }

    /// <summary>
    /// Turns a cell of the 7x7 grid: Left maps (x,y) to (6-y, x), Right to (y, 6-x), Bottom to
    /// (6-x, 6-y), and any other value, Top included, leaves it. Example: (1,0) becomes (6,1) for
    /// Left, (0,5) for Right and (5,6) for Bottom; Right applied to (6,1) gives back (1,0).
    /// </summary>
    static Vector2 RotatePos(Vector2 aPos, ETileEdge aDir)
    {
        switch (aDir)
        {
            case ETileEdge.Left:
                float tmpPos = aPos.y;
                aPos.y = aPos.x; aPos.x = 6.0f - tmpPos;
                break;

            case ETileEdge.Right:
                tmpPos = aPos.x;
                aPos.x = aPos.y; aPos.y = 6.0f - tmpPos;
                break;

            case ETileEdge.Bottom:
                aPos.x = 6.0f - aPos.x;
                aPos.y = 6.0f - aPos.y;
                break;
        }

        return aPos;
    }

    /// <summary>
    /// True only for the cells (0,0), (0,6), (6,0) and (6,6), comparing truncated coordinates.
    /// </summary>
    private static bool IsPosInCorner(Vector2 aPos)
    {
        int MaxPos = 6;
        return ((int)aPos.x == MaxPos && (int)aPos.y == MaxPos) ||
                ((int)aPos.x == 0 && (int)aPos.y == MaxPos) ||
                ((int)aPos.x == MaxPos && (int)aPos.y == 0) ||
                ((int)aPos.x == 0 && (int)aPos.y == 0);
    }

    // Static delegate

    public static void OnRegionClose(Region aRegion)
    {
        // Set meeple on closed region
        if (ApplicationManager.useDebugLog) {
            Debug.Log("KIM_MEEPLE_BUG Tile::OnRegionClose RegionID: " + aRegion.GUID);
        }
        if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread) {
            Debug.Log("DEBUG Tile::OnRegionClose " + aRegion.GUID);
        }

        // Cleared before anything else, so this region's closing is handled once even if it is
        // reported again.
        aRegion.OnRegionClosed = null;

        // Regions with a ParentRegion, and field regions, return here without any meeple handling
        // or closing visuals.
        if (aRegion is MergeableRegion && (aRegion as MergeableRegion).ParentRegion != null)
            return;

        if (aRegion.RegionType == ERegion.Field)
            return;

        // Each meeple on the closed region adds one to the game's close counter and queues its
        // close animation with this region.
        for (int meepleI = 0; meepleI < aRegion._Meeples.Count; ++meepleI) {
			if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread) {
                Debug.Log("DEBUG Tile::OnRegionClose guid:" + aRegion.GUID + " -meeple:" + meepleI);
            }

            MeepleData meeple = aRegion._Meeples[meepleI];

            MonoSingleton<GameManager>.Instance.Game.m_NbRegionClose_Temps++;

            MonoSingleton<GameManager>.Instance.Game.AddRegionToAnimClose(meeple, aRegion);
        }

        // Castle and road regions then switch their own visuals to the closed state.
        if (aRegion is CastleRegion) {
            (aRegion as CastleRegion).CloseCastleRegion();
        }

        if (aRegion is RoadRegion) {
            (aRegion as RoadRegion).CloseRoadRegion();
        }
    }

    /// <summary>
    /// Runs HideAndShowLastTileFX on this tile's component, so the coroutine stops if the tile
    /// object is disabled or destroyed.
    /// </summary>
    public void StartHideAndShowFX() {
        StartCoroutine(HideAndShowLastTileFX());
    }

    /// <summary>
    /// Hides every player's last-played marker, waits two seconds, and shows them again unless a
    /// dragon phase has started in the meantime.
    /// </summary>
    private IEnumerator HideAndShowLastTileFX() {
        foreach (KeyValuePair<int, AsmodeePlayer> p in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex) {
            CarcPlayer player = p.Value as CarcPlayer;

            if (player.m_LastPlayedFX != null) {
                player.m_LastPlayedFX.SetActive(false);
            }
        }

        yield return new WaitForSeconds(2.0f);

        if (!MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive) {
            foreach (KeyValuePair<int, AsmodeePlayer> p in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex) {
                CarcPlayer player = p.Value as CarcPlayer;

                if (player.m_LastPlayedFX != null) {
                    player.m_LastPlayedFX.SetActive(true);
                }
            }
        }
    }

    // Visual representation (extra)
    public void ShowScoreFeedback(List<CarcPlayer> m_Owners) {
        // Main thread only and only with owners: hides the last-tile markers for a moment and
        // shows a pooled glow on the tile, tinted in the player's color when there is one owner
        // and white when shared. It sits higher in bird view and returns to the pool after two
        // seconds.
        if (MonoSingleton<GameManager>.Instance.Game.IsMainThread && m_Owners.Count > 0) {
            StartHideAndShowFX();

        	// New feedback
            GameObject o = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.ETileGlow);

            Color c = Color.white;
            if (m_Owners.Count == 1) {
                c = m_Owners[0].PlayerColor;
            }
            
            o.transform.SetParent(transform);
            o.GetComponent<MeshRenderer>().material.SetColor("_TintColor", c);

            if (MonoSingleton<GameManager>.Instance.CamTarget.IsBirdView) {
                o.transform.localPosition = Vector3.up * 0.5f;
            } else {
                o.transform.localPosition = Vector3.up * 0.1f;
            }

            o.transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, -90));

            o.GetComponent<AutoReturnToPool>().Init(2.0f);
        }
    }

    public void ShowFairyShieldFeedback() {
        if (MonoSingleton<GameManager>.Instance.Game.IsMainThread) {		
            // Takes a pooled shield effect, parents it to the tile, lets its helper place it for
            // the current camera view and turns it to the same angle as the score glow.
            m_FairyShieldFX = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.ETileFairyShield);

            m_FairyShieldFX.transform.SetParent(transform);

            TileFXPositionHelper positionHelper = m_FairyShieldFX.GetComponent<TileFXPositionHelper>();
            positionHelper.UpdateTileFXPosition(MonoSingleton<GameManager>.Instance.CamTarget.IsBirdView);

            m_FairyShieldFX.transform.transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, -90));
        }
    }

    public void HideFairyShieldFeedback() {
        // Hands the shield effect back to the pool when one was shown.
        if (m_FairyShieldFX != null) {
            MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_FairyShieldFX);
        }
    }

    public void SpawPointFX()
    {
    }

    /// <summary>
    /// Tile hidden by DeactivateTile and shown again by ActivateTile; static and shared by all
    /// tiles, and null between camera moves.
    /// </summary>
    private static TileData m_CurrentTileData = null;
}
