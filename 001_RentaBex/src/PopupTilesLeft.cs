/*
 * Fills a scrollable popup with one pooled entry per tile type still left in the game, showing how
 * many remain and the total for that type. ActiveList(true) resets the scrollbar and starts
 * CreateList, which returns any previous entries to the pool and then takes new ones from
 * PoolCreatorMenu. ActiveList(false) returns the entries to the pool and deactivates the popup.
 */
using RentaBex.Common.Plugin.Utils.Extensions;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupTilesLeft : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_TextTotalTile;
    [SerializeField]
    private TextMeshProUGUI m_TextTotalTileLeft;
    [SerializeField]
    private Transform m_Scoll;

    [SerializeField]
    private Scrollbar m_Scrollbar;

    private List<GameObject> m_Tiles;

    public void ActiveList(bool aActive)
    {
        if (aActive)
        {
            // The scroll position is reset before the list is rebuilt.
            m_Scrollbar.value = 1;
            StartCoroutine(CreateList());
        }
        else
        {
            StopCoroutine(CreateList());
            DestroyList();
        }
    }

    public void SetTotalTile(string aTotal, string aAmountLeft)
    {
        m_TextTotalTile.text = aTotal;
        m_TextTotalTileLeft.text = aAmountLeft;
    }

    IEnumerator CreateList()
    {
        // Building starts one frame after activation.
        yield return null;
        // Previous entries are reset and returned to the pool, so reopening does not pile up extra
        // objects.
        if(m_Tiles != null && m_Tiles.Count > 0)
        {
            foreach (GameObject tile in m_Tiles)
            {
                tile.GetComponent<TileRemaining>().Reset();
                MonoSingleton<GameManager>.Instance.PoolCreatorMenu.ReturnObject(tile);
            }
        }
        m_Tiles = new List<GameObject>();
        Dictionary<ETileType, int> tilesLeft = MonoSingleton<TileManager>.Instance.GetRemaingTileLeftInGame();
        var typeLeft = tilesLeft.Keys.ToList();
        for (int i = 0; i < typeLeft.Count; i++)
        {
            GameObject obj = MonoSingleton<GameManager>.Instance.PoolCreatorMenu.GetObject(EPooledObject.ETileLeftHud);
            obj.transform.SetParent(m_Scoll);
            obj.transform.localPosition = new Vector3(obj.transform.position.x, obj.transform.position.y, 0f);
            obj.transform.localScale = Vector3.one;
            obj.GetComponent<TileRemaining>()
                .SetTile(typeLeft[i], tilesLeft[typeLeft[i]], MonoSingleton<TileManager>.Instance.GetAmountOfTiles(typeLeft[i]));

            m_Tiles.Add(obj);
            // Yields after entries 0, 2, 4 and so on, spreading the work across frames. Five tile
            // types take three extra frames.
            if(i%2 == 0)
            {
                yield return null;
            }
        }
    }


    void DestroyList()
    {
        if(m_Tiles != null)
        {
            // Drains from the front, resetting each entry before it returns to the pool.
            while (m_Tiles.Count > 0)
            {
                m_Tiles[0].gameObject.GetComponent<TileRemaining>().Reset();
                MonoSingleton<GameManager>.Instance.PoolCreatorMenu.ReturnObject(m_Tiles[0].gameObject);
                m_Tiles.RemoveAt(0);
            }
        }
        else
        {
            Debug.LogWarning("PopupTilesLeft::DestroyList Tile list is null");
        }

        // The popup hides itself after its entries are released.
        gameObject.SetActive(false);
    }

}
