using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NodeEditorFramework;
using UnityEngine;

/// <summary>
/// Lives on a scene object; a second instance flagged by IsDeepCopy serves as a detached simulation
/// board, so every method that moves transforms checks that flag first.
/// </summary>
public class Board : MonoBehaviour
{
    public Texture m_RegionViewerAlphaImageOneOwner;
    public Texture m_RegionViewerAlphaImageMultipleOwner;
    public Texture[] m_RegionViewerImage;
    public float[] m_RegionViewerTiling;
    /// <summary>
    /// Parent transform a tile is attached to when SetCurrentTilePos puts it on the board; its
    /// local scale is then forced to 0.05.
    /// </summary>
    public Transform m_TileParent;
    /// <summary>
    /// Rotation widget that ShowRotationObj parents onto the tile being placed and shows or hides.
    /// </summary>
    public GameObject m_RotateTileObj;

    /// <summary>
    /// Instantiated once in Initialize only when the saved texture quality is High, and destroyed
    /// in Clean.
    /// </summary>
    public GameObject CloudPrefab;
    public Transform m_NextTileParent_HighQ;
    public Transform m_NextTileParent_LowQ;
    /// <summary>
    /// Preview parent chosen in Initialize from the two quality variants; ShowNextTile moves the
    /// upcoming tile under it.
    /// </summary>
    private Transform m_NextTileParent;
    /// <summary>
    /// Parent for pooled selection squares and dead-cell squares created by AddSelectionObj,
    /// AddDeadTileObj and AddTemporaryDeadTileObj.
    /// </summary>
    public Transform m_ParentPossiblePlaces;

    /// <summary>
    /// Indicator objects for the general meeple slots of the current placement;
    /// CreateAndShowMeepleSlots fills it and DestroyAndHideMeepleSlots returns every entry to the
    /// pool and clears it.
    /// </summary>
    private List<GameObject> m_MeepleSlotObjs = new List<GameObject>();
    /// <summary>
    /// Indicators built from the first extra free-slot list that Tile.GetFreeMeepleSlot fills;
    /// ChangeMeepleSlots shows this list when the Pig type is selected.
    /// </summary>
    private List<GameObject> m_PigMeepleSlotObjs = new List<GameObject>();
    /// <summary>
    /// Indicators built from the second extra free-slot list; shown when the Builder type is
    /// selected.
    /// </summary>
    private List<GameObject> m_BuilderMeepleSlotObjs = new List<GameObject>();
    private List<GameObject> m_FairyMeepleSlotObjs = new List<GameObject>();
    private List<GameObject> m_DragonMeepleSlotObjs = new List<GameObject>();
    /// <summary>
    /// Take-back markers placed by SetActiveAbbotTakeBack; at most one entry is added per show
    /// because that loop stops at the first matching slot.
    /// </summary>
    private List<GameObject> m_AbbotTakeBackSlotObjs = new List<GameObject>();
    /// <summary>
    /// Take-back markers placed by SetActivePrincessMeepleTakeBack, one per follower in the
    /// princess castle whose slot still holds a child object.
    /// </summary>
    private List<GameObject> m_PrincessTakeBackSlotObjs = new List<GameObject>();
    private List<GameObject> m_GingerMeepleSlotObjs = new List<GameObject>();
    /// <summary>
    /// Selection squares for candidate placement cells; matched to a cell by Position in
    /// GetSelectionSquare and removed one at a time by RemoveSelectionObj.
    /// </summary>
    private List<SelectionSquare> m_SelectionObjs = new List<SelectionSquare>();
    /// <summary>
    /// Squares marking cells where no remaining tile fits; GetDeadTilePosition and
    /// UpdateAllTilePositionPossibilities skip any cell already in this list, and CreateSoftCopy
    /// hands the same list to the copy.
    /// </summary>
    public List<SelectionSquare> m_DeadTileObjs = new List<SelectionSquare>();
    /// <summary>
    /// Preview dead-cell squares computed as if the current tile were already placed; cleared by
    /// RemoveAllTemporaryDeadTileObjs at the start of CheckDeadTile.
    /// </summary>
    List<SelectionSquare> m_TemporaryDeadTileObjs = new List<SelectionSquare>();
    public List<GameObject> m_DragonHistoryFXObjs = new List<GameObject>();
    /// <summary>
    /// Region graph of the board; replaced in Initialize, reset in Reset and filled with
    /// deep-copied regions by CreateSoftCopy.
    /// </summary>
    public BoardState BoardState = new BoardState();
    public HashSet<Vector2> m_towers = new HashSet<Vector2>();

    /// <summary>
    /// True only on a board produced by CreateSoftCopy; it turns on reference counting in
    /// LastTilePlaced and turns off world-space positioning of squares and tiles.
    /// </summary>
    public bool IsDeepCopy;
    public MeepleSlot m_LastMeepleSlotPlaced;
    public MeepleData m_LastMeeplePlaced;

    private TileData m_LastTilePlaced;
    /// <summary>
    /// On a deep copy the setter moves one reference count from the previous tile to the new one,
    /// so assigning null releases the count that Reset later checks before pooling.
    /// </summary>
    public TileData LastTilePlaced
    {
        set
        {
            if (m_LastTilePlaced != null && IsDeepCopy)
            {
                m_LastTilePlaced.m_RefCount--;
            }
            m_LastTilePlaced = value;
            if (m_LastTilePlaced != null && IsDeepCopy)
            {
                m_LastTilePlaced.m_RefCount++;
            }
        }
        get { return m_LastTilePlaced; }
    }

    /// <summary>
    /// -1 means no meeple has been taken back; Reset restores this value.
    /// </summary>
    public int m_LastMeepleTakenBackTileKey = -1;
    public EMeepleType m_LastMeepleTakenBackType;
    public MeepleSlot m_LastMeepleTakenBackSlot;

    public int m_LastMeepleMovedDestinationTileKey = -1;
    public EMeepleType m_LastMeepleMovedType;
    public MeepleSlot m_LastMeepleMovedDestinationSlot;

    public MeepleData m_Fairy;

    public MeepleData m_Ginger;
    public Region m_LastGingerRegion;

    public MeepleData m_Dragon;
    public List<BoardPosition> m_DragonPath = new List<BoardPosition>();
    public List<BoardPosition> m_DragonPathCopy = new List<BoardPosition>();
    public List<DragonPath> m_AllDragonPaths = new List<DragonPath>();
    public DragonTreeNode m_DragonTree;
    public Tile[] m_TileContainer;
    public int m_CurTileIndex;
    public int m_CurrentAiChoise;
    public TileData CurrentTileData;
    private GameObject m_Clouds;
    public List<Region> m_LastRegion = new List<Region>();
    public List<Region> m_NewRegion = new List<Region>();
    public List<Region> m_MergeRegion = new List<Region>();
    public List<Tile> PlacedAbbeyTile = new List<Tile>();
    public List<Tile> PlacedGardenTile = new List<Tile>();
    public List<Tile> PlacedRiverTile = new List<Tile>();
    public List<Tile> PlacedCastleTile = new List<Tile>();
    public List<Tile> PlacedRoadTile = new List<Tile>();
    public Dictionary<BoardPosition, float> m_ChanceToBlockPos = new Dictionary<BoardPosition, float>();
    public Dictionary<BoardPosition, List<TilePossibleEdgesPair>> m_PossibilitiesPerPosition = new Dictionary<BoardPosition, List<TilePossibleEdgesPair>>();

    /// <summary>
    /// Returns the container length, which does not shrink as m_CurTileIndex advances;
    /// TileLeftCount gives the count still to play.
    /// </summary>
    public int NumberTilesRemaining { get { return m_TileContainer.Length; } }

    /// <summary>
    /// Every TileData of the match keyed by m_Key; CreateSoftCopy uses it to map original tiles to
    /// their copies, so a duplicate key makes Initialize throw.
    /// </summary>
    private Dictionary<int, TileData> TileDatas = new Dictionary<int, TileData>();
    public List<TileData> PlayedTiles = new List<TileData>();
    public List<TileData> RemainingTiles = new List<TileData>();
    /// <summary>
    /// Occupied cells only; free cells are tracked separately in m_FreePos, and most neighbour
    /// searches are TryGetValue or ContainsKey lookups here.
    /// </summary>
    Dictionary<BoardPosition, TileData> m_TileGrid = new Dictionary<BoardPosition, TileData>();

    /// <summary>
    /// Key of the tile under m_CurTileIndex, set by ShowNextTile; stays -1 until the first
    /// ShowNextTile, and CreateSoftCopy looks it up in TileDatas.
    /// </summary>
    int m_CurTileID = -1;

    /// <summary>
    /// A negative index reads slot 0, and an index at or past the end returns null; with 72 tiles,
    /// index 72 gives null while index 71 gives the last tile.
    /// </summary>
    public Tile CurrentTile
    {
        get
        {
            int index = Mathf.Max(0, m_CurTileIndex);
            if (m_CurTileIndex >= m_TileContainer.Length)
            {
                return null;
            }
            return m_TileContainer[index];
        }
    }

    /// <summary>
    /// Before a container exists, counts TileDatas entries minus the cursor; afterwards container
    /// length minus cursor, floored at 0. With 72 tiles and cursor 70 the result is 2.
    /// </summary>
    public int TileLeftCount { get { return ((m_TileContainer == null) ? TileDatas.Count - m_CurTileIndex : System.Math.Max(0, (m_TileContainer.Length - m_CurTileIndex))); } }

    /// <summary>
    /// Set once in Initialize after SetStartingAndEndTile, so a river game that drops the classic
    /// start tile reports the shortened length.
    /// </summary>
    public int TotalGameTiles { get; private set; }
    public Dictionary<BoardPosition, TileData> TileGrid
    {
        get { return m_TileGrid; }
    }

    public int CurTileIndex
    {
        get { return m_CurTileIndex; }
    }
    /// <summary>
    /// True while the cursor is on the last container slot; HasLeftTile stays true up to that slot
    /// and turns false one step later.
    /// </summary>
    public bool IsLastTile { get { return m_CurTileIndex == m_TileContainer.Length - 1; } }
    public bool HasLeftTile { get { return m_CurTileIndex < m_TileContainer.Length; } }

    /// <summary>
    /// Empty cells side-adjacent to at least one placed tile; UpdateFreePos grows it after each
    /// placement and every fit search iterates it.
    /// </summary>
    public List<BoardPosition> m_FreePos { get; private set; }
    public NodeEditorFramework.AiBoardData DragonBoardData = new NodeEditorFramework.AiBoardData();

    /// <summary>
    /// Coroutine that sets up a fresh match board; it contains no yield before the end, so the
    /// whole setup runs in the first step of the enumerator.
    /// </summary>
    public IEnumerator Initialize()
    {
        if (ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG Board::Initialize");

        BoardState = new BoardState();
        // Picks the preview parent by the saved texture quality; when the chosen variant is null
        // an error is logged and m_NextTileParent keeps its previous value.
        if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_Quality == (int)ETextureQuality.High)
        {
            if (m_NextTileParent_HighQ != null)
            {
                m_NextTileParent = m_NextTileParent_HighQ;
            }
            else
            {
                Debug.LogError("Board::Initialize m_NextTileParent_HighQ == null");
            }
        }
        else
        {
            if (m_NextTileParent_LowQ != null)
            {
                m_NextTileParent = m_NextTileParent_LowQ;
            }
            else
            {
                Debug.LogError("Board::Initialize m_NextTileParent_LowQ == null");
            }
        }
        m_CurTileIndex = 0;
        m_CurrentAiChoise = 0;
        // Builds the container in the order given by GameInfo.TileOrder; SetStartingAndEndTile
        // reorders it below.
        m_TileContainer = MonoSingleton<TileManager>.Instance.GetTileInstanceList(MonoSingleton<GameManager>.Instance.GameInfo.TileOrder).ToArray();
        m_FreePos = new List<BoardPosition>();
        TileDatas = new Dictionary<int, TileData>();
        RemainingTiles = new List<TileData>();
        // TileDatas.Add throws on a repeated m_Key, so each tile instance must carry a distinct
        // key.
        for (int i = 0; i < m_TileContainer.Length; i++)
        {
            TileData tileData = m_TileContainer[i].m_TileData;
            TileDatas.Add(tileData.m_Key, tileData);
            RemainingTiles.Add(tileData);
        }
        // Must run before TotalGameTiles is read, since in a river game it can remove the classic
        // start tile from the container; that tile's data stays in TileDatas and RemainingTiles.
        SetStartingAndEndTile();

        TotalGameTiles = m_TileContainer.Length;

        // Create cloud particle alpha prefab
        if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_Quality == (int)ETextureQuality.High)
            m_Clouds = Instantiate(CloudPrefab);

