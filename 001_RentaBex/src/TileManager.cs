using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Owns the tile objects of a game: it makes one instance per physical tile of each expansion's
/// TileMap, finds them by key, and counts the tiles left per tile type for the HUD. Without a
/// TileMap asset, an expansion's tiles are built from Resources/Tiles.json and Resources/Tiles/*.json:
/// each tile design has a count and a 7x7 grid of letters (see the Legend); every cell is its own
/// TileSection, and each feature of the grid gets one meeple slot, on its cell with the most section
/// types. With the Princess and the Dragon every tile also gets a dragon and a fairy slot.
/// </summary>
public class TileManager : MonoSingleton<TileManager>
{
    /// <summary> One map per expansion; each lists the tiles of that expansion. </summary>
    public List<TileMap> _TileMaps = new List<TileMap>();
    public TileDropAnimParam _TileDropAnimParam = new TileDropAnimParam();
    public MeshCombinerRuntime m_VegetationMeshCombinerRuntime = new MeshCombinerRuntime();
    /// <summary> Tiles used only by the tutorials. </summary>
    public TileMap _TutorialTileMap;

    private readonly Dictionary<int, Tile> m_TileInstances = new Dictionary<int, Tile>();
    private readonly Dictionary<int, Tile> m_UITileInstances = new Dictionary<int, Tile>();
    private readonly Dictionary<ETileType, int> m_AmountOfTiles = new Dictionary<ETileType, int>();
    private readonly Dictionary<ETileType, int> m_TilesLeft = new Dictionary<ETileType, int>();
    private Transform m_TileRoot;
    private Transform m_UITileRoot;
    private readonly List<TileMap> m_BuiltMaps = new List<TileMap>();
    private static JObject s_TileSets;

    /// <summary> Keys of the tiles built from data: the expansion's index plus one times this, plus the tile's index (the base game's 1000-1071). </summary>
    public const int KEYS_PER_VERSION = 1000;

    #region Loading

    /// <summary> Makes an instance of every tile of the expansion's map. </summary>
    public IEnumerator LoadTileMapTilesInstances(EGameVersion aGameVersion)
    {
        TileMap lMap = _TileMaps.Find(x => x != null && x._SelectionGameVersion == aGameVersion);
        if (lMap == null && GetTileSetData(aGameVersion) != null)
        {
            lMap = BuildTileMap(aGameVersion);
            m_BuiltMaps.Add(lMap);
            _TileMaps.Add(lMap);
            yield break;
        }
        if (lMap == null)
        {
            Debug.LogWarning("TileManager::LoadTileMapTilesInstances no tile map for " + aGameVersion);
            yield break;
        }
        yield return LoadTileMap(lMap);
    }

    /// <summary> Makes an instance of every tile of the tutorial map, when there is one. </summary>
    public IEnumerator LoadTutorialSpecialTiles()
    {
        if (_TutorialTileMap != null)
        {
            yield return LoadTileMap(_TutorialTileMap);
        }
    }

    private IEnumerator LoadTileMap(TileMap aMap)
    {
        if (aMap._Tiles == null)
        {
            yield break;
        }
        for (int i = 0; i < aMap._Tiles.Count; ++i)
        {
            Tile lPrefab = aMap._Tiles[i];
            if (lPrefab == null || lPrefab.m_TileData == null)
            {
                continue;
            }
            int lKey = lPrefab.m_TileData.m_Key;
            if (m_TileInstances.ContainsKey(lKey))
            {
                Debug.LogError("TileManager::LoadTileMap two tiles have the key " + lKey);
                continue;
            }
            Tile lTile = Instantiate(lPrefab, GetTileRoot());
            lTile.name = lPrefab.name;
            lTile.m_TileData.LinkSections();
            lTile.gameObject.SetActive(false);
            m_TileInstances.Add(lKey, lTile);
        }
        yield return null;
    }

    private static JObject TileSets
    {
        get
        {
            if (s_TileSets == null)
            {
                TextAsset lAsset = Resources.Load<TextAsset>("Tiles");
                s_TileSets = lAsset != null ? JObject.Parse(lAsset.text) : new JObject();
                // Each expansion's set may also stand in a file of its own under Resources/Tiles/.
                JArray lSets = s_TileSets["TileSets"] as JArray ?? new JArray();
                foreach (TextAsset lFile in Resources.LoadAll<TextAsset>("Tiles"))
                {
                    foreach (JToken lSet in JObject.Parse(lFile.text)["TileSets"])
                    {
                        lSets.Add(lSet);
                    }
                }
                s_TileSets["TileSets"] = lSets;
            }
            return s_TileSets;
        }
    }

