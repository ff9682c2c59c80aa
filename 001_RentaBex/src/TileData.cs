using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// The rule data of one physical tile: a 7x7 grid of sections (row 0 is the top edge, column 0 the
/// left edge, in the tile's own frame), its meeple slots, and its place on the board. Rotation turns
/// the tile's frame into the board's: the grid itself is never changed.
/// </summary>
[Serializable]
public class TileData
{
    public const int GRID_SIZE = 7;
    public const int GRID_MAX = GRID_SIZE - 1;
    public const int GRID_MIDDLE = GRID_SIZE / 2;

    /// <summary> Unique per physical copy of a tile. </summary>
    public int m_Key;
    public string m_Name;
    public ETileType m_TileType = ETileType.None;
    [SerializeField]
    private EGameVersion m_GameVersion = EGameVersion.Classic;
    [SerializeField]
    private ETileSpecialType m_SpecialTileType = ETileSpecialType.None;
    [SerializeField]
    private bool m_IsStartingTile;
    [SerializeField]
    private bool m_IsEndTile;

    public TileLine[] m_TileGrid = new TileLine[GRID_SIZE];
    public List<MeepleSlot> m_MeepleSlot = new List<MeepleSlot>();

    [NonSerialized]
    private BoardPosition m_Position;
    [NonSerialized]
    private ETileEdge m_Rotation = ETileEdge.Top;
    [NonSerialized]
    private bool m_IsCopy;
    [NonSerialized]
    private bool m_IsInPool;
    /// <summary> Number of AI boards holding this copy; see Board.Reset. </summary>
    [NonSerialized]
    public int m_RefCount;
    /// <summary>
    /// The edge rule's masks by rotation and board-frame edge, filled on first use and shared with
    /// the copies: a section's type never changes once the tile is loaded.
    /// </summary>
    [NonSerialized]
    private int[][] m_EdgeMasks;

    public TileData()
    {
    }

