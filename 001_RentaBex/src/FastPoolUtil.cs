using System.Collections.Generic;

/// <summary>
/// Hands out the temporary lists, dictionaries and small objects of the rules code. Every Get
/// gives a new empty object and Put lets it go: nothing is shared between callers, so a caller
/// that keeps an object after Put still holds a valid one. The log and addToPool arguments are
/// accepted for the callers' sake and change nothing.
/// </summary>
public static class FastPoolUtil
{
    #region Lists

    public static List<int> GetListInt(bool log = true)
    {
        return new List<int>();
    }

    public static List<BoardPosition> GetListBoardPositions(bool log = true)
    {
        return new List<BoardPosition>();
    }

    public static List<TileData> GetListTileData(bool log = true)
    {
        return new List<TileData>();
    }

    public static List<TileSection> GetListTileSection(bool log = true)
    {
        return new List<TileSection>();
    }

    public static List<MeepleSlot> GetListMeepleSlot(bool log = true)
    {
        return new List<MeepleSlot>();
    }

    public static List<MeepleData> GetListMeepleData(bool log = true)
    {
        return new List<MeepleData>();
    }

    public static List<CarcPlayer> GetListPlayer(bool log = true)
    {
        return new List<CarcPlayer>();
    }

    public static List<Region> GetListRegion(bool log = true)
    {
        return new List<Region>();
    }

    public static List<EdgeData> GetListEdgeData(bool log = true)
    {
        return new List<EdgeData>();
    }

    public static List<TilePossibleEdgesPair> GetListTilePossibleEdges(bool log = true, bool addToPool = false)
    {
        return new List<TilePossibleEdgesPair>();
    }

    #endregion

    #region Dictionaries and arrays

    public static Dictionary<CarcPlayer, int> GetDictPlayerToInt(bool log = true)
    {
        return new Dictionary<CarcPlayer, int>();
    }

    public static Dictionary<CarcPlayer, float> GetDictPlayerToFloat(bool log = true)
    {
        return new Dictionary<CarcPlayer, float>();
    }

    /// <summary> One zeroed entry per player local id (0 to GameInfo.MAX_PLAYER_COUNT). </summary>
    public static int[] GetArrayPlayerScores(bool log = true)
    {
        return new int[GameInfo.MAX_PLAYER_COUNT + 1];
    }

    #endregion

    #region Objects

    public static BoardPosition GetBoardPosition(bool log = true)
    {
        return new BoardPosition();
    }

    public static BoardPosition GetBoardPosition(int aX, int aY, bool log = true)
    {
        return new BoardPosition(aX, aY);
    }

    public static AdjacentTileSectionPair GetAdjacentSectionPair(bool log = true)
    {
        return new AdjacentTileSectionPair();
    }

    public static TilePossibleEdgesPair GetTilePossibleEdgesPair(bool log = true, bool addToPool = false)
    {
        return new TilePossibleEdgesPair();
    }

    public static DragonTreeNode GetDragonTreeNode(BoardPosition aPosition, bool log = true)
    {
        return new DragonTreeNode(aPosition);
    }

    #endregion

    #region Put and upkeep

    public static void Put<T>(List<T> aList, bool log = true, bool addToPool = false)
    {
    }

    public static void Put<TKey, TValue>(Dictionary<TKey, TValue> aDictionary, bool log = true, bool addToPool = false)
    {
    }

    public static void Put<T>(T[] aArray, bool log = true, bool addToPool = false)
    {
    }

    public static void Put(object aObject, bool log = true, bool addToPool = false)
    {
    }

    /// <summary> Marks a copied TileData as given back (see Board.Reset). </summary>
    public static void Put(TileData aTileData, bool log = true, bool addToPool = false)
    {
        if (aTileData != null && aTileData.IsCopy)
        {
            aTileData.IsInPool = true;
        }
    }

    public static void RecoverAllUsedTileData()
    {
    }

    public static void ClearAllPool()
    {
    }

    /// <summary> Returns a short text on the pools for debugging. </summary>
    public static string Inspect()
    {
        return "FastPoolUtil: objects are not pooled";
    }

    #endregion
}