    /// <summary> The tile list of the expansion's set, or of the set it is "Like" (same tiles, other art). </summary>
    private static JToken GetTiles(EGameVersion aGameVersion)
    {
        JToken lSet = GetTileSetData(aGameVersion);
        return lSet["Tiles"] ?? GetTiles((EGameVersion)Enum.Parse(typeof(EGameVersion), (string)lSet["Like"]));
    }

    private static JToken GetTileSetData(EGameVersion aGameVersion)
    {
        JToken lSets = TileSets["TileSets"];
        if (lSets == null)
        {
            return null;
        }
        foreach (JToken lSet in lSets)
        {
            if ((string)lSet["GameVersion"] == aGameVersion.ToString())
            {
                return lSet;
            }
        }
        return null;
    }

    /// <summary>
    /// The keys of every tile of the expansions in aGameVersions, in a new random draw order. River
    /// tiles are drawn first; the board puts the starting and end tiles in their places.
    /// </summary>
    public static List<int> MakeDrawOrder(MaskFlag aGameVersions)
    {
        List<int> lRiver = new List<int>();
        List<int> lOthers = new List<int>();
        foreach (EGameVersion lVersion in Enum.GetValues(typeof(EGameVersion)))
        {
            JToken lSet = lVersion == EGameVersion.Last || !aGameVersions.HasFlag(lVersion) ? null : GetTileSetData(lVersion);
            if (lSet == null)
            {
                continue;
            }
            int lCount = 0;
            foreach (JToken lTile in GetTiles(lVersion))
            {
                lCount += (int)lTile["Count"];
            }
            for (int i = 0; i < lCount; ++i)
            {
                (lVersion == EGameVersion.River ? lRiver : lOthers).Add(((int)lVersion + 1) * KEYS_PER_VERSION + i);
            }
        }
        lRiver.Shuffle();
        lOthers.Shuffle();
        lRiver.AddRange(lOthers);
        return lRiver;
    }

    /// <summary> Makes the tile instances of one expansion from its data, and the map that lists them. </summary>
    private TileMap BuildTileMap(EGameVersion aGameVersion)
    {
        TileMap lMap = ScriptableObject.CreateInstance<TileMap>();
        lMap._SelectionGameVersion = aGameVersion;
        lMap._Tiles = new List<Tile>();
        JObject lLegend = (JObject)TileSets["Legend"];
        JObject lSlotMeeples = (JObject)TileSets["SlotMeeples"];
        int lKey = ((int)aGameVersion + 1) * KEYS_PER_VERSION;
        foreach (JToken lTileData in GetTiles(aGameVersion))
        {
            int lCount = (int)lTileData["Count"];
            for (int i = 0; i < lCount; ++i, ++lKey)
            {
                Tile lTile = BuildTile(lTileData, lLegend, lSlotMeeples, aGameVersion, lKey, i);
                lMap._Tiles.Add(lTile);
                m_TileInstances.Add(lKey, lTile);
            }
        }
        return lMap;
    }

