using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the tile objects of a game: it makes one instance per physical tile of each expansion's
/// TileMap, finds them by key, and counts the tiles left per tile type for the HUD.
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

    #region Loading

    /// <summary> Makes an instance of every tile of the expansion's map. </summary>
    public IEnumerator LoadTileMapTilesInstances(EGameVersion aGameVersion)
    {
        TileMap lMap = _TileMaps.Find(x => x != null && x._SelectionGameVersion == aGameVersion);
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
