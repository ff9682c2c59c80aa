/*
 * Cheat screen that fills a scroll list with a display copy of every tile in the first loaded tile
 * map. Start loads the classic tile maps when the tile manager has none, copies the manager's
 * maps, then instantiates one row per tile, parents the tile under the row's first child and moves
 * it and all its children onto the GameObjectUI layer. SetCameraLayers lets this screen's cameras
 * draw that layer alongside HUD and UI, and Done and Cancel both just remove the screen.
 */
using System.Collections.Generic;
using com.zenmerix.async;
using allalor.screenmanager;
using UnityEngine;
using UnityEngine.UI;

public class CheatTileSelectorScreen : BaseScreen
{

    public List<TileMap> m_TileMaps;

    public GameObject m_ScrollContentTile;
    public GameObject m_TileSelectorScrollContent;
    public GameObject m_TileOrderScrollContent;

    public static void ShowLoginPopup()
    {
        MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.CheatTileSelector);
    }

    private void Start()
    {
        // The tile maps are built from the tile data the program ships: by a game that has loaded,
        // else here from the base game's set (a step that ends at once).
        if (MonoSingleton<TileManager>.Instance._TileMaps.Count == 0)
        {
            StartCoroutine(MonoSingleton<TileManager>.Instance.LoadTileMapTilesInstances(EGameVersion.Classic));
        }
        m_TileMaps.AddRange(MonoSingleton<TileManager>.Instance._TileMaps);
        // Only m_TileMaps[0] is listed, so at least one map must be present once loading has run.
        for (int i = 0; i < m_TileMaps[0]._Tiles.Count; i++)
        {

            GameObject tileSelectorContent = Instantiate(m_ScrollContentTile, m_TileSelectorScrollContent.transform);

            tileSelectorContent.transform.localPosition = Vector3.zero;
            tileSelectorContent.transform.localScale = Vector3.one;

            Tile tile = Instantiate(m_TileMaps[0]._Tiles[i]);
            tile.transform.SetParent(tileSelectorContent.transform.GetChild(0));
            tile.transform.localPosition = Vector3.zero;
            // The local transform is reset after SetParent so each tile sits centred, unrotated
            // and at unit scale in its row.
            tile.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
            tile.transform.localScale = Vector3.one;
            Tile tileDsp = tile.GetComponent<Tile>();
            tileDsp.OptimizeVisual(false);
            tile.gameObject.SetActive(true);
            // A layer applies to one object only, so the helper walks the whole hierarchy;
            // children left on their old layer would not be drawn by this screen's cameras.
            SetObjectLayerRec(tile.transform, LayerMask.NameToLayer("GameObjectUI"));
        }
    }

    void SetObjectLayerRec(Transform aObjTransform, int aLayer)
    {
        aObjTransform.gameObject.layer = aLayer;
        foreach (Transform child in aObjTransform)
        {
            SetObjectLayerRec(child, aLayer);
        }
    }

    public void OnDone()
    {
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
    }


    public void OnCancel()
    {
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
    }

    protected override void SetCameraLayers()
    {
        foreach (ScreenCamera sc in ScreenCameras)
        {
            sc.SetScreenCameraLayerMask("HUD", "UI", "GameObjectUI");
            sc.SetScreenLayer(m_Layer);
        }
    }
}
