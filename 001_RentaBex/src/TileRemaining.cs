/*
 * Shows how many tiles of one type remain in the HUD, with a 3D preview tile and an expansion
 * icon. SetTile records the starting colors, writes the count, greys the entry out when none
 * remain, then builds the preview and subscribes to the global new-HUD-tile event so the preview
 * is rebuilt whenever that event fires. The preview instance comes from TileManager and is
 * reparented under this element. Reset hides the instance, moves it away, restores the colors and
 * unsubscribes. While a preview is held, a coroutine re-enables it every half second if it was
 * turned off.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TileRemaining : MonoBehaviour
{
    [SerializeField]
    GameObject m_PnlLoading = null;

    [SerializeField]
    GameObject m_PnlTile = null;

    [SerializeField]
    Transform m_Parent3DTile = null;

    [SerializeField]
    GameObject m_Darker = null;

    [SerializeField]
    Image m_ImgBg = null;

    [SerializeField]
    Image m_IcoExpansion = null;

    [SerializeField]
    TextMeshProUGUI m_TextTileLeft = null;

    [SerializeField, Header("Colors")]
    Color m_ColorTextTile;

    [SerializeField]
    Color m_ColorImgBg;

    /// <summary>
    /// Preview tile currently shown, or null when none is held; clearing it also ends the
    /// CheckTileActive loop.
    /// </summary>
    GameObject m_Tile = null;
    /// <summary>
    /// Read from the label and the background on each SetTile call and restored by Reset.
    /// </summary>
    Color m_ColorTextAtStart;
    Color m_ColorImgBgAtStart;

    ETileType m_TileType;
    /// <summary>
    /// Name key of the shown tile instance as returned by GetFirstTileNameByType; a value below 0
    /// means no tile of the type was found.
    /// </summary>
    int m_CurrentTileName = 0;

    public void SetTile(ETileType aTileType, int aNbRemaining, int aAmountTile)
    {
        // Captured before the greyed colors are applied below, so Reset can bring back the normal
        // look.
        m_ColorTextAtStart = m_TextTileLeft.color;
        m_ColorImgBgAtStart = m_ImgBg.color;

        m_TileType = aTileType;
        // Negative counts are shown as 0, e.g. aNbRemaining -2 with aAmountTile 8 gives "0/8".
        m_TextTileLeft.text = Mathf.Max(0, aNbRemaining) + "/" + aAmountTile;
        if (aNbRemaining <= 0)
        {
            m_Darker.SetActive( true );
            m_TextTileLeft.color = m_ColorTextTile;
            m_ImgBg.color = m_ColorImgBg;
        }

        SetVisual();

        MonoSingleton<GenericEventManager>.Instance.AddListener<int>(EGlobalEvent.OnNewUIHudTile, TileManager_OnNewUIHudTile);
    }

    void TileManager_OnNewUIHudTile(int aUITileId)
    {
        SetVisual();
    }

    void SetVisual()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + "" + MonoSingleton<GameManager>.Instance.GetGameID() + " " + "TileRemaining::SetVisual TileType:" + m_TileType);
        // The first tile name of this type selects which UI instance TileManager hands back for
        // display.
        m_CurrentTileName = MonoSingleton<TileManager>.Instance.GetFirstTileNameByType(m_TileType);
        if (m_CurrentTileName > -1)
        {
            Tile lTile = MonoSingleton<TileManager>.Instance.GetUITileInstance(m_CurrentTileName);
            if (lTile != null)
            {
                // Points each camera-facing component at the HUD camera so the preview faces the
                // HUD view.
                foreach (var lOrient in lTile.m_OrientTowardsCams)
                {
                    lOrient.mainCam = MonoSingleton<GameManager>.Instance.Game.HUD.HUDCamera;
                    lOrient.ForceUpdateNextFrame();
                }
                m_Tile = lTile.gameObject;
                // Moving the tile and its children onto the HUD layer lets the HUD camera render
                // it; position, rotation and scale are then reset so it sits exactly on the
                // anchor.
                m_Tile.transform.SetLayerOnChildrenExt(LayerMask.NameToLayer("HUD"), true);
                m_Tile.transform.SetParent(m_Parent3DTile);
                m_Tile.gameObject.SetActive(true);
                m_Tile.transform.localPosition = Vector3.zero;
                m_Tile.transform.localRotation = Quaternion.identity;
                m_Tile.transform.localScale = Vector3.one;
                // Volcano types are matched by enum name, and their particle system is switched
                // off in the preview.
                if (m_TileType.ToString().Contains("Volcano"))
                {
                    ParticleSystem lSmoke = m_Tile.GetComponentInChildren<ParticleSystem>();
                    if (lSmoke != null && lSmoke.gameObject != null)
                    {
                        lSmoke.gameObject.SetActive(false);
                    }    
                }

                m_PnlLoading.SetActive(false);
                m_PnlTile.SetActive(true);

                if(gameObject.activeInHierarchy)
                    StartCoroutine(CheckTileActive());
                else
                    CheckTileActive();
            }
            SetShield(m_TileType);
        }
        else
        {
            Debug.LogError("TileRemaining::SetVisual no found key on TileManager.GetFirstTileNameByType");
        }
    }

    /// <summary>
    /// Shows the icon of the single expansion when all tiles of the type share one game version,
    /// and the Classic icon otherwise. Only neighbouring versions are compared: Classic, River,
    /// River gives Classic, while River, River gives River.
    /// </summary>
    void SetShield(ETileType aTileType)
    {
        var lTileList = MonoSingleton<TileManager>.Instance.GetTilesByType(aTileType);
        bool lOnlyOneExpansion = true;
        if (lTileList.Count > 0)
        {
            for (int i = 1; i < lTileList.Count; ++i)
            {
                if (lTileList[i].m_TileData.GameVersion != lTileList[i - 1].m_TileData.GameVersion)
                {
                    lOnlyOneExpansion = false;
                    break;
                }
            }
        }
        else
        {
            lOnlyOneExpansion = lTileList[0].m_TileData.GameVersion != EGameVersion.Classic;
        }

        EGameVersion lExpansion = lOnlyOneExpansion ? lTileList[0].m_TileData.GameVersion : EGameVersion.Classic;
        var lSprite = MonoSingleton<GameManager>.Instance.ExpansionDataMap.GetExpansionIcon(lExpansion);
        m_IcoExpansion.sprite = lSprite;
    }

    public void Reset()
    {
        m_TextTileLeft.color = m_ColorTextAtStart;
        m_ImgBg.color = m_ColorImgBgAtStart;
        if (m_Tile != null)
        {
            var lTile = m_Tile.GetComponent<Tile>();
            if (lTile != null)
            {
                foreach (var lOrient in lTile.m_OrientTowardsCams)
                {
                    lOrient.mainCam = null;
                }
            }

            m_Tile.gameObject.SetActive(false);
            // The released tile is hidden and parked at -3000 on each axis.
            m_Tile.transform.localPosition = new Vector3(-3000, -3000, -3000);
            m_Tile = null;
        }
        m_PnlLoading.SetActive(true);
        m_PnlTile.SetActive(false);
        m_Darker.SetActive(false);
        m_TextTileLeft.text = string.Empty;
        m_CurrentTileName = 0;
        StopCoroutine(CheckTileActive());
        // After unsubscribing, the new-HUD-tile event no longer rebuilds this entry's preview.
        MonoSingleton<GenericEventManager>.Instance.RemoveListener<int>(EGlobalEvent.OnNewUIHudTile, TileManager_OnNewUIHudTile);
    }

    System.Collections.IEnumerator CheckTileActive()
    {
        // Waits for the end of the frame before the first check, then loops every 0.5 s until
        // Reset clears m_Tile.
        yield return new WaitForEndOfFrame();
        while (m_Tile != null)
        {
            if (m_Tile.activeSelf == false)
            {
                m_Tile.SetActive(true);
            }
            yield return new WaitForSeconds(0.5f);
        }
    }
}
