/*
 * Holds the shared state and logic behind every board region: which tiles and meeples it holds,
 * which players own it, how closing is detected and announced, how rewards are split when it
 * scores, plus helpers the AI uses to estimate closing chances and attack spots. Subclasses supply
 * the geometry (free positions, closed test, scores) through abstract members, and this class
 * builds ownership, rewards and AI data on top of them. ResetRegion must run before tiles or
 * meeples are added, since the constructor does not create those lists. Several methods reuse one
 * scratch array and one owner list, so their results are overwritten by the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eppy;
using UnityEngine;

public abstract class Region
{
    #region Delegate and Event

    /// <summary>
    /// Static, so one subscriber list serves every region; it is raised after a tile entry is
    /// actually added, never for a duplicate.
    /// </summary>
    public static Action<Region, int> OnTileAddedToRegion;

    #endregion

    /// <summary>
    /// The setter only stores a changed value and has no other effect; CreateDeepCopy sets it to
    /// true and ResetRegion sets it back to false.
    /// </summary>
    public bool IsDeepCopy
    {
        get { return _IsDeepCopy; }
        set
        {
            if(_IsDeepCopy != value)
            {
                _IsDeepCopy = value;
            }
        }
    }

    #region Public Enums

    #endregion

    #region Public Attributes

    public EMeepleSlotType m_RegionMeepleSlotType;
    public List<AttackData> AttackedRegion = new List<AttackData>();
    public List<AttackSlotData> PossibleAttackData = new List<AttackSlotData>();
    public List<AttackAnchor> AllCurrentAttackAnchor = new List<AttackAnchor>();
    public Action<Region> OnRegionClosed;
    public bool PointsHaveBeenDistributed;

    public MaskFlag RegionAttributes;
    public ERegion RegionType;
    public bool IsAlreadyAttacked;
    public int GUID;
    /// <summary>
    /// Filled by UpdateOpenEdgePos: each region tile position that touches a free position maps to
    /// the free positions it touches.
    /// </summary>
    public Dictionary<BoardPosition, List<BoardPosition>> AllFreePosByOpenPos = new Dictionary<BoardPosition, List<BoardPosition>>();
    /// <summary>
    /// Cleared by ResetScores together with the two score fields.
    /// </summary>
    public Dictionary<CarcPlayer, float> m_AttackPotentielScore = new Dictionary<CarcPlayer, float>();

    #endregion

    #region Protected Attribute

    protected bool m_ForceToClose;
    /// <summary>
    /// Starts at -1, and ResetScores puts it back to -1.
    /// </summary>
    protected float m_PotentielScore = -1;

    protected RegionReward m_HighestRewards;
    /// <summary>
    /// Per-player sum of m_ScoreOnBoard gathered each time ForceCloseRegion runs while that player
    /// is an owner; WasPlayerPreviouslyOwner only checks for a key here.
    /// </summary>
    protected Dictionary<CarcPlayer, float> m_PreviousOwnersScore = new Dictionary<CarcPlayer, float>();
    /// <summary>
    /// Starts at -1, and ResetScores puts it back to -1; ForceCloseRegion adds its current value to
    /// each owner's previous score.
    /// </summary>
    protected float m_ScoreOnBoard = -1;
    protected float m_AttackScore;

    #endregion

    #region Private Variable

    #endregion

    #region Public Functions

    public abstract Region CreateRegionCopy(Board aBoard);

    #region Content

    public abstract void CompilePotentielPointsOnBoard();

    public abstract void CompilePointsOnBoard(bool forceCompile = false);

    #endregion

    public abstract RegionReward EvaluateRegionRewards(bool aEndOfGame);

    public abstract int GetRegionScore(bool aEndOfGame);

    public abstract bool IsOccupied();

    public abstract bool IsRegionClosed();

    public abstract int NumberTilesNeededToClose();

    public abstract void ToPool();

    public abstract int NumberOfOpenEdges();

    /// <summary>
    /// Returns true as soon as any free position of the region has the same x and y as a position
    /// in aDeadTileList; the pooled list is returned on both exit paths.
    /// </summary>
    public bool IsBlockedByDeadTile(Board aBoard, List<BoardPosition> aDeadTileList)
    {
        List<BoardPosition> positions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(positions);
        for (int i = 0, imax = positions.Count; i < imax; i++)
        {
            BoardPosition tPosition = positions[i];
            // Vérifie si la Tuile est en contact avec une tuile morte
            if (aDeadTileList.Find(tDeadTile => tDeadTile.x == tPosition.x && tDeadTile.y == tPosition.y) != null)
            {
                FastPoolUtil.Put(positions);
                return true;
            }
        }
        FastPoolUtil.Put(positions);
        return false;
    }

    public abstract void GetFreePositions(List<BoardPosition> result);

    /// <summary>
    /// Base rate is one point per tile; subclasses may override it.
    /// </summary>
    public virtual float PointByTileOnClose()
    {
        return 1;
    }

    #endregion

    #region Protected Functions

    #endregion

    #region Private Functions

    #endregion

    #region MonoBehaviour

    #endregion

    #region Callback

    #endregion

    #region Getters / Setters

    /// <summary>
    /// Null until ResetRegion runs; later resets clear and reuse the same list.
    /// </summary>
    public List<MeepleData> _Meeples { get; protected set; }

    /// <summary>
    /// Can hold several entries with the same tile key when they use different meeple slots, which
    /// is why GetNbTiles counts distinct keys.
    /// </summary>
    public List<TileRegionData> _TileRegionData { get; protected set; }

    [SerializeField]
    private Board m_Board;
    private bool _IsDeepCopy;

    /// <summary>
    /// Assigning null still stores it; the error is only logged when region debug logging is on.
    /// </summary>
    public Board Board
    {
        get { return m_Board; }
        set
        {
            if(value == null && ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
            {
                Debug.LogError("Region :: set Board is null");
            }
            m_Board = value;
        }
    }

    #endregion

    #region Debug / Test Fields / Properties

    #endregion

    #region Static and Constant

    public const int POINTS_GAINED_FAIRY_CLOSE_FEATURE = 3; //3 points added when player has fairy and closes region with the feature in it

    /// <summary>
    /// Compares exact runtime types, so a subclass of aType does not match.
    /// </summary>
    public static bool IsBothOfType(Region aRegion1, Region aRegion2, Type aType)
    {
        return aRegion1.GetType() == aType && aRegion2.GetType() == aType;
    }

    public static void RaiseOnTileAddedToRegion(Region aRegion, int aTileDataKey)
    {
        if(OnTileAddedToRegion != null)
        {
            OnTileAddedToRegion(aRegion, aTileDataKey);
        }
    }

    #endregion

    public bool mRegionAlreadyClosed;

    /// <summary>
    /// Creates only the reward and attribute objects; _Meeples and _TileRegionData stay null until
    /// ResetRegion.
    /// </summary>
    public Region()
    {
        m_HighestRewards = new RegionReward();
        RegionAttributes = new MaskFlag();
    }

    /// <summary>
    /// Recomputes the owner list for every tile entry, so each slot viewer is shown the current
    /// owners.
    /// </summary>
    public void ActivateRegionViewer(bool aActivate, bool aForceRefresh = false)
    {
        for (int i = _TileRegionData.Count, j = 0; j < i; j++)
        {
            TileRegionData region = _TileRegionData[j];
            if (aActivate)
            {
                region.m_MeepleSlot.ActivateRegionViewer(GetRegionOwners(), aForceRefresh);
            }
            else
            {
                region.m_MeepleSlot.DeactivateRegionViewer(aForceRefresh);
            }
        }
    }

    /// <summary>
    /// Single entry point for adding tile entries, so subclass overrides also see the adds made by
    /// AddRange_TileRegionData and CreateDeepCopy.
    /// </summary>
    protected virtual void Add_TileRegionData(TileRegionData aTileRegionData)
    {
        _TileRegionData.Add(aTileRegionData);
    }

    protected virtual void AddRange_TileRegionData(List<TileRegionData> aTileRegionDataList)
    {
        for (int i = aTileRegionDataList.Count, j = 0; j < i; j++)
        {
            Add_TileRegionData(aTileRegionDataList[j]);
        }
    }

    protected virtual void Remove_TileRegionData(TileRegionData aTileRegionData)
    {
        _TileRegionData.Remove(aTileRegionData);
    }

    protected virtual void RemoveAt_TileRegionData(int aIndex)
    {
        _TileRegionData.RemoveAt(aIndex);
    }

    /// <summary>
    /// Clears meeples, owners and the close flags but keeps tiles, GUID, attributes and
    /// previous-owner scores, unlike ResetRegion.
    /// </summary>
    public virtual void PartialReset()
    {
        _Meeples.Clear();
        m_ForceToClose = false;
        mRegionAlreadyClosed = false;
        m_RegionOwners.Clear();
        PointsHaveBeenDistributed = false;
    }

    public void AddMeeplesToRegion(List<MeepleData> aMeeplesToAdd)
    {
        for (int i = aMeeplesToAdd.Count, j = 0; j < i; j++)
        {
            AddMeepleToRegion(aMeeplesToAdd[j]);
        }
    }

    /// <summary>
    /// A meeple already in the list is not added again; the error is only logged when debug logging
    /// is on.
    /// </summary>
    public virtual void AddMeepleToRegion(MeepleData aMeepleToAddToRegion)
    {
        if(_Meeples.Contains(aMeepleToAddToRegion))
        {
            if(ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
            {
                Debug.LogError("!!! Meeple already added to this region, this should never happen !!!");
            }
            return;
        }

        _Meeples.Add(aMeepleToAddToRegion);
    }

    /// <summary>
    /// The enum value is used directly as the flag bits, so ETileAttribute values must be usable as
    /// MaskFlag flags; an attribute already present is left as is.
    /// </summary>
    public virtual void AddRegionAttribute(ETileAttribute aAttributeToAdd)
    {
        int tImportanceFlag = (int) aAttributeToAdd;

        if(!RegionAttributes.HasFlag(tImportanceFlag))
        {
            RegionAttributes.AddFlag(tImportanceFlag);
        }
    }

    public void AddRegionAttributes(List<ETileAttribute> aAttributesToAdd)
    {
        for (int i = aAttributesToAdd.Count, j = 0; j < i; j++)
        {
            AddRegionAttribute(aAttributesToAdd[j]);
        }
    }

    /// <summary>
    /// Passes a null slot, so duplicates are detected by tile key alone.
    /// </summary>
    public void AddTileListToRegion(List<TileData> aTileListToAddToRegion)
    {
        for (int i = aTileListToAddToRegion.Count, j = 0; j < i; j++)
        {
            AddTileToRegion(aTileListToAddToRegion[j].m_Key, null);
        }
    }

    /// <summary>
    /// Duplicates are checked with GetTileRegionIndex, so with a slot whose section belongs to this
    /// region, any entry with the same key already counts as present.
    /// </summary>
    public virtual void AddTileToRegion(int aTileDataKeyToAddToRegion, MeepleSlot aMeepleSlot)
    {
        if(TileRegionExist(aTileDataKeyToAddToRegion, aMeepleSlot))
        {
            return;
        }

        Add_TileRegionData(new TileRegionData(aTileDataKeyToAddToRegion, aMeepleSlot));

        RaiseOnTileAddedToRegion(this, aTileDataKeyToAddToRegion);
    }

    /// <summary>
    /// On the main thread, a region flagged as closed that no longer reports closed gets its flag
    /// cleared so it can close again. After that it proceeds only when the region reports closed
    /// and is not yet flagged, so the close logic runs once per closing.
    /// </summary>
    public void CheckCloseRegion()
    {
        if(!IsRegionClosed() && mRegionAlreadyClosed && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
        {
            if(ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
            {
                Debug.LogError("DEBUG SAM_CASTLE_BUG Region::CheckCloseRegion REGION SHOULD NOT BE ALREADY CLOSED, this patch avoids problems later in the game" + GUID);
            }
            mRegionAlreadyClosed = false;
        }

        if (!IsRegionClosed() || mRegionAlreadyClosed)
        {
            return;
        }

        Internal_CheckCloseRegion();
    }

    /// <summary>
    /// Subclasses build the bare copy and this method copies the shared state. The copy's
    /// _TileRegionData and _Meeples must already exist, as after ResetRegion. Tiles go through
    /// AddRange_TileRegionData so subclass bookkeeping runs. AttackedRegion and previous scores get
    /// new containers, so changes to them on the copy do not reach the source.
    /// </summary>
    public Region CreateDeepCopy(Board aBoard)
    {
        Region tDeepCopyRegion = CreateRegionCopy(aBoard);
        tDeepCopyRegion.AddRange_TileRegionData(_TileRegionData);
        tDeepCopyRegion._Meeples.AddRange(_Meeples);
        tDeepCopyRegion.GUID = GUID;
        // Written to the field directly, bypassing the Board setter and its null logging.
        tDeepCopyRegion.m_Board = aBoard;
        tDeepCopyRegion.RegionType = RegionType;
        tDeepCopyRegion.PointsHaveBeenDistributed = PointsHaveBeenDistributed;
        tDeepCopyRegion.RegionAttributes.FlagValue = RegionAttributes.FlagValue;
        tDeepCopyRegion.m_ForceToClose = m_ForceToClose;
        tDeepCopyRegion.IsDeepCopy = true;
        tDeepCopyRegion.UpdateRegionAlreadyClosed(mRegionAlreadyClosed);
        tDeepCopyRegion.AttackedRegion = new List<AttackData>(AttackedRegion);
        tDeepCopyRegion.m_PreviousOwnersScore = new Dictionary<CarcPlayer, float>(m_PreviousOwnersScore);
        return tDeepCopyRegion;
    }

    /// <summary>
    /// Only deactivates the meeple GameObjects; the meeples stay in _Meeples. With aOwner null,
    /// every meeple is hidden.
    /// </summary>
    public void DisapearAllMeeples(CarcPlayer aOwner = null)
    {
        for (int i = _Meeples.Count, j = 0; j < i; j++)
        {
            MeepleData meeple = _Meeples[j];
            if (aOwner != null && aOwner != meeple.Owner)
            {
                continue;
            }

            if(meeple.MeepleObject != null)
            {
                meeple.MeepleObject.gameObject.SetActive(false);
            }
        }
    }

    public float PotentielScore
    {
        get { return m_PotentielScore; }
    }

    /// <summary>
    /// Returns 0 for a player who was never an owner when the region was force-closed.
    /// </summary>
    public virtual float GetPreviouslyOwnedRegionScoreOnboard(CarcPlayer player)
    {
        return m_PreviousOwnersScore.ContainsKey(player) ? m_PreviousOwnersScore[player] : 0;
    }

    public float ScoreOnboard
    {
        get { return m_ScoreOnBoard; }
    }

    /// <summary>
    /// Does nothing once the region is already flagged closed. Otherwise it sets m_ForceToClose,
    /// runs the close logic, then adds the current m_ScoreOnBoard to each owner's running total.
    /// Example: an owner with 4 stored and a board score of 6 ends with 10, and a first-time owner
    /// starts at 6.
    /// </summary>
    public virtual void ForceCloseRegion()
    {
        if(mRegionAlreadyClosed)
        {
            return;
        }

        m_ForceToClose = true;
        Internal_CheckCloseRegion();

        List<CarcPlayer> tOwners = GetRegionOwners();

        if(tOwners.Count > 0)
        {
            for (int i = tOwners.Count, j = 0; j < i; j++)
            {
                CarcPlayer tOwner = tOwners[j];
                if(!m_PreviousOwnersScore.ContainsKey(tOwner))
                {
                    m_PreviousOwnersScore.Add(tOwner, m_ScoreOnBoard);
                }
                else
                {
                    m_PreviousOwnersScore[tOwner] += m_ScoreOnBoard;
                }
            }
        }
    }

    /// <summary>
    /// The base type only matches its own GUID; subclasses may override this.
    /// </summary>
    public virtual bool ContainsGUIDS(int guid)
    {
        return GUID == guid;
    }

    /// <summary>
    /// Builds the x/z bounding box of the tile instances, takes its centre, then returns the
    /// position of the tile closest to that centre, so the point always lies on a real tile.
    /// Example: tiles at x 0, 2 and 4 on z 0 give centre (2,0,0) and pick the tile at x 2. Distance
    /// is 3D, so tile height counts. Missing instances are skipped; with none found, the result is
    /// (0,0,0).
    /// </summary>
    public Vector3 GetMiddle()
    {
        Vector2 bMin = Vector2.one * 10000;
        Vector2 bMax = Vector2.one * -10000;

        for (int i = _TileRegionData.Count, j = 0; j < i; j++)
        {
            Tile tile = MonoSingleton<TileManager>.Instance.GetTileInstance(_TileRegionData[j].m_TileDataKey);

            if(tile == null)
            {
                continue;
            }

            if(tile.transform.position.x < bMin.x)
            {
                bMin.x = tile.transform.position.x;
            }

            if(tile.transform.position.z < bMin.y)
            {
                bMin.y = tile.transform.position.z;
            }

            if(tile.transform.position.x > bMax.x)
            {
                bMax.x = tile.transform.position.x;
            }

            if(tile.transform.position.z > bMax.y)
            {
                bMax.y = tile.transform.position.z;
            }
        }

        Vector3 middle = new Vector3((bMin.x + bMax.x) / 2, 0, (bMin.y + bMax.y) / 2);

        float minDistance = 99999; //If nothing found, return middle
        Vector3 bestPick = middle;
        for (int i = _TileRegionData.Count, j = 0; j < i; j++)
        {
            Tile tile = MonoSingleton<TileManager>.Instance.GetTileInstance(_TileRegionData[j].m_TileDataKey);
            if(tile == null)
            {
                continue;
            }

            float currentDistance = Vector3.Distance(middle, tile.transform.position);
            if(currentDistance < minDistance)
            {
                minDistance = currentDistance;
                bestPick = tile.transform.position;
            }
        }

        return bestPick;
    }

    /// <summary>
    /// Matches players by LocalPlayerID rather than by reference; EMeepleType.None counts meeples
    /// of every type.
    /// </summary>
    public int GetNumberMeeplesInRegion(AsmodeePlayer aPlayer, EMeepleType aMeepleType = EMeepleType.None)
    {
        int nbMeepleCount = 0;
        for (int i = _Meeples.Count, j = 0; j < i; j++)
        {
            MeepleData meepleInstance = _Meeples[j];

            if(meepleInstance.Owner != null && meepleInstance.Owner.LocalPlayerID == aPlayer.LocalPlayerID)
            {
                if(aMeepleType == EMeepleType.None || aMeepleType == meepleInstance.MeepleType)
                {
                    ++nbMeepleCount;
                }
            }
        }
        return nbMeepleCount;
    }

    /// <summary>
    /// Centre of the bounding box of the selected meeples' slots, with y forced to 0. With no
    /// matching meeple the ±10000 bounds cancel out and the result is (0,0,0).
    /// </summary>
    public Vector3 GetRegionMiddleMeeple(CarcPlayer aOwner = null)
    {
        Vector2 bMin = Vector2.one * 10000;
        Vector2 bMax = Vector2.one * -10000;

        for (int i = _Meeples.Count, j = 0; j < i; j++)
        {
            MeepleData meepleInstance = _Meeples[j];

            if(aOwner != null && aOwner != meepleInstance.Owner)
            {
                continue;
            }

            if(meepleInstance.MeepleSlot.transform.position.x < bMin.x)
            {
                bMin.x = meepleInstance.MeepleSlot.transform.position.x;
            }

            if(meepleInstance.MeepleSlot.transform.position.z < bMin.y)
            {
                bMin.y = meepleInstance.MeepleSlot.transform.position.z;
            }

            if(meepleInstance.MeepleSlot.transform.position.x > bMax.x)
            {
                bMax.x = meepleInstance.MeepleSlot.transform.position.x;
            }

            if(meepleInstance.MeepleSlot.transform.position.z > bMax.y)
            {
                bMax.y = meepleInstance.MeepleSlot.transform.position.z;
            }
        }

        return new Vector3((bMin.x + bMax.x) / 2, 0, (bMin.y + bMax.y) / 2);
    }

    public bool WasPlayerPreviouslyOwner(CarcPlayer aPlayer)
    {
        return m_PreviousOwnersScore.ContainsKey(aPlayer);
    }

    /// <summary>
    /// Scratch totals indexed by LocalPlayerID, shared by IsPlayerOwnerOfRegion, GetOwnershipPoints
    /// and GetRegionOwners; every LocalPlayerID must be 0 to 6 or the indexing throws.
    /// </summary>
    private float[] m_RegionOwnersCache = new float[7];
    /// <summary>
    /// Weights Follower and Abbot as 1, BigFollower as 2 and other types as 0, then checks whether
    /// aPlayer's total equals the highest total. Ties make every tied player an owner. Example: A
    /// with a follower and a big follower (3) against B with two followers (2) gives true only for
    /// A; at 2 to 2, both get true.
    /// </summary>
    public bool IsPlayerOwnerOfRegion(CarcPlayer aPlayer)
    {
        var tMeepleCount = _Meeples.Count;
        if (tMeepleCount == 0)
        {
            return false;
        }

        // Reset array
        var tOwnersCacheLength = m_RegionOwnersCache.Length;
        for (int j = 0; j < tOwnersCacheLength; j++)
        {
            m_RegionOwnersCache[j] = 0;
        }

        bool tFound = false;
        float tMaxLocalCount = 0;
        MeepleData tMeepleInstance = null;
        float tPointOfCurrentMeeple = 0;

        for (int i = 0; i < tMeepleCount; i++)
        {
            tPointOfCurrentMeeple = 0;
            tMeepleInstance = _Meeples[i];
            switch (tMeepleInstance.MeepleType)
            {
                case EMeepleType.Follower:
                case EMeepleType.Abbot:
                    ++tPointOfCurrentMeeple;
                    break;

                case EMeepleType.BigFollower:
                    tPointOfCurrentMeeple += 2;
                    break;

                default:
                    break;
            }

            // Zero-weight meeples are skipped, so a player with only such meeples is never found
            // and gets false.
            if (tPointOfCurrentMeeple > 0)
            {
                m_RegionOwnersCache[tMeepleInstance.Owner.LocalPlayerID] += tPointOfCurrentMeeple;
                if (tMeepleInstance.Owner == aPlayer)
                {
                    tMaxLocalCount += tPointOfCurrentMeeple;
                    tFound = true;
                }
            }
        }

        if (!tFound)
        {
            return false;
        }

        // Find highest meeple count
        float tMaxCount = 0;
        for (int i = 0; i < tOwnersCacheLength; i++)
        {
            var cTotalPointByPlayer = m_RegionOwnersCache[i];
            if (cTotalPointByPlayer > tMaxCount)
            {
                tMaxCount = cTotalPointByPlayer;
            }
        }

        // The check for more than 0 keeps a player with no weighted meeples from counting as
        // owner.
        return tMaxLocalCount == tMaxCount && tMaxLocalCount > 0;
    }

    /// <summary>
    /// Returns the highest weighted total of any single player, using the same weights as
    /// IsPlayerOwnerOfRegion. Ownerless meeples are skipped, so when every meeple is ownerless the
    /// -1 start value is returned; with no meeples it returns 0. It also empties the shared owner
    /// list that GetRegionOwners returns.
    /// </summary>
    public virtual float GetOwnershipPoints()
    {
        m_RegionOwners.Clear();

        var tMeepleCount = _Meeples.Count;
        if (tMeepleCount == 0)
        {
            return 0;
        }

        // Reset array
        for (int j = 0; j < m_RegionOwnersCache.Length; j++)
        {
            m_RegionOwnersCache[j] = 0;
        }

        float tPointOfCurrentMeeple = 0;
        float tMaxCount = -1;

        for (int i = 0; i < tMeepleCount; i++)
        {
            MeepleData tMeepleInstance = _Meeples[i];
            if (tMeepleInstance.Owner == null)
            {
                continue;
            }

            switch (tMeepleInstance.MeepleType)
            {
                case EMeepleType.Follower:
                case EMeepleType.Abbot:
                    ++tPointOfCurrentMeeple;
                    break;
                case EMeepleType.BigFollower:
                    tPointOfCurrentMeeple += 2;
                    break;
                default:
                    break;
            }
            m_RegionOwnersCache[tMeepleInstance.Owner.LocalPlayerID] += tPointOfCurrentMeeple;
            // Reset after each meeple so one meeple's weight is not carried into the next.
            tPointOfCurrentMeeple = 0;

            // The maximum is updated as totals grow, so after the last meeple it holds the largest
            // final total.
            if (m_RegionOwnersCache[tMeepleInstance.Owner.LocalPlayerID] > tMaxCount)
            {
                tMaxCount = m_RegionOwnersCache[tMeepleInstance.Owner.LocalPlayerID];
            }
        }

        return tMaxCount;
    }

    /// <summary>
    /// Returns a new map from LocalPlayerID to weighted meeple total; players whose meeples weigh 0
    /// still get an entry with 0. Every meeple needs an owner here, unlike
    /// GetMeeplesPointByCarcPlayer, which skips ownerless ones.
    /// </summary>
    public Dictionary<int, float> GetMeeplesPoint()
    {
        Dictionary<int, float> tMeeplePointByPlayer = new Dictionary<int, float>();

        var tMeepleCount = _Meeples.Count;
        float tPointOfCurrentMeeple = 0;

        for (int i = 0; i < tMeepleCount; i++)
        {
            MeepleData tMeepleInstance = _Meeples[i];

            tPointOfCurrentMeeple = 0;
            switch (tMeepleInstance.MeepleType)
            {
                case EMeepleType.Follower:
                case EMeepleType.Abbot:
                    ++tPointOfCurrentMeeple;
                    break;

                case EMeepleType.BigFollower:
                    tPointOfCurrentMeeple += 2;
                    break;

                default:
                    break;
            }

            if (tMeeplePointByPlayer.ContainsKey(tMeepleInstance.Owner.LocalPlayerID))
            {
                tMeeplePointByPlayer[tMeepleInstance.Owner.LocalPlayerID] += tPointOfCurrentMeeple;
            }
            else
            {
                tMeeplePointByPlayer.Add(tMeepleInstance.Owner.LocalPlayerID, tPointOfCurrentMeeple);
            }
            tPointOfCurrentMeeple = 0;
        }

        return tMeeplePointByPlayer;
    }

    /// <summary>
    /// Zeroes and fills the caller's array in place and returns that same array; it must be longer
    /// than every LocalPlayerID in the region.
    /// </summary>
    public int[] GetMeeplesPointByCarcPlayer(int[] meeplePointByPlayer)
    {

        var tMeepleCount = _Meeples.Count;
        // Reset array
        for (int i = 0; i < meeplePointByPlayer.Length; i++)
        {
            meeplePointByPlayer[i] = 0;
        }

        int tPointOfCurrentMeeple = 0;
        for (int i = 0; i < tMeepleCount; i++)
        {
            MeepleData tMeepleInstance = _Meeples[i];
            if (tMeepleInstance.Owner == null)
            {
                continue;
            }

            tPointOfCurrentMeeple = 0;
            switch (tMeepleInstance.MeepleType)
            {
                case EMeepleType.Follower:
                case EMeepleType.Abbot:
                    tPointOfCurrentMeeple += 1;
                    break;
                case EMeepleType.BigFollower:
                    tPointOfCurrentMeeple += 2;
                    break;
                default:
                    break;
            }

            meeplePointByPlayer[tMeepleInstance.Owner.LocalPlayerID] += tPointOfCurrentMeeple;
        }

        return meeplePointByPlayer;
    }

    /// <summary>
    /// Reused by every GetRegionOwners call, so a list returned earlier is cleared and refilled by
    /// the next call.
    /// </summary>
    private List<CarcPlayer> m_RegionOwners = new List<CarcPlayer>();
    /// <summary>
    /// Picks every player whose weighted total equals the highest one, in ascending LocalPlayerID
    /// order, looked up through GameInfo. Example: totals 2, 3, 3 give the players with IDs 1 and
    /// 2. Returns an empty list when there are no meeples or every meeple weighs 0.
    /// </summary>
    public List<CarcPlayer> GetRegionOwners()
    {
        m_RegionOwners.Clear();

        var tMeepleCount = _Meeples.Count;
        if (tMeepleCount == 0)
        {
            return m_RegionOwners;
        }

        // Reset array
        for (int j = 0; j < m_RegionOwnersCache.Length; j++)
        {
            m_RegionOwnersCache[j] = 0;
        }

        float tPointOfCurrentMeeple = 0;
        for (int i = 0; i < tMeepleCount; i++)
        {
            MeepleData tMeepleInstance = _Meeples[i];
            tPointOfCurrentMeeple = 0;
            switch (tMeepleInstance.MeepleType)
            {
                case EMeepleType.Follower:
                case EMeepleType.Abbot:
                    ++tPointOfCurrentMeeple;
                    break;
                case EMeepleType.BigFollower:
                    tPointOfCurrentMeeple += 2;
                    break;
                default:
                    break;
            }

            if (tPointOfCurrentMeeple > 0)
            {
                m_RegionOwnersCache[tMeepleInstance.Owner.LocalPlayerID] += tPointOfCurrentMeeple;
            }
        }

        float tMaxCount = 0;
        for (int i = 0; i < m_RegionOwnersCache.Length; i++)
        {
            if (m_RegionOwnersCache[i] > tMaxCount)
            {
                tMaxCount = m_RegionOwnersCache[i];
            }
        }
        if (tMaxCount > 0)
        {
            var tGameInfo = MonoSingleton<GameManager>.Instance.GameInfo;
            for (int i = 0; i < m_RegionOwnersCache.Length; i++)
            {
                if (m_RegionOwnersCache[i] == tMaxCount)
                {
                    m_RegionOwners.Add(tGameInfo.GetCarcPlayer(i));
                }
            }
        }

        return m_RegionOwners;
    }

    /// <summary>
    /// Compares by LocalPlayerID; a null player is never an owner.
    /// </summary>
    public bool IsOwner(CarcPlayer aPlayer)
    {
        if (aPlayer == null)
        {
            return false;
        }

        var owners = GetRegionOwners();
        if (owners != null && owners.Count > 0)
        {
            for (int i = owners.Count, j = 0; j < i; j++)
            {
                if (owners[j].LocalPlayerID == aPlayer.LocalPlayerID)
                    return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Appends each distinct non-null meeple owner without clearing result, so callers pass an
    /// empty list. Owners of any meeple type count, not only weighted ones.
    /// </summary>
    public virtual void GetRegionPlayers(List<CarcPlayer> result)
    {
        var tMeepleCount = _Meeples.Count;
        if (tMeepleCount == 0)
        {
            return;
        }

        for (int i = 0; i < tMeepleCount; i++)
        {
            MeepleData tMeepleInstance = _Meeples[i];

            if (tMeepleInstance.Owner != null && !result.Contains(tMeepleInstance.Owner))
            {
                result.Add(tMeepleInstance.Owner);
            }
        }
    }

    public int GetRegionPlayersCount()
    {
        List<CarcPlayer> result = FastPoolUtil.GetListPlayer();
        GetRegionPlayers(result);
        int count = result.Count;
        FastPoolUtil.Put(result);
        return count;
    }

    /// <summary>
    /// Only makes sure m_HighestRewards exists and recomputes the reward list; the returned list is
    /// dropped.
    /// </summary>
    protected virtual void UpdateRewards()
    {
        if (m_HighestRewards == null)
        {
            m_HighestRewards = new RegionReward();
        }

        GetRewardsPerRegionOwners(false);
    }

    /// <summary>
    /// Builds one entry per reward: each owner gets the same regionRewards object, the fairy owner
    /// gets a bonus when the region pays points, and during play every player present gets a Ginger
    /// reward. With no players on a closed region that holds a Ginger, during play, a single
    /// zero-point Ginger entry with a null player is returned.
    /// </summary>
    public virtual List<Eppy.Tuple<CarcPlayer, RegionReward>> GetRewardsPerRegionOwners(bool aEndOfGame = false)
    {
        if(ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
        {
            Debug.Log("Region::GetRewardsPerRegionOwners " + aEndOfGame);
        }

        List<Eppy.Tuple<CarcPlayer, RegionReward>> players = new List<Eppy.Tuple<CarcPlayer, RegionReward>>();

        //Getting all players that are or were in region
        List<CarcPlayer> tPlayerList = FastPoolUtil.GetListPlayer();
        // Takes a pooled list that is returned only at the end, after the loop has finished
        // reading it.
        GetRegionPlayers(tPlayerList);

        //Getting owners
        List<CarcPlayer> tOwnerList = GetRegionOwners();

        MeepleData Fairy = this.Board.m_Fairy;
        // The fairy counts as in this region when any meeple here shares its slot.
        bool tFairyIsInRegion = Fairy != null && _Meeples.Where(x => x.MeepleSlot == Fairy.MeepleSlot).Count() > 0;

        if (tPlayerList.Count > 0)
        {
            //Evaluate rewards so that everyone gets the points
            var regionRewards = EvaluateRegionRewards(aEndOfGame);

            //Get the fairy points
            RegionReward fairyPointRegionReward = new RegionReward() { PointsWon  = POINTS_GAINED_FAIRY_CLOSE_FEATURE, m_ScoreType = EScoreType.Fairy};

            //Check each person that was at one time or another on the region
            for (int i = tPlayerList.Count, j = 0; j < i; j++)
            {
                // Each player may receive several tuples, one for each reward kind that applies.
                CarcPlayer tPlayer = tPlayerList[j];

                bool tPlayerIsOwner = tOwnerList.Contains(tPlayer);
                bool tPlayerHasFairy = tFairyIsInRegion && Fairy.Owner != null && Fairy.Owner.LocalPlayerID == tPlayer.LocalPlayerID;
                
                if(tPlayerIsOwner)
                {
                    players.Add(new Eppy.Tuple<CarcPlayer, RegionReward>(tPlayer, regionRewards));
                }
                // The fairy bonus is only paid when the region's own reward pays something, and it
                // does not require the fairy owner to be an owner.
                if(tPlayerHasFairy && regionRewards.PointsWon > 0)
                {
                    players.Add(new Eppy.Tuple<CarcPlayer, RegionReward>(tPlayer, fairyPointRegionReward));
                }

                //FEATURE GINGERS (If game ongoing)
                if(!aEndOfGame)
                {
                    // Ginger reward per player is the number of distinct tiles times that player's
                    // Follower and BigFollower count, where a big follower counts once. Example: 5
                    // tiles with one follower and one big follower gives 10. Players with no such
                    // meeples still get a zero-point entry.
                    if (_Meeples.Where(x => x.MeepleType == EMeepleType.Ginger).Count() > 0)
                    {
                        var meepleOfPlayerCount = _Meeples.Where(x => x.Owner == tPlayer && (x.MeepleType == EMeepleType.Follower || x.MeepleType == EMeepleType.BigFollower)).Count();
                        RegionReward gingerPointRegionReward = new RegionReward() { PointsWon = GetNbTiles() * meepleOfPlayerCount, m_ScoreType = EScoreType.Ginger };
                        players.Add(new Eppy.Tuple<CarcPlayer, RegionReward>(tPlayer, gingerPointRegionReward));
                    }
                }
            }
        }
        else if(!aEndOfGame && IsRegionClosed())
        {
            if(_Meeples.Where(x => x.MeepleType == EMeepleType.Ginger).Count() > 0)
            {
                RegionReward gingerPointRegionReward = new RegionReward() { PointsWon = 0, m_ScoreType = EScoreType.Ginger };
                players.Add(new Eppy.Tuple<CarcPlayer, RegionReward>(null, gingerPointRegionReward));
            }
        }

        FastPoolUtil.Put(tPlayerList);

        return players;
    }

    /// <summary>
    /// True as soon as any region tile lies within distance of aTile by TileData.Distance; it looks
    /// tiles up on m_Board.
    /// </summary>
    public bool IsTileInRegionAtDistanceOfRegion(TileData aTile, int distance)
    {
        TileData tileDataInRegion = null;

        for (int i = _TileRegionData.Count, j = 0; j < i; j++)
        {
            TileRegionData tileKeyRegion = _TileRegionData[j];
            tileDataInRegion = m_Board.GetTileDataByID(tileKeyRegion.m_TileDataKey);

            if(TileData.Distance(tileDataInRegion.Position, aTile.Position) <= distance)
            {
                return true;
            }
        }

        return false;
    }

    public void RaiseOnRegionClosed()
    {
        if(OnRegionClosed != null)
        {
            OnRegionClosed(this);
        }
    }

    public virtual void RemoveMeepleFromRegion(MeepleData aMeepleToRemoveFromRegion)
    {
        if(!_Meeples.Contains(aMeepleToRemoveFromRegion))
        {
            if(ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogRegion)
            {
                Debug.LogError("!!! Meeple is not in this region, call to this function should never happen !!!");
            }
            return;
        }

        // The fairy sits on a meeple's slot, so removing that meeple leaves the fairy without an
        // owner.
        if(Board.m_Fairy != null && Board.m_Fairy.MeepleSlot == aMeepleToRemoveFromRegion.MeepleSlot)
        {
            Board.m_Fairy.Owner = null;
        }

        _Meeples.Remove(aMeepleToRemoveFromRegion);
    }

    /// <summary>
    /// Removes only the first entry GetTileRegionIndex matches; an unknown key or slot leaves the
    /// list unchanged.
    /// </summary>
    public virtual void RemoveTileFromRegion(int aTileDataKeyToAddToRegion, MeepleSlot aMeepleSlot)
    {
        int tRegionTileIndex = GetTileRegionIndex(aTileDataKeyToAddToRegion, aMeepleSlot);

        if(tRegionTileIndex == -1)
        {
            return;
        }

        RemoveAt_TileRegionData(tRegionTileIndex);
    }

    /// <summary>
    /// Puts both scores back to -1, their initial value, and forgets the attack estimates.
    /// </summary>
    public virtual void ResetScores()
    {
        m_ScoreOnBoard = -1;
        m_PotentielScore = -1;

        m_AttackPotentielScore.Clear();
    }

    /// <summary>
    /// Gives the region a fresh GUID and creates the tile and meeple lists on first use, clearing
    /// them afterwards. This must run before tiles or meeples are added.
    /// </summary>
    public virtual void ResetRegion()
    {
        GUID = IntGuid.GetNew();

        RegionAttributes.ClearAllFlags();

        if(_TileRegionData == null)
        {
            _TileRegionData = new List<TileRegionData>();
        }
        else
        {
            _TileRegionData.Clear();
        }

        if(_Meeples == null)
        {
            _Meeples = new List<MeepleData>();
        }
        else
        {
            _Meeples.Clear();
        }

        m_RegionOwners.Clear();

        m_PreviousOwnersScore.Clear();

        RegionAttributes.ClearAllFlags();

        m_ForceToClose = false;

        m_RegionMeepleSlotType = EMeepleSlotType.None;

        mRegionAlreadyClosed = false;

        IsDeepCopy = false;

        PointsHaveBeenDistributed = false;
    }

    public virtual void SetMiddleTile(TileData aMiddleTile)
    {

    }

    /// <summary>
    /// Takes a pooled score label, writes aScore or, when aScore is -1, the current region score
    /// for the game-over state, and places it 0.3 above aPosition at 1% scale. The label goes back
    /// to the pool after one second. The sound is skipped while a game is loading.
    /// </summary>
    public void SpawnFX(Vector3 aPosition, Color aColor, int aScore = -1, ETradersResources resourceType = ETradersResources.None)
    {
        RegionScore regScore = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.ERegionScore).GetComponent<RegionScore>();
        if (aScore != -1)
        {
            regScore.SetTextAmount(aScore.ToString());
        }
        else
        {
            regScore.SetTextAmount(GetRegionScore(MonoSingleton<GameManager>.Instance.Game.GameFlow.IsGameOver()).ToString());
        }

        regScore.SetResourcesType(resourceType);

         regScore.transform.position = aPosition;
        regScore.transform.position += new Vector3(0, 0.3f, 0);
        regScore.transform.localScale = Vector3.one * 0.01f;
        regScore.SetTextColor(aColor);

        if (MonoSingleton<SoundManager>.IsInstantiated && !MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading)
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.PointsScored, null);

        LeanTween.delayedCall(1f, () => {
            MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(regScore.gameObject);
        });
    }

    public void SpawnResourceFX(Vector3 aPosition, CarcPlayer aPlayer, ETradersResources aResourceType, int aScore)
    {
        SpawnFX(aPosition, aPlayer.PlayerColor, aScore, aResourceType);
    }

    /// <summary>
    /// Uses the colour of the meeple object's owner, so the meeple must have a spawned object.
    /// </summary>
    public void SpawnPointFX(MeepleData aMeepleData, int aScore = -1)
    {
        SpawnFX(aMeepleData.MeepleSlot.gameObject.transform.position, aMeepleData.MeepleObject.Owner.PlayerColor, aScore);
    }

    public void SpawnPointFXByOwner(MeepleData aMeepleData, CarcPlayer player, int aScore = -1)
    {
        SpawnFX(aMeepleData.MeepleSlot.gameObject.transform.position, player.PlayerColor, aScore);
    }

    /// <summary>
    /// Every tile of the region gets the current owners for its score feedback. Then only the first
    /// meeple belonging to aOwner gets a point label; with aOwner null, no label is spawned.
    /// </summary>
    public void SpawnPointFXForAllMeeples(CarcPlayer aOwner = null, int aScore = -1)
    {
        //HIDE ALL SKULLS, OWNER SKULL WILL RESPAWN LATER
        for (int i = _TileRegionData.Count, j = 0; j < i; j++)
        {
            TileRegionData tileRegData = _TileRegionData[j];

            Tile tileOnboard = MonoSingleton<TileManager>.Instance.GetTileInstance(tileRegData.m_TileDataKey);

            tileOnboard.ShowScoreFeedback(GetRegionOwners());
        }

        for (int i = _Meeples.Count, j = 0; j < i; j++)
        {
            MeepleData tMeepleData = _Meeples[j];

            if(aOwner != null && aOwner == tMeepleData.Owner)
            {
                SpawnPointFX(tMeepleData, aScore);
                break;
            }
        }
    }

    public bool TileRegionExist(int aTileDataKeyToAddToRegion, MeepleSlot aMeepleSlot)
    {
        return GetTileRegionIndex(aTileDataKeyToAddToRegion, aMeepleSlot) != -1;
    }

    #region Protected Functions

    /// <summary>
    /// Hook run by Internal_CheckCloseRegion after the closed flag is set; the base does nothing.
    /// </summary>
    protected virtual void CloseRegion()
    {

    }

    /// <summary>
    /// When the slot's section belongs to this region (its RegionId equals GUID) or no slot is
    /// given, any entry with the tile key matches. Only for a slot from another region must the
    /// entry's slot be that same slot. Example: key 7 with a slot of a merged-away region matches
    /// only the entry holding that slot. Returns -1 when nothing matches.
    /// </summary>
    protected int GetTileRegionIndex(int aTileDataKeyToAddToRegion, MeepleSlot aMeepleSlot = null)
    {
        bool tIsMeepleInSlotRegion = true;
        if(aMeepleSlot != null)
        {
            TileSection tTileSection = Tile.GetSection(aMeepleSlot.TileDataRef, aMeepleSlot.m_AssociatedRegion);
            if(tTileSection.RegionId != GUID)
            {
                tIsMeepleInSlotRegion = false;
            }
        }

        int tIndex = 0;
        foreach (TileRegionData tileRegionData in _TileRegionData)
        {
            if (tileRegionData.m_TileDataKey == aTileDataKeyToAddToRegion)
            {
                if(aMeepleSlot == null || tIsMeepleInSlotRegion || tileRegionData.m_MeepleSlot == aMeepleSlot)
                {
                    return tIndex;
                }
            }
            ++tIndex;
        }

        return -1;
    }

    protected void Internal_CheckCloseRegion()
    {
        UpdateRegionAlreadyClosed(true);
        // Setting the flag before CloseRegion and the parent check makes a repeated
        // CheckCloseRegion on this region return early while it still reports closed.
        CloseRegion();

        //Raise "On Closed" event
        if(this is MergeableRegion && (this as MergeableRegion).ParentRegion != null)
        {
            (this as MergeableRegion).ParentRegion.CheckCloseRegion();
            // A child of a merged region hands closing to its parent, drops its own close
            // subscribers and does not raise its own event, so only the parent's event fires.
            OnRegionClosed = null;
            return;
        }

        RaiseOnRegionClosed();
    }

    #endregion

    #region Private Functions

    private void UpdateRegionAlreadyClosed(bool aIsRegionClosed)
    {
        mRegionAlreadyClosed = aIsRegionClosed;
    }

    #endregion

    #region MonoBehaviour Callback

    #endregion

    #region AI functions

    /// <summary>
    /// Returns true if the current region cannot be closed by tile position given by the board
    /// </summary>
    /// <param name="board"></param>
    /// <param name="boardPosition"></param>
    /// <returns></returns>
    public virtual bool IsBlockedBy(Board aBoard, BoardPosition aBoardPosition)
    {
        return false;
    }

    /// <summary>
    /// Return how many points the player would win at the end of the game, for placing meeple in this region
    /// </summary>
    /// <returns></returns>
    public virtual float ScoreOnBoardBonus(CarcPlayer player)
    {
        float bonus = 0;

        return bonus;
    }

    /// <summary>
    /// Builder counts 3, BigFollower 2 and Follower 1 for the given player; Abbots and other types
    /// add nothing here, unlike the ownership weights.
    /// </summary>
    public virtual float GetMeeplesValue(CarcPlayer player)
    {
        float value = 0;

        for (int i = _Meeples.Count, j = 0; j < i; j++)
        {
            MeepleData item = _Meeples[j];
            if (item.Owner != player)
                continue;
            switch (item.MeepleType)
            {
                case EMeepleType.BigFollower:
                    value += 2;
                    break;
                case EMeepleType.Builder:
                    value += 3;
                    break;
                case EMeepleType.Follower:
                    value += 1;
                    break;
            }
        }

        return value;
    }

    /// <summary>
    /// Closing chance is 1 minus the highest blocking chance among the free positions, floored at
    /// 0. Example: blocking chances 0.2 and 0.5 give 0.5. Positions missing from m_ChanceToBlockPos
    /// count as 0, so with no free positions the result is 1.
    /// </summary>
    public virtual float ChanceToClose()
    {
        if (IsRegionClosed())
            return 1;

        float greatestTileChanceToBlock = 0;
        float tileChanceToClose = 0;

        List<BoardPosition> positions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(positions);
        for (int i = 0, imax = positions.Count; i < imax; i++)
        {
            BoardPosition pos = positions[i];
            if (Board.m_ChanceToBlockPos.ContainsKey(pos))
            {
                greatestTileChanceToBlock = System.Math.Max(greatestTileChanceToBlock, Board.m_ChanceToBlockPos[pos]);
            }
        }

        tileChanceToClose = System.Math.Max(0, 1 - greatestTileChanceToBlock);

        FastPoolUtil.Put(positions);

        return tileChanceToClose;
    }

    protected void GetMinNbrConnectableTiletoClose()
    {
    
    }

    /// <summary>
    /// Returns, per free position in GetFreePositions order, how many remaining tiles could connect
    /// there. Returns null as soon as one free position has no candidate, and an empty list when
    /// there are no free positions.
    /// </summary>
    protected List<int> GetNbrConnectableTilesByEdge(Board aBoard)
    {
        List<int> result = new List<int>();
        List<BoardPosition> tPositions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(tPositions);
		List<BoardPosition> tFindingList = FastPoolUtil.GetListBoardPositions();
		bool tFounded = false;
        int nbr = 0;
        for (int i = 0, imax = tPositions.Count; i < imax; i++)
		{
            nbr = 0;
            tFindingList.Clear();
            tFindingList.Add(tPositions[i]);
			for (int jmax = aBoard.RemainingTiles.Count, j = 0; j < jmax; j++)
			{
				if (aBoard.HasPossibleConnection(aBoard.RemainingTiles[j], tFindingList))
				{
					tFounded = true;
                    nbr++;
				}
			}
			result.Add(nbr);
            // tFounded is reset at the end of each pass, so this checks the current free position
            // only.
            if (!tFounded)
            {
                FastPoolUtil.Put(tFindingList);
                FastPoolUtil.Put(tPositions);
                return null;
            }
			tFounded = false;
		}
        FastPoolUtil.Put(tFindingList);
        FastPoolUtil.Put(tPositions);
        return result;
    }

    /// <summary>
    /// Counts distinct remaining tiles that can connect to at least one free position; returns 0 as
    /// soon as any free position has no candidate at all.
    /// </summary>
    protected int GetNumberConnectableTileToRegion(Board aBoard)
    {
        List<BoardPosition> tPositions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(tPositions);
		List<BoardPosition> tFindingList = FastPoolUtil.GetListBoardPositions();
        List<TileData> tConnectedTiles = FastPoolUtil.GetListTileData();
		bool tFounded = false;
		for (int i = 0, imax = tPositions.Count; i < imax; i++)
		{
			tFindingList.Clear();
            tFindingList.Add(tPositions[i]);
			for (int jmax = aBoard.RemainingTiles.Count, j = 0; j < jmax; j++)
			{
                TileData remainingTile = aBoard.RemainingTiles[j];
				if (aBoard.HasPossibleConnection(remainingTile, tFindingList))
				{
					tFounded = true;
                    if (!tConnectedTiles.Contains(remainingTile))
                    {
                        tConnectedTiles.Add(remainingTile);
                    }
				}
			}

			if (!tFounded)
			{
                FastPoolUtil.Put(tFindingList);
                FastPoolUtil.Put(tPositions);
                FastPoolUtil.Put(tConnectedTiles);
                return 0;
			}

			tFounded = false;
		}

        int connectedTilesCount = tConnectedTiles.Count;
        FastPoolUtil.Put(tFindingList);
        FastPoolUtil.Put(tPositions);
        FastPoolUtil.Put(tConnectedTiles);
        return connectedTilesCount;
    }

    /// <summary>
    /// Counts distinct tile keys, since one tile can appear in several entries with different
    /// slots.
    /// </summary>
    public int GetNbTiles()
    {
        List<int> result = new List<int>();
        for (int i = _TileRegionData.Count, j = 0; j < i; j++)
        {
            TileRegionData tile = _TileRegionData[j];
            if (!result.Contains(tile.m_TileDataKey))
            {
                result.Add(tile.m_TileDataKey);
            }
        }
        return result.Count;
    }

    /// <summary>
    /// For each free position, appends the first region tile position adjacent to it; result is not
    /// cleared and can repeat a tile shared by several free positions. A null board falls back to
    /// the current game board.
    /// </summary>
    public virtual void GetOpenEdgePosition(List<BoardPosition> result, Board board = null)
    {
        if(board == null)
        {
            board = MonoSingleton<GameManager>.Instance.Game.Board;
        }
        //array of all free position
        List<BoardPosition> tFreePositions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(tFreePositions);
        //array of all tile position
        List<BoardPosition> tTilePositions = FastPoolUtil.GetListBoardPositions();
        GetAllTilePosition(board, tTilePositions);
        //find all tile adjacent to free position
        for (int i = tFreePositions.Count, j = 0; j < i; j++)
        {
            BoardPosition tFreePosition = tFreePositions[j];
            for (int x = tTilePositions.Count, y = 0; y < x; y++)
            {
                BoardPosition tTilePosition = tTilePositions[y];
                if (tFreePosition.IsAdjacentTo(tTilePosition))
                {
                    result.Add(tTilePosition);
                    break;
                }
            }
        }
        FastPoolUtil.Put(tFreePositions);
        FastPoolUtil.Put(tTilePositions);
    }

    public int GetFreePositionsCount()
    {
        List<BoardPosition> tFreePositions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(tFreePositions);
        int count = tFreePositions.Count;
        FastPoolUtil.Put(tFreePositions);
        return count;
    }

    /// <summary>
    /// Tiles the board does not know are skipped; result is appended to, not cleared.
    /// </summary>
    public void GetAllTilePosition(Board board, List<BoardPosition> result)
    {
        if(board == null)
        {
            board = MonoSingleton<GameManager>.Instance.Game.Board;
        }
        for (int i = _TileRegionData.Count, j = 0; j < i; j++)
        {
            TileRegionData tTile = _TileRegionData[j];
            TileData tileData = board.GetTileDataByID(tTile.m_TileDataKey);
            if (tileData != null)
            {
                result.Add(tileData.Position);
            }
        }
    }

    public virtual void LogRegionsStats()
    {
        Debug.Log("Region::LogRegionsStats ---------------------------------------------------------------------------");
    }

    public bool HasMeepleType(EMeepleType aMeepleType)
    {
        for (int i = _Meeples.Count, j = 0; j < i; j++)
        {
            if (_Meeples[j].MeepleType == aMeepleType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs the two Field-only attack updates, anchors first, then attack data.
    /// </summary>
    public virtual void UpdateRegionData()
    {
        UpdateAllAttackAnchor();
        UpdateAllAttackData();
    }

    /// <summary>
    /// Rebuilds AllFreePosByOpenPos from scratch. A tile position seen twice, for a tile with
    /// several entries, has its neighbours appended again.
    /// </summary>
    public virtual void UpdateOpenEdgePos()
    {
        AllFreePosByOpenPos.Clear();
        //array of all free position
        List<BoardPosition> tFreePositions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(tFreePositions);
        //array of all tile position
        List<BoardPosition> tTilePositions = FastPoolUtil.GetListBoardPositions();
        GetAllTilePosition(Board, tTilePositions);
        List<BoardPosition> tFoundFreePositions = FastPoolUtil.GetListBoardPositions();
        //find all tile adjacent to free position
        for (int i = tTilePositions.Count, j = 0; j < i; j++)
        {
            // The found list is a pooled buffer reused for every tile, so it is cleared here.
            tFoundFreePositions.Clear();
            BoardPosition tTilePosition = tTilePositions[j];
            for (int x = tFreePositions.Count, y = 0; y < x; y++)
            {
                if (tFreePositions[y].IsAdjacentTo(tTilePosition))
                {
                    tFoundFreePositions.Add(tFreePositions[y]);
                }
            }
            if (tFoundFreePositions.Count > 0)
            {
                if(AllFreePosByOpenPos.ContainsKey(tTilePosition))
                {
                    AllFreePosByOpenPos[tTilePosition].AddRange(tFoundFreePositions);
                }
                else
                {
                    // Stored as a new list because the pooled buffer is cleared and reused on the
                    // next pass.
                    AllFreePosByOpenPos.Add(tTilePosition, new List<BoardPosition>(tFoundFreePositions));
                }

            }
        }
        FastPoolUtil.Put(tFoundFreePositions);
        FastPoolUtil.Put(tFreePositions);
        FastPoolUtil.Put(tTilePositions);
    }

    /// <summary>
    /// For each free position of a Field, looks at neighbouring free positions outside the region's
    /// own free set. Each occupied square next to one of them becomes an anchor carrying the number
    /// of tiles that fit that neighbour. The same anchor can be added several times from different
    /// neighbours.
    /// </summary>
    public virtual void UpdateAllAttackAnchor()
    {
        //ONLY FIELDS
        if (RegionType != ERegion.Field)
        {
            return;
        }

        //clear all known anchor
        AllCurrentAttackAnchor.Clear();

        //array of all free position
        List<BoardPosition> tFreePositions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(tFreePositions);
        //array of all ennemy tile positions that are attack anchor
        List<BoardPosition> tAnchorPositions = FastPoolUtil.GetListBoardPositions();
        //try to find all possible free position next to anchor position
        Board aBoard = Board;

        // A pooled neighbour list is taken and returned on each outer pass.
        for (int i = tFreePositions.Count, j = 0; j < i; j++)
        {
            List<BoardPosition> tFittingFreePos = FastPoolUtil.GetListBoardPositions();
            Board.GetAllAdjacentFreePositions(aBoard, tFreePositions[j], tFittingFreePos);
            for (int x = tFittingFreePos.Count, y = 0; y < x; y++)
            {
                BoardPosition tPosition = tFittingFreePos[y];

                if (tFreePositions.Contains(tPosition))
                {
                    //Free position adjacent is already owned by the (closed check then)
                    continue;
                }

                int tPossibleTilesCount = aBoard.GetPossibleTilesCount(tPosition);

                tAnchorPositions.Clear();
                Board.GetAllAdjacentBusyPositions(aBoard, tPosition, tAnchorPositions);

                for (int z = tAnchorPositions.Count, k = 0; k < z; k++)
                {
                    AttackAnchor tAttackAnchorPos = new AttackAnchor();
                    tAttackAnchorPos.position = tAnchorPositions[k];
                    tAttackAnchorPos.fittingTileToAttackCount = tPossibleTilesCount;
                    AllCurrentAttackAnchor.Add(tAttackAnchorPos);
                }
            }
            FastPoolUtil.Put(tFittingFreePos);
        }
        FastPoolUtil.Put(tAnchorPositions);
        FastPoolUtil.Put(tFreePositions);
    }

    /// <summary>
    /// For a Field, records every occupied square next to one of its free positions that does not
    /// hold one of the region's own tiles. A foreign tile next to several free positions is
    /// recorded once per position.
    /// </summary>
    public virtual void UpdateAllAttackData()
    {
        //ONLY FIELDS
        if (RegionType != ERegion.Field)
        {
            return;
        }

        //clear
        PossibleAttackData.Clear();

        //array of all free position
        List<BoardPosition> tFreePositions = FastPoolUtil.GetListBoardPositions();
        GetFreePositions(tFreePositions);
        //array of all tile position
        Board aBoard = Board;
        List<BoardPosition> tTileBoardPositionList = FastPoolUtil.GetListBoardPositions();
        GetAllTilePosition(aBoard, tTileBoardPositionList);
        //array of all ennemy tile map data
        for (int i = tFreePositions.Count, j = 0; j < i; j++)
        {
            List<BoardPosition> tEnnemyTilePositionList = FastPoolUtil.GetListBoardPositions();
            Board.GetAllAdjacentBusyPositions(Board, tFreePositions[j], tEnnemyTilePositionList);
            // After this, only squares holding tiles outside the region remain in the list.
            tEnnemyTilePositionList.RemoveRange(tTileBoardPositionList);

            for (int x = tEnnemyTilePositionList.Count, y = 0; y < x; y++)
            {
                AttackSlotData data = new AttackSlotData();
                data.tileData = aBoard.TileGrid[tEnnemyTilePositionList[y]];
                PossibleAttackData.Add(data);
            }
            FastPoolUtil.Put(tEnnemyTilePositionList);
        }
        FastPoolUtil.Put(tFreePositions);
        FastPoolUtil.Put(tTileBoardPositionList);
    }
    #endregion

    #region Debug Functions

    #endregion

    #region Public Static Functions

    #endregion

    /// <summary>
    /// The base region is its own root; subclasses may override this.
    /// </summary>
    public virtual Region GetRootRegion()
    {
        return this;
    }
}