    private Tile BuildTile(JToken aData, JObject aLegend, JObject aSlotMeeples, EGameVersion aGameVersion, int aKey, int aCopy)
    {
        GameObject lObject = new GameObject((string)aData["Name"] + "_" + aKey);
        lObject.SetActive(false);
        lObject.transform.SetParent(GetTileRoot(), false);
        new GameObject("Hover").AddComponent<Animation>().transform.SetParent(lObject.transform, false);
        Tile lTile = lObject.AddComponent<Tile>();
        Animation lHouses = new GameObject("Houses").AddComponent<Animation>();
        lHouses.transform.SetParent(lObject.transform, false);
        lTile.HouseAnims.Add(lHouses);

        TileData lData = new TileData();
        lData.m_Key = aKey;
        lData.m_Name = (string)aData["Name"];
        lData.GameVersion = aGameVersion;
        lData.TileType = (ETileType)Enum.Parse(typeof(ETileType), aGameVersion + "_" + aData["Name"]);
        lData.SpecialTileType = aData["Special"] != null ? (ETileSpecialType)Enum.Parse(typeof(ETileSpecialType), (string)aData["Special"]) : ETileSpecialType.None;
        lData.IsStartingTile = aCopy < (int?)aData["StartCount"];
        lData.IsEndTile = aCopy < (int?)aData["EndCount"];
        JArray lRows = (JArray)aData["Grid"];
        for (int y = 0; y < TileData.GRID_SIZE; ++y)
        {
            lData.m_TileGrid[y] = new TileLine();
            string lRow = (string)lRows[y];
            for (int x = 0; x < TileData.GRID_SIZE; ++x)
            {
                int lMask = 0;
                foreach (JToken lType in aLegend[lRow[x].ToString()])
                {
                    lMask |= 1 << (int)Enum.Parse(typeof(ETileSectionType), (string)lType);
                }
                lData.m_TileGrid[y].m_TileLine[x] = new TileSection(lMask);
            }
        }
        lTile.m_TileData = lData;
        MaskFlag lVersions = MonoSingleton<GameManager>.Instance.GameInfo.GameVersions;
        AddFeatureSlots(lTile, aSlotMeeples, lVersions.HasFlag(EGameVersion.Gingerbread));
        if (lVersions.HasFlag(EGameVersion.PrincessAndDragon))
        {
            AddSlot(lTile, new Vector2(TileData.GRID_MIDDLE, TileData.GRID_MIDDLE), "Dragon", aSlotMeeples);
            AddSlot(lTile, new Vector2(TileData.GRID_MIDDLE, TileData.GRID_MIDDLE), "NeutralFairy", aSlotMeeples);
        }
        if (aData["Slots"] != null)
        {
            foreach (JToken lSlot in aData["Slots"])
            {
                AddSlot(lTile, new Vector2((int)lSlot["X"], (int)lSlot["Y"]), (string)lSlot["Type"], aSlotMeeples);
            }
        }
        lData.LinkSections();
        return lTile;
    }

    /// <summary>
    /// One slot per feature: cells joined side by side that share a section type make one. The slot
    /// sits on the feature's cell with the most section types, the nearest to the centre (region
    /// walks stop at corner cells). With aGinger each castle also gets a slot for the gingerbread man.
    /// </summary>
    private static void AddFeatureSlots(Tile aTile, JObject aSlotMeeples, bool aGinger)
    {
        TileData lData = aTile.m_TileData;
        bool[,] lVisited = new bool[TileData.GRID_SIZE, TileData.GRID_SIZE];
        for (int y = 0; y < TileData.GRID_SIZE; ++y)
        {
            for (int x = 0; x < TileData.GRID_SIZE; ++x)
            {
                TileSection lFirst = lData.GetLocalSection(x, y);
                string lSlotType = GetSlotType(lFirst);
                if (lVisited[x, y] || lSlotType == null)
                {
                    continue;
                }
                Vector2 lBest = new Vector2(x, y);
                int lBestBits = 0;
                Stack<Vector2> lNext = new Stack<Vector2>();
                lNext.Push(lBest);
                lVisited[x, y] = true;
                while (lNext.Count > 0)
                {
                    Vector2 lCell = lNext.Pop();
                    TileSection lSection = lData.GetLocalSection((int)lCell.x, (int)lCell.y);
                    int lScore = CountBits(lSection.m_TileSectionType) * TileData.GRID_SIZE * 2 - Math.Abs((int)lCell.x - TileData.GRID_MIDDLE) - Math.Abs((int)lCell.y - TileData.GRID_MIDDLE);
                    if (lScore > lBestBits)
                    {
                        lBest = lCell;
                        lBestBits = lScore;
                    }
                    for (int lDir = 0; lDir < 4; ++lDir)
                    {
                        int lX = (int)lCell.x + (lDir == 0 ? 1 : lDir == 1 ? -1 : 0);
                        int lY = (int)lCell.y + (lDir == 2 ? 1 : lDir == 3 ? -1 : 0);
                        TileSection lOther = lData.GetLocalSection(lX, lY);
                        if (lOther != null && !lVisited[lX, lY] && (lOther.m_TileSectionType & lFirst.m_TileSectionType) != 0)
                        {
                            lVisited[lX, lY] = true;
                            lNext.Push(new Vector2(lX, lY));
                        }
                    }
                }
                AddSlot(aTile, lBest, lSlotType, aSlotMeeples);
                if (aGinger && lSlotType == "Castle")
                {
                    AddSlot(aTile, lBest, "Ginger", aSlotMeeples);
                }
            }
        }
    }