        // Ends the coroutine without waiting a frame.
        yield break;
    }

    /// <summary>
    /// Places the container's first tile at (0,0) facing Top, then inside the drop callback
    /// confirms it, advances to the next tile and tells the HUD; aCallback runs last.
    /// </summary>
    public void ShowFirstTile(System.Action aCallback)
    {
        if (ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "TILE_MISPLACED_BUG Board::ShowFirstTile");
        if (CurrentTile != null)
        {
            CurrentTile.gameObject.SetActive(true);
            CurrentTile.SetCastleInConstructionMode();
            CurrentTile.SetRoadInConstructionMode();
            // Neither the camera move nor the drop is forced here, unlike ShowCurrentTile, which
            // passes aForceToDropTile true.
            SetCurrentTilePos(new BoardPosition(0, 0), ETileEdge.Top, () =>
            {
                MonoSingleton<TileManager>.Instance.UpdateTileLeft(CurrentTile);
                if (ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "TILE_MISPLACED_BUG Board::ShowFirstTile callback SetCurrentTilePos");
                // CurrentTile still refers to the tile just dropped because the cursor only moves
                // in ShowNextTile on the next line, so this confirmation must stay before that
                // call.
                Tile.ConfirmTilePlacement(CurrentTile.m_TileData, this, null, null, Tile.OnRegionClose);

                // Opens free cells around the confirmed tile and moves the cursor to the next
                // tile.
                ShowNextTile();
                MonoSingleton<GameManager>.Instance.Game.HUD.FirstTilePlaced();
                if (aCallback != null)
                {
                    aCallback();
                }
            });
        }
        else
        {
            // Reached when the container is empty or the cursor is already past its end; the match
            // is flagged as failed.
            Debug.LogError("Board::ShowFirstTile CurrentTile == null");
            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
        }
    }

    /// <summary>
    /// Same sequence as ShowFirstTile for an arbitrary cell and rotation, but the drop is forced
    /// and the HUD first-tile notice is not sent.
    /// </summary>
    public void ShowCurrentTile(BoardPosition aPos, ETileEdge aRotation, System.Action aCallback)
    {
        if (ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "TILE_MISPLACED_BUG Board::ShowCurrentTile");
        if (CurrentTile != null)
        {
            CurrentTile.gameObject.SetActive(true);
            CurrentTile.SetCastleInConstructionMode();
            CurrentTile.SetRoadInConstructionMode();
            SetCurrentTilePos(aPos, aRotation, () =>
            {
                if (ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "TILE_MISPLACED_BUG Board::ShowCurrentTile callback SetCurrentTilePos");
                Tile.ConfirmTilePlacement(CurrentTile.m_TileData, this, null, null, Tile.OnRegionClose);

                ShowNextTile();
                if (aCallback != null)
                {
                    aCallback();
                }
            }, true);
        }
        else
        {
            Debug.LogError("Board::ShowCurrentTile CurrentTile == null");
            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
        }
    }

    /// <summary>
    /// Returns RemainingTiles.Count, plus one when aIncludeCurrentTile is true; 10 entries give 11
    /// by default and 10 with false.
    /// </summary>
    public int GetNumberOfRemainingTiles(bool aIncludeCurrentTile = true)
    {
        int lCount = RemainingTiles.Count;
        return aIncludeCurrentTile ? lCount + 1 : lCount;
    }

    /// <summary>
    /// Sums resources of the given kind over RemainingTiles; the entry that is the same object as
    /// CurrentTileData is skipped unless aIncludeCurrentTile is true.
    /// </summary>
    public int GetNumberOfRemainingResources(ETradersResources aResourceType, bool aIncludeCurrentTile = false)
    {
        int resourceCount = 0;
        for (int i = 0; i < RemainingTiles.Count; ++i)
        {
            if (!aIncludeCurrentTile && RemainingTiles[i] == CurrentTileData)
            {
                continue;
            }

            resourceCount += RemainingTiles[i].GetNumberOfResourcesOfType(aResourceType);
        }

        return resourceCount;
    }

    /// <summary>
    /// Reads closed castle regions when only complete resources are wanted, otherwise every root
    /// castle region; each entry is cast with as CastleRegion and used without a null check.
    /// </summary>
    public int GetNumberOfPlayedResources(ETradersResources aResourceType, bool aOnlyCompleteResources = false)
    {
        int resourceCount = 0;

        List<Region> castleRegionList;

        if (aOnlyCompleteResources == true)
        {
            castleRegionList = BoardState.GetAllClosedRegions(ERegion.Castle);
        }
        else
        {
            castleRegionList = BoardState.GetAllRootRegions(ERegion.Castle);
        }

        for (int i = 0; i < castleRegionList.Count; ++i)
        {
            CastleRegion lCastleRegion = castleRegionList[i] as CastleRegion;
            resourceCount += lCastleRegion.GetNumberOfCastleResources(aResourceType);
        }

        return resourceCount;
    }

    /// <summary>
    /// Counts resources a player could still claim: open castle regions in the given list with a
    /// close chance of at least 0.01, plus resources on tiles not yet played. Regions of other
    /// types or already closed are skipped.
    /// </summary>
    public int GetNumberOfUnclaimResources(ETradersResources aResourceType, List<Region> castleRegionList, bool aIncludeCurrentTile = false)
    {
        int resourceCount = 0;
        for (int i = 0; i < castleRegionList.Count; ++i)
        {
            Region lCastleRegion = castleRegionList[i];
            if (lCastleRegion.RegionType != ERegion.Castle || BoardState.IsRegionAlreadyClosed(lCastleRegion))
            {
                continue;
            }
            CastleRegion lCastleRegionTmp = lCastleRegion as CastleRegion;
            // A castle with chance 0.005 adds nothing while one with 0.4 adds all of its
            // resources; the threshold is a plain cut, not a weight.
            if (lCastleRegionTmp.ChanceToClose() >= 0.01f)
            {
                resourceCount += lCastleRegionTmp.GetNumberOfCastleResources(aResourceType);
            }
        }
        resourceCount += GetNumberOfRemainingResources(aResourceType, aIncludeCurrentTile);

        return resourceCount;
    }

    /// <summary>
    /// Linear scan of m_FreePos for the four side neighbours of aCurrentPosition; diagonal cells
    /// never match because one coordinate must stay equal. Results are the same objects held in
    /// m_FreePos.
    /// </summary>
    public static void GetAllAdjacentFreePositions(Board aBoard, BoardPosition aCurrentPosition, List<BoardPosition> result)
    {
        int count = aBoard.m_FreePos.Count;
        for (int i = 0; i < count; ++i)
        {
            BoardPosition freePosition = aBoard.m_FreePos[i];
            if (((freePosition.x == aCurrentPosition.x - 1 || freePosition.x == aCurrentPosition.x + 1) && freePosition.y == aCurrentPosition.y)
                || ((freePosition.y == aCurrentPosition.y - 1 || freePosition.y == aCurrentPosition.y + 1) && freePosition.x == aCurrentPosition.x))
            {
                result.Add(aBoard.m_FreePos[i]);
            }
        }
    }

    /// <summary>
    /// Collects occupied cells among all eight surrounding cells, diagonals included; only the
    /// centre offset is skipped.
    /// </summary>
    public static void GetAllAdjacentTiles(Board aBoard, BoardPosition aPosition, List<TileData> result)
    {
        for (int i = -1; i <= 1; ++i)
        {
            for (int j = -1; j <= 1; ++j)
            {
                if (Mathf.Abs(i) + Mathf.Abs(j) == 0)
                {
                    continue;
                }

                BoardPosition bp = new BoardPosition(aPosition.x + i, aPosition.y + j);
                if (aBoard.m_TileGrid.ContainsKey(bp))
                {
                    result.Add(aBoard.m_TileGrid[bp]);
                }
            }
        }
    }

    /// <summary>
    /// Unlike GetAllAdjacentTiles, skips diagonals by rejecting offsets whose absolute sum is above
    /// 1, leaving only the four side cells. The exclusion is compared by coordinates, and each
    /// result is a new BoardPosition.
    /// </summary>
    public static void GetAllAdjacentBusyPositions(Board aBoard, BoardPosition aPosition, List<BoardPosition> result, BoardPosition aExludePosition = null)
    {
        for (int i = -1; i <= 1; ++i)
        {
            for (int j = -1; j <= 1; ++j)
            {
                if (Mathf.Abs(i) + Mathf.Abs(j) > 1 || Mathf.Abs(i) + Mathf.Abs(j) == 0)
                {
                    continue;
                }

                BoardPosition bp = new BoardPosition(aPosition.x + i, aPosition.y + j);
                if (aBoard.m_TileGrid.ContainsKey(bp))
                {
                    if (aExludePosition == null || aExludePosition.x != bp.x || aExludePosition.y != bp.y)
                    {
                        result.Add(bp);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Borrows a pooled list, fills it through GetAllAdjacentBusyPositions and returns only the
    /// count, putting the list back before returning.
    /// </summary>
    public static int GetAllAdjacentBusyPositionsCount(Board aBoard, BoardPosition aPosition, BoardPosition aExludePosition = null)
    {
        List<BoardPosition> lResult = FastPoolUtil.GetListBoardPositions(log: false);
        Board.GetAllAdjacentBusyPositions(aBoard, aPosition, lResult, aExludePosition);
        int lResultCount = lResult.Count;
        FastPoolUtil.Put(lResult, log: false);
        return lResultCount;
    }

    /// <summary>
    /// Names the side of aFreePosition that faces aOriginePosition: origin at (2,0) and free cell
    /// at (1,0) gives Right. X is tested before Y, so cells differing on both axes get an X-based
    /// answer, and equal cells give None.
    /// </summary>
    public static ETileEdge GetConnectedEdge(BoardPosition aOriginePosition, BoardPosition aFreePosition)
    {
        ETileEdge connectedEdge = ETileEdge.None;
        if (aOriginePosition.x > aFreePosition.x)
        {
            connectedEdge = ETileEdge.Right;
        }
        else if (aOriginePosition.x < aFreePosition.x)
        {
            connectedEdge = ETileEdge.Left;
        }
        else if (aOriginePosition.y > aFreePosition.y)
        {
            connectedEdge = ETileEdge.Top;
        }
        else if (aOriginePosition.y < aFreePosition.y)
        {
            connectedEdge = ETileEdge.Bottom;
        }

        return connectedEdge;
    }

    /// <summary>
    /// Applies the GetConnectedEdge rule twice around one free cell: TileEdgeOrigine is the side
    /// facing the origin tile and TileEdgeTarget the side facing the target tile; an edge stays at
    /// its default when the two cells are equal.
    /// </summary>
    private static EdgeConnect GetWorldEdgeToConnect(BoardPosition aOriginePosition, BoardPosition aFreePosition, BoardPosition aTargetPosition)
    {
        EdgeConnect edgeConnection = new EdgeConnect();

        if (aOriginePosition.x > aFreePosition.x)
        {
            edgeConnection.TileEdgeOrigine = ETileEdge.Right;
        }
        else if (aOriginePosition.x < aFreePosition.x)
        {
            edgeConnection.TileEdgeOrigine = ETileEdge.Left;
        }
        else if (aOriginePosition.y > aFreePosition.y)
        {
            edgeConnection.TileEdgeOrigine = ETileEdge.Top;
        }
        else if (aOriginePosition.y < aFreePosition.y)
        {
            edgeConnection.TileEdgeOrigine = ETileEdge.Bottom;
        }

        if (aTargetPosition.x > aFreePosition.x)
        {
            edgeConnection.TileEdgeTarget = ETileEdge.Right;
        }
        else if (aTargetPosition.x < aFreePosition.x)
        {
            edgeConnection.TileEdgeTarget = ETileEdge.Left;
        }
        else if (aTargetPosition.y > aFreePosition.y)
        {
            edgeConnection.TileEdgeTarget = ETileEdge.Top;
        }
        else if (aTargetPosition.y < aFreePosition.y)
        {
            edgeConnection.TileEdgeTarget = ETileEdge.Bottom;
        }
        return edgeConnection;
    }

    /// <summary>
    /// Maps each section to its region, replacing a mergeable region by its root; a section whose
    /// region id is unknown maps to null, and a repeated section makes Add throw.
    /// </summary>
    private static Dictionary<TileSection, Region> GetAllTileRegions(List<TileSection> Sections, Board board)
    {
        Dictionary<TileSection, Region> results = new Dictionary<TileSection, Region>();
        foreach (var item in Sections)
        {
            Region lRegion = board.BoardState.GetRegion(item.RegionId);
            if (lRegion != null && lRegion is MergeableRegion)
            {
                lRegion = ((MergeableRegion)lRegion).GetRootRegion();
            }
            results.Add(item, lRegion);

        }
        return results;
    }

    /// <summary>
    /// True when any region newly created on the canvas covers the origin or the target cell; the
    /// pooled position list is cleared and refilled for each region.
    /// </summary>
    private static bool IsAttackNewRegion(BoardPosition aOriginPosition, BoardPosition aTargetPosition, AICanvas aCanvas, Board aBoard)
    {
        bool result = false;
        List<BoardPosition> lTmp = FastPoolUtil.GetListBoardPositions(log: false);
        foreach (Region item in aCanvas.NewlyCreatedRegion)
        {
            lTmp.Clear();
            item.GetAllTilePosition(aBoard, lTmp);
            if (lTmp.Exists(delegate (BoardPosition b) { return b == aOriginPosition || b == aTargetPosition; }))
            {
                result = true;
                break;
            }
        }
        FastPoolUtil.Put(lTmp, log: false);
        return result;
    }

    /// <summary>
    /// An attack is rejected when either region is missing, both are the same region, or their
    /// types differ.
    /// </summary>
    private static bool isNotValideAttack(Region origin, Region target)
    {
        if (origin == null || target == null)
        {
            return true;
        }
        if (origin == target)
        {
            return true;
        }
        if (origin.RegionType != target.RegionType)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds both regions' meeple points per player index; the highest nonzero total wins and ties
    /// are all kept. Target [2,0,1] plus origin [0,2,0] gives [2,2,1], so players 0 and 1 are
    /// returned.
    /// </summary>
    private static void GetMergedRegionOwners(List<CarcPlayer> result, Region origin, Region target)
    {
        int[] i1Meeples = FastPoolUtil.GetArrayPlayerScores(log: false);
        int[] i2Meeples = FastPoolUtil.GetArrayPlayerScores(log: false);
        target.GetMeeplesPointByCarcPlayer(i1Meeples);
        origin.GetMeeplesPointByCarcPlayer(i2Meeples);
        for (int idx = 0; idx < i1Meeples.Length; ++idx)
        {
            i1Meeples[idx] += i2Meeples[idx];
        }
        int playerScore = -1;
        for (int i = 0; i < i1Meeples.Length; ++i)
        {
            // Players with no points are ignored, so when every total is zero the result list is
            // left exactly as the caller passed it.
            if (i1Meeples[i] == 0)
            {
                continue;
            }

            int nbPoints = i1Meeples[i];
            if (nbPoints > playerScore)
            {
                playerScore = nbPoints;
                // The list is cleared only when a strictly higher total appears, which discards
                // players gathered at a lower score earlier in the loop.
                result.Clear();
                result.Add(MonoSingleton<GameManager>.Instance.GameInfo.GetCarcPlayer(i));
            }
            else if (nbPoints == playerScore)
            {
                result.Add(MonoSingleton<GameManager>.Instance.GameInfo.GetCarcPlayer(i));
            }

        }
        FastPoolUtil.Put(i1Meeples, log: false);
        FastPoolUtil.Put(i2Meeples, log: false);
    }

    /// <summary>
    /// Estimates, per player in compiledMeeple, the score change if origin merges with all targets
    /// at once; result must start without those players because Add throws on a repeated key, and
    /// an empty target list leaves result untouched.
    /// </summary>
    public static void GetCompiledPotentielScoreGainByPlayer(
        Dictionary<CarcPlayer, float> result,
        Dictionary<CarcPlayer, int> compiledMeeple,
        Region origin,
        List<Region> targets)
    {
        if (targets.Count == 0)
        {
            return;
        }

        List<CarcPlayer> ownerPlayers = FastPoolUtil.GetListPlayer(log: false);

        // Majority is taken over compiledMeeple values, and unlike GetMergedRegionOwners a zero
        // count can win when every value is zero.
        int playerScore = -1;
        foreach (var pair in compiledMeeple)
        {
            int nbPoints = pair.Value;
            if (nbPoints > playerScore)
            {
                playerScore = nbPoints;
                ownerPlayers.Clear();
                ownerPlayers.Add(pair.Key);
            }
            else if (nbPoints == playerScore)
            {
                ownerPlayers.Add(pair.Key);
            }
        }

        // Non-field branch: the merged value is origin potential plus on-board score plus the same
        // for each target's root region, and the tile counts are summed alongside.
        if (origin.RegionType != ERegion.Field)
        {
            float originPotentielScore = origin.PotentielScore + origin.ScoreOnboard;
            float allTargetPotentielScore = originPotentielScore;
            float numberTiles = origin.GetNbTiles();
            foreach (var item in targets)
            {
                MergeableRegion target = (MergeableRegion)item.GetRootRegion();
                allTargetPotentielScore += target.PotentielScore + target.ScoreOnboard;
                numberTiles += target.GetNbTiles();
            }

            // Each player is credited with what they already own: origin's value if they own
            // origin, and each target's own value (not its root's) if they own that target.
            foreach (var pair in compiledMeeple)
            {
                float originTargetPotentielScore = 0;
                if (origin.GetRegionOwners().Contains(pair.Key))
                {
                    originTargetPotentielScore += originPotentielScore;
                }

                foreach (var item in targets)
                {
                    float targetPotentielScore = item.ScoreOnboard + item.PotentielScore;
                    if (item.GetRegionOwners().Contains(pair.Key))
                    {
                        originTargetPotentielScore += targetPotentielScore;
                    }
                }
                // A majority holder gains the merged total minus what they already had; any other
                // player loses what they had. Example: origin 6, one target 4, tiles 3+2; sole
                // majority holder owning only origin with 1 meeple gets 10-6 = 4, then 4 + 5×1 =
                // 9.
                if (ownerPlayers.Contains(pair.Key))
                {
                    result.Add(pair.Key, allTargetPotentielScore - originTargetPotentielScore);
                }
                else
                {
                    result.Add(pair.Key, -originTargetPotentielScore);
                }
                // Adds tile count times the player's meeple count from compiledMeeple, in this
                // branch only.
                result[pair.Key] += numberTiles * compiledMeeple[pair.Key];
            }
        }
        else
        {
            // Field branch: gathers closed and unclosed castles bordering origin and every target
            // root without duplicates, because AddRangeUnique skips entries already present.
            FieldRegion originRegion = (((Region)origin).GetRootRegion()) as FieldRegion;
            List<CastleRegion> closedCastle = new List<CastleRegion>(originRegion._ClosedCastle);
            closedCastle.AddRangeUnique(originRegion._UnclosedCastle);
            foreach (var item in targets)
            {
                FieldRegion targetRegion = ((Region)item).GetRootRegion() as FieldRegion;
                closedCastle.AddRangeUnique(targetRegion._ClosedCastle);
                closedCastle.AddRangeUnique(targetRegion._UnclosedCastle);
            }
            float originTargetPotentielScore = 0;
            foreach (CastleRegion item in closedCastle)
            {
                // Merged field value counts 3 per closed castle and 1 per open one; two closed and
                // one open castle give 7.
                originTargetPotentielScore += item.IsRegionClosed() ? 3 : 1;
            }

            foreach (var pair in compiledMeeple)
            {
                float allOriginPotentielScore = 0;
                if (originRegion.GetRegionOwners().Contains(pair.Key))
                {
                    allOriginPotentielScore += originRegion.PotentielScore + originRegion.ScoreOnboard;
                }
                foreach (var item in targets)
                {
                    float targetPotentielScore = item.ScoreOnboard + item.PotentielScore;
                    if (item.GetRegionOwners().Contains(pair.Key))
                    {
                        allOriginPotentielScore += targetPotentielScore;
                    }
                }
                // Majority holders gain the merged value minus their current field holdings;
                // others lose their current holdings.
                if (ownerPlayers.Contains(pair.Key))
                {
                    result.Add(pair.Key, originTargetPotentielScore - allOriginPotentielScore);
                }
                else
                {
                    result.Add(pair.Key, -allOriginPotentielScore);
                }
            }

        }
        FastPoolUtil.Put(ownerPlayers, log: false);
    }

    /// <summary>
    /// Potential-score change per player when origin merges with one target; only players with
    /// nonzero combined meeple points get an entry, and such a player who owns neither region and
    /// does not win the merge gets none.
    /// </summary>
    private static Dictionary<CarcPlayer, float> GetPotentielScoreGainByPlayer(Region origin, Region target)
    {
        int[] i1Meeples = FastPoolUtil.GetArrayPlayerScores(log: false);
        int[] i2Meeples = FastPoolUtil.GetArrayPlayerScores(log: false);
        target.GetMeeplesPointByCarcPlayer(i1Meeples);
        origin.GetMeeplesPointByCarcPlayer(i2Meeples);
        for (int idx = 0; idx < i1Meeples.Length; ++idx)
        {
            i1Meeples[idx] += i2Meeples[idx];
        }

        List<CarcPlayer> ownerPlayers = FastPoolUtil.GetListPlayer(log: false);
        GetMergedRegionOwners(ownerPlayers, origin, target);

        List<CarcPlayer> originOwner = origin.GetRegionOwners();
        List<CarcPlayer> targetOwner = target.GetRegionOwners();
        var result = new Dictionary<CarcPlayer, float>();
        // Non-field merge: a winner owning both gains 0, owning one side gains the other side's
        // potential, owning neither gains both; a loser loses whatever side or sides they owned.
        if (target.RegionType != ERegion.Field)
        {
            float originPotentielScore = origin.PotentielScore;
            float targetScore = target.PotentielScore;
            for (int i = 0; i < i1Meeples.Length; ++i)
            {
                if (i1Meeples[i] == 0)
                {
                    continue;
                }

                CarcPlayer player = MonoSingleton<GameManager>.Instance.GameInfo.GetCarcPlayer(i);

                bool isOriginPlayer = originOwner.Contains(player);
                bool isTargetPlayer = targetOwner.Contains(player);
                if (ownerPlayers.Contains(player))
                {
                    if (isOriginPlayer && isTargetPlayer)
                    {
                        result.Add(player, 0);
                    }
                    else
                    if (isOriginPlayer)
                    {
                        result.Add(player, targetScore);
                    }
                    else
                    if (isTargetPlayer)
                    {
                        result.Add(player, originPotentielScore);
                    }
                    else
                    {
                        result.Add(player, originPotentielScore + targetScore);
                    }

                }
                else
                {
                    if (isOriginPlayer && isTargetPlayer)
                    {
                        result.Add(player, -(targetScore + originPotentielScore));
                    }
                    else
                    if (isOriginPlayer)
                    {
                        result.Add(player, -originPotentielScore);
                    }
                    else
                    if (isTargetPlayer)
                    {
                        result.Add(player, -targetScore);
                    }
                }
            }
        }
        else
        {
            // Field merge reads the castles attributed to each root field and collects the
            // potential of castles present in both lists.
            List<CastleRegion> originCastle = ((origin as FieldRegion).GetRootRegion() as FieldRegion)._CastleRegionsOwnedByField;
            List<CastleRegion> targetCastle = ((target as FieldRegion).GetRootRegion() as FieldRegion)._CastleRegionsOwnedByField;

            float totalPotentialScore = 0;
            foreach (var item in originCastle)
            {
                if (targetCastle.Contains(item))
                {
                    totalPotentialScore += item.PotentielScore;
                }

            }
            float originPotentielScore = origin.PotentielScore;
            float targetScore = target.PotentielScore;
            for (int i = 0; i < i1Meeples.Length; ++i)
            {
                if (i1Meeples[i] == 0)
                {
                    continue;
                }

                CarcPlayer player = MonoSingleton<GameManager>.Instance.GameInfo.GetCarcPlayer(i);

                bool isOriginPlayer = originOwner.Contains(player);
                bool isTargetPlayer = targetOwner.Contains(player);
                if (ownerPlayers.Contains(player))
                {
                    if (isOriginPlayer && isTargetPlayer)
                    {
                        // Every winner's gain in the field case is reduced by that shared castle
                        // potential; with shared potential 5 and target potential 8, a winner
                        // owning only origin gets 3.
                        result.Add(player, -totalPotentialScore);
                    }
                    else
                    if (isOriginPlayer)
                    {
                        result.Add(player, targetScore - totalPotentialScore);
                    }
                    else
                    if (isTargetPlayer)
                    {
                        result.Add(player, originPotentielScore - totalPotentialScore);
                    }
                    else
                    {
                        result.Add(player, originPotentielScore + targetScore - totalPotentialScore);
                    }

                }
                else
                {
                    if (isOriginPlayer && isTargetPlayer)
                    {
                        result.Add(player, -(targetScore + originPotentielScore));
                    }
                    else
                    if (isOriginPlayer)
                    {
                        result.Add(player, -originPotentielScore);
                    }
                    else
                    if (isTargetPlayer)
                    {
                        result.Add(player, -targetScore);
                    }
                }
            }
        }
        FastPoolUtil.Put(i1Meeples, log: false);
        FastPoolUtil.Put(i2Meeples, log: false);
        FastPoolUtil.Put(ownerPlayers, log: false);

        return result;
    }

    /// <summary>
    /// Same four-way split as GetPotentielScoreGainByPlayer but on ScoreOnboard, the points already
    /// on the board.
    /// </summary>
    private static Dictionary<CarcPlayer, float> GetScoreGainByPlayer(Region origin, Region target)
    {
        int[] i1Meeples = FastPoolUtil.GetArrayPlayerScores(log: false);
        int[] i2Meeples = FastPoolUtil.GetArrayPlayerScores(log: false);
        target.GetMeeplesPointByCarcPlayer(i1Meeples);
        origin.GetMeeplesPointByCarcPlayer(i2Meeples);
        for (int idx = 0; idx < i1Meeples.Length; ++idx)
        {
            i1Meeples[idx] += i2Meeples[idx];
        }

        List<CarcPlayer> ownerPlayers = FastPoolUtil.GetListPlayer(log: false);
        GetMergedRegionOwners(ownerPlayers, origin, target);

        List<CarcPlayer> originOwner = origin.GetRegionOwners();
        List<CarcPlayer> targetOwner = target.GetRegionOwners();
        var result = new Dictionary<CarcPlayer, float>();
        if (target.RegionType != ERegion.Field)
        {
            float originScore = origin.ScoreOnboard;
            float targetScore = target.ScoreOnboard;
            for (int i = 0; i < i1Meeples.Length; ++i)
            {
                if (i1Meeples[i] == 0)
                {
                    continue;
                }

                CarcPlayer player = MonoSingleton<GameManager>.Instance.GameInfo.GetCarcPlayer(i);

                bool isOriginPlayer = originOwner.Contains(player);
                bool isTargetPlayer = targetOwner.Contains(player);
                if (ownerPlayers.Contains(player))
                {
                    if (isOriginPlayer && isTargetPlayer)
                    {
                        result.Add(player, 0);
                    }
                    else
                    if (isOriginPlayer)
                    {
                        result.Add(player, targetScore);
                    }
                    else
                    if (isTargetPlayer)
                    {
                        result.Add(player, originScore);
                    }
                    else
                    {
                        result.Add(player, originScore + targetScore);
                    }

                }
                else
                {
                    if (isOriginPlayer && isTargetPlayer)
                    {
                        result.Add(player, -(targetScore + originScore));
                    }
                    else
                    if (isOriginPlayer)
                    {
                        result.Add(player, -originScore);
                    }
                    else
                    if (isTargetPlayer)
                    {
                        result.Add(player, -targetScore);
                    }
                }
            }
        }
        else
        {
            // Field merge compares the closed castles bordering each root field and counts castles
            // present in both.
            List<CastleRegion> originCastle = ((origin as FieldRegion).GetRootRegion() as FieldRegion)._ClosedCastle;
            List<CastleRegion> targetCastle = ((target as FieldRegion).GetRootRegion() as FieldRegion)._ClosedCastle;
            int originField = 0;
            foreach (var item in originCastle)
            {
                if (targetCastle.Contains(item))
                {
                    originField++;
                }
            }

            float originScore = origin.ScoreOnboard;
            float targetScore = target.ScoreOnboard;
            // Each shared closed castle takes 3 points off a winner's gain; 2 shared castles give
            // size 6, so a winner owning only origin gets targetScore - 6.
            int size = originField * 3;
            for (int i = 0; i < i1Meeples.Length; ++i)
            {
                if (i1Meeples[i] == 0)
                {
                    continue;
                }

                CarcPlayer player = MonoSingleton<GameManager>.Instance.GameInfo.GetCarcPlayer(i);

                bool isOriginPlayer = originOwner.Contains(player);
                bool isTargetPlayer = targetOwner.Contains(player);
                if (ownerPlayers.Contains(player))
                {
                    if (isOriginPlayer && isTargetPlayer)
                    {
                        result.Add(player, -size);
                    }
                    else
                    if (isOriginPlayer)
                    {
                        result.Add(player, targetScore - size);
                    }
                    else
                    if (isTargetPlayer)
                    {
                        result.Add(player, originScore - size);
                    }
                    else
                    {
                        result.Add(player, originScore + targetScore - size);
                    }

                }
                else
                {
                    if (isOriginPlayer && isTargetPlayer)
                    {
                        result.Add(player, -(targetScore + originScore));
                    }
                    else
                    if (isOriginPlayer)
                    {
                        result.Add(player, -originScore);
                    }
                    else
                    if (isTargetPlayer)
                    {
                        result.Add(player, -targetScore);
                    }
                }
            }
        }
        FastPoolUtil.Put(i1Meeples, log: false);
        FastPoolUtil.Put(i2Meeples, log: false);
        FastPoolUtil.Put(ownerPlayers, log: false);
        return result;
    }

    /// <summary>
    /// Builds AttackData for linking origin's region to a target region by filling the free cell
    /// between their tiles. Each AttackData carries score deltas, potential deltas, combined meeple
    /// points, merged owners and the section-grid entry points used later by
    /// GetCountAllPosibleNextTileForAttack.
    /// </summary>
    public static List<AttackData> GetAllPossibleAttackTileConnection(BoardPosition aOriginPosition, BoardPosition aFreePosition, BoardPosition aTargetPosition, Region Origin)
    {
        // Index of the middle section along an edge; GetOpposetEdgePosition turns an index 0-2
        // into a cell 2-4 along that edge.
        int CenterPosition = 1;

        Board lBoard = Origin.Board;
        AttackData result = null;

        List<AttackData> attacks = new List<AttackData>();
        Dictionary<CarcPlayer, float> scoreByPlayer = new Dictionary<CarcPlayer, float>();
        List<Region> Regions = new List<Region>();

        EdgeConnect edgeConnection = GetWorldEdgeToConnect(aOriginPosition, aFreePosition, aTargetPosition);
        // Looks up the middle section on each facing edge; both tiles must be in m_TileGrid or the
        // indexer throws.
        edgeConnection.TileSectionOrigin = lBoard.m_TileGrid[aOriginPosition].GetMiddleTileSection(edgeConnection.TileEdgeOrigine);
        edgeConnection.TileSectionTarget = lBoard.m_TileGrid[aTargetPosition].GetMiddleTileSection(edgeConnection.TileEdgeTarget);

        Region r1 = lBoard.BoardState.GetRegion(edgeConnection.TileSectionOrigin.RegionId);
        // No region behind the origin's middle section means nothing to attack, so an empty list
        // is returned.
        if (r1 == null)
        {
            return attacks;
        }
        ERegion regionType = lBoard.BoardState.GetRegion(edgeConnection.TileSectionOrigin.RegionId).RegionType;

        Vector2 OriginStartPosition = GetOpposetEdgePosition(CenterPosition, edgeConnection.TileEdgeOrigine);
        List<Vector2> TargetStartPositions = new List<Vector2>();
        // A field region can sit on either side of a road, so the field case reads every section
        // along both edges instead of only the middle one.
        if (Origin.RegionType == ERegion.Field)
        {
            edgeConnection.TileSectionTargets = lBoard.m_TileGrid[aTargetPosition].GetAllTileSection(edgeConnection.TileEdgeTarget);
            Region r2 = lBoard.BoardState.GetRegion(edgeConnection.TileSectionTarget.RegionId);
            if (r2 == null)
            {
                return attacks;
            }
            ERegion regionTypeTarget = r2.RegionType;
            edgeConnection.TileSectionOrigins = lBoard.m_TileGrid[aOriginPosition].GetAllTileSection(edgeConnection.TileEdgeOrigine);
            ERegion regionTypeOrigin = lBoard.BoardState.GetRegion(edgeConnection.TileSectionOrigin.RegionId).RegionType;
            // When the origin's middle section is a road, finds the section on that edge whose
            // root region has Origin's GUID and uses its index as the start cell, so the path
            // starts on the correct side of the road.
            if (regionTypeOrigin == ERegion.Road)
            {
                Dictionary<TileSection, Region> regionResults = GetAllTileRegions(edgeConnection.TileSectionOrigins, lBoard);
                for (int i = 0; i < regionResults.Keys.Count; ++i)
                {
                    var k = regionResults.Keys.ToList()[i];
                    if (regionResults[k].GUID == Origin.GUID)
                    {
                        edgeConnection.TileSectionOrigin = k;
                        OriginStartPosition = GetOpposetEdgePosition(i, edgeConnection.TileEdgeOrigine);
                        break;
                    }
                }

            }
            // Target middle is a field: one target region, the root of that section, entered at
            // the centre of the target edge.
            if (regionTypeTarget == ERegion.Field)
            {
                TargetStartPositions.Add(GetOpposetEdgePosition(CenterPosition, edgeConnection.TileEdgeTarget));
                Region lTmp = lBoard.BoardState.GetRegion(edgeConnection.TileSectionTarget.RegionId);
                if (lTmp == null)
                {
                    return attacks;
                }
                Region root = (lBoard.BoardState.GetRegion(edgeConnection.TileSectionTarget.RegionId) as MergeableRegion).GetRootRegion();
                Regions.Add(root);
            }
            else
            if (regionTypeTarget == ERegion.Road)
            {
                Dictionary<TileSection, Region> results = GetAllTileRegions(edgeConnection.TileSectionTargets, lBoard);
                for (int i = 0; i < results.Keys.Count; ++i)
                {
                    var k = results.Keys.ToList()[i];
                    if (results[k].RegionType != Origin.RegionType)
                    {
                        continue;
                    }
                    edgeConnection.TileSectionTarget = k;
                    Region root = (results[k] as MergeableRegion).GetRootRegion();
                    if (!Regions.Contains(root))
                    {
                        Regions.Add(root);
                        TargetStartPositions.Add(GetOpposetEdgePosition(i, edgeConnection.TileEdgeTarget));
                    }
                }

            }
            else
            {
                return attacks;
            }

        }
        else
        {
            // Non-field origins only attack through the middle sections, and the origin's middle
            // section type must equal Origin's type.
            if (regionType != Origin.RegionType)
            {
                return attacks;
            }
            TargetStartPositions.Add(GetOpposetEdgePosition(CenterPosition, edgeConnection.TileEdgeTarget));
            Regions.Add(lBoard.BoardState.GetRegion(edgeConnection.TileSectionTarget.RegionId));
        }

        int[] OriginMeeples = FastPoolUtil.GetArrayPlayerScores(log: false);
        Origin.GetMeeplesPointByCarcPlayer(OriginMeeples);
        for (int i = 0; i < Regions.Count; ++i)
        {
            scoreByPlayer.Clear();
            // Skipped targets: non-mergeable regions, regions without owners, and regions of
            // another type than Origin.
            if (!(Regions[i] is MergeableRegion))
            {
                continue;
            }
            Region target = (Regions[i] as MergeableRegion).GetRootRegion();
            if (target.GetRegionOwners().Count == 0)
            {
                continue;
            }
            if (target.RegionType != Origin.RegionType)
            {
                continue;
            }

            // Scores are computed against the target's root, so a target already merged elsewhere
            // is valued as a whole.
            var sc = GetScoreGainByPlayer(Origin, target);
            var psc = GetPotentielScoreGainByPlayer(Origin, target);
            List<CarcPlayer> MergedOwner = new List<CarcPlayer>();
            GetMergedRegionOwners(MergedOwner, Origin, target);
            Vector2 TargetStartPosition = TargetStartPositions[i];

            int[] TargetMeeples = FastPoolUtil.GetArrayPlayerScores(log: false);
            target.GetMeeplesPointByCarcPlayer(TargetMeeples);
            // Combines target and origin meeple points per player index, matching the sums
            // GetMergedRegionOwners uses.
            for (int j = 0; j < TargetMeeples.Length; ++j)
            {
                TargetMeeples[j] += OriginMeeples[j];
            }
            int MaxMeeples = 0;
            for (int j = 0; j < TargetMeeples.Length; ++j)
            {
                if (TargetMeeples[j] == 0)
                {
                    continue;
                }
                int val = TargetMeeples[j];
                if (val > MaxMeeples)
                {
                    MaxMeeples = val;
                }

            }

            // Records each player's combined points; players with none are left out.
            for (int j = 0; j < TargetMeeples.Length; ++j)
            {
                if (TargetMeeples[j] == 0)
                {
                    continue;
                }
                int val = TargetMeeples[j];
                CarcPlayer owner = MonoSingleton<GameManager>.Instance.GameInfo.GetCarcPlayer(j);
                scoreByPlayer.Add(owner, val);
            }
            FastPoolUtil.Put(TargetMeeples, log: false);
            result = new AttackData();
            result.EdgeConnection = edgeConnection;
            result.Origin = aOriginPosition;
            result.NextTile = aFreePosition;
            result.Target = aTargetPosition;
            // RegionType comes from the origin's middle section, which in the field case can be
            // Road while OriginRegion is a field.
            result.RegionType = regionType;
            result.OriginRegion = Origin;
            result.AttackedRegion = target;
            result.OwnershipPoints = target.GetOwnershipPoints();
            result.ScoreGainByPlayer = sc;
            result.PotentielScoreGainByPlayer = psc;
            result.MeepleDiffByPlayer = scoreByPlayer;
            result.OriginStartPosition = OriginStartPosition;
            result.TargetStartPosition = TargetStartPosition;
            result.MergedOwner = MergedOwner;

            attacks.Add(result);
        }

        FastPoolUtil.Put(OriginMeeples, log: false);
        return attacks;
    }

    /// <summary>
    /// Maps an edge and a section index to a cell of the tile's 0-6 section grid: Bottom uses row
    /// 0, Top row 6, Right column 0, Left column 6, with the index shifted by 2; Top with index 1
    /// gives (6,3).
    /// </summary>
    private static Vector2 GetOpposetEdgePosition(int i, ETileEdge aTileEdge)
    {
        Vector2 aPositionTarget = Vector2.zero;
        switch (aTileEdge)
        {
            case ETileEdge.Bottom:
                aPositionTarget.x = 0;
                aPositionTarget.y = i + 2;
                break;
            case ETileEdge.Top:
                aPositionTarget.x = 6;
                aPositionTarget.y = i + 2;
                break;
            case ETileEdge.Right:
                aPositionTarget.x = i + 2;
                aPositionTarget.y = 0;
                break;
            case ETileEdge.Left:
                aPositionTarget.x = i + 2;
                aPositionTarget.y = 6;
                break;
        }
        return aPositionTarget;
    }

    /// <summary>
    /// Reports regions that filling the free cell could block: the target's facing middle section
    /// is castle or road while the origin's facing section is not the same kind. One BlockData per
    /// owner of such a region that still has open edges, flagged when that owner is
    /// aPlayerWeWontBlock.
    /// </summary>
    public static List<BlockData> GetPossibleBlockTileConnection(BoardPosition aOriginPosition, BoardPosition aFreePosition, BoardPosition aTargetPosition, Board aBoard, CarcPlayer aPlayerWeWontBlock)
    {
        List<BlockData> results = new List<BlockData>();
        EdgeConnect edgeConnection = GetWorldEdgeToConnect(aOriginPosition, aFreePosition, aTargetPosition);
        edgeConnection.TileSectionTarget = aBoard.m_TileGrid[aTargetPosition].GetMiddleTileSection(edgeConnection.TileEdgeTarget);
        edgeConnection.TileSectionOrigin = aBoard.m_TileGrid[aOriginPosition].GetMiddleTileSection(edgeConnection.TileEdgeOrigine);

        if (edgeConnection.TileSectionTarget != null)
        {
            if ((edgeConnection.TileSectionTarget.HasType(ETileSectionType.Castle) && !edgeConnection.TileSectionOrigin.HasType(ETileSectionType.Castle))
                || (edgeConnection.TileSectionTarget.HasType(ETileSectionType.Road) && !edgeConnection.TileSectionOrigin.HasType(ETileSectionType.Road)))
            {
                Region region = aBoard.BoardState.GetRegion(edgeConnection.TileSectionTarget.RegionId);
                if (region != null && ((MergeableRegion)region)._NumberOpenEdge > 0)
                {
                    List<CarcPlayer> owners = region.GetRegionOwners();
                    for (int i = 0; i < owners.Count; ++i)
                    {
                        // Players are matched by LocalPlayerID rather than by object reference.
                        results.Add(new BlockData(region, aPlayerWeWontBlock.LocalPlayerID == owners[i].LocalPlayerID));
                    }
                }
            }
        }
        return results;
    }
    /// <summary>
    /// Empties the board so it can be refilled; CreateSoftCopy calls it first on the target board.
    /// The cursor, the container and the indicator lists are not touched here.
    /// </summary>
    public void Reset()
    {
        if (BoardState != null)
        {
            BoardState.Reset();
        }
        if (PlayedTiles != null)
        {
            PlayedTiles.Clear();
        }
        if (RemainingTiles != null)
        {
            RemainingTiles.Clear();
        }
        if (TileDatas != null)
        {
            // Each TileDatas entry loses one reference, and a copy that is not already pooled
            // returns to the pool once its count reaches 0 or below.
            foreach (var td in TileDatas.Values)
            {
                td.m_RefCount--;
                if (td.IsCopy && td.IsInPool == false && td.m_RefCount <= 0)
                {
                    FastPoolUtil.Put(td);
                }
            }

            TileDatas.Clear();
        }
        if (m_FreePos == null)
        {
            m_FreePos = new List<BoardPosition>();
        }
        else
        {
            m_FreePos.Clear();
        }
        if (m_TileGrid != null)
        {
            // Grid entries lose a second reference, matching the two increments CreateSoftCopy
            // gives a tile that is both registered and placed; this loop must run before
            // m_TileGrid.Clear.
            foreach (KeyValuePair<BoardPosition, TileData> pair in m_TileGrid)
            {
                pair.Value.m_RefCount--;
                if (pair.Value.IsCopy && pair.Value.IsInPool == false && pair.Value.m_RefCount <= 0)
                {
                    FastPoolUtil.Put(pair.Value);
                }
            }
        }
        if (m_TileGrid != null)
        {
            m_TileGrid.Clear();
        }
        // On a deep copy the setter releases the reference held through LastTilePlaced.
        LastTilePlaced = null;
        m_LastMeepleTakenBackTileKey = -1;
        m_LastMeepleTakenBackSlot = null;

        if (m_LastRegion != null)
        {
            m_LastRegion.Clear();
        }
        if (m_NewRegion != null)
        {
            m_NewRegion.Clear();
        }
        if (m_MergeRegion != null)
        {
            m_MergeRegion.Clear();
        }
        if (m_PossibilitiesPerPosition != null)
        {
            // Returns the pooled possibility lists and pairs before the dictionary is cleared.
            this._ResetPossibilitiesPerPosition();
        }
    }
    /// <summary>
    /// Returns null when the key is unknown.
    /// </summary>
    public TileData GetTileDataByID(int aTileDataKey)
    {
        TileData td = null;
        TileDatas.TryGetValue(aTileDataKey, out td);
        return td;
    }

    /// <summary>
    /// Fills aBoardAICopy (or the game's board copy when null) with a snapshot of this board for AI
    /// simulation. Tile data and regions are copied; the container, dead-cell squares, last-region
    /// list and meeple records are shared by reference, so the copy's container Tiles still hold
    /// this board's TileData.
    /// </summary>
    public Board CreateSoftCopy(Board aBoardAICopy)
    {
        if (aBoardAICopy == null)
        {
            aBoardAICopy = MonoSingleton<GameManager>.Instance.Game.GetBoardCopy();
        }
        // Releases whatever the copy board held from a previous snapshot, returning unreferenced
        // tile copies to the pool.
        aBoardAICopy.Reset();
        foreach (TileData originalTileData in this.TileDatas.Values)
        {
            TileData lCopyTileData = originalTileData.CreateCopy();
            // First reference: the copy's TileDatas registration.
            lCopyTileData.m_RefCount++;

            aBoardAICopy.TileDatas.Add(originalTileData.m_Key, lCopyTileData);
        }
        foreach (KeyValuePair<BoardPosition, TileData> pair in this.m_TileGrid)
        {
            // Grid entries reuse the copy registered under the same key, so a placed tile and its
            // registration are one object.
            TileData t = aBoardAICopy.GetTileDataByID(pair.Value.m_Key);
            if (!t.IsCopy)
            {
                if (ApplicationManager.useDebugLog) Debug.LogError("Board::CreateSoftCopy faild to create a copy of TileData");
                t = t.CreateCopy();
            }
            aBoardAICopy.m_TileGrid[pair.Key] = t;
            // Second reference for placed tiles, undone by the grid loop in Reset.
            t.m_RefCount++;
        }

        // Regions are deep-copied against the copy board so their tile lookups resolve to the
        // copied TileData.
        aBoardAICopy.BoardState.IsCopy = true;
        foreach (Region originalRegion in this.BoardState.GetAllRegions())
        {
            Region lRegionCopy = originalRegion.CreateDeepCopy(aBoardAICopy);
            aBoardAICopy.BoardState.AddRegion(lRegionCopy);
        }

        aBoardAICopy.PlayedTiles = new List<TileData>();

        // Played and remaining lists are rebuilt from the copies by key; an unregistered key
        // throws.
        foreach (TileData td in PlayedTiles)
        {
            TileData t = aBoardAICopy.TileDatas[td.m_Key];
            aBoardAICopy.PlayedTiles.Add(t);
        }

        aBoardAICopy.RemainingTiles = new List<TileData>();

        foreach (TileData td in RemainingTiles)
        {
            TileData t = aBoardAICopy.TileDatas[td.m_Key];
            aBoardAICopy.RemainingTiles.Add(t);
        }

        aBoardAICopy.m_FreePos.AddRange(m_FreePos);
        aBoardAICopy.m_LastMeepleSlotPlaced = m_LastMeepleSlotPlaced;
        aBoardAICopy.m_LastMeeplePlaced = m_LastMeeplePlaced;
        aBoardAICopy.LastTilePlaced = m_LastTilePlaced;
        aBoardAICopy.m_DeadTileObjs = m_DeadTileObjs;
        aBoardAICopy.m_LastMeepleTakenBackTileKey = m_LastMeepleTakenBackTileKey;
        aBoardAICopy.m_LastMeepleTakenBackType = m_LastMeepleTakenBackType;
        aBoardAICopy.m_LastMeepleTakenBackSlot = m_LastMeepleTakenBackSlot;
        aBoardAICopy.m_LastRegion = m_LastRegion;
        aBoardAICopy.m_TileContainer = m_TileContainer;
        aBoardAICopy.m_Ginger = m_Ginger;
        aBoardAICopy.m_LastGingerRegion = m_LastGingerRegion;
        aBoardAICopy.m_Fairy = m_Fairy;
        aBoardAICopy.m_Dragon = m_Dragon;
        aBoardAICopy.m_DragonPath.AddRange(m_DragonPath);
        aBoardAICopy.m_CurTileIndex = m_CurTileIndex;
        aBoardAICopy.m_CurTileID = m_CurTileID;
        // Requires m_CurTileID to be a registered key, so a copy can only be taken after
        // ShowNextTile has run once.
        aBoardAICopy.CurrentTileData = aBoardAICopy.TileDatas[m_CurTileID];
        // A fresh dictionary keeps the two boards from holding the same pooled possibility lists,
        // which a reset on either side would otherwise return to the pool.
        aBoardAICopy.m_PossibilitiesPerPosition = new Dictionary<BoardPosition, List<TilePossibleEdgesPair>>();
        // Set last; LastTilePlaced above was assigned while the flag still held its earlier value.
        aBoardAICopy.IsDeepCopy = true;
        return aBoardAICopy;
    }

    /// <summary>
    /// Tears the board down at the end of a match: pooled indicators go back to the pool when a
    /// GameManager exists, placed-tile components are destroyed, collections are emptied and most
    /// set to null, then Reset runs.
    /// </summary>
    public void Clean()
    {
        //destroy objects
        if (MonoSingleton<GameManager>.IsInstantiated)
        {
            if (MonoSingleton<GameManager>.Instance.PoolCreatorGame != null)
            {
                for (int i = 0; i < m_MeepleSlotObjs.Count; ++i)
                {
                    if (m_MeepleSlotObjs[i] != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_MeepleSlotObjs[i]);
                    }
                }
                for (int i = 0; i < m_PigMeepleSlotObjs.Count; ++i)
                {
                    if (m_PigMeepleSlotObjs[i] != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_PigMeepleSlotObjs[i]);
                    }
                }
                for (int i = 0; i < m_BuilderMeepleSlotObjs.Count; ++i)
                {
                    if (m_BuilderMeepleSlotObjs[i] != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_BuilderMeepleSlotObjs[i]);
                    }
                }
                for (int i = 0; i < m_FairyMeepleSlotObjs.Count; ++i)
                {
                    if (m_FairyMeepleSlotObjs[i] != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_FairyMeepleSlotObjs[i]);
                    }
                }
                for (int i = 0; i < m_DragonMeepleSlotObjs.Count; ++i)
                {
                    if (m_DragonMeepleSlotObjs[i] != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_DragonMeepleSlotObjs[i]);
                    }
                }
                for (int i = 0; i < m_AbbotTakeBackSlotObjs.Count; ++i)
                {
                    if (m_AbbotTakeBackSlotObjs[i] != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_AbbotTakeBackSlotObjs[i]);
                    }
                }
                for (int i = 0; i < m_PrincessTakeBackSlotObjs.Count; ++i)
                {
                    if (m_PrincessTakeBackSlotObjs[i] != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_PrincessTakeBackSlotObjs[i]);
                    }
                }
                // Selection, dead-cell and FX entries also check the component's gameObject before
                // returning it to the pool.
                for (int i = 0; i < m_SelectionObjs.Count; ++i)
                {
                    if (m_SelectionObjs[i] != null && m_SelectionObjs[i].gameObject != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_SelectionObjs[i].gameObject);
                    }
                }
                for (int i = 0; i < m_DeadTileObjs.Count; ++i)
                {
                    if (m_DeadTileObjs[i] != null && m_DeadTileObjs[i].gameObject != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_DeadTileObjs[i].gameObject);
                    }
                }
                for (int i = 0; i < m_TemporaryDeadTileObjs.Count; ++i)
                {
                    if (m_TemporaryDeadTileObjs[i] != null && m_TemporaryDeadTileObjs[i].gameObject != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_TemporaryDeadTileObjs[i].gameObject);
                    }
                }
                for (int i = 0; i < m_DragonHistoryFXObjs.Count; ++i)
                {
                    if (m_DragonHistoryFXObjs[i] != null && m_DragonHistoryFXObjs[i].gameObject != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_DragonHistoryFXObjs[i].gameObject);
                    }
                }
                for (int i = 0; i < m_GingerMeepleSlotObjs.Count; ++i)
                {
                    if (m_GingerMeepleSlotObjs[i] != null)
                    {
                        MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_GingerMeepleSlotObjs[i]);
                    }
                }
            }
            else
            {
                Debug.LogError("Board::Clean GameManager.Instance.PoolCreatorGame == null");
            }
        }

        if (m_LastRegion != null)
        {
            for (int i = 0; i < m_LastRegion.Count; ++i)
            {
                m_LastRegion[i] = null;
            }
            m_LastRegion.Clear();
            m_LastRegion = null;
        }
        if (m_NewRegion != null)
        {
            for (int i = 0; i < m_NewRegion.Count; ++i)
            {
                m_NewRegion[i] = null;
            }
            m_NewRegion.Clear();
            m_NewRegion = null;
        }
        if (m_MergeRegion != null)
        {
            for (int i = 0; i < m_MergeRegion.Count; ++i)
            {
                m_MergeRegion[i] = null;
            }
            m_MergeRegion.Clear();
            m_MergeRegion = null;
        }
        // Destroys the Tile component of each placed abbey tile that is not already destroyed,
        // then drops the list; HasPlayedAbbey reads null as false afterwards.
        if (PlacedAbbeyTile != null)
        {
            for (int i = 0; i < PlacedAbbeyTile.Count; ++i)
            {
                if (PlacedAbbeyTile[i] != null)
                {
                    if (!PlacedAbbeyTile[i].gameObject.IsDestroyed())
                    {
                        Destroy(PlacedAbbeyTile[i]);
                    }
                    PlacedAbbeyTile[i] = null;
                }

            }
            PlacedAbbeyTile.Clear();
            PlacedAbbeyTile = null;
        }
        if (PlacedGardenTile != null)
        {
            for (int i = 0; i < PlacedGardenTile.Count; ++i)
            {
                if (PlacedGardenTile[i] != null)
                {
                    if (!PlacedGardenTile[i].gameObject.IsDestroyed())
                    {
                        Destroy(PlacedGardenTile[i]);
                    }
                    PlacedGardenTile[i] = null;
                }

            }
            PlacedGardenTile.Clear();
            PlacedGardenTile = null;
        }
        if (PlacedRiverTile != null)
        {
            for (int i = 0; i < PlacedRiverTile.Count; ++i)
            {
                if (PlacedRiverTile[i] != null)
                {
                    if (!PlacedRiverTile[i].gameObject.IsDestroyed())
                    {
                        Destroy(PlacedRiverTile[i]);
                    }
                    PlacedRiverTile[i] = null;
                }

            }
            PlacedRiverTile.Clear();
            PlacedRiverTile = null;
        }
        if (PlacedCastleTile != null)
        {
            for (int i = 0; i < PlacedCastleTile.Count; ++i)
            {
                if (PlacedCastleTile[i] != null)
                {
                    if (!PlacedCastleTile[i].gameObject.IsDestroyed())
                    {
                        Destroy(PlacedCastleTile[i]);
                    }
                    PlacedCastleTile[i] = null;
                }

            }
            PlacedCastleTile.Clear();
            PlacedCastleTile = null;
        }
        if (PlacedRoadTile != null)
        {
            for (int i = 0; i < PlacedRoadTile.Count; ++i)
            {
                if (PlacedRoadTile[i] != null)
                {
                    if (!PlacedRoadTile[i].gameObject.IsDestroyed())
                    {
                        Destroy(PlacedRoadTile[i]);
                    }
                    PlacedRoadTile[i] = null;
                }

            }
            PlacedRoadTile.Clear();
            PlacedRoadTile = null;
        }
        if (PlayedTiles != null)
        {
            PlayedTiles.Clear();
            PlayedTiles = null;
        }
        if (RemainingTiles != null)
        {
            RemainingTiles.Clear();
            RemainingTiles = null;
        }

        // Reference counts drop here and the dictionary is then set to null, so the later Reset
        // skips its own loop and pools nothing from it.
        if (TileDatas != null)
        {
            int l = TileDatas.Count;
            foreach (var td in TileDatas.Values)
            {
                td.m_RefCount--;
            }

            TileDatas.Clear();
            TileDatas = null;
        }

        if (m_TileGrid != null)
        {
            List<BoardPosition> usedPosition = new List<BoardPosition>(m_TileGrid.Keys);
            for (int i = 0; i < usedPosition.Count; ++i)
            {
                // Same for grid entries; they are released here and the null dictionary keeps
                // Reset from releasing them again.
                m_TileGrid[usedPosition[i]].m_RefCount--;
                m_TileGrid[usedPosition[i]] = null;
            }
            usedPosition.Clear();
            usedPosition = null;

            m_TileGrid.Clear();
            m_TileGrid = null;
        }
        if (m_FreePos != null)
        {
            for (int i = 0; i < m_FreePos.Count; ++i)
            {
                m_FreePos[i] = null;
            }
            m_FreePos.Clear();
            m_FreePos = null;
        }
        if (m_MeepleSlotObjs != null)
        {
            m_MeepleSlotObjs.Clear();
        }
        if (m_PigMeepleSlotObjs != null)
        {
            m_PigMeepleSlotObjs.Clear();
        }
        if (m_BuilderMeepleSlotObjs != null)
        {
            m_BuilderMeepleSlotObjs.Clear();
        }
        if (m_FairyMeepleSlotObjs != null)
        {
            m_FairyMeepleSlotObjs.Clear();
        }
        if (m_DragonMeepleSlotObjs != null)
        {
            m_DragonMeepleSlotObjs.Clear();
        }
        if (m_SelectionObjs != null)
        {
            m_SelectionObjs.Clear();
        }
        if (m_DeadTileObjs != null)
        {
            m_DeadTileObjs.Clear();
        }
        if (m_TemporaryDeadTileObjs != null)
        {
            m_TemporaryDeadTileObjs.Clear();
        }
        if (m_DragonHistoryFXObjs != null)
        {
            m_DragonHistoryFXObjs.Clear();
        }
        if (m_AbbotTakeBackSlotObjs != null)
        {
            m_AbbotTakeBackSlotObjs.Clear();
        }
        if (m_PrincessTakeBackSlotObjs != null)
        {
            m_PrincessTakeBackSlotObjs.Clear();
        }
        m_TileContainer = null;
        if (m_PossibilitiesPerPosition != null)
        {
            this._ResetPossibilitiesPerPosition();
            m_PossibilitiesPerPosition = null;
        }
        if (m_ChanceToBlockPos != null)
        {
            m_ChanceToBlockPos.Clear();
            m_ChanceToBlockPos = null;
        }
        // Runs after the nulling above; Reset checks each collection for null and recreates
        // m_FreePos as an empty list.
        this.Reset();

        // Only exists when Initialize ran at High quality.
        if (m_Clouds != null)
        {
            Destroy(m_Clouds);
        }

    }
    /// <summary>
    /// Picks the indicator list for the meeple type; Pig, Builder, Fairy and Ginger have their own
    /// lists and every other type uses the general list.
    /// </summary>
    public void UpdateMeepleSlotObj(CarcPlayer aPlayer, EMeepleType aMeepleType)
    {
        List<GameObject> lMeepleSlotList = m_MeepleSlotObjs;
        switch (aMeepleType)
        {
            case EMeepleType.Pig:
                lMeepleSlotList = m_PigMeepleSlotObjs;
                break;
            case EMeepleType.Builder:
                lMeepleSlotList = m_BuilderMeepleSlotObjs;
                break;
            case EMeepleType.Fairy:
                lMeepleSlotList = m_FairyMeepleSlotObjs;
                break;
            case EMeepleType.Ginger:
                lMeepleSlotList = m_GingerMeepleSlotObjs;
                break;
        }
        UpdateMeepleSlotObj(aPlayer, aMeepleType, lMeepleSlotList);
    }
    /// <summary>
    /// Shows an indicator when its slot holds at most the allowed number of children and the player
    /// may place the HUD-selected type or has a meeple to put back; availability follows the HUD
    /// selection while the mask test uses aMeepleType.
    /// </summary>
    private static void UpdateMeepleSlotObj(CarcPlayer aPlayer, EMeepleType aMeepleType, System.Collections.Generic.List<UnityEngine.GameObject> aMeepleSlotObjs)
    {
        bool lCanPlaceMeepleType = aPlayer.HasMeepleTypeAvailable(MonoSingleton<GameManager>.Instance.Game.HUD.SelectedType);
        bool lIsMeepleForPutBack = ((CarcAgent)aPlayer.Agent).m_CurMeeple != null && ((CarcAgent)aPlayer.Agent).m_CurMeeple.MeepleObject != null;
        // The indicator is itself a child of the slot, so limit 1 means an empty slot; a Fairy
        // joins a slot that already holds a meeple, hence 2.
        int meepleOnTileLimit = MonoSingleton<GameManager>.Instance.Game.HUD.SelectedType == EMeepleType.Fairy ? 2 : 1;
        for (int i = 0; i < aMeepleSlotObjs.Count; ++i)
        {
            MeepleSlotObj msl = aMeepleSlotObjs[i].GetComponent<MeepleSlotObj>();
            if (aMeepleSlotObjs[i].transform.parent.childCount <= meepleOnTileLimit)
            {
                if ((lCanPlaceMeepleType || lIsMeepleForPutBack) && msl.MeepleMask.HasFlag(aMeepleType))
                {
                    msl.ShowMesh();
                }
            }
            else
            {
                // Take-back markers stay visible on occupied slots because they point at the
                // meeple already there.
                if (!msl.mIsAMeepleTakeBack)
                {
                    msl.HideMesh();
                }

            }
        }
    }

    /// <summary>
    /// Only the general slot list is hidden; pig, builder, fairy and ginger indicators keep their
    /// state.
    /// </summary>
    public void HideAllMeepleSlotMesh()
    {
        for (int i = 0; i < m_MeepleSlotObjs.Count; ++i)
        {
            MeepleSlotObj msl = m_MeepleSlotObjs[i].GetComponent<MeepleSlotObj>();
            msl.HideMesh();
        }
    }

    /// <summary>
    /// True when the player has meeples left and at least one type with a positive count fits a
    /// free slot; a Volcano tile refuses all meeples.
    /// </summary>
    public bool CanPlaceMeepleOnCurrentTile(CarcPlayer aPlayer)
    {
        // The Volcano prevents all meeples from being placed
        if (aPlayer.MeepleCountLeft <= 0 ||
            CurrentTile.m_TileData.SpecialTileType == ETileSpecialType.Volcano)
        {
            return false;
        }

        List<MeepleSlot> l1FreeMeepleSlots = FastPoolUtil.GetListMeepleSlot(log: false);
        List<MeepleSlot> l2FreeMeepleSlots = FastPoolUtil.GetListMeepleSlot(log: false);
        List<MeepleSlot> allMeepleSlots = FastPoolUtil.GetListMeepleSlot(log: false);
        // Slots are computed on the game's live board rather than on this instance.
        Tile.GetFreeMeepleSlot(CurrentTile.m_TileData, MonoSingleton<GameManager>.Instance.Game.Board, allMeepleSlots, ref l1FreeMeepleSlots, ref l2FreeMeepleSlots, false);

        // A Portal tile lets a meeple go to any tile, so free slots of every registered tile of
        // the live board are added without duplicates.
        if (CurrentTile.m_TileData.SpecialTileType == ETileSpecialType.Portal)
        {
            foreach (TileData aCurrentTileData in MonoSingleton<GameManager>.Instance.Game.Board.TileDatas.Values)
            {
                List<MeepleSlot> lTmp = FastPoolUtil.GetListMeepleSlot(log: false);
                Tile.GetFreeMeepleSlot(aCurrentTileData, MonoSingleton<GameManager>.Instance.Game.Board, lTmp, ref l1FreeMeepleSlots, ref l2FreeMeepleSlots, true);
                allMeepleSlots.AddRangeUnique(lTmp);
                FastPoolUtil.Put(lTmp, log: false);

            }
        }
        bool lCanPlaceMeeple = false;
        foreach (var item in aPlayer.MeeplesLeft)
        {
            if (item.Value > 0)
            {
                // Stops at the first meeple type with stock that fits a slot.
                if (Tile.CanPlaceMeeple(item.Key, allMeepleSlots, l1FreeMeepleSlots, l2FreeMeepleSlots))
                {
                    lCanPlaceMeeple = true;
                    break;
                }
            }
        }

        FastPoolUtil.Put(l1FreeMeepleSlots, log: false);
        FastPoolUtil.Put(l2FreeMeepleSlots, log: false);
        FastPoolUtil.Put(allMeepleSlots, log: false);

        return lCanPlaceMeeple;
    }
    /// <summary>
    /// Always clears all five indicator lists first so repeated calls do not stack indicators.
    /// </summary>
    public void SetActiveGingerMeepleSlotObj(bool aShow)
    {
        if (aShow)
        {
            DestroyAndHideMeepleSlots();
            CreateAndShowGingerMeepleSlot();
        }
        else
        {
            DestroyAndHideMeepleSlots();
        }
    }
    /// <summary>
    /// Same clear-then-build pattern for the player's own slots; aPlayer is not used by the
    /// clearing step.
    /// </summary>
    public void SetActiveMeepleSlotObj(bool aShow, CarcPlayer aPlayer)
    {
        if (aShow)
        {
            DestroyAndHideMeepleSlots(aPlayer);
            CreateAndShowMeepleSlots(aPlayer);

        }
        else
        {
            DestroyAndHideMeepleSlots(aPlayer);
        }
    }
    /// <summary>
    /// Remembers what is shown so a repeated call with the same value returns immediately.
    /// </summary>
    private bool m_ShowingPrincessTakeBackIndicator;
    private bool m_ShowingAbbotTakeBackIndicator;
    /// <summary>
    /// Shows or removes take-back markers on followers in the princess castle of the current tile;
    /// aAgent is not read.
    /// </summary>
    public void SetActivePrincessMeepleTakeBack(bool aShow, CarcAgent aAgent)
    {
        if (m_ShowingPrincessTakeBackIndicator == aShow)
        {
            return;
        }
        m_ShowingPrincessTakeBackIndicator = aShow;
        if (aShow)
        {
            List<MeepleData> lResults = FastPoolUtil.GetListMeepleData(log: false);
            GetPrincessTakeBackMeeples(lResults);
            foreach (var mdt in lResults)
            {
                if (mdt == null)
                {
                    continue;
                }
                // A slot with no child has no meeple object to mark, so it is skipped.
                if (mdt.MeepleSlot.transform.childCount == 0)
                {
                    continue;
                }
                GameObject lMeepleTakeBackMesh = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.EMeepleTakeBack);
                MeepleSlotObj lMeepleSlotObj = lMeepleTakeBackMesh.GetComponent<MeepleSlotObj>();
                lMeepleSlotObj.gameObject.SetActive(true);
                lMeepleSlotObj.ShowMesh();
                lMeepleSlotObj.SetMeepleType(mdt.MeepleType);
                lMeepleSlotObj.MeepleMask = mdt.MeepleSlot.MeepleType;
                lMeepleSlotObj.SetColor(mdt.Owner.PlayerColor);
                lMeepleSlotObj.mIsAMeepleTakeBack = true;
                // Parenting the marker under the slot makes it a child, which the childCount tests
                // in UpdateMeepleSlotObj count.
                lMeepleTakeBackMesh.transform.SetParent(mdt.MeepleSlot.transform);
                lMeepleTakeBackMesh.transform.localPosition = new Vector3(0, 0, 0);
                lMeepleTakeBackMesh.transform.localRotation = Quaternion.identity;
                m_PrincessTakeBackSlotObjs.Add(lMeepleTakeBackMesh);
            }
            FastPoolUtil.Put(lResults, log: false);
        }
        else
        {
            foreach (var go in m_PrincessTakeBackSlotObjs)
            {
                MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(go);
            }
            m_PrincessTakeBackSlotObjs.Clear();
        }
    }

    /// <summary>
    /// Shows a take-back marker on the abbot's slot of the human agent; the cast to HumanAgent
    /// means the agent must be one.
    /// </summary>
    public void SetActiveAbbotTakeBack(bool aShow, CarcAgent aAgent)
    {
        if (m_ShowingAbbotTakeBackIndicator == aShow)
        {
            return;
        }
        m_ShowingAbbotTakeBackIndicator = aShow;
        if (aShow)
        {
            if (((HumanAgent)aAgent).MeepleSlotWithAbbot == null)
            {
                return;
            }
            List<MeepleSlot> lResults = FastPoolUtil.GetListMeepleSlot(log: false);
            Tile.GetFreeMeepleSlot(lResults, ((HumanAgent)aAgent).MeepleSlotWithAbbot.TileDataRef, MonoSingleton<GameManager>.Instance.Game.Board, EMeepleType.Abbot);
            for (int i = 0; i < lResults.Count; ++i)
            {
                // Only the first slot accepting an abbot and holding a child gets a marker,
                // because the loop breaks after it.
                if (lResults[i].MeepleType.HasFlag(EMeepleType.Abbot) && lResults[i].transform.childCount != 0)
                {
                    GameObject lMeepleTakeBackMesh = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.EMeepleTakeBack);
                    MeepleSlotObj lMeepleSlotObj = lMeepleTakeBackMesh.GetComponent<MeepleSlotObj>();
                    lMeepleSlotObj.MeepleMask = lResults[i].MeepleType;
                    lMeepleSlotObj.SetColor(((CarcPlayer)aAgent.Player).PlayerColor);
                    lMeepleSlotObj.mIsAMeepleTakeBack = true;
                    lMeepleTakeBackMesh.transform.SetParent(lResults[i].transform);
                    lMeepleTakeBackMesh.transform.localPosition = new Vector3(0, 0, 0);
                    lMeepleTakeBackMesh.transform.localRotation = Quaternion.identity;
                    m_AbbotTakeBackSlotObjs.Add(lMeepleTakeBackMesh);
                    break;
                }
            }
            FastPoolUtil.Put(lResults, log: false);
        }
        else
        {
            foreach (var go in m_AbbotTakeBackSlotObjs)
            {
                MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(go);
            }
            m_AbbotTakeBackSlotObjs.Clear();
        }
    }
    /// <summary>
    /// Places a red indicator on the dragon slot of each neighbour the dragon may move to; bit i of
    /// the mask matches offset i of DirectionUtils.AllAdjacentTileOffsetPositions.
    /// </summary>
    public void SetActiveDragonMovementIndicators(bool aShow)
    {
        if (aShow)
        {
            EDirectionFlag Directions = this.GetAvailableDragonMoves();
            for (int i = 0; i < DirectionUtils.AdjacentAxisAlignedCount; ++i)
            {
                if ((Directions & (EDirectionFlag)(1 << i)) == 0)
                {
                    continue;
                }

                BoardPosition aPosition = DirectionUtils.AllAdjacentTileOffsetPositions[i];
                BoardPosition aDragonPosition = m_Dragon.MeepleSlot.TileDataRef.Position;
                BoardPosition adjacentTileBoardPosition = FastPoolUtil.GetBoardPosition(aDragonPosition.x + aPosition.x, aDragonPosition.y + aPosition.y, log: false);
                // During a tutorial step that forces the dragon, a neighbour differing from the
                // forced cell on both axes gets no indicator.
                if (LorvaTor.TutorialModule.LHTutorialManager.Instance != null
                    && LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.CurrentStep != null
                    && LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.CurrentStep.ForceDragonMovement
                    && LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.CurrentStep.DragonPosition.x != adjacentTileBoardPosition.x
                    && LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.CurrentStep.DragonPosition.y != adjacentTileBoardPosition.y)
                {
                    FastPoolUtil.Put(adjacentTileBoardPosition, log: false);
                    continue;
                }
                // The neighbour is known to be occupied because GetAvailableDragonMoves only sets
                // bits for cells found in TileGrid.
                TileData aCurrentTileData = this.TileGrid[adjacentTileBoardPosition];

                MeepleSlot dragonSlot = aCurrentTileData.m_MeepleSlot.Find((MeepleSlot m) => { return m.MeepleSlotType == EMeepleSlotType.Dragon; });

                GameObject lMeepleTakeBackMesh = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.EMeepleSlot);
                MeepleSlotObj lMeepleSlotObj = lMeepleTakeBackMesh.GetComponent<MeepleSlotObj>();
                lMeepleSlotObj.gameObject.SetActive(true);
                lMeepleSlotObj.ShowMesh();
                lMeepleSlotObj.SetMeepleType(EMeepleType.Dragon);
                lMeepleSlotObj.MeepleMask = dragonSlot.MeepleType;
                Color dragonMoveIndicatiorColor = Color.red;
                lMeepleSlotObj.SetColor(Color.red);
                lMeepleTakeBackMesh.transform.SetParent(dragonSlot.transform);
                lMeepleTakeBackMesh.transform.localPosition = new Vector3(0, 0, 0);
                lMeepleTakeBackMesh.transform.localRotation = Quaternion.identity;
                m_DragonMeepleSlotObjs.Add(lMeepleTakeBackMesh);
                FastPoolUtil.Put(adjacentTileBoardPosition, log: false);
            }
        }
        else
        {
            foreach (var go in m_DragonMeepleSlotObjs)
            {
                MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(go);
            }
            m_DragonMeepleSlotObjs.Clear();
        }
    }
    /// <summary>
    /// An indicator stays visible while it is the only child of its slot and is hidden once the
    /// dragon or another object joins it.
    /// </summary>
    public void UpdateDragonMovementIndicators()
    {
        int meepleOnTileLimit = 1;
        foreach (var go in m_DragonMeepleSlotObjs)
        {
            MeepleSlotObj lMeepleSlotObj = go.GetComponent<MeepleSlotObj>();
            if (go.transform.parent.childCount <= meepleOnTileLimit)
            {
                lMeepleSlotObj.ShowMesh();
            }
            else
            {
                lMeepleSlotObj.HideMesh();
            }
        }
    }
    public void UpdateGingerPlacementIndicators()
    {
        int meepleOnTileLimit = 1;
        foreach (var go in m_GingerMeepleSlotObjs)
        {
            MeepleSlotObj lMeepleSlotObj = go.GetComponent<MeepleSlotObj>();
            if (go.transform.parent.childCount <= meepleOnTileLimit)
            {
                lMeepleSlotObj.ShowMesh();
            }
            else
            {
                lMeepleSlotObj.HideMesh();
            }
        }
    }
    /// <summary>
    /// Shows the indicator list that matches the selected type and hides the others; take-back
    /// markers are shown for pig, builder and the default follower types and removed for fairy and
    /// ginger.
    /// </summary>
    public void ChangeMeepleSlots(EMeepleType aMeepleType, CarcAgent aAgent)
    {
        switch (aMeepleType)
        {
            case EMeepleType.Pig:
                HideMeepleSlots(m_MeepleSlotObjs);
                HideMeepleSlots(m_BuilderMeepleSlotObjs);
                HideMeepleSlots(m_FairyMeepleSlotObjs);
                HideMeepleSlots(m_GingerMeepleSlotObjs);
                ShowMeepleSlots(m_PigMeepleSlotObjs, aMeepleType);
                this.SetActiveAbbotTakeBack(true, aAgent);
                SetActivePrincessMeepleTakeBack(true, aAgent);
                break;
            case EMeepleType.Builder:
                HideMeepleSlots(m_MeepleSlotObjs);
                HideMeepleSlots(m_PigMeepleSlotObjs);
                HideMeepleSlots(m_FairyMeepleSlotObjs);
                HideMeepleSlots(m_GingerMeepleSlotObjs);
                ShowMeepleSlots(m_BuilderMeepleSlotObjs, aMeepleType);
                this.SetActiveAbbotTakeBack(true, aAgent);
                SetActivePrincessMeepleTakeBack(true, aAgent);
                break;
            case EMeepleType.Fairy:
                HideMeepleSlots(m_MeepleSlotObjs);
                HideMeepleSlots(m_PigMeepleSlotObjs);
                HideMeepleSlots(m_BuilderMeepleSlotObjs);
                HideMeepleSlots(m_GingerMeepleSlotObjs);
                ShowMeepleSlots(m_FairyMeepleSlotObjs, aMeepleType);
                this.SetActiveAbbotTakeBack(false, aAgent);
                SetActivePrincessMeepleTakeBack(false, aAgent);
                break;
            case EMeepleType.Ginger:
                HideMeepleSlots(m_MeepleSlotObjs);
                HideMeepleSlots(m_PigMeepleSlotObjs);
                HideMeepleSlots(m_BuilderMeepleSlotObjs);
                HideMeepleSlots(m_FairyMeepleSlotObjs);
                ShowMeepleSlots(m_GingerMeepleSlotObjs, aMeepleType);
                this.SetActiveAbbotTakeBack(false, aAgent);
                SetActivePrincessMeepleTakeBack(false, aAgent);
                break;
            default:
                HideMeepleSlots(m_PigMeepleSlotObjs);
                HideMeepleSlots(m_BuilderMeepleSlotObjs);
                HideMeepleSlots(m_FairyMeepleSlotObjs);
                HideMeepleSlots(m_GingerMeepleSlotObjs);
                // The general list also holds slots that refuse the selected type, so they are
                // switched off instead of merely left alone.
                HideOrShowMeepleSlot(m_MeepleSlotObjs, aMeepleType);
                this.SetActiveAbbotTakeBack(true, aAgent);
                SetActivePrincessMeepleTakeBack(true, aAgent);
                break;
        }
    }

    /// <summary>
    /// Deactivates indicators whose slot mask lacks the type and activates and retypes the rest;
    /// ShowMeepleSlots below leaves non-matching ones in their current state.
    /// </summary>
    private static void HideOrShowMeepleSlot(List<GameObject> meepleSlotObjs, EMeepleType aMeepleType)
    {
        for (int i = 0; i < meepleSlotObjs.Count; ++i)
        {
            MeepleSlot meepleslotParent = meepleSlotObjs[i].transform.parent.GetComponent<MeepleSlot>();
            if (!meepleslotParent.MeepleType.HasFlag(aMeepleType))
            {
                meepleSlotObjs[i].SetActive(false);
            }
            else
            {
                meepleSlotObjs[i].SetActive(true);
                MeepleSlotObj meepleslot = meepleSlotObjs[i].GetComponent<MeepleSlotObj>();
                meepleslot.SetMeepleType(aMeepleType);
                meepleslot.ShowMesh();
            }
        }
    }
    private static void ShowMeepleSlots(List<GameObject> meepleSlotObjs, EMeepleType aMeepleType)
    {
        for (int i = 0; i < meepleSlotObjs.Count; ++i)
        {
            MeepleSlot meepleslotParent = meepleSlotObjs[i].transform.parent.GetComponent<MeepleSlot>();
            if (meepleslotParent.MeepleType.HasFlag(aMeepleType))
            {
                meepleSlotObjs[i].SetActive(true);
                MeepleSlotObj meepleslot = meepleSlotObjs[i].GetComponent<MeepleSlotObj>();
                meepleslot.SetMeepleType(aMeepleType);
                meepleslot.ShowMesh();
            }
        }
    }
    private static void HideMeepleSlots(List<GameObject> meepleSlotObjs)
    {
        for (int i = 0; i < meepleSlotObjs.Count; ++i)
        {
            MeepleSlotObj lMeepleSlot = meepleSlotObjs[i].GetComponent<MeepleSlotObj>();
            lMeepleSlot.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Builds ginger indicators on the lowest-valued slot of each eligible castle region, in a
    /// fixed brown colour, then selects the Ginger view for the current player.
    /// </summary>
    private void CreateAndShowGingerMeepleSlot()
    {
        List<MeepleSlot> allMeepleSlots = FastPoolUtil.GetListMeepleSlot(log: false);
        GetFreeGingerMeepleSlots(allMeepleSlots, true);
        CreateMeepleSlotObj(allMeepleSlots, new Color(0.58f, 0.223f, 0.094f, 1), ref m_GingerMeepleSlotObjs);
        ChangeMeepleSlots(EMeepleType.Ginger, (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent);
        FastPoolUtil.Put(allMeepleSlots, log: false);
    }

    /// <summary>
    /// Builds general, pig, builder and fairy indicator lists for the current tile and shows the
    /// set matching the HUD selection. The pooled slot lists go back to the pool after the
    /// indicators are made.
    /// </summary>
    private void CreateAndShowMeepleSlots(CarcPlayer aPlayer)
    {
        List<MeepleSlot> l1MeepleSlots = FastPoolUtil.GetListMeepleSlot(log: false);
        List<MeepleSlot> l2MeepleSlots = FastPoolUtil.GetListMeepleSlot(log: false);
        List<MeepleSlot> allMeepleSlots = FastPoolUtil.GetListMeepleSlot(log: false);
        // Fills allMeepleSlots plus the two extra lists passed by reference; the first extra list
        // becomes pig indicators and the second builder indicators.
        Tile.GetFreeMeepleSlot(CurrentTileData, this, allMeepleSlots, ref l1MeepleSlots, ref l2MeepleSlots, false);

        // On a Portal tile, free slots of every other played tile are added to the general list.
        if (CurrentTile.m_TileData.SpecialTileType == ETileSpecialType.Portal)
        {
            foreach (TileData aCurrentTileData in this.PlayedTiles)
            {
                if (aCurrentTileData == CurrentTileData)
                {
                    continue;
                }
                List<MeepleSlot> lTmp = FastPoolUtil.GetListMeepleSlot(log: false);
                Tile.GetFreeMeepleSlot(aCurrentTileData, this, lTmp, ref l1MeepleSlots, ref l2MeepleSlots, true);
                allMeepleSlots.AddRange(lTmp);
                FastPoolUtil.Put(lTmp, log: false);

            }
        }
        List<MeepleSlot> fairySlots = FastPoolUtil.GetListMeepleSlot(log: false);
        GetFreeFairyMeepleSlots(fairySlots, aPlayer);
        // A tutorial step that forces placement narrows every list to one slot, found by tile name
        // when given or on the current tile otherwise, at the step's slot index.
        if (LorvaTor.TutorialModule.LHTutorialManager.Instance != null
            && LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.NextStep != null
            && LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.NextStep.ForceMeeplePlacement)
        {
            TileData aCurrentTileData;
            if (!string.IsNullOrEmpty(LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.NextStep.MeepleSlotTileName))
            {
                aCurrentTileData = this.GetTileByName(LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.NextStep.MeepleSlotTileName).m_TileData;
            }
            else
            {
                aCurrentTileData = CurrentTileData;
            }
            MeepleSlot meepleSlotToPlayOn = aCurrentTileData.m_MeepleSlot[LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.NextStep.MeeplePositionIndex];
            allMeepleSlots.RemoveAll((m) => { return m != meepleSlotToPlayOn; });
            l1MeepleSlots.RemoveAll((m) => { return m != meepleSlotToPlayOn; });
            l2MeepleSlots.RemoveAll((m) => { return m != meepleSlotToPlayOn; });
            fairySlots.RemoveAll((m) => { return m != meepleSlotToPlayOn; });
        }
        CreateMeepleSlotObj(allMeepleSlots, aPlayer.PlayerColor, ref m_MeepleSlotObjs);
        CreateMeepleSlotObj(l1MeepleSlots, aPlayer.PlayerColor, ref m_PigMeepleSlotObjs);
        CreateMeepleSlotObj(l2MeepleSlots, aPlayer.PlayerColor, ref m_BuilderMeepleSlotObjs);
        CreateMeepleSlotObj(fairySlots, aPlayer.PlayerColor, ref m_FairyMeepleSlotObjs);
        ChangeMeepleSlots(MonoSingleton<GameManager>.Instance.Game.HUD.SelectedType, (CarcAgent)aPlayer.Agent);
        FastPoolUtil.Put(l1MeepleSlots, log: false);
        FastPoolUtil.Put(l2MeepleSlots, log: false);
        FastPoolUtil.Put(allMeepleSlots, log: false);
        FastPoolUtil.Put(fairySlots, log: false);
    }

    /// <summary>
    /// One pooled indicator per slot, parented at the slot origin with the slot's accepted types as
    /// mask and coloured for the player.
    /// </summary>
    private static void CreateMeepleSlotObj(List<MeepleSlot> aMeepleSlots, Color aMeepleColor, ref List<GameObject> aMeepleSlotObjs)
    {
        for (int i = 0; i < aMeepleSlots.Count; ++i)
        {
            GameObject lMeepleSlotMesh = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.EMeepleSlot);
            MeepleSlotObj lMeepleSlotObj = lMeepleSlotMesh.GetComponent<MeepleSlotObj>();
            lMeepleSlotObj.MeepleMask = aMeepleSlots[i].MeepleType;
            lMeepleSlotObj.SetColor(aMeepleColor);
            lMeepleSlotMesh.transform.SetParent(aMeepleSlots[i].transform);
            lMeepleSlotMesh.transform.localPosition = new Vector3(0, 0, 0);
            lMeepleSlotMesh.transform.localRotation = Quaternion.identity;
            aMeepleSlotObjs.Add(lMeepleSlotMesh);
        }
    }

    /// <summary>
    /// Returns general, pig, builder, fairy and ginger indicators to the pool; take-back and dragon
    /// indicators are handled by their own methods.
    /// </summary>
    private void DestroyAndHideMeepleSlots(CarcPlayer aPlayer = null)
    {
        DestroyMeepleSlotObj(ref m_MeepleSlotObjs);
        DestroyMeepleSlotObj(ref m_PigMeepleSlotObjs);
        DestroyMeepleSlotObj(ref m_BuilderMeepleSlotObjs);
        DestroyMeepleSlotObj(ref m_FairyMeepleSlotObjs);
        DestroyMeepleSlotObj(ref m_GingerMeepleSlotObjs);
    }
    private static void DestroyMeepleSlotObj(ref List<GameObject> aMeepleSlotObjs)
    {
        for (int i = 0; i < aMeepleSlotObjs.Count; ++i)
        {
            MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(aMeepleSlotObjs[i]);
        }
        aMeepleSlotObjs.Clear();
    }
    /// <summary>
    /// Adds a pooled selection square for a cell; only the live board moves it, along the board's
    /// right axis for x and forward axis for y, 0.05 above the surface and turned 45° about Y.
    /// </summary>
    public void AddSelectionObj(BoardPosition aBoardPos)
    {
        GameObject gameObj = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.ESelectionTile);
        gameObj.transform.SetParent(m_ParentPossiblePlaces);
        SelectionSquare lSelectionSquare = gameObj.GetComponent<SelectionSquare>();
        // Stores the caller's position object itself, whereas AddDeadTileObj stores a copy.
        lSelectionSquare.Position = aBoardPos;

        if (!IsDeepCopy)
        {
            lSelectionSquare.transform.position = aBoardPos.x * transform.right + aBoardPos.y * transform.forward + Vector3.up * 0.05f;
        }
        lSelectionSquare.transform.rotation = Quaternion.Euler(new Vector3(0, 45, 0));
        m_SelectionObjs.Add(lSelectionSquare);
    }
    public void ShowAllSelectionObj()
    {
        for (int i = 0; i < m_SelectionObjs.Count; ++i)
        {
            SelectionSquare lSelection = m_SelectionObjs[i];
            lSelection.gameObject.SetActive(true);
        }
    }
    public void ReturnAllSelectionObjsToPool()
    {
        for (int i = 0; i < m_SelectionObjs.Count; ++i)
        {
            MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_SelectionObjs[i].gameObject);
        }
        m_SelectionObjs.Clear();
    }
    /// <summary>
    /// First square whose Position compares equal to aPos, or null.
    /// </summary>
    public SelectionSquare GetSelectionSquare(BoardPosition aPos)
    {
        return m_SelectionObjs.Find(x => x.Position.CompareTo(aPos) == 0);
    }

    public GameObject GetSelectionObj(BoardPosition aPos)
    {
        SelectionSquare ss = GetSelectionSquare(aPos);
        return ss == null ? null : ss.gameObject;
    }

    /// <summary>
    /// Does nothing when no square sits at aPos.
    /// </summary>
    public void RemoveSelectionObj(BoardPosition aPos)
    {
        SelectionSquare ss = GetSelectionSquare(aPos);
        if (ss != null)
        {
            m_SelectionObjs.Remove(ss);
            MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(ss.gameObject);
        }
    }

    /// <summary>
    /// Appends the followers and big followers in the castle that holds the princess on the given
    /// tile (the current tile by default); nothing is added unless the PrincessAndDragon expansion
    /// is active, and result is not cleared first.
    /// </summary>
    public void GetPrincessTakeBackMeeples(List<MeepleData> result, TileData aTileData = null)
    {
        if (aTileData == null)
        {
            aTileData = this.CurrentTile.m_TileData;
        }
        if (!MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon))
        {
            return;
        }

        TileSection castleSection = null;
        // Find a castle
        foreach (MeepleSlot ms in aTileData.m_MeepleSlot)
        {
            // Only the first castle slot whose section carries the CastlePrincess flag is used.
            if (ms.MeepleSlotType == EMeepleSlotType.Castle)
            {
                TileSection lSection = Tile.GetSection(aTileData, ms.m_AssociatedRegion);
                if (MaskFlag.HasFlag(lSection.m_TileSectionType, ETileSectionType.CastlePrincess))
                {
                    castleSection = lSection;
                    break;
                }
            }
        }
        if (castleSection != null)
        {
            // Meeples are read from the root region, so the whole connected castle counts, not
            // just this tile's part.
            MergeableRegion castleRegion = (MergeableRegion)this.BoardState.GetRegion(castleSection.RegionId).GetRootRegion();
            foreach (var item in castleRegion._Meeples)
            {
                switch (item.MeepleType)
                {
                    case EMeepleType.Follower:
                    case EMeepleType.BigFollower:
                        result.Add(item);
                        break;
                }
            }
        }
    }

    public bool CanPrincessTakeBack()
    {
        List<MeepleData> lResults = FastPoolUtil.GetListMeepleData(log: false);
        GetPrincessTakeBackMeeples(lResults);
        int lResultCount = lResults.Count;
        FastPoolUtil.Put(lResults, log: false);
        return lResultCount > 0;
    }

    /// <summary>
    /// Scores a ginger slot as its tile's slot count plus 10 per occupied slot; a tile with 4 slots
    /// and 1 occupied scores 14. Lower scores win in GetFreeGingerMeepleSlots.
    /// </summary>
    private int GetGingerSlotValus(MeepleSlot currentSlot)
    {
        int val = 0;
        List<MeepleSlot> allSlot = currentSlot.TileDataRef.m_MeepleSlot;
        val = allSlot.Count;
        foreach (MeepleSlot aSlot in allSlot)
        {
            if (aSlot.MeepleData != null)
            {
                val += 10;
            }
        }
        return val;
    }
    /// <summary>
    /// Returns one ginger slot per open castle region that does not contain the ginger's previous
    /// region. With OptimizedPos each region keeps its lowest-scored slot; without it the first
    /// slot found wins.
    /// </summary>
    public void GetFreeGingerMeepleSlots(List<MeepleSlot> result, bool OptimizedPos = false)
    {
        Region lRegion;
        Region lLastGingerRegion = m_LastGingerRegion;
        // Refreshes the remembered region from where the ginger stands now, before candidates are
        // filtered against it.
        if (m_Ginger != null)
        {
            lLastGingerRegion = this.BoardState.GetRootRegionByMeepleSlot(m_Ginger.MeepleSlot);
            m_LastGingerRegion = lLastGingerRegion;
        }
        Dictionary<int, KeyValuePair<MeepleSlot, int>> dictMeepleSlots = new Dictionary<int, KeyValuePair<MeepleSlot, int>>();
        // Walks the live board's placed castle tiles, not this instance's list.
        foreach (Tile tile in MonoSingleton<GameManager>.Instance.Game.Board.PlacedCastleTile)
        {
            TileData data = tile.m_TileData;
            // Regions rejected on this tile; rebuilt for every tile, so a region is re-examined
            // when it appears on another tile.
            List<int> castleRegionComputed = new List<int>();
            foreach (MeepleSlot aSlot in data.m_MeepleSlot)
            {
                if (aSlot.MeepleSlotType == EMeepleSlotType.Ginger && (m_Ginger == null || aSlot != m_Ginger.MeepleSlot))
                {
                    lRegion = this.BoardState.GetRootRegionByMeepleSlot(aSlot);
                    if (castleRegionComputed.Contains(lRegion.GUID))
                    {
                        continue;
                    }
                    if (OptimizedPos == false && dictMeepleSlots.ContainsKey(lRegion.GUID))
                    {
                        continue;
                    }

                    if (lRegion.RegionType == ERegion.Castle && !lRegion.mRegionAlreadyClosed)
                    {
                        if (lLastGingerRegion == null || !lRegion.ContainsGUIDS(lLastGingerRegion.GUID))
                        {
                            // Without optimisation every candidate gets Int32.MaxValue, so no
                            // later slot can replace the first one stored for a region.
                            int lValue = (OptimizedPos ? GetGingerSlotValus(aSlot) : Int32.MaxValue);
                            if (dictMeepleSlots.ContainsKey(lRegion.GUID))
                            {
                                if (lValue < dictMeepleSlots[lRegion.GUID].Value)
                                {
                                    dictMeepleSlots[lRegion.GUID] = new KeyValuePair<MeepleSlot, int>(aSlot, lValue);
                                }
                            }
                            else
                            {
                                dictMeepleSlots.Add(lRegion.GUID, new KeyValuePair<MeepleSlot, int>(aSlot, lValue));
                            }
                            continue;

                        }
                    }
                    // Reached only when the region failed the tests above; eligible regions
                    // continue before this line.
                    castleRegionComputed.Add(lRegion.GUID);
                }
            }
        }
        foreach (int aMeepleSlot in dictMeepleSlots.Keys)
        {
            result.Add(dictMeepleSlots[aMeepleSlot].Key);
        }
    }
    /// <summary>
    /// Lists the slots of the player's meeples in open root regions of the live board, excluding
    /// the slot where the fairy already stands; requires a Fairy entry in MeeplesLeft, whatever its
    /// count.
    /// </summary>
    public void GetFreeFairyMeepleSlots(List<MeepleSlot> result, CarcPlayer aPlayer)
    {
        if (aPlayer.MeeplesLeft.ContainsKey(EMeepleType.Fairy))
        {
            foreach (Region region in MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetAllRootRegions())
            {
                if (region.mRegionAlreadyClosed)
                {
                    continue;
                }
                foreach (MeepleData aMeeple in region._Meeples)
                {

                    if (aMeeple.Owner == aPlayer)
                    {

                        if (m_Fairy == null || m_Fairy.MeepleSlot != aMeeple.MeepleSlot)
                        {
                            result.Add(aMeeple.MeepleSlot);
                        }

                    }
                }
            }

        }
    }
    public bool CanPlaceFairy(CarcPlayer aPlayer)
    {
        List<MeepleSlot> lMeepleSlots = FastPoolUtil.GetListMeepleSlot(log: false);
        GetFreeFairyMeepleSlots(lMeepleSlots, aPlayer);
        int lResultCount = lMeepleSlots.Count;
        FastPoolUtil.Put(lMeepleSlots, log: false);
        return lResultCount > 0;
    }

    public bool CanPlaceGingerMeeple(bool optimizedPos = false)
    {
        List<MeepleSlot> lMeepleSlots = FastPoolUtil.GetListMeepleSlot(log: false);
        GetFreeGingerMeepleSlots(lMeepleSlots, optimizedPos);
        int lResultCount = lMeepleSlots.Count;
        FastPoolUtil.Put(lMeepleSlots, log: false);
        return lResultCount > 0;
    }

    /// <summary>
    /// True when the tile fits some free cell next to the region and, at that cell, in some fitting
    /// rotation, joins the region. Leaves aTileData's Position and Rotation at the last values
    /// tried.
    /// </summary>
    public static bool CanTileConnectToRegion(TileData aTileData, Board aBoard, Region aRegion, List<BoardPosition> aSpecificPositions = null)
    {

        ETileSectionType tileSectionType = ETileSectionType.None;
        switch (aRegion.RegionType)
        {
            case ERegion.Abbey:
                tileSectionType = ETileSectionType.Abbey;
                break;
            case ERegion.Castle:
                tileSectionType = ETileSectionType.Castle;
                break;
            case ERegion.Road:
                tileSectionType = ETileSectionType.Road;
                break;
            case ERegion.Field:
                tileSectionType = ETileSectionType.Field;
                break;
            case ERegion.Garden:
                tileSectionType = ETileSectionType.Garden;
                break;
        }
        // Region types without a matching section type cannot be tested.
        if (tileSectionType == ETileSectionType.None)
        {//No valid tile section type to test the region.
            return false;
        }

        List<TileData> results = FastPoolUtil.GetListTileData(log: false);

        for (int i = 0; i < aBoard.m_FreePos.Count; ++i)
        {
            BoardPosition lPosition = aBoard.m_FreePos[i];
            // When specific cells are given, only free cells with the same coordinates are
            // considered.
            if (aSpecificPositions != null)
            {
                bool lFound = false;
                for (int j = 0; j < aSpecificPositions.Count; ++j)
                {
                    if (aSpecificPositions[j].x == lPosition.x && aSpecificPositions[j].y == lPosition.y)
                    {
                        lFound = true;
                        break;
                    }
                }
                if (!lFound)
                {
                    continue;
                }
            }
            // Only side neighbours belonging to the region are kept, and the fit test below checks
            // against these alone.
            aBoard.GetAdjacentSideTilesWithRegion(results, lPosition, aRegion);

            if (results.Count <= 0)
            {
                continue;
            }

            TileConnection tile_connection = Board.GetTileConnection(lPosition, aTileData, aBoard, results);
            if (tile_connection.m_Rotation == ETileEdgeFlag.None)
            {
                continue;
            }

            // Abbey and garden regions need the tile within distance 1 of their middle tile; the
            // cell was set as Position by GetTileConnection.
            if (tileSectionType == ETileSectionType.Abbey)
            {
                if (aTileData.Distance(((AbbeyRegion)aRegion).MiddleTile) <= 1)
                {
                    FastPoolUtil.Put(results, log: false);
                    return true;
                }

            }
            else if (tileSectionType == ETileSectionType.Garden)
            {
                if (aTileData.Distance(((GardenRegion)aRegion).MiddleTile) <= 1)
                {
                    FastPoolUtil.Put(results, log: false);
                    return true;
                }
            }
            else
            {
                // A copy is stored so later edits of aTileData.Position do not change the
                // free-cell entry.
                aTileData.Position = new BoardPosition(lPosition);
                for (int j = 0; j < 4; j++)
                {
                    if ((tile_connection.m_Rotation & (ETileEdgeFlag)(1 << j)) == 0)
                    {
                        continue;
                    }
                    ETileEdge rot = (ETileEdge)j;
                    aTileData.Rotation = rot;


                    List<MeepleSlot> aMeepleSlots = aTileData.GetMeepleSlotsOfType(tileSectionType);
                    for (int k = 0; k < aMeepleSlots.Count; ++k)
                    {
                        // Succeeds when a slot of the region's section type has a neighbouring
                        // section of the same region GUID in this rotation.
                        if (Tile.HasAdjacentTileRegionWithGUID(aRegion.GUID, aTileData, aMeepleSlots[k], aBoard))
                        {
                            FastPoolUtil.Put(results, log: false);
                            return true;
                        }
                    }
                }
            }
        }

        FastPoolUtil.Put(results, log: false);
        return false;
    }

    /// <summary>
    /// Tests the tile at aPos in four consecutive Rotate calls and sets the flag of every rotation
    /// that fits all side neighbours; Position is left at aPos.
    /// </summary>
    public static TileConnection GetTileConnection(BoardPosition aPos, TileData aTileData, Board aBoard)
    {
        List<TileData> results = FastPoolUtil.GetListTileData(log: false);
        aBoard.GetAdjacentSideTiles(results, aPos);
        TileConnection tileConnec = new TileConnection(aPos);
        aTileData.Position = aPos;
        for (int j = 0; j < 4; j++)
        {
            bool lIsValid = true;
            for (int i = 0; i < results.Count; ++i)
            {
                if (!aTileData.CanConnect(results[i]))
                {
                    lIsValid = false;
                    break;
                }
            }
            if (lIsValid)
            {
                tileConnec.m_Rotation |= TileEdgeUtils.EdgeToFlag(aTileData.Rotation);
            }
            aTileData.Rotate();
        }
        FastPoolUtil.Put(results, log: false);
        return tileConnec;
    }


    /// <summary>
    /// Same test against a caller-chosen neighbour list, which lets CanTileConnectToRegion ignore
    /// neighbours outside the region.
    /// </summary>
    public static TileConnection GetTileConnection(BoardPosition aPos, TileData aTileData, Board aBoard, List<TileData> adjacentTiles)
    {
        TileConnection tileConnec = new TileConnection(aPos);
        aTileData.Position = aPos;
        for (int j = 0; j < 4; j++)
        {
            bool lIsValid = true;
            for (int i = 0; i < adjacentTiles.Count; ++i)
            {
                if (!aTileData.CanConnect(adjacentTiles[i]))
                {
                    lIsValid = false;
                    break;
                }
            }
            if (lIsValid)
            {
                tileConnec.m_Rotation |= TileEdgeUtils.EdgeToFlag(aTileData.Rotation);
            }
            aTileData.Rotate();
        }
        return tileConnec;
    }

    public void RemoveAllTemporaryDeadTileObjs()
    {
        for (int i = 0; i < m_TemporaryDeadTileObjs.Count; ++i)
        {
            MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(m_TemporaryDeadTileObjs[i].gameObject);
        }
        m_TemporaryDeadTileObjs.Clear();
    }
    public void RemoveAllDragonHistoryFXObjs()
    {
        foreach (GameObject lFXObj in m_DragonHistoryFXObjs)
        {
            MonoSingleton<GameManager>.Instance.PoolCreatorGame.ReturnObject(lFXObj);
        }
        m_DragonHistoryFXObjs.Clear();
    }

    /// <summary>
    /// Fills the canvas with dead cells: existing ones from the live board, and new ones that
    /// appear for tiles after the current one, excluding the current tile's cell and cells already
    /// marked.
    /// </summary>
    public void CheckAIDeadTiles(AICanvas aAIcanvas, bool aAddExisting = true)
    {
        aAIcanvas.DeadTileList.Clear();
        aAIcanvas.ExistingDeadTileList.Clear();

        if (aAddExisting)
        {
            for (int i = 0; i < MonoSingleton<GameManager>.Instance.Game.Board.m_DeadTileObjs.Count; ++i)
            {
                aAIcanvas.ExistingDeadTileList.Add(MonoSingleton<GameManager>.Instance.Game.Board.m_DeadTileObjs[i].Position);
            }
        }

        List<BoardPosition> deadTilesPositions = FastPoolUtil.GetListBoardPositions(log: false);
        GetDeadTilePosition(m_CurTileIndex + 1, deadTilesPositions);
        for (int i = 0; i < deadTilesPositions.Count; ++i)
        {
            BoardPosition deadTile = deadTilesPositions[i];
            if (CurrentTileData.Position != deadTile)
            {
                // The implicit bool of a Unity object is false when Find returns null, so exist is
                // true only when a live square is found.
                bool exist = (bool)MonoSingleton<GameManager>.Instance.Game.Board.m_DeadTileObjs.Find(
                    delegate (SelectionSquare tPosition)
                    {
                        return tPosition.Position.x == deadTile.x && tPosition.Position.y == deadTile.y;
                    }
                );
                if (!exist)
                {
                    aAIcanvas.DeadTileList.Add(deadTile);
                }
            }
        }
        FastPoolUtil.Put(deadTilesPositions, log: false);
    }

    /// <summary>
    /// Preview for after the current tile: computes dead cells from the next tile onward and shows
    /// them as temporary squares, except the cell the current tile occupies.
    /// </summary>
    public void CheckTemporaryDeadTile()
    {
        if (TileLeftCount == 0)
        {
            return;
        }
        RemoveAllTemporaryDeadTileObjs();
        List<BoardPosition> deadTilesPositions = FastPoolUtil.GetListBoardPositions(log: false);
        GetDeadTilePosition(m_CurTileIndex + 1, deadTilesPositions);
        for (int i = 0; i < deadTilesPositions.Count; ++i)
        {
            if (CurrentTileData.Position != deadTilesPositions[i])
            {
                AddTemporaryDeadTileObj(deadTilesPositions[i]);
            }
        }
        FastPoolUtil.Put(deadTilesPositions, log: false);
    }
    /// <summary>
    /// Permanent check starting at the current tile; cells already marked are skipped inside
    /// GetDeadTilePosition, so squares do not duplicate.
    /// </summary>
    public void CheckDeadTile()
    {
        RemoveAllTemporaryDeadTileObjs();
        if (TileLeftCount == 0)
        {
            return;
        }
        List<BoardPosition> deadTilesPositions = FastPoolUtil.GetListBoardPositions(log: false);
        GetDeadTilePosition(m_CurTileIndex, deadTilesPositions);
        for (int i = 0; i < deadTilesPositions.Count; ++i)
        {
            AddDeadTileObj(deadTilesPositions[i]);
        }
        FastPoolUtil.Put(deadTilesPositions, log: false);
    }

    /// <summary>
    /// True when an open non-field region is blocked by any dead cell already on the board.
    /// </summary>
    public bool IsRegionAlreadyBlocked(AICanvas aCanvas, Region aRegion)
    {
        if (!aRegion.IsRegionClosed() && !(aRegion is FieldRegion))
        {
            var foundDeadTile = aCanvas.ExistingDeadTileList.Find(pos => aRegion.IsBlockedBy(this, pos));
            if (foundDeadTile != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts the AI player's open non-field regions blocked by at least one new dead cell; each
    /// region is counted once thanks to the break.
    /// </summary>
    public bool IsPlayerBlockedByDeadTile(AICanvas aCanvas, out int aNumberOfBlockedRegion)
    {
        aNumberOfBlockedRegion = 0;
        if (aCanvas.DeadTileList.Count > 0)
        {
            List<Region> lRegions = this.BoardState.GetRegionsOwnedByPlayer(aCanvas.AIPlayer, true);
            if (lRegions != null && lRegions.Count > 0)
            {
                for (int i = 0; i < lRegions.Count; i++)
                {
                    if (!lRegions[i].IsRegionClosed() && !(lRegions[i] is FieldRegion))
                    {
                        for (int j = 0; j < aCanvas.DeadTileList.Count; j++)
                        {
                            if (lRegions[i].IsBlockedBy(this, aCanvas.DeadTileList[j]))
                            {
                                aNumberOfBlockedRegion++;
                                break;
                            }
                        }
                    }
                }
            }
        }

        return aNumberOfBlockedRegion > 0;
    }


    /// <summary>
    /// Adds each free cell, not yet marked dead, where no tile from aCurTileIndex to the end of the
    /// live container fits in any rotation. Neighbours are read from this board while the tiles
    /// come from the live board's container.
    /// </summary>
    public void GetDeadTilePosition(int aCurTileIndex, List<BoardPosition> result)
    {
        List<TileData> tTileDatas = FastPoolUtil.GetListTileData(log: false);
        Tile[] tileContainer = MonoSingleton<GameManager>.Instance.Game.Board.m_TileContainer;

        for (int i = 0, iC = m_FreePos.Count; i < iC; ++i)
        {
            BoardPosition lFreePos = m_FreePos[i];
            if (IsDeadTileExist(lFreePos))
            {
                continue;
            }
            GetAdjacentSideTiles(tTileDatas, lFreePos);
            int tileContainerCount = tileContainer.Length;
            int tNbTries = 0;
            bool tHasNoPossibilities = true;
            for (int idx = aCurTileIndex; idx < tileContainerCount; ++idx)
            {
                TileData tileData = tileContainer[idx].m_TileData;
                BoardPosition lOpos = tileData.Position;
                tileData.Position = lFreePos;
                for (int j = 0; j < 4; j++)
                {
                    bool lIsValid = true;
                    tNbTries = tTileDatas.Count;
                    for (int adjIdx = 0; adjIdx < tNbTries; ++adjIdx)
                    {
                        // A neighbour with the same key is the tested tile itself, so it is not
                        // compared with itself.
                        if (tileData.m_Key == tTileDatas[adjIdx].m_Key)
                        {
                            continue;
                        }
                        bool lCanConnect = tileData.CanConnect(tTileDatas[adjIdx]);
                        if (lCanConnect)
                        {
                            continue;
                        }
                        lIsValid = false;
                        break;
                    }
                    // On a fit the tile is not rotated, so the remaining passes recheck the same
                    // rotation; Position is restored after the four passes.
                    if (lIsValid)
                    {
                        tHasNoPossibilities = false;
                        tileData.Position = lOpos;
                    }
                    else
                    {
                        tileData.Rotate();
                    }
                }
                tileData.Position = lOpos;
            }
            if (tHasNoPossibilities)
            {
                result.Add(lFreePos);
            }
        }

        FastPoolUtil.Put(tTileDatas, log: false);
    }

    /// <summary>
    /// Reads the table built by UpdateAllTilePositionPossibilities; a cell not in the table counts
    /// 0.
    /// </summary>
    public int GetPossibleTilesCount(BoardPosition aPosition)
    {
        List<TilePossibleEdgesPair> possibilities = GetPossibleTilesList(aPosition);
        return possibilities == null ? 0 : possibilities.Count;
    }

    /// <summary>
    /// Returns null for a cell missing from the table.
    /// </summary>
    public List<TilePossibleEdgesPair> GetPossibleTilesList(BoardPosition aPosition)
    {
        List<TilePossibleEdgesPair> result;
        m_PossibilitiesPerPosition.TryGetValue(aPosition, out result);
        return result;
    }

    /// <summary>
    /// Rebuilds, for each free cell, the list of remaining tiles that fit there; aIgnoreCurrentTile
    /// starts from the tile after the cursor.
    /// </summary>
    public void UpdateAllTilePositionPossibilities(bool aIgnoreCurrentTile = false)
    {
        _ResetPossibilitiesPerPosition();

        List<TileData> tTileDatas = FastPoolUtil.GetListTileData(log: false);
        int tileContainerID = (aIgnoreCurrentTile) ? m_CurTileIndex + 1 : m_CurTileIndex;

        for (int i = 0, iC = m_FreePos.Count; i < iC; ++i)
        {
            BoardPosition lFreePos = m_FreePos[i];
            GetAdjacentSideTiles(tTileDatas, lFreePos);

            // Every free cell gets a list, even dead ones, whose list stays empty because of the
            // skip below.
            List<TilePossibleEdgesPair> lPossibleEdgesPairsList = FastPoolUtil.GetListTilePossibleEdges(addToPool: true);

            m_PossibilitiesPerPosition.Add(lFreePos, lPossibleEdgesPairsList);
            if (IsDeadTileExist(lFreePos))
            {
                continue;
            }
            for (int tileContainerIndex = tileContainerID; tileContainerIndex < this.m_TileContainer.Length; ++tileContainerIndex)
            {
                TileData tileData = m_TileContainer[tileContainerIndex].m_TileData;
                BoardPosition lOPos = tileData.Position;
                ETileEdge lORot = tileData.Rotation;
                tileData.Position = lFreePos;
                TilePossibleEdgesPair lPossibleEdgesPair = null;
                for (int j = 0; j < 4; j++)
                {
                    bool lIsValid = true;
                    for (int tTileDataCount = tTileDatas.Count, tTileDataIndex = 0; tTileDataIndex < tTileDataCount; ++tTileDataIndex)
                    {
                        if (tileData.CanConnect(tTileDatas[tTileDataIndex]))
                        {
                            continue;
                        }
                        lIsValid = false;
                        break;
                    }

                    if (lIsValid)
                    {
                        if (lPossibleEdgesPair == null)
                        {
                            lPossibleEdgesPair = FastPoolUtil.GetTilePossibleEdgesPair(addToPool: true);
                            lPossibleEdgesPair.tile = tileData;
                        }
                        lPossibleEdgesPair.edges |= tileData.Rotation.EdgeToFlag();
                        // Stops at the first fitting rotation, so each pair normally records a
                        // single rotation flag.
                        break;
                    }
                    tileData.Rotate();
                }
                if (lPossibleEdgesPair != null)
                {
                    lPossibleEdgesPairsList.Add(lPossibleEdgesPair);
                }
                // Position and rotation are restored so the container's tiles are unchanged when
                // the scan ends.
                tileData.Position = lOPos;
                tileData.Rotation = lORot;
            }
        }

        FastPoolUtil.Put(tTileDatas, log: false);

    }

    /// <summary>
    /// Returns every pair and list to the pool before clearing; must run before a rebuild because
    /// Add throws on an existing cell.
    /// </summary>
    private void _ResetPossibilitiesPerPosition()
    {
        if (m_PossibilitiesPerPosition == null) return;
        foreach (var kvPair in m_PossibilitiesPerPosition)
        {
            foreach (var value in kvPair.Value)
            {
                FastPoolUtil.Put(value, addToPool: true);
            }
            FastPoolUtil.Put(kvPair.Value, addToPool: true);
        }
        m_PossibilitiesPerPosition.Clear();
    }

    /// <summary>
    /// Counts tiles after the current one that, placed at the attack's free cell, can join
    /// OriginStartPosition to TargetStartPosition through their section grid, adding them to
    /// PossibleTileToMakeConnection without clearing it.
    /// </summary>
    public int GetCountAllPosibleNextTileForAttack(AttackData aAttackData)
    {
        int result = 0;
        aAttackData.NumbreOfBlockingAttack = 0;
        List<TileData> lResults = FastPoolUtil.GetListTileData(log: false);

        GetAdjacentSideTiles(lResults, aAttackData.NextTile);
        for (int tmp = this.m_CurTileIndex + 1; tmp < MonoSingleton<GameManager>.Instance.Game.Board.m_TileContainer.Length; ++tmp)
        {
            TileData aCurrentTileData = MonoSingleton<GameManager>.Instance.Game.Board.m_TileContainer[tmp].m_TileData;
            BoardPosition oPos = aCurrentTileData.Position;
            ETileEdge oRot = aCurrentTileData.Rotation;
            aCurrentTileData.Position = aAttackData.NextTile;
            for (int j = 0; j < 4; j++)
            {
                bool lIsValid = true;
                for (int i = 0; i < lResults.Count; ++i)
                {
                    if (aCurrentTileData.m_Key == lResults[i].m_Key)
                    {
                        continue;
                    }
                    if (!aCurrentTileData.CanConnect(lResults[i]))
                    {
                        lIsValid = false;
                        break;
                    }
                }
                if (lIsValid)
                {
                    // Counts every fitting rotation before the connecting one; the subtraction at
                    // the end removes the connecting ones. A tile fitting in two rotations and
                    // connecting in the second adds 2 and then 1 to result, leaving 1.
                    aAttackData.NumbreOfBlockingAttack++;
                    if (aAttackData.OriginRegion.RegionType == ERegion.Field)
                    {
                        if (aCurrentTileData.CanConnectField(aAttackData.OriginStartPosition, aAttackData.TargetStartPosition))
                        {
                            aAttackData.PossibleTileToMakeConnection.Add(aCurrentTileData);
                            ++result;
                            break;
                        }
                    }
                    else
                    {
                        ETileEdge e1 = TileData.GetOppositeEdge(aAttackData.EdgeConnection.TileEdgeOrigine);
                        ETileEdge e2 = TileData.GetOppositeEdge(aAttackData.EdgeConnection.TileEdgeTarget);
                        e1 = (ETileEdge)(((int)e1 + (int)aCurrentTileData.Rotation + 2) % 4);
                        e2 = (ETileEdge)(((int)e2 + (int)aCurrentTileData.Rotation + 2) % 4);
                        if (aCurrentTileData.CanConnectField(aAttackData.OriginStartPosition, aAttackData.TargetStartPosition))
                        {
                            aAttackData.PossibleTileToMakeConnection.Add(aCurrentTileData);
                            ++result;
                            break;
                        }
                    }
                }
                aCurrentTileData.Rotate();
            }
            aCurrentTileData.Position = oPos;
            aCurrentTileData.Rotation = oRot;

        }
        FastPoolUtil.Put(lResults, log: false);
        aAttackData.NumbreOfBlockingAttack -= result;

        return result;
    }

    /// <summary>
    /// Appends each tile from this board's cursor to the end of aBoard's container that fits at
    /// aPos in some rotation, restoring its position and rotation afterwards.
    /// </summary>
    public void GetAllPossibleNextTileAtPos(Board aBoard, BoardPosition aPos, List<TileData> result)
    {

        List<TileData> lResults = FastPoolUtil.GetListTileData(log: false);

        GetAdjacentSideTiles(lResults, aPos);
        for (int tmp = this.m_CurTileIndex; tmp < aBoard.m_TileContainer.Length; ++tmp)
        {
            TileData aCurrentTileData = aBoard.m_TileContainer[tmp].m_TileData;
            aCurrentTileData.IsCopy = true;
            BoardPosition oPos = aCurrentTileData.Position;
            ETileEdge oRot = aCurrentTileData.Rotation;
            aCurrentTileData.Position = aPos;
            for (int j = 0; j < 4; j++)
            {
                bool lIsValid = true;
                for (int i = 0; i < lResults.Count; ++i)
                {
                    if (aCurrentTileData.m_Key == lResults[i].m_Key)
                    {
                        continue;
                    }
                    if (!aCurrentTileData.CanConnect(lResults[i]))
                    {
                        lIsValid = false;
                        break;
                    }
                }
                if (lIsValid)
                {
                    result.Add(aCurrentTileData);
                    break;
                }
                aCurrentTileData.Rotate();
            }
            aCurrentTileData.Position = oPos;
            aCurrentTileData.Rotation = oRot;
        }
        FastPoolUtil.Put(lResults, log: false);
    }

    /// <summary>
    /// Counts remaining tiles, the current one included, that fit at aPosition in at least one
    /// rotation.
    /// </summary>
    public int GetCountAllPosibleNextTileAtPosition(BoardPosition aPosition)
    {
        int result = 0;

        List<TileData> lResults = FastPoolUtil.GetListTileData(log: false);

        GetAdjacentSideTiles(lResults, aPosition);
        for (int tmp = this.m_CurTileIndex; tmp < MonoSingleton<GameManager>.Instance.Game.Board.m_TileContainer.Length; ++tmp)
        {
            TileData aCurrentTileData = MonoSingleton<GameManager>.Instance.Game.Board.m_TileContainer[tmp].m_TileData;
            BoardPosition oPos = aCurrentTileData.Position;
            ETileEdge oRot = aCurrentTileData.Rotation;
            aCurrentTileData.Position = aPosition;
            for (int j = 0; j < 4; j++)
            {
                bool lIsValid = true;
                for (int i = 0; i < lResults.Count; ++i)
                {
                    if (aCurrentTileData.m_Key == lResults[i].m_Key)
                    {
                        continue;
                    }
                    if (!aCurrentTileData.CanConnect(lResults[i]))
                    {
                        lIsValid = false;
                        break;
                    }
                }
                if (lIsValid)
                {
                    result++;
                    break;
                }
                aCurrentTileData.Rotate();
            }
            aCurrentTileData.Position = oPos;
            aCurrentTileData.Rotation = oRot;
        }
        FastPoolUtil.Put(lResults, log: false);
        return result;
    }

    public bool IsSelectioSquareExist(BoardPosition aPos)
    {
        for (int i = 0; i < m_SelectionObjs.Count; ++i)
        {
            if (aPos.Equals(m_SelectionObjs[i].Position))
            {
                return true;
            }
        }
        return false;
    }
    private bool IsDeadTileExist(BoardPosition aPos)
    {
        for (int i = 0; i < m_DeadTileObjs.Count; ++i)
        {
            if (aPos.Equals(m_DeadTileObjs[i].Position))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Adds a permanent dead-cell square; the position is copied so later edits of the caller's
    /// object do not move it.
    /// </summary>
    public void AddDeadTileObj(BoardPosition aBoardPos)
    {
        GameObject gameObj = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.EDeadTile);
        gameObj.transform.SetParent(m_ParentPossiblePlaces);
        SelectionSquare lSelectionSquare = gameObj.GetComponent<SelectionSquare>();
        lSelectionSquare.Position = new BoardPosition(aBoardPos);

        if (!IsDeepCopy)
        {
            lSelectionSquare.transform.position = aBoardPos.x * transform.right + aBoardPos.y * transform.forward + Vector3.up * 0.05f;
        }
        lSelectionSquare.transform.rotation = Quaternion.Euler(new Vector3(0, 45, 0));
        m_DeadTileObjs.Add(lSelectionSquare);
    }
    /// <summary>
    /// Temporary version kept in its own list so RemoveAllTemporaryDeadTileObjs can drop it without
    /// touching permanent squares.
    /// </summary>
    public void AddTemporaryDeadTileObj(BoardPosition aBoardPos)
    {
        GameObject gameObj = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(EPooledObject.EDeadTile);
        gameObj.transform.SetParent(m_ParentPossiblePlaces);
        SelectionSquare lSelectionSquare = gameObj.GetComponent<SelectionSquare>();
        lSelectionSquare.Position = aBoardPos;

        if (!IsDeepCopy)
        {
            lSelectionSquare.transform.position = aBoardPos.x * transform.right + aBoardPos.y * transform.forward + Vector3.up * 0.05f;
        }
        lSelectionSquare.transform.rotation = Quaternion.Euler(new Vector3(0, 45, 0));
        m_TemporaryDeadTileObjs.Add(lSelectionSquare);
    }
    /// <summary>
    /// Attaches a pooled flame effect to the tile at the cell, using the effect kind and colour
    /// gradient from the data; the cell must be occupied.
    /// </summary>
    public void AddDragonHistoryFXObj(BoardPosition aBoardPos, TileDragonHistoryFXData aHistoryFXData)
    {
        GameObject gameObj = MonoSingleton<GameManager>.Instance.PoolCreatorGame.GetObject(aHistoryFXData.DragonHistoryPooledObject);
        ParticleSystem.ColorOverLifetimeModule flameCol = gameObj.GetComponent<ParticleSystem>().colorOverLifetime;
        flameCol.color = aHistoryFXData.DragonHistoryParticleColorsOverLifetime;
        Tile lTile = MonoSingleton<TileManager>.Instance.GetTileInstance(m_TileGrid[aBoardPos].m_Key);
        gameObj.transform.SetParent(lTile.transform);
        gameObj.transform.localRotation = Quaternion.Euler(new Vector3(-90, 0, -90));
        gameObj.transform.localPosition = Vector3.zero;

        m_DragonHistoryFXObjs.Add(gameObj);
    }
    /// <summary>
    /// True when the tile fits at any listed cell in any rotation, with the extra river-turn rule;
    /// an empty list gives false, and position and rotation are restored on every path that tests.
    /// </summary>
    public bool HasPossibleConnection(TileData aTileData, List<BoardPosition> aFreeList)
    {
        if (aFreeList.Count > 0)
        {
            BoardPosition oPos = aTileData.Position;
            ETileEdge oRot = aTileData.Rotation;

            Tile lRiverTurn = this.GetLastRiverTurnPlaced();
            int lRiverTurnsCount = MonoSingleton<GameManager>.Instance.Game.Board.PlacedRiverTile.Count;

            int lLastRiverTurnIdx = 0;
            if (lRiverTurnsCount > 0)
            {
                // Takes the y of the last placed river tile, which need not be a turn.
                lLastRiverTurnIdx = MonoSingleton<GameManager>.Instance.Game.Board.PlacedRiverTile[lRiverTurnsCount - 1].m_TileData.Position.y;
            }

            List<TileData> lResults = FastPoolUtil.GetListTileData(log: false);
            for (int i = 0, iC = aFreeList.Count; i < iC; ++i)
            {
                BoardPosition lCurrentPos = aFreeList[i];
                GetAdjacentSideTiles(lResults, lCurrentPos);
                aTileData.Position = lCurrentPos;
                for (int j = 0; j < 4; j++)
                {
                    bool lIsValid = true;
                    for (int tResultsCount = lResults.Count, tResultsRootIndex = 0; tResultsRootIndex < tResultsCount; ++tResultsRootIndex)
                    {
                        if (aTileData.m_Key == lResults[tResultsRootIndex].m_Key)
                        {
                            continue;
                        }
                        if (!aTileData.CanConnect(lResults[tResultsRootIndex]))
                        {
                            lIsValid = false;
                            break;
                        }
                    }

                    // A river turn placed at or below that y must also match the last river turn.
                    if (lRiverTurn != null && aTileData.IsRiverTurn())
                    {
                        if (lRiverTurnsCount >= 1 && lLastRiverTurnIdx >= aTileData.Position.y)
                        {
                            if (!aTileData.CanConnectRiverTurn(lRiverTurn.m_TileData))
                            {
                                lIsValid = false;
                            }
                        }
                    }

                    if (lIsValid)
                    {
                        aTileData.Position = oPos;
                        aTileData.Rotation = oRot;
                        FastPoolUtil.Put(lResults, log: false);
                        return true;
                    }
                    aTileData.Rotate();
                }
            }
            FastPoolUtil.Put(lResults, log: false);
            aTileData.Position = oPos;
            aTileData.Rotation = oRot;
        }
        return false;
    }

    /// <summary>
    /// Lists every free cell where the current tile fits, with the fitting rotations as flags;
    /// tiles that fit nowhere are skipped and the method calls itself for the next one, returning
    /// null once no tile is left.
    /// </summary>
    public List<TileConnection> GetNextTileAvailableConnections()
    {
        if (TileLeftCount == 0)
        {
            return null;
        }

        TileData aCurrentTileData = m_TileContainer[m_CurTileIndex].m_TileData;

        if (ApplicationManager.useDebugLog) Debug.Log("DEBUG Board::GetNextTileAvailableConnections index: " + m_CurTileIndex + " tileName:" + aCurrentTileData.m_Name);

        BoardPosition oPos = aCurrentTileData.Position;

        List<TileConnection> result = new List<TileConnection>();

        Tile lRiverTurn = this.GetLastRiverTurnPlaced();
        int lRiverTurnsCount = MonoSingleton<GameManager>.Instance.Game.Board.PlacedRiverTile.Count;
        int lLastRiverTurnIdx = 0;
        if (lRiverTurnsCount > 0)
        {
            lLastRiverTurnIdx = MonoSingleton<GameManager>.Instance.Game.Board.PlacedRiverTile[lRiverTurnsCount - 1].m_TileData.Position.y;
        }

        List<TileData> results = FastPoolUtil.GetListTileData(log: false);
        for (int i = 0, iC = m_FreePos.Count; i < iC; ++i)
        {
            BoardPosition lCurrentPos = m_FreePos[i];
            GetAdjacentSideTiles(results, lCurrentPos);
            TileConnection tileConnec = new TileConnection(lCurrentPos);
            aCurrentTileData.Position = lCurrentPos;
            for (int j = 0; j < 4; j++)
            {
                bool lIsValid = true;
                for (int resultsCount = results.Count, tResultsIndex = 0; tResultsIndex < resultsCount; ++tResultsIndex)
                {
                    if (aCurrentTileData.m_Key == results[tResultsIndex].m_Key)
                    {
                        continue;
                    }
                    if (!aCurrentTileData.CanConnect(results[tResultsIndex]))
                    {
                        lIsValid = false;
                        break;
                    }
                }
                if (lRiverTurn != null && aCurrentTileData.IsRiverTurn())
                {
                    if (lRiverTurnsCount >= 1 && lLastRiverTurnIdx >= aCurrentTileData.Position.y)
                    {
                        if (!aCurrentTileData.CanConnectRiverTurn(lRiverTurn.m_TileData))
                        {
                            lIsValid = false;
                        }
                    }
                }

                if (lIsValid)
                {
                    tileConnec.m_Rotation |= aCurrentTileData.Rotation.EdgeToFlag();
                }
                aCurrentTileData.Rotate();
            }
            aCurrentTileData.Position = oPos;
            // Only cells with at least one fitting rotation are returned.
            if (tileConnec.m_Rotation > ETileEdgeFlag.None)
            {
                result.Add(tileConnec);
            }
        }
        FastPoolUtil.Put(results, log: false);

        if (result.Count == 0)
        {
            // On the main thread the unplaceable tile is hidden and parked at (9999,9999) without
            // a callback; being inactive, ShowNextTile opens no free cells around it while
            // advancing the cursor.
            if (MonoSingleton<GameManager>.Instance.Game.IsMainThread)
            {
                m_TileContainer[m_CurTileIndex].gameObject.SetActive(false);
                SetCurrentTilePos(new BoardPosition(9999, 9999), ETileEdge.Top, null, aForceToDropTile: false); // Place the Tile somewhere out of view.
                ShowNextTile();
            }
            else
            {
                // Off the main thread only the cursor and current data move, with no scene change.
                ++m_CurTileIndex;
                if (m_CurTileIndex < m_TileContainer.Length)
                {
                    m_CurTileID = m_TileContainer[m_CurTileIndex].m_TileData.m_Key;
                    CurrentTileData = TileDatas[m_CurTileID];
                }
            }

            return GetNextTileAvailableConnections();
        }
        return result;
    }

    /// <summary>
    /// Single-cell version of the fit search; returns a connection with no flags when nothing fits
    /// and null for a null tile.
    /// </summary>
    public TileConnection GetAvailableConnections(TileData aCurrent, BoardPosition aPosition)
    {
        if (aCurrent == null)
        {
            return null;
        }

        BoardPosition oPos = aCurrent.Position;

        TileConnection tileConnec = new TileConnection(aPosition);

        Tile lRiverTurn = this.GetLastRiverTurnPlaced();
        int lRiverTurnsCount = MonoSingleton<GameManager>.Instance.Game.Board.PlacedRiverTile.Count;
        int lLastRiverTurnIdx = 0;
        if (lRiverTurnsCount > 0)
        {
            lLastRiverTurnIdx = MonoSingleton<GameManager>.Instance.Game.Board.PlacedRiverTile[lRiverTurnsCount - 1].m_TileData.Position.y;
        }

        List<TileData> results = FastPoolUtil.GetListTileData(log: false);
        GetAdjacentSideTiles(results, aPosition);
        aCurrent.Position = aPosition;
        for (int j = 0; j < 4; j++)
        {
            bool lIsValid = true;
            for (int i = 0; i < results.Count; ++i)
            {
                if (aCurrent.m_Key == results[i].m_Key)
                {
                    continue;
                }
                if (!aCurrent.CanConnect(results[i]))
                {
                    lIsValid = false;
                    break;
                }
            }

            if (lRiverTurn != null && aCurrent.IsRiverTurn())
            {
                if (lRiverTurnsCount >= 1 && lLastRiverTurnIdx >= aCurrent.Position.y)
                {
                    if (!aCurrent.CanConnectRiverTurn(lRiverTurn.m_TileData))
                    {
                        lIsValid = false;
                    }
                }
            }

            if (lIsValid)
            {
                tileConnec.m_Rotation |= aCurrent.Rotation.EdgeToFlag();
            }
            aCurrent.Rotate();
        }
        aCurrent.Position = oPos;
        FastPoolUtil.Put(results, log: false);
        return tileConnec;
    }

    /// <summary>
    /// Moves a tile in the grid without animation: the old key is removed and the tile stored under
    /// aPos with a copied Position. Only the live board moves the Tile's transform.
    /// </summary>
    public void HypotheticalSetCurrentTilePos(TileData aTileToPlace, BoardPosition aPos)
    {
        if (aTileToPlace.Position != null)
        {
            m_TileGrid.Remove(aTileToPlace.Position);
        }

        m_TileGrid[aPos] = aTileToPlace;
        aTileToPlace.Position = new BoardPosition(aPos);

        if (!IsDeepCopy)
        {
            Tile tile = MonoSingleton<TileManager>.Instance.GetTileInstance(m_TileGrid[aPos].m_Key);
            tile.transform.position = aPos.x * transform.right + aPos.y * transform.forward;
        }
    }
    public void RemoveTileFromBoard(TileData aTileToRemove)
    {
        if (aTileToRemove.Position != null)
        {
            m_TileGrid.Remove(aTileToRemove.Position);
            aTileToRemove.Position = null;
        }
    }
    /// <summary>
    /// Orders the container: river games drop the classic start tile and place the river start
    /// first and river end at the river map's last index; other games put the start tile first.
    /// With the dragon expansion the volcano is moved ahead of the first dragon tile.
    /// </summary>
    private void SetStartingAndEndTile()
    {
        List<Tile> lTileList = new List<Tile>(m_TileContainer);
        if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.River))
        {
            RemoveBasicStartingTile(lTileList);

            SetRiverStartingAndEndingTiles(lTileList);
        }
        else
        {
            SetBasicStartingAndEndingTiles(lTileList);
        }

        if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon))
        {
            SetVolcanoTileFirst(lTileList);
        }

        EditorUseCustomOrder(lTileList);

        if (!lTileList[0].m_TileData.IsStartingTile)
        {
            Debug.LogError("DEBUG Board::SetStartingAndEndTile no starting tile is found");
        }

        if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.River))
        {
            // The river end index is the river tile map's count minus one, e.g. index 11 for 12
            // river tiles.
            int lIndexLastTile = MonoSingleton<TileManager>.Instance._TileMaps.Find(x => x._SelectionGameVersion == EGameVersion.River)._Tiles.Count - 1;
            if (!lTileList[lIndexLastTile].m_TileData.IsEndTile)
            {
                Debug.LogError("Board::SetStartingAndEndTile no river end tile is found");
            }
        }

        m_TileContainer = lTileList.ToArray();
    }
    /// <summary>
    /// Mask of neighbour directions the dragon may enter from its tile or the given cell; bit i
    /// matches offset i of AllAdjacentTileOffsetPositions.
    /// </summary>
    public EDirectionFlag GetAvailableDragonMoves(BoardPosition aDragonPositionOnBoard = null, List<BoardPosition> aDragonPath = null)
    {
        BoardPosition lDragonPosition = m_Dragon.MeepleSlot.TileDataRef.Position;
        if (aDragonPositionOnBoard != null)
        {
            lDragonPosition = aDragonPositionOnBoard;
        }
        EDirectionFlag Directions = EDirectionFlag.None;
        bool log = false;
        List<BoardPosition> lPath;
        if (aDragonPath != null)
        {
            lPath = aDragonPath;
        }
        else
        {
            // Without a path argument the live path is copied into a pooled list; the log flag
            // marks that list so it is returned to the pool at the end.
            log = true;
            lPath = FastPoolUtil.GetListBoardPositions(log: false);
            lPath.AddRange(m_DragonPath);
        }
        BoardPosition possibleDragonMovePosition = FastPoolUtil.GetBoardPosition(log: false);
        for (int i = 0; i < DirectionUtils.AdjacentAxisAlignedCount; ++i)
        {
            possibleDragonMovePosition.x = lDragonPosition.x + DirectionUtils.AllAdjacentTileOffsetPositions[i].x;
            possibleDragonMovePosition.y = lDragonPosition.y + DirectionUtils.AllAdjacentTileOffsetPositions[i].y;
            if (IsAValideDragonPos(possibleDragonMovePosition, lPath))
            {
                Directions |= (EDirectionFlag)(1 << i);
            }

        }
        FastPoolUtil.Put(possibleDragonMovePosition, log: false);

        if (log == true)
        {
            FastPoolUtil.Put(lPath, log: false);
        }
        return Directions;
    }
    public int GetAvailableDragonMovesCount(BoardPosition aDragonPositionOnBoard = null, List<BoardPosition> aDragonPath = null)
    {
        return GetAvailableDragonMoves(aDragonPositionOnBoard, aDragonPath).CountFromFlag();
    }
    /// <summary>
    /// Share of dragon tiles still at or after the cursor; 2 of 6 gives 0.333, and a game without
    /// dragon tiles gives 0.
    /// </summary>
    public float DragonDragonTilesRatio()
    {
        float lTotalDragon = 0;
        float lTotalDragonLeft = 0;
        for (int i = 0; i < m_TileContainer.Count(); i++)
        {
            if (m_TileContainer[i].m_TileData.SpecialTileType == ETileSpecialType.Dragon)
            {
                if (i >= this.CurTileIndex)
                {
                    lTotalDragonLeft++;
                }
                lTotalDragon++;
            }
        }

        if (lTotalDragon == 0)
            return 0;

        return lTotalDragonLeft / lTotalDragon;
    }
    /// <summary>
    /// Same ratio for volcano tiles, scanning TotalGameTiles entries.
    /// </summary>
    public float VolcanoTilesRatio()
    {
        float lTotalVolcano = 0;
        float lTotalVolcanoLeft = 0;
        for (int i = 0; i < TotalGameTiles; i++)
        {
            if (m_TileContainer[i].m_TileData.SpecialTileType == ETileSpecialType.Volcano)
            {
                if (i >= this.CurTileIndex)
                {
                    lTotalVolcanoLeft++;
                }
                lTotalVolcano++;
            }
        }

        if (lTotalVolcano == 0)
            return 0;

        return lTotalVolcanoLeft / lTotalVolcano;
    }

    /// <summary>
    /// A dragon cell must be occupied, absent from the path and not the fairy's tile.
    /// </summary>
    public bool IsAValideDragonPos(BoardPosition possibleDragonMovePosition, List<BoardPosition> DragonPath)
    {
        bool isValid = false;
        if (TileGrid.ContainsKey(possibleDragonMovePosition) && !DragonPath.Contains(possibleDragonMovePosition))
        {
            // Dragon can't get into the same tile as the Fairy
            if (m_Fairy == null || !possibleDragonMovePosition.Equals(m_Fairy.MeepleSlot.TileDataRef.Position))
            {
                isValid = true;
            }
        }
        return isValid;
    }

    /// <summary>
    /// Rebuilds the path grid and requests paths from the dragon's cell; OnPathFinded receives
    /// them.
    /// </summary>
    public void UpdateDragonPaths()
    {
        if (m_Dragon != null)
        {
            BoardPosition lDragonPosition = m_Dragon.MeepleSlot.TileDataRef.Position;
            PathRequestManager.instance.CreateGrid(this, true); // We reset the cache at the end of the dragon turn or after an undo.
            PathRequest request = new PathRequest(this, lDragonPosition, OnPathFinded);
            PathRequestManager.RequestPath(request);
        }
    }
    /// <summary>
    /// Replaces the path list with the new paths numbered from 0 and valued against the request's
    /// board, then returns the old decision tree to the pool and builds a new one.
    /// </summary>
    public void OnPathFinded(PathRequest request, List<BoardPosition[]> Paths)
    {
        m_AllDragonPaths.Clear();
        if (Paths != null && Paths.Count > 0)
        {
            int lDragonPathID = 0;
            foreach (var item in Paths)
            {
                DragonPath lNewPath = new DragonPath();
                lNewPath.m_CalculatedPath = item.ToList();
                lNewPath.CalculateNewRegionValue(request.board);
                lNewPath.PathId = lDragonPathID++;
                m_AllDragonPaths.Add(lNewPath);
            }
        }
        if (m_DragonTree != null)
        {
            DragonTreeNode.PutDragonTreeToPool(m_DragonTree);
        }
        m_DragonTree = DragonTreeNode.BuildDragonTree(this);
    }

    private void EditorUseCustomOrder(List<Tile> aTileList)
    {
    }
    /// <summary>
    /// Finds the first dragon and first volcano tiles and swaps them when the dragon comes first;
    /// dragon at 5 and volcano at 9 put the volcano at 5.
    /// </summary>
    private void SetVolcanoTileFirst(List<Tile> aTileList)
    {
        int lDragonTileIdx = -1;
        int lVolcanoTileIdx = -1;
        for (int i = 0; i < aTileList.Count; i++)
        {
            if (lDragonTileIdx == -1)
            {
                if (aTileList[i].m_TileData.SpecialTileType == ETileSpecialType.Dragon)
                {
                    lDragonTileIdx = i;
                }
            }

            if (lVolcanoTileIdx == -1)
            {
                if (aTileList[i].m_TileData.SpecialTileType == ETileSpecialType.Volcano)
                {
                    lVolcanoTileIdx = i;
                }
            }

            if (lDragonTileIdx != -1 && lVolcanoTileIdx != -1)
            {
                break;
            }
        }

        if (lDragonTileIdx < lVolcanoTileIdx)
        {
            ListExtensions.SwapItem<Tile>(aTileList, lDragonTileIdx, lVolcanoTileIdx);
        }
    }
    private void SetRiverStartingAndEndingTiles(List<Tile> aTileList)
    {
        for (int i = 0; i < aTileList.Count; ++i)
        {
            if (aTileList[i].m_TileData.GameVersion == EGameVersion.River && aTileList[i].m_TileData.IsStartingTile)
            {
                ListExtensions.SwapItem<Tile>(aTileList, 0, i);
                break;
            }
        }
        for (int i = 0; i < aTileList.Count; ++i)
        {
            if (aTileList[i].m_TileData.GameVersion == EGameVersion.River && aTileList[i].m_TileData.IsEndTile)
            {
                int lIndexLastTile = MonoSingleton<TileManager>.Instance._TileMaps.Find(x => x._SelectionGameVersion == EGameVersion.River)._Tiles.Count - 1;
                ListExtensions.SwapItem<Tile>(aTileList, i, lIndexLastTile);
                break;
            }
        }
    }
    private void SetBasicStartingAndEndingTiles(List<Tile> aTileList)
    {
        for (int i = 0; i < aTileList.Count; ++i)
        {
            if (aTileList[i].m_TileData.IsStartingTile)
            {
                ListExtensions.SwapItem<Tile>(aTileList, 0, i);
                break;
            }
        }
    }
    /// <summary>
    /// Removes the first classic start tile and tells the tile manager, because a river game starts
    /// from the river start tile instead.
    /// </summary>
    private void RemoveBasicStartingTile(List<Tile> aTileList)
    {
        bool lFound = false;
        int lIdx = -1;
        for (int i = 0; i < aTileList.Count; ++i)
        {
            if (aTileList[i].m_TileData.GameVersion == EGameVersion.Classic && aTileList[i].m_TileData.IsStartingTile)
            {
                lIdx = i;
                lFound = true;
                break;
            }
        }
        if (lFound)
        {
            aTileList.RemoveAt(lIdx);
            MonoSingleton<TileManager>.Instance.RemoveStartTileBase();
        }
    }
    public void GetAdjacentSideTiles(List<TileData> aResult, BoardPosition aPos)
    {
        GetAdjacentTileData(aResult, aPos, false);
    }

    public void GetAllAdjacentTileData(List<TileData> aResult, BoardPosition aPos)
    {
        GetAdjacentTileData(aResult, aPos, true);
    }

    /// <summary>
    /// Clears aResult, then reads the first 4 offsets (sides) or all 8 (with diagonals) of
    /// DirectionUtils.AllAdjacentTileOffsetPositions, so that table must list sides first.
    /// </summary>
    private void GetAdjacentTileData(List<TileData> aResult, BoardPosition aPos, bool includeDiagonals)
    {
        BoardPosition lTmp = FastPoolUtil.GetBoardPosition(log: false);
        aResult.Clear();
        int limit = includeDiagonals ? 8 : 4;
        for (int i = 0; i < limit; ++i)
        {
            BoardPosition lOffset = DirectionUtils.AllAdjacentTileOffsetPositions[i];
            lTmp.x = aPos.x + lOffset.x;
            lTmp.y = aPos.y + lOffset.y;
            TileData lRefTileData;
            if (m_TileGrid.TryGetValue(lTmp, out lRefTileData))
            {
                aResult.Add(lRefTileData);
            }
        }
        FastPoolUtil.Put(lTmp, log: false);
    }
    /// <summary>
    /// Keeps only side neighbours whose key appears in the region's tile data.
    /// </summary>
    public void GetAdjacentSideTilesWithRegion(List<TileData> aResult, BoardPosition aPos, Region aRegion)
    {
        List<TileData> tAdjacentSideTilesValue = FastPoolUtil.GetListTileData(log: false);
        GetAdjacentSideTiles(tAdjacentSideTilesValue, aPos);
        aResult.Clear();
        foreach (TileData adjacentTile in tAdjacentSideTilesValue)
        {
            if (aRegion._TileRegionData.Exists(r => r.m_TileDataKey == adjacentTile.m_Key))
            {
                aResult.Add(adjacentTile);
            }
        }
        FastPoolUtil.Put(tAdjacentSideTilesValue, log: false);
    }
    /// <summary>
    /// Scans a square of radius aRange around aPos, centre excluded: 8 cells for range 1, 24 for
    /// range 2.
    /// </summary>
    public void GetAllAdjacentTileData(List<TileData> aResult, BoardPosition aPos, int aRange)
    {
        BoardPosition lTmp = FastPoolUtil.GetBoardPosition(log: false);
        aResult.Clear();
        for (int i = -aRange; i <= aRange; ++i)
        {
            for (int j = -aRange; j <= aRange; ++j)
            {
                if (i == 0 && j == 0)
                {
                    continue;
                }
                lTmp.x = aPos.x + i;
                lTmp.y = aPos.y + j;
                TileData lRefTileData;
                if (m_TileGrid.TryGetValue(lTmp, out lRefTileData))
                {
                    aResult.Add(lRefTileData);
                }
            }
        }
        FastPoolUtil.Put(lTmp, log: false);
    }
    /// <summary>
    /// Top is y+1, Bottom y-1, Right x+1, Left x-1; returns null for a null position or an empty
    /// cell.
    /// </summary>
    public TileData GetAdjacentTile(BoardPosition aPos, ETileEdge aEdge)
    {
        if (aPos == null)
        {
            return null;
        }

        TileData aTile = null;
        BoardPosition spostest = FastPoolUtil.GetBoardPosition(aPos.x, aPos.y, log: false);
        switch (aEdge)
        {
            case ETileEdge.Top:
                spostest.y++;
                break;
            case ETileEdge.Bottom:
                spostest.y--;
                break;
            case ETileEdge.Right:
                spostest.x++;
                break;
            case ETileEdge.Left:
                spostest.x--;
                break;
        }
        TileData tileData;
        if (m_TileGrid.TryGetValue(spostest, out tileData))
        {
            aTile = tileData;
        }
        FastPoolUtil.Put(spostest, log: false);
        return aTile;
    }
    /// <summary>
    /// During a tutorial step that is not free play this does nothing, not even hide.
    /// </summary>
    public void ShowRotationObj(bool aShow)
    {
        if (LorvaTor.TutorialModule.LHTutorialManager.Instance != null
            && !LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.CurrentStep.IsFreePlay)
        {
            return;
        }
        m_RotateTileObj.SetActive(aShow);
        if (!aShow)
        {
            return;
        }
        if (CurrentTile != null)
        {
            m_RotateTileObj.transform.SetParent(CurrentTile.transform);
            m_RotateTileObj.transform.localPosition = Vector3.up * 0.1f;
        }
        else
        {
            Debug.LogError("Board::ShowCurrentTile CurrentTile == null");
            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
        }
    }
    /// <summary>
    /// For each free cell P, estimates how likely an opponent can block it: for each free side
    /// neighbour L, count tiles that, placed at L, leave no other candidate for P able to connect
    /// to them, then keep the highest chance. Requires UpdateAllTilePositionPossibilities to have
    /// filled the table.
    /// </summary>
    public void UpdateChanceToBlockPosition()
    {
        m_ChanceToBlockPos.Clear();
        {
            ETileEdge lLeftTileRot;
            ETileEdge lTurnTileRot;
            BoardPosition lLeftTilePos, lTurnTilePos;
            for (int i = 0, iC = m_FreePos.Count; i < iC; ++i)
            {
                BoardPosition lChosenFreePos = (m_FreePos[i]);
                float lPossibleblockingTile = 0;
                List<TilePossibleEdgesPair> lChosenPossibleTileEdgesPairs = GetPossibleTilesList(lChosenFreePos);
                List<BoardPosition> lLeftFreePositions = FastPoolUtil.GetListBoardPositions(log: false);
                GetAllAdjacentFreePositions(this, lChosenFreePos, lLeftFreePositions);
                for (int adjIdx = 0, adjCount = lLeftFreePositions.Count; adjIdx < adjCount; ++adjIdx)
                {
                    BoardPosition lLeftFreePos = lLeftFreePositions[adjIdx];
                    if ((!m_FreePos.Contains(lLeftFreePos)))
                    {
                        continue;
                    }
                    List<TilePossibleEdgesPair> lLeftPossibleTileEdgesPairs = GetPossibleTilesList(lLeftFreePos);
                    float lCurrentPossibility = 0;

                    for (int leftIdx = 0, leftCount = lLeftPossibleTileEdgesPairs.Count; leftIdx < leftCount; ++leftIdx)
                    {
                        TilePossibleEdgesPair lLeftTilePair = lLeftPossibleTileEdgesPairs[leftIdx];
                        TileData lLeftTile = lLeftTilePair.tile;
                        bool isValidPossibility = false;
                        lLeftTilePos = lLeftTile.Position;
                        lLeftTile.Position = lLeftFreePos;
                        lLeftTileRot = lLeftTile.Rotation;
                        for (int lROTR = 0; lROTR < 4; lROTR++)
                        {
                            if ((((int)lLeftTilePair.edges & (1 << lROTR)) == 0))
                            {
                                continue; //if invalid edge
                            }
                            ETileEdge leftTileRot = (ETileEdge)lROTR;
                            lLeftTile.Rotation = leftTileRot;
                            isValidPossibility = true;

                            for (int chosenIdx = 0, chosenCount = lChosenPossibleTileEdgesPairs.Count; chosenIdx < chosenCount; ++chosenIdx)
                            {
                                TilePossibleEdgesPair lChosenTilePair = lChosenPossibleTileEdgesPairs[chosenIdx];
                                TileData lChosenTile = lChosenTilePair.tile;
                                ETileEdgeFlag lChosenEdges = lChosenTilePair.edges;
                                if ((object)lChosenTile == (object)lLeftTile)
                                {
                                    continue;
                                }
                                lTurnTilePos = lChosenTile.Position;
                                lChosenTile.Position = lChosenFreePos;
                                lTurnTileRot = lChosenTile.Rotation;
                                for (int lROTT = 0; lROTT < 4; lROTT++)
                                {
                                    if ((int)(lChosenEdges & (ETileEdgeFlag)(1 << lROTT)) == 0)
                                    {
                                        continue; //if invalid edge
                                    }

                                    ETileEdge chosenTileRot = (ETileEdge)lROTT;
                                    lChosenTile.Rotation = chosenTileRot;

                                    // Any other candidate at P connecting with the tile at L means
                                    // that placement does not block P.
                                    if (TryPlacingTile(lChosenTile, lLeftTile))
                                    {
                                        lChosenTile.Rotation = lTurnTileRot;
                                        lChosenTile.Position = lTurnTilePos;
                                        isValidPossibility = false;
                                        break;
                                    }
                                }
                                lChosenTile.Rotation = lTurnTileRot;
                                lChosenTile.Position = lTurnTilePos;
                                if (isValidPossibility == false)
                                {
                                    break;
                                }
                            }

                            // One blocking rotation is enough to count the tile once.
                            if (isValidPossibility == true)
                            {
                                lCurrentPossibility++;
                                break;
                            }
                        }
                        lLeftTile.Rotation = lLeftTileRot;
                        lLeftTile.Position = lLeftTilePos;
                    }
                    if (lCurrentPossibility > 0)
                    {
                        float chanceToBlock = CalculatedChanceToBlock(lCurrentPossibility);
                        if (chanceToBlock > lPossibleblockingTile)
                        {
                            lPossibleblockingTile = chanceToBlock;
                        }
                    }
                }
                m_ChanceToBlockPos.Add(lChosenFreePos, lPossibleblockingTile);
                FastPoolUtil.Put(lLeftFreePositions, log: false);
            }
        }
    }
    /// <summary>
    /// Uses N = tiles left minus one and k = N divided by the player count, then returns
    /// (Combinaison(N,k) - Combinaison(N-b,k)) / Combinaison(N,k) for b blocking tiles; with N=10,
    /// 2 players and b=2 it compares Combinaison(10,5) with Combinaison(8,5).
    /// </summary>
    private float CalculatedChanceToBlock(float PossibleblockingTile)
    {
        int maxTryForEnemy = MonoSingleton<GameManager>.Instance.Game.Board.TileLeftCount - 1;
        if (maxTryForEnemy <= 0)
        {
            return 0;
        }
        int maxTry = maxTryForEnemy / MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount;
        float blockChance = 0;
        if (PossibleblockingTile == 0)
        {
            return 0;
        }
        ulong numberoftry = MathUtil.Combinaison(maxTryForEnemy, maxTry); //distribution all possibility to the 2nd following tiles
        ulong numberoftryNot = 0; //distribution all possibility to the 2nd following tiles, excluding current possibilities.

        // When the first value reaches long.MaxValue, both N and k are halved for both values.
        if (numberoftry >= long.MaxValue)
        {
            numberoftry = MathUtil.Combinaison(maxTryForEnemy / 2, maxTry / 2);//the result still too big, we rely test impossible case
            numberoftryNot = MathUtil.Combinaison((int)(maxTryForEnemy - PossibleblockingTile) / 2, maxTry / 2);
        }
        else
        {
            numberoftryNot = MathUtil.Combinaison((int)(maxTryForEnemy - PossibleblockingTile), maxTry);
        }


        if (numberoftry == 0)
        {
            return 0;
        }

        blockChance = (numberoftry - numberoftryNot) / (float)numberoftry;
        return blockChance;
    }
    /// <summary>
    /// With fakeAdjacent, tests only that tile; otherwise tests all side neighbours at
    /// aTile.Position, which must be set, skipping a neighbour with the same key.
    /// </summary>
    public bool TryPlacingTile(TileData aTile, TileData fakeAdjacent = null)
    {
        if (fakeAdjacent != null)
        {
            if (aTile.CanConnect(fakeAdjacent))
            {
                return true;
            }
            return false;
        }
        else
        {
            List<TileData> tmp = FastPoolUtil.GetListTileData(log: false);
            GetAdjacentSideTiles(tmp, aTile.Position);
            for (int i = 0; i < tmp.Count; ++i)
            {
                if (aTile.m_Key != tmp[i].m_Key && !aTile.CanConnect(tmp[i]))
                {
                    FastPoolUtil.Put(tmp, log: false);
                    return false;
                }
            }
            FastPoolUtil.Put(tmp, log: false);
        }
        return true;
    }
    /// <summary>
    /// Places the current tile and then moves the camera to it on a local human turn; the grid
    /// lookup uses aPos by value, since SetCurrentTilePos stored a copy.
    /// </summary>
    public void TryToPlaceTile(BoardPosition aPos, ETileEdge aRotation, System.Action aCallback = null)
    {
        SetCurrentTilePos(aPos, aRotation, aCallback);
        Tile newTile = MonoSingleton<TileManager>.Instance.GetTileInstance(m_TileGrid[aPos].m_Key);
        if (newTile == null)
        {
            Debug.LogError("Board :: TryToPlaceTile : m_TileGrid[aPos].m_Key " + m_TileGrid[aPos].m_Key + " doesn't contains a valid Tile!");
        }
        MoveCameraToTryPlaceTile(newTile, null);
    }
    /// <summary>
    /// Puts the current tile at aPos with aRotation: clears its previous placement, writes the
    /// grid, sets rotation and world position, then moves the camera, plays the drop and calls
    /// aCallback. A NullReferenceException at any stage ends in ProcessErrorDuringMatch.
    /// </summary>
    public void SetCurrentTilePos(BoardPosition aPos, ETileEdge aRotation, System.Action aCallback = null, bool aForceToDropTile = false)
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "Board::SetCurrentTilePos");
            if (aPos == null)
            {
                Debug.LogError(Time.frameCount + " SetCurrentTilePos aPos == null");
            }
            if (aCallback == null)
            {
                Debug.LogWarning(Time.frameCount + " SetCurrentTilePos aCallback == null");
            }
            if (m_TileContainer[m_CurTileIndex].m_TileData == null)
            {
                Debug.LogError(Time.frameCount + " SetCurrentTilePos m_TileContainer[m_CurTileIndex].m_TileData == null");
            }
            if (MonoSingleton<GameManager>.Instance.Game.Board == null)
            {
                Debug.LogError(Time.frameCount + " SetCurrentTilePos GameManager.Instance.Game.Board == null");
            }
            if (m_TileContainer[m_CurTileIndex] == null)
            {
                Debug.LogError(Time.frameCount + " SetCurrentTilePos m_TileContainer[m_CurTileIndex] == null");
            }
        }

        // Nothing to place once the cursor is past the end.
        if (m_CurTileIndex >= m_TileContainer.Length)
        {
            Debug.Log(Time.frameCount + " Board::SetCurrentTilePos m_CurTileIndex >= m_TileContainer.Length");
            return;
        }
        // Undoes any earlier placement of this tile, against the live board, so moving it around
        // does not leave region data behind.
        Tile.RemoveTile(m_TileContainer[m_CurTileIndex].m_TileData, MonoSingleton<GameManager>.Instance.Game.Board);
        BoardPosition oPos = m_TileContainer[m_CurTileIndex].m_TileData.Position;
        // The old grid entry is removed so a tile occupies one cell only.
        if (oPos != null && m_TileGrid.ContainsKey(oPos))
        {
            m_TileGrid.Remove(oPos);
        }

        m_TileContainer[m_CurTileIndex].transform.SetParent(m_TileParent);
        m_TileContainer[m_CurTileIndex].transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
        m_TileContainer[m_CurTileIndex].transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        m_TileContainer[m_CurTileIndex].transform.localRotation = Quaternion.identity;
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " Board::SetCurrentTilePos put tile " + m_TileContainer[m_CurTileIndex].m_TileData.m_Name + " on position " + aPos.x + ":" + aPos.y + " index: " + m_CurTileIndex);
        }
        aPos = new BoardPosition(aPos); // Deep copy BoardPosition to avoid crash when using Undo Button
        m_TileGrid[aPos] = m_TileContainer[m_CurTileIndex].m_TileData;
        m_TileGrid[aPos].Position = aPos;
        m_TileContainer[m_CurTileIndex].SetRotation(aRotation);
        Tile tile = MonoSingleton<TileManager>.Instance.GetTileInstance(m_TileGrid[aPos].m_Key);
        // World position is x along the board's right axis and y along its forward axis.
        tile.transform.position = aPos.x * this.transform.right + aPos.y * this.transform.forward;
        if (tile == null && ApplicationManager.useDebugLog)
        {
            Debug.LogError(Time.frameCount + " SetCurrentTilePos tile == null");
        }
        try
        {
            MoveCameraToNextTile(tile, () =>
            {
                try
                {
                    if (ApplicationManager.useDebugLog)
                    {
                        Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "Board::SetCurrentTilePos MoveCameraToNextTile callback");
                        if (tile == null)
                        {
                            Debug.LogError(Time.frameCount + " Board::SetCurrentTilePos MoveCameraToNextTile tile == null");
                        }
                        if (aPos == null)
                        {
                            Debug.LogError(Time.frameCount + " Board::SetCurrentTilePos MoveCameraToNextTile aPos == null");
                        }
                        if (m_TileGrid[aPos] == null)
                        {
                            Debug.LogError(Time.frameCount + " Board::SetCurrentTilePos MoveCameraToNextTile m_TileGrid[aPos] == null");
                        }
                    }
                    Tile tNewRefTile = MonoSingleton<TileManager>.Instance.GetTileInstance(m_TileGrid[aPos].m_Key);
                    if (tNewRefTile == null && ApplicationManager.useDebugLog)
                    {
                        Debug.LogError(Time.frameCount + " Board::SetCurrentTilePos MoveCameraToNextTile tNewRefTile == null");
                    }
                    // aCallback runs only after the drop animation completes, from inside this
                    // nested callback.
                    tNewRefTile.DropTile(() =>
                    {
                        try
                        {
                            if (ApplicationManager.useDebugLog)
                            {
                                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "Board::SetCurrentTilePos DropTile callback");
                                if (tile == null)
                                {
                                    Debug.LogError(Time.frameCount + " Board::SetCurrentTilePos DropTile tile == null");
                                }
                                if (aPos == null)
                                {
                                    Debug.LogError(Time.frameCount + " Board::SetCurrentTilePos DropTile aPos == null");
                                }
                                if (m_TileGrid[aPos] == null)
                                {
                                    Debug.LogError(Time.frameCount + " Board::SetCurrentTilePos DropTile m_TileGrid[aPos] == null");
                                }
                            }
                            Tile tNewRefTile2 = MonoSingleton<TileManager>.Instance.GetTileInstance(m_TileGrid[aPos].m_Key);
                            if (tNewRefTile2 == null && ApplicationManager.useDebugLog)
                            {
                                Debug.LogError(Time.frameCount + " Board::SetCurrentTilePos DropTile tNewRefTile2 == null");
                            }
                            this.OnTileDropAnimCompleted(tNewRefTile2);
                            if (aCallback != null)
                            {
                                aCallback();
                            }
                        }
                        catch (System.NullReferenceException e)
                        {
                            if (ApplicationManager.useDebugLog)
                            {
                                Debug.LogError(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "Board::SetCurrentTilePos DropTile exception caught " + e.Message + " Stack:" + e.StackTrace);
                            }
                            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
                        }
                    }, aForceToDropTile);
                }
                catch (System.NullReferenceException e)
                {
                    if (ApplicationManager.useDebugLog)
                    {
                        Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "Board::SetCurrentTilePos MoveCameraToNextTile exception caught " + e.Message + " Stack:" + e.StackTrace);
                    }
                    MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
                }

            });
        }
        catch (System.NullReferenceException e)
        {
            if (ApplicationManager.useDebugLog)
            {
                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "Board::SetCurrentTilePos exception caught " + e.Message + " Stack:" + e.StackTrace);
            }
            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
        }
    }

    private void OnTileDropAnimCompleted(Tile aTile)
    {
        if (aTile == null && ApplicationManager.useDebugLog)
        {
            Debug.LogError(Time.frameCount + " OnTileDropAnimCompleted aTile == null");
        }
        if (aTile == null)
        {
            return;
        }
        // The tile was placed when SetCurrentTilePos set its rotation; placing it again here would
        // leave the regions of the first placement orphaned.
    }

    /// <summary>
    /// Moves the camera only on the main thread outside loading, for a local AI or a remote player;
    /// otherwise invokes the callback at once so placement continues.
    /// </summary>
    private void MoveCameraToNextTile(Tile aTile, System.Action aCallback)
    {
        if (aTile == null && ApplicationManager.useDebugLog)
        {
            Debug.LogError(Time.frameCount + " MoveCameraToNextTile aTile == null");
        }
        if (aCallback == null && ApplicationManager.useDebugLog)
        {
            Debug.LogError(Time.frameCount + " MoveCameraToNextTile aCallback == null");
        }
        if (MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer == null && ApplicationManager.useDebugLog)
        {
            Debug.LogWarning(Time.frameCount + " MoveCameraToNextTile GameManager.Instance.GameInfo.CurrentPlayer == null");
        }
        if (MonoSingleton<GameManager>.Instance.Game.IsMainThread && !MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading && MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer != null &&
            ((MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.IsMe() && MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent.PlayerType == EPlayerType.AI) || !MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.IsMe()))
        {

            if (aTile.m_TileData == null && ApplicationManager.useDebugLog)
            {
                Debug.LogError(Time.frameCount + " MoveCameraToNextTile aTile.m_TileData == null");
            }
            Tile.StartCamMovement(aTile.m_TileData, aCallback);
        }
        else
        {
            ActionExtensions.SafeInvoke(aCallback);
        }
    }

    /// <summary>
    /// Fast camera move only on the local human's turn; otherwise the callback runs at once.
    /// </summary>
    private void MoveCameraToTryPlaceTile(Tile aTile, System.Action aCallback)
    {
        if (MonoSingleton<GameManager>.Instance.Game.IsMainThread && !MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading && MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer != null &&
            MonoSingleton<GameManager>.Instance.GameInfo.MyTurn && (
            MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent.PlayerType != EPlayerType.AI))
        {
            MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMoveFast(MonoSingleton<TileManager>.Instance.GetTileInstance(aTile.m_TileData.m_Key).transform.position, aCallback);
        }
        else
        {
            ActionExtensions.SafeInvoke(aCallback);
        }
    }

    /// <summary>
    /// Advances only when the dragon phase is over, the original player's turn is complete and no
    /// dragon or ginger placement is pending; the follow-up call skips tiles that fit nowhere.
    /// </summary>
    public void TryShowNextTile()
    {
        if (!MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive
            && MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsOriginalPlayersTurnComplete
            && !((CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer).IsAutoPlacingDragon
            && !((CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer).HasGingerPlacement)
        {
            this.ShowNextTile();
            GetNextTileAvailableConnections();
        }
    }
    /// <summary>
    /// Finalises the tile under the cursor and shows the next one: combines vegetation on the main
    /// thread, opens free cells if the tile is active, advances the cursor and parks the next tile
    /// under the preview parent.
    /// </summary>
    private void ShowNextTile()
    {
        if (ApplicationManager.useDebugLog) { Debug.Log("Board::ShowNextTile m_CurTileIndex:" + m_CurTileIndex + 1); }
        if (CurrentTile != null)
        {
            if (MonoSingleton<GameManager>.Instance.Game.IsMainThread)
            {
                MonoSingleton<TileManager>.Instance.m_VegetationMeshCombinerRuntime.Combine(CurrentTile.m_VegetationObj);
            }
            // Inactive tiles were parked by GetNextTileAvailableConnections and must not open free
            // cells.
            if (CurrentTile.gameObject.activeSelf)
            {
                UpdateFreePos(CurrentTile.m_TileData);
            }
            ++m_CurTileIndex;

            // Computed after the increment, so the HUD shows tiles after the new current one,
            // floored at 0.
            MonoSingleton<GameManager>.Instance.Game.HUD.SetRemainingNumberOfTiles(System.Math.Max(this.TileLeftCount - 1, 0));

            if (m_CurTileIndex >= m_TileContainer.Length)
            {
                if (ApplicationManager.useDebugLog)
                {
                    Debug.Log("Board::ShowNextTile m_CurTileIndex out of the array");
                }
                return;
            }
            if (CurrentTile.m_TileData == null)
            {
                Debug.LogError("Board::ShowNextTile CurrentTile.m_TileData == null");
            }
            else
            {
                if (ApplicationManager.useDebugLog) { Debug.Log("Board::ShowNextTile TileData Key " + CurrentTile.m_TileData.m_Key); }
            }
            m_CurTileID = CurrentTile.m_TileData.m_Key;
            CurrentTileData = CurrentTile.m_TileData;
            if (m_NextTileParent == null)
            {
                Debug.LogError("Board::ShowNextTile m_NextTileParent == null");
            }
            if (m_NextTileParent.childCount > 0 && ApplicationManager.useDebugLog)
            {
                Debug.Log("Board::ShowNextTile WTF..... m_NextTileParent.childCount > 0 ????????");
            }
            if (m_TileContainer == null)
            {
                Debug.LogError("Board::ShowNextTile m_TileContainer == null");
            }
            if (m_TileContainer[m_CurTileIndex] == null)
            {
                Debug.LogError("Board::ShowNextTile m_TileContainer[m_CurTileIndex] == null");
            }
            m_TileContainer[m_CurTileIndex].transform.SetParent(m_NextTileParent);
            // Far local offset keeps the preview tile out of the board view until the HUD places
            // it.
            m_TileContainer[m_CurTileIndex].transform.localPosition = new Vector3(99999.0f, 9999.0f, 99999.0f);
            m_TileContainer[m_CurTileIndex].gameObject.SetActive(true);
            m_TileContainer[m_CurTileIndex].SetCastleInConstructionMode();
            m_TileContainer[m_CurTileIndex].SetRoadInConstructionMode();

            MonoSingleton<GameManager>.Instance.Game.HUD.PlaceUITile(m_TileContainer[m_CurTileIndex].m_TileData.m_Key, true);
            MonoSingleton<TileManager>.Instance.UpdateTileLeft(CurrentTile);
        }
        else
        {
            Debug.LogError("Board::ShowCurrentTile CurrentTile == null");
            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
        }

    }

    /// <summary>
    /// Removes the placed cell from m_FreePos and adds each empty side neighbour not already
    /// listed, as a new object; the first tile at (0,0) yields (-1,0), (0,-1), (0,1) and (1,0).
    /// </summary>
    public void UpdateFreePos(TileData aLastTilePlaced)
    {
        BoardPosition position = aLastTilePlaced.Position;
        if (position == null)
        {
            return; //Shouldn't happen
        }

        if (m_FreePos.Contains(position))
        {
            m_FreePos.Remove(position);
        }

        BoardPosition checkPosition = FastPoolUtil.GetBoardPosition(log: false);
        for (int i = -1; i <= 1; ++i)
        {
            for (int j = -1; j <= 1; ++j)
            {
                // Equal absolute offsets mean the centre or a diagonal, both skipped.
                if (Mathf.Abs(i) == Mathf.Abs(j))
                {
                    continue;
                }

                checkPosition.x = position.x + i;
                checkPosition.y = position.y + j;
                if (m_FreePos.Contains(checkPosition))
                {
                    continue;
                }

                if (m_TileGrid.ContainsKey(checkPosition))
                {
                    continue;
                }

                m_FreePos.Add(new BoardPosition(checkPosition.x, checkPosition.y));
            }
        }
        FastPoolUtil.Put(checkPosition, log: false);
    }
    /// <summary>
    /// Toggles the Pulsing flag on the Animator found on the parent of the tile's camera-facing
    /// child.
    /// </summary>
    public void SetHighlightTileShield(string aTileName, bool aHighlightElement)
    {
        Tile aTile = GetTileByName(aTileName);
        if (aTile != null)
        {
            Transform lShieldTransform = aTile.GetComponentInChildren<OrientTowardsCam>().transform.parent.transform;
            lShieldTransform.GetComponent<Animator>().SetBool("Pulsing", aHighlightElement);
        }
    }
    /// <summary>
    /// When the tile is not found the callback runs immediately; MoveToTile below does not call it
    /// in that case.
    /// </summary>
    public void ZoomToTile(string aTileName, bool aIsZoomIn, System.Action aCallback = null)
    {
        Tile lTile = GetTileByName(aTileName);
        if (lTile != null)
        {
            MonoSingleton<GameManager>.Instance.CamTarget.StartAutoZoomMove(lTile.transform.position, aCallback, aIsZoomIn);
        }
        else if (aCallback != null)
        {
            aCallback();
        }
    }
    public void MoveToTile(string aTileName, System.Action aCallback = null)
    {
        Tile lTile = GetTileByName(aTileName);
        if (lTile != null)
        {
            MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(lTile.transform.position, aCallback);
        }
    }

    /// <summary>
    /// Matches Unity instance names, which carry the "(Clone)" suffix, by scanning the container.
    /// </summary>
    public Tile GetTileByName(string aTileName)
    {
        aTileName += "(Clone)";
        foreach (Tile lTile in m_TileContainer)
        {
            if (lTile.name == aTileName)
            {
                return lTile;
            }
        }
        return null;
    }

    /// <summary>
    /// Scans from the most recent river tile backwards and returns the first turn, or null.
    /// </summary>
    private Tile GetLastRiverTurnPlaced()
    {
        for (int i = PlacedRiverTile.Count - 1; i >= 0; --i)
        {
            if (PlacedRiverTile[i].m_TileData.IsRiverTurn())
            {
                return PlacedRiverTile[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Null-safe because Clean sets the placed-tile lists to null.
    /// </summary>
    public bool HasPlayedRoad()
    {
        return PlacedRoadTile != null && PlacedRoadTile.Count > 0;
    }
    public bool HasPlayedGarden()
    {
        return PlacedGardenTile != null && PlacedGardenTile.Count > 0;
    }
    public bool HasPlayedCastle()
    {
        return PlacedCastleTile != null && PlacedCastleTile.Count > 0;
    }
    public bool HasPlayedAbbey()
    {
        return PlacedAbbeyTile != null && PlacedAbbeyTile.Count > 0;
    }
    /// <summary>
    /// Counts remaining tiles other than the current one that TileFit accepts.
    /// </summary>
    public int FittingTileCount(Dictionary<int, bool> edgeConnectivity)
    {
        int x = 0;
        foreach (TileData td in RemainingTiles)
        {
            if (td == CurrentTileData) continue;
            if (this.TileFit(td, edgeConnectivity))
            {
                x++;
            }
        }
        return x;
    }
    /// <summary>
    /// Reads the middle section of each edge from the tile's 7×7 section grid and compares them
    /// with edgeConnectivity keys taken by index 0–3 in enumeration order; key -1 matches any edge.
    /// A mismatch resets the count and uses one of four tries, and the result is true only when the
    /// count reaches 4.
    /// </summary>
    public bool TileFit(TileData tile, Dictionary<int, bool> edgeConnectivity)
    {
        TileSection[] sections = new TileSection[4];
        sections[0] = tile.m_TileGrid[0].m_TileLine[3];
        sections[1] = tile.m_TileGrid[3].m_TileLine[6];
        sections[2] = tile.m_TileGrid[6].m_TileLine[3];
        sections[3] = tile.m_TileGrid[3].m_TileLine[0];
        int i = 0;
        int count = 0;
        int nbTry = 0;
        while (count != 4 && nbTry < 4)
        {
            if (i >= 4)
            {
                i = 0;
            }
            int key = edgeConnectivity.Keys.ToList()[i];
            bool connectivity = edgeConnectivity[key];
            int id = -1;
            for (int j = 0; j < 4; j++)
            {
                if (key == -1)
                {
                    count++;
                }
                else if (key == sections[j].m_TileSectionType)
                {
                    // With connectivity requested, matching sections must share the first
                    // DefaultRegionId seen; a different id resets the attempt.
                    if (connectivity)
                    {
                        if (id == -1)
                            id = sections[j].DefaultRegionId;
                        else if (id == sections[j].DefaultRegionId)
                        {
                            count++;
                        }
                        else
                        {
                            count = 0;
                            id = -1;
                            nbTry++;
                            break;
                        }
                    }
                    else
                    {
                        count++;
                    }
                }
                else
                {
                    count = 0;
                    id = -1;
                    nbTry++;
                    break;
                }
            }
            i += 1;
        }
        return count == 4;
    }
    /// <summary>
    /// Refreshes each root region's data, points and potential, records close chance and attack
    /// anchors in DragonBoardData, then updates merge data in a second pass once every region is
    /// current.
    /// </summary>
    public void UpdateDragonRegionState()
    {
        List<Region> allRegions = this.BoardState.GetAllRootRegions();
        foreach (Region reg in allRegions)
        {
            reg.UpdateRegionData();
            reg.CompilePointsOnBoard();
            reg.CompilePotentielPointsOnBoard();
            DragonBoardData.AddChanceToCloseByRegion(reg, reg.ChanceToClose());
            DragonBoardData._AttackAncoreChancebyRegion.Add(reg, reg.AllCurrentAttackAnchor);
        }

        foreach (Region reg in allRegions)
        {
            if (reg is MergeableRegion)
            {
                ((MergeableRegion)reg).UpdateMergeData();
            }
        }
    }

    /// <summary>
    /// For each player, effective score adds points from regions they owned before plus on-board
    /// score and bonus of regions they own now; potential adds open owned regions only. Both totals
    /// are stored in DragonBoardData.
    /// </summary>
    public void EvaluateScoreForAi()
    {
        List<AsmodeePlayer> players = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.ToList<AsmodeePlayer>();
        List<Region> regions = new List<Region>();
        List<Region> closedRegions = new List<Region>();
        foreach (CarcPlayer item in players)
        {
            CarcPlayer lPlayer = item;

            float effectiveScore = 0.0f;
            float potentialScore = 0.0f;
            closedRegions.Clear();
            closedRegions = this.BoardState.GetRegionsPreviouslyOwnedByPlayer(item, true);
            foreach (Region unclosedRegion in closedRegions)
            {
                effectiveScore += unclosedRegion.GetPreviouslyOwnedRegionScoreOnboard(item);
            }
            regions.Clear();
            regions = this.BoardState.GetRegionsOwnedByPlayer(lPlayer, true);
            foreach (Region region in regions)
            {
                effectiveScore += region.ScoreOnboard + region.ScoreOnBoardBonus(lPlayer);
                potentialScore += region.IsRegionClosed() ? 0.0f : region.PotentielScore;
            }
            DragonBoardData.AddPointByPlayer(item, effectiveScore);
            DragonBoardData.AddPotentielPointByPlayer(item, potentialScore);
        }
    }

}
