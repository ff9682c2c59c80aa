using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A place on a tile where a meeple may stand. m_AssociatedRegion is the grid cell (x, y) of the
/// section it stands on, MeepleType the set of meeple types it accepts (bit n = EMeepleType n).
/// </summary>
public class MeepleSlot : MonoBehaviour
{
    public Vector2 m_AssociatedRegion;
    [SerializeField]
    private EMeepleSlotType m_MeepleSlotType = EMeepleSlotType.None;
    [SerializeField]
    private MaskFlag m_MeepleType = new MaskFlag();

    [Header("Visuals")]
    public List<GameObject> CastleFlags = new List<GameObject>();
    public Transform AssociatedCityTransform;
    public Transform AssociatedRoadTransform;
    public Transform AssociatedBridgeTransform;
    public GameObject RegionViewer;

    [System.NonSerialized]
    private TileData m_TileDataRef;
    [System.NonSerialized]
    private Tile m_TileRef;
    [System.NonSerialized]
    private MeepleData m_MeepleData;

    public EMeepleSlotType MeepleSlotType
    {
        get { return m_MeepleSlotType; }
        set { m_MeepleSlotType = value; }
    }

    public MaskFlag MeepleType
    {
        get { return m_MeepleType; }
        set { m_MeepleType = value; }
    }

    /// <summary> The rule data of the tile this slot is on. </summary>
    public TileData TileDataRef
    {
        get { return m_TileDataRef; }
        set { m_TileDataRef = value; }
    }

    /// <summary> The tile object this slot is on. </summary>
    public Tile TileRef
    {
        get
        {
            if (m_TileRef == null)
            {
                m_TileRef = GetComponentInParent<Tile>();
            }
            return m_TileRef;
        }
        set { m_TileRef = value; }
    }

    /// <summary>
    /// The meeple standing on this slot, or null. The AI's copies of the board share the slots of
    /// the game's tiles: the meeples it tries out while it evaluates its actions are left off them.
    /// </summary>
    public MeepleData MeepleData
    {
        get { return m_MeepleData; }
        set
        {
            if (MonoSingleton<GameManager>.Instance.Game == null || MonoSingleton<GameManager>.Instance.Game.IsMainThread)
            {
                m_MeepleData = value;
            }
        }
    }

    public bool AcceptMeepleType(EMeepleType aMeepleType)
    {
        return m_MeepleType != null && m_MeepleType.HasFlag(aMeepleType);
    }

    /// <summary> Shows the region viewer of this slot, tinted for its owners. </summary>
    public void ActivateRegionViewer(List<CarcPlayer> aOwners, bool aForceRefresh = false)
    {
        if (RegionViewer != null)
        {
            RegionViewer.SetActive(aOwners != null && aOwners.Count > 0);
        }
    }

    public void DeactivateRegionViewer(bool aForceRefresh = false)
    {
        if (RegionViewer != null)
        {
            RegionViewer.SetActive(false);
        }
    }
}