    private static string GetSlotType(TileSection aSection)
    {
        if (aSection.HasType(ETileSectionType.Castle)) return "Castle";
        if (aSection.HasType(ETileSectionType.Road)) return "Road";
        if (aSection.HasType(ETileSectionType.Field)) return "Field";
        if (aSection.HasType(ETileSectionType.Abbey)) return "Abbey";
        if (aSection.HasType(ETileSectionType.Garden)) return "Garden";
        return null;
    }

    private static int CountBits(int aMask)
    {
        int lCount = 0;
        for (; aMask != 0; aMask &= aMask - 1)
        {
            lCount++;
        }
        return lCount;
    }

    private static void AddSlot(Tile aTile, Vector2 aCell, string aSlotType, JObject aSlotMeeples)
    {
        GameObject lObject = new GameObject("MeepleSlot_" + aSlotType);
        lObject.transform.SetParent(aTile.transform, false);
        MeepleSlot lSlot = lObject.AddComponent<MeepleSlot>();
        lSlot.m_AssociatedRegion = aCell;
        lSlot.MeepleSlotType = (EMeepleSlotType)Enum.Parse(typeof(EMeepleSlotType), aSlotType);
        if (aSlotMeeples[aSlotType] != null)
        {
            foreach (JToken lMeeple in aSlotMeeples[aSlotType])
            {
                lSlot.MeepleType.AddFlag((int)Enum.Parse(typeof(EMeepleType), (string)lMeeple));
            }
        }
        if (lSlot.MeepleSlotType == EMeepleSlotType.Castle)
        {
            GameObject lFlag = new GameObject("Flag");
            lFlag.transform.SetParent(lObject.transform, false);
            lSlot.CastleFlags.Add(lFlag);
        }
        lSlot.TileRef = aTile;
        aTile.m_TileData.m_MeepleSlot.Add(lSlot);
    }

    private Transform GetTileRoot()
    {
        if (m_TileRoot == null)
        {
            m_TileRoot = new GameObject("Tiles").transform;
            m_TileRoot.SetParent(transform, false);
        }
        return m_TileRoot;
    }

    private Transform GetUITileRoot()
    {
        if (m_UITileRoot == null)
        {
            m_UITileRoot = new GameObject("UITiles").transform;
            m_UITileRoot.SetParent(transform, false);
        }
        return m_UITileRoot;
    }

    /// <summary> Destroys every tile instance and forgets the counts. </summary>
    public void ResetTileManager()
    {
        foreach (Tile lTile in m_TileInstances.Values)
        {
            if (lTile != null)
            {
                Destroy(lTile.gameObject);
            }
        }
        foreach (Tile lTile in m_UITileInstances.Values)
        {
            if (lTile != null)
            {
                Destroy(lTile.gameObject);
            }
        }
        m_TileInstances.Clear();
        m_UITileInstances.Clear();
        _TileMaps.RemoveAll(m_BuiltMaps.Contains);
        m_BuiltMaps.Clear();
        m_AmountOfTiles.Clear();
        m_TilesLeft.Clear();
    }

    /// <summary> The base game's starting tile is not used (another starting tile replaces it). </summary>
    public void RemoveStartTileBase()
    {
        foreach (KeyValuePair<int, Tile> lPair in m_TileInstances)
        {
            TileData lData = lPair.Value.m_TileData;
            if (lData.GameVersion == EGameVersion.Classic && lData.IsStartingTile)
            {
                DecreaseCount(m_AmountOfTiles, lData.TileType);
                DecreaseCount(m_TilesLeft, lData.TileType);
                lPair.Value.gameObject.SetActive(false);
                return;
            }
        }
    }

    #endregion

    #region Instances

    public Tile GetTileInstance(int aKey)
    {
        Tile lTile;
        m_TileInstances.TryGetValue(aKey, out lTile);
        return lTile;
    }