    [Newtonsoft.Json.JsonIgnore]
    public BoardPosition Position
    {
        get { return m_Position; }
        set { m_Position = value; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public ETileEdge Rotation
    {
        get { return m_Rotation; }
        set { m_Rotation = value; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public ETileType TileType
    {
        get { return m_TileType; }
        set { m_TileType = value; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public EGameVersion GameVersion
    {
        get { return m_GameVersion; }
        set { m_GameVersion = value; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public ETileSpecialType SpecialTileType
    {
        get { return m_SpecialTileType; }
        set { m_SpecialTileType = value; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool IsStartingTile
    {
        get { return m_IsStartingTile; }
        set { m_IsStartingTile = value; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool IsEndTile
    {
        get { return m_IsEndTile; }
        set { m_IsEndTile = value; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool IsCopy
    {
        get { return m_IsCopy; }
        set { m_IsCopy = value; }
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool IsInPool
    {
        get { return m_IsInPool; }
        set { m_IsInPool = value; }
    }

    #region Setup

    /// <summary> Points every section of the grid and every meeple slot at this tile. </summary>
    public void LinkSections()
    {
        for (int y = 0; y < m_TileGrid.Length; ++y)
        {
            if (m_TileGrid[y] == null || m_TileGrid[y].m_TileLine == null)
            {
                continue;
            }
            for (int x = 0; x < m_TileGrid[y].m_TileLine.Length; ++x)
            {
                if (m_TileGrid[y].m_TileLine[x] != null)
                {
                    m_TileGrid[y].m_TileLine[x].Owner = this;
                }
            }
        }
        for (int i = 0; i < m_MeepleSlot.Count; ++i)
        {
            if (m_MeepleSlot[i] != null)
            {
                m_MeepleSlot[i].TileDataRef = this;
            }
        }
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext aContext)
    {
        LinkSections();
    }

    /// <summary>
    /// A copy for the AI boards: the grid is copied section by section (shared sections stay
    /// shared), position and rotation are kept. The meeple slots are the same objects.
    /// </summary>
    public TileData CreateCopy()
    {
        TileData lCopy = new TileData();
        lCopy.m_Key = m_Key;
        lCopy.m_Name = m_Name;
        lCopy.m_TileType = m_TileType;
        lCopy.m_GameVersion = m_GameVersion;
        lCopy.m_SpecialTileType = m_SpecialTileType;
        lCopy.m_IsStartingTile = m_IsStartingTile;
        lCopy.m_IsEndTile = m_IsEndTile;
        lCopy.m_Position = m_Position == null ? null : new BoardPosition(m_Position);
        lCopy.m_Rotation = m_Rotation;
        lCopy.m_IsCopy = true;
        lCopy.m_EdgeMasks = m_EdgeMasks = m_EdgeMasks ?? new int[(int)ETileEdge.Count * 4][];

        List<TileSection> lOriginals = new List<TileSection>(GRID_SIZE);
        List<TileSection> lCopies = new List<TileSection>(GRID_SIZE);
        for (int y = 0; y < m_TileGrid.Length; ++y)
        {
            TileLine lLine = new TileLine();
            lCopy.m_TileGrid[y] = lLine;
            if (m_TileGrid[y] == null || m_TileGrid[y].m_TileLine == null)
            {
                continue;
            }
            for (int x = 0; x < m_TileGrid[y].m_TileLine.Length; ++x)
            {
                TileSection lSection = m_TileGrid[y].m_TileLine[x];
                if (lSection == null)
                {
                    continue;
                }
                int lFound = lOriginals.IndexOf(lSection);
                if (lFound < 0)
                {
                    lFound = lOriginals.Count;
                    lOriginals.Add(lSection);
                    lCopies.Add(lSection.CreateCopy(lCopy));
                }
                lLine.m_TileLine[x] = lCopies[lFound];
            }
        }

        lCopy.m_MeepleSlot = new List<MeepleSlot>(m_MeepleSlot);
        return lCopy;
    }

    #endregion

    #region Rotation and grid

    /// <summary> Turns the tile a quarter: four calls bring it back. </summary>
    public void Rotate()
    {
        m_Rotation = (ETileEdge)(((int)m_Rotation + 1) % (int)ETileEdge.Count);
    }

    public static ETileEdge GetOppositeEdge(ETileEdge aEdge)
    {
        switch (aEdge)
        {
            case ETileEdge.Top: return ETileEdge.Bottom;
            case ETileEdge.Bottom: return ETileEdge.Top;
            case ETileEdge.Left: return ETileEdge.Right;
            case ETileEdge.Right: return ETileEdge.Left;
        }
        return ETileEdge.None;
    }

    /// <summary> Grid cell (x, y) in the board frame, turned back into the tile's frame. </summary>
    public Vector2 WorldToLocal(int aX, int aY)
    {
        ETileEdge lInvert = m_Rotation;
        if (lInvert == ETileEdge.Left || lInvert == ETileEdge.Right)
        {
            lInvert = (ETileEdge)(((int)lInvert + 2) % 4);
        }
        return RotateCell(aX, aY, lInvert);
    }

    private static Vector2 RotateCell(int aX, int aY, ETileEdge aDir)
    {
        switch (aDir)
        {
            case ETileEdge.Left:
                return new Vector2(GRID_MAX - aY, aX);
            case ETileEdge.Right:
                return new Vector2(aY, GRID_MAX - aX);
            case ETileEdge.Bottom:
                return new Vector2(GRID_MAX - aX, GRID_MAX - aY);
        }
        return new Vector2(aX, aY);
    }

    /// <summary> The section at grid cell (x, y) of the tile's own frame. </summary>
    public TileSection GetLocalSection(int aX, int aY)
    {
        if (aY < 0 || aY >= m_TileGrid.Length || m_TileGrid[aY] == null || m_TileGrid[aY].m_TileLine == null)
        {
            return null;
        }
        if (aX < 0 || aX >= m_TileGrid[aY].m_TileLine.Length)
        {
            return null;
        }
        return m_TileGrid[aY].m_TileLine[aX];
    }

    /// <summary> The section at grid cell (x, y) of the board frame. </summary>
    public TileSection GetWorldSection(int aX, int aY)
    {
        Vector2 lLocal = WorldToLocal(aX, aY);
        return GetLocalSection((int)lLocal.x, (int)lLocal.y);
    }

    /// <summary> Board-frame cell of index aIndex (0..6) along the board-frame edge aEdge. </summary>
    private static void GetEdgeCell(ETileEdge aEdge, int aIndex, out int aX, out int aY)
    {
        switch (aEdge)
        {
            case ETileEdge.Top: aX = aIndex; aY = 0; return;
            case ETileEdge.Bottom: aX = aIndex; aY = GRID_MAX; return;
            case ETileEdge.Left: aX = 0; aY = aIndex; return;
            default: aX = GRID_MAX; aY = aIndex; return;
        }
    }

    public TileSection GetEdgeSection(ETileEdge aEdge, int aIndex)
    {
        int lX, lY;
        GetEdgeCell(aEdge, aIndex, out lX, out lY);
        return GetWorldSection(lX, lY);
    }

    /// <summary> The section in the middle of the board-frame edge aEdge. </summary>
    public TileSection GetMiddleTileSection(ETileEdge aEdge)
    {
        return GetEdgeSection(aEdge, GRID_MIDDLE);
    }

    /// <summary> The three sections along the board-frame edge aEdge: before, at and after its middle. </summary>
    public List<TileSection> GetAllTileSection(ETileEdge aEdge)
    {
        List<TileSection> lResult = new List<TileSection>();
        lResult.Add(GetEdgeSection(aEdge, GRID_MIDDLE - 2));
        lResult.Add(GetEdgeSection(aEdge, GRID_MIDDLE));
        lResult.Add(GetEdgeSection(aEdge, GRID_MIDDLE + 2));
        return lResult;
    }

    #endregion

    #region Connection rules

    /// <summary> Section bits that must match across a shared edge. </summary>
    private static readonly int EDGE_MATCH_MASK = (1 << (int)ETileSectionType.Field) | (1 << (int)ETileSectionType.Road) | (1 << (int)ETileSectionType.Castle) | (1 << (int)ETileSectionType.River);

    /// <summary> The board-frame edge of this tile that touches aOther, or None when they are not side by side or one is off the board. </summary>
    public ETileEdge GetEdgeToward(TileData aOther)
    {
        if (m_Position == null || aOther.m_Position == null) return ETileEdge.None;
        int lDx = aOther.m_Position.x - m_Position.x;
        int lDy = aOther.m_Position.y - m_Position.y;
        if (lDx == 0 && lDy == 1) return ETileEdge.Top;
        if (lDx == 0 && lDy == -1) return ETileEdge.Bottom;
        if (lDx == 1 && lDy == 0) return ETileEdge.Right;
        if (lDx == -1 && lDy == 0) return ETileEdge.Left;
        return ETileEdge.None;
    }

    /// <summary>
    /// The edge rule: along the edge shared with aOther, each cell but the corners (which belong
    /// to two edges and never join across tiles) must have the same field, road, castle and river
    /// bits as the cell facing it. Tiles that are not side by side always connect.
    /// </summary>
    public bool CanConnect(TileData aOther)
    {
        if (aOther == null || aOther == this)
        {
            return true;
        }
        ETileEdge lEdge = GetEdgeToward(aOther);
        if (lEdge == ETileEdge.None)
        {
            return true;
        }
        int[] lMine = GetEdgeMasks(lEdge);
        int[] lTheirs = aOther.GetEdgeMasks(GetOppositeEdge(lEdge));
        for (int i = 1; i < GRID_MAX; ++i)
        {
            if (lMine[i] != lTheirs[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary> The match bits of each cell along the board-frame edge aEdge at the current rotation. </summary>
    private int[] GetEdgeMasks(ETileEdge aEdge)
    {
        m_EdgeMasks = m_EdgeMasks ?? new int[(int)ETileEdge.Count * 4][];
        int lIndex = (int)m_Rotation * (int)ETileEdge.Count + (int)aEdge;
        if (m_EdgeMasks[lIndex] == null)
        {
            int[] lMasks = new int[GRID_SIZE];
            for (int i = 0; i < GRID_SIZE; ++i)
            {
                TileSection lSection = GetEdgeSection(aEdge, i);
                lMasks[i] = lSection == null ? 0 : lSection.m_TileSectionType & EDGE_MATCH_MASK;
            }
            m_EdgeMasks[lIndex] = lMasks;
        }
        return m_EdgeMasks[lIndex];
    }

    /// <summary> Board-frame edges whose middle section holds river. </summary>
    public List<ETileEdge> GetRiverEdges()
    {
        List<ETileEdge> lEdges = new List<ETileEdge>();
        for (int i = 0; i < (int)ETileEdge.Count; ++i)
        {
            TileSection lSection = GetMiddleTileSection((ETileEdge)i);
            if (lSection != null && lSection.HasType(ETileSectionType.River))
            {
                lEdges.Add((ETileEdge)i);
            }
        }
        return lEdges;
    }

    /// <summary> A river tile whose river leaves by two edges at a right angle. </summary>
    public bool IsRiverTurn()
    {
        List<ETileEdge> lEdges = GetRiverEdges();
        return lEdges.Count == 2 && lEdges[0] != GetOppositeEdge(lEdges[1]);
    }

    private static ETileEdge GetVerticalEdge(List<ETileEdge> aEdges)
    {
        for (int i = 0; i < aEdges.Count; ++i)
        {
            if (aEdges[i] == ETileEdge.Top || aEdges[i] == ETileEdge.Bottom)
            {
                return aEdges[i];
            }
        }
        return ETileEdge.None;
    }

    /// <summary>
    /// Two river turns in a row must not bend the same way back, or the river would loop: the
    /// vertical edge of this turn must differ from the one of aLastRiverTurn.
    /// </summary>
    public bool CanConnectRiverTurn(TileData aLastRiverTurn)
    {
        if (aLastRiverTurn == null || !IsRiverTurn() || !aLastRiverTurn.IsRiverTurn())
        {
            return true;
        }
        return GetVerticalEdge(GetRiverEdges()) != GetVerticalEdge(aLastRiverTurn.GetRiverEdges());
    }

    /// <summary> Whether the field cells at the board-frame cells aFrom and aTo are joined on this tile. </summary>
    public bool CanConnectField(Vector2 aFrom, Vector2 aTo)
    {
        int lFromX = Mathf.Clamp((int)aFrom.x, 0, GRID_MAX);
        int lFromY = Mathf.Clamp((int)aFrom.y, 0, GRID_MAX);
        int lToX = Mathf.Clamp((int)aTo.x, 0, GRID_MAX);
        int lToY = Mathf.Clamp((int)aTo.y, 0, GRID_MAX);
        TileSection lStart = GetWorldSection(lFromX, lFromY);
        TileSection lEnd = GetWorldSection(lToX, lToY);
        if (lStart == null || lEnd == null || !lStart.HasType(ETileSectionType.Field) || !lEnd.HasType(ETileSectionType.Field))
        {
            return false;
        }

        bool[,] lVisited = new bool[GRID_SIZE, GRID_SIZE];
        Queue<int> lNext = new Queue<int>();
        lNext.Enqueue(lFromY * GRID_SIZE + lFromX);
        lVisited[lFromX, lFromY] = true;
        while (lNext.Count > 0)
        {
            int lCell = lNext.Dequeue();
            int lX = lCell % GRID_SIZE;
            int lY = lCell / GRID_SIZE;
            if (lX == lToX && lY == lToY)
            {
                return true;
            }
            for (int lDir = 0; lDir < 4; ++lDir)
            {
                int lNx = lX + (lDir == 0 ? 1 : lDir == 1 ? -1 : 0);
                int lNy = lY + (lDir == 2 ? 1 : lDir == 3 ? -1 : 0);
                if (lNx < 0 || lNx > GRID_MAX || lNy < 0 || lNy > GRID_MAX || lVisited[lNx, lNy])
                {
                    continue;
                }
                TileSection lSection = GetWorldSection(lNx, lNy);
                if (lSection != null && lSection.HasType(ETileSectionType.Field))
                {
                    lVisited[lNx, lNy] = true;
                    lNext.Enqueue(lNy * GRID_SIZE + lNx);
                }
            }
        }
        return false;
    }

    #endregion

    #region Distance

    /// <summary> Number of king moves between this tile and aOther. </summary>
    public int Distance(TileData aOther)
    {
        return Distance(m_Position, aOther.m_Position);
    }

    /// <summary> Absolute offsets between this tile and aPosition. </summary>
    public BoardPosition Distance(BoardPosition aPosition)
    {
        return new BoardPosition(Math.Abs(aPosition.x - m_Position.x), Math.Abs(aPosition.y - m_Position.y));
    }

    /// <summary> Number of king moves between two board positions. </summary>
    public static int Distance(BoardPosition aA, BoardPosition aB)
    {
        return Math.Max(Math.Abs(aA.x - aB.x), Math.Abs(aA.y - aB.y));
    }

    #endregion

    #region Meeple slots and resources

    public MeepleSlot GetMeepleSlotByCoords(float aX, float aY)
    {
        for (int i = 0; i < m_MeepleSlot.Count; ++i)
        {
            if (m_MeepleSlot[i].m_AssociatedRegion.x == aX && m_MeepleSlot[i].m_AssociatedRegion.y == aY)
            {
                return m_MeepleSlot[i];
            }
        }
        return null;
    }

    /// <summary> Slots whose section has the type aType. </summary>
    public List<MeepleSlot> GetMeepleSlotsOfType(ETileSectionType aType)
    {
        List<MeepleSlot> lResult = new List<MeepleSlot>();
        for (int i = 0; i < m_MeepleSlot.Count; ++i)
        {
            TileSection lSection = GetLocalSection((int)m_MeepleSlot[i].m_AssociatedRegion.x, (int)m_MeepleSlot[i].m_AssociatedRegion.y);
            if (lSection != null && lSection.HasType(aType))
            {
                lResult.Add(m_MeepleSlot[i]);
            }
        }
        return lResult;
    }

    /// <summary> Adds to aResult the slots holding a meeple of type aMeepleType (any type for None). </summary>
    public void GetMeepleSlotsUsed(List<MeepleSlot> aResult, EMeepleType aMeepleType)
    {
        for (int i = 0; i < m_MeepleSlot.Count; ++i)
        {
            MeepleData lMeeple = m_MeepleSlot[i].MeepleData;
            if (lMeeple != null && (aMeepleType == EMeepleType.None || lMeeple.MeepleType == aMeepleType))
            {
                aResult.Add(m_MeepleSlot[i]);
            }
        }
    }

    public static ETileSectionType ConvertTraderResourceToTileSectionFlag(ETradersResources aResource)
    {
        switch (aResource)
        {
            case ETradersResources.Wine: return ETileSectionType.CastleWine;
            case ETradersResources.Grain: return ETileSectionType.CastleGrain;
            case ETradersResources.Cloth: return ETileSectionType.CastleCloth;
        }
        return ETileSectionType.None;
    }

    /// <summary> Number of distinct sections of this tile that carry the resource. </summary>
    public int GetNumberOfResourcesOfType(ETradersResources aResource)
    {
        ETileSectionType lType = ConvertTraderResourceToTileSectionFlag(aResource);
        if (lType == ETileSectionType.None)
        {
            return 0;
        }
        HashSet<TileSection> lSections = new HashSet<TileSection>();
        for (int y = 0; y < GRID_SIZE; ++y)
        {
            for (int x = 0; x < GRID_SIZE; ++x)
            {
                TileSection lSection = GetLocalSection(x, y);
                if (lSection != null && lSection.HasType(lType))
                {
                    lSections.Add(lSection);
                }
            }
        }
        return lSections.Count;
    }

    #endregion

    public override string ToString()
    {
        return "TileData{" + m_Key + " " + m_Name + " " + m_Position + " " + m_Rotation + "}";
    }
}