    /// <summary> The instances of the keys, in the order of the keys; unknown keys are skipped. </summary>
    public List<Tile> GetTileInstanceList(List<int> aKeys)
    {
        List<Tile> lResult = new List<Tile>();
        if (aKeys == null)
        {
            return lResult;
        }
        for (int i = 0; i < aKeys.Count; ++i)
        {
            Tile lTile = GetTileInstance(aKeys[i]);
            if (lTile != null)
            {
                lResult.Add(lTile);
            }
            else
            {
                Debug.LogError("TileManager::GetTileInstanceList no tile has the key " + aKeys[i]);
            }
        }
        return lResult;
    }

    /// <summary> All the tile instances of the game. </summary>
    public List<Tile> GetAllTileInstances()
    {
        return new List<Tile>(m_TileInstances.Values);
    }

    /// <summary> A copy of the tile aKey for the HUD, made once and kept. </summary>
    public Tile GetUITileInstance(int aKey)
    {
        Tile lTile;
        if (m_UITileInstances.TryGetValue(aKey, out lTile) && lTile != null)
        {
            return lTile;
        }
        Tile lSource = GetTileInstance(aKey);
        if (lSource == null)
        {
            return null;
        }
        lTile = Instantiate(lSource, GetUITileRoot());
        lTile.m_TileData = lSource.m_TileData.CreateCopy();
        lTile.OptimizeVisual(true);
        lTile.gameObject.SetActive(false);
        m_UITileInstances[aKey] = lTile;
        if (MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnNewUIHudTile, aKey);
        }
        return lTile;
    }

    public List<Tile> GetTilesByType(ETileType aTileType)
    {
        List<Tile> lResult = new List<Tile>();
        foreach (Tile lTile in m_TileInstances.Values)
        {
            if (lTile.m_TileData.TileType == aTileType)
            {
                lResult.Add(lTile);
            }
        }
        return lResult;
    }

    /// <summary> The key of the first tile of the type, or -1. </summary>
    public int GetFirstTileNameByType(ETileType aTileType)
    {
        foreach (KeyValuePair<int, Tile> lPair in m_TileInstances)
        {
            if (lPair.Value.m_TileData.TileType == aTileType)
            {
                return lPair.Key;
            }
        }
        return -1;
    }

    #endregion

    #region Tiles left

    /// <summary> Counts the game's tiles per type; with aReset every tile counts as left. </summary>
    public void SetTypeTileLeft(bool aReset)
    {
        m_AmountOfTiles.Clear();
        if (aReset)
        {
            m_TilesLeft.Clear();
        }
        foreach (Tile lTile in m_TileInstances.Values)
        {
            ETileType lType = lTile.m_TileData.TileType;
            IncreaseCount(m_AmountOfTiles, lType);
            if (aReset)
            {
                IncreaseCount(m_TilesLeft, lType);
            }
        }
    }

    /// <summary> Counts for the tutorial game: every loaded tile counts as left. </summary>
    public void SetTypeTileLeftTuto()
    {
        SetTypeTileLeft(true);
    }

    /// <summary> Counts for the guided tutorials: every loaded tile counts as left. </summary>
    public void SetTypeTileLeftLHTuto()
    {
        SetTypeTileLeft(true);
    }

    /// <summary> The tile aTile was drawn: one tile of its type less is left. </summary>
    public void UpdateTileLeft(Tile aTile)
    {
        if (aTile == null || aTile.m_TileData == null)
        {
            return;
        }
        DecreaseCount(m_TilesLeft, aTile.m_TileData.TileType);
    }

    public Dictionary<ETileType, int> GetRemaingTileLeftInGame()
    {
        return new Dictionary<ETileType, int>(m_TilesLeft);
    }

    public int GetAmountOfTiles(ETileType aTileType)
    {
        int lCount;
        m_AmountOfTiles.TryGetValue(aTileType, out lCount);
        return lCount;
    }

    private static void IncreaseCount(Dictionary<ETileType, int> aCounts, ETileType aType)
    {
        int lCount;
        aCounts.TryGetValue(aType, out lCount);
        aCounts[aType] = lCount + 1;
    }

    private static void DecreaseCount(Dictionary<ETileType, int> aCounts, ETileType aType)
    {
        int lCount;
        if (aCounts.TryGetValue(aType, out lCount))
        {
            aCounts[aType] = lCount - 1;
        }
    }

    #endregion
}
