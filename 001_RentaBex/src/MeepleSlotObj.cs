using UnityEngine;

/// <summary>
/// The marker shown on a free meeple slot (or on a meeple that may be taken back): its mesh is shown
/// or hidden, tinted with the player's colour, and MeepleMask tells which meeple types it takes.
/// On a slot it is named after the slot's tile position, type and cell ("Meeple 1,0 Road 3,1", or
/// "TakeBack ..." on a meeple that may be taken back).
/// </summary>
public class MeepleSlotObj : MonoBehaviour
{
    public GameObject m_Mesh;
    public Renderer[] m_Renderers = new Renderer[0];

    /// <summary> Meeple types the slot takes (bit n = EMeepleType n). </summary>
    public MaskFlag MeepleMask = new MaskFlag();

    /// <summary> True when the marker is on a meeple that may be taken back. </summary>
    public bool mIsAMeepleTakeBack;

    private EMeepleType m_MeepleType = EMeepleType.Follower;
    private bool m_IsMeshShown;
    private MeepleSlot m_NamedSlot;

    public EMeepleType MeepleType
    {
        get { return m_MeepleType; }
    }

    public bool IsMeshShown
    {
        get { return m_IsMeshShown; }
    }

    public void SetMeepleType(EMeepleType aMeepleType)
    {
        m_MeepleType = aMeepleType;
    }

    public void SetColor(Color aColor)
    {
        for (int i = 0; i < m_Renderers.Length; ++i)
        {
            if (m_Renderers[i] != null)
            {
                m_Renderers[i].material.color = aColor;
            }
        }
    }

    public void ShowMesh()
    {
        m_IsMeshShown = true;
        if (m_Mesh != null)
        {
            m_Mesh.SetActive(true);
        }
    }

    public void HideMesh()
    {
        m_IsMeshShown = false;
        if (m_Mesh != null)
        {
            m_Mesh.SetActive(false);
        }
    }

    private void LateUpdate()
    {
        MeepleSlot vSlot = transform.parent != null ? transform.parent.GetComponent<MeepleSlot>() : null;
        if (vSlot == null || vSlot == m_NamedSlot || vSlot.TileDataRef == null)
        {
            return;
        }
        m_NamedSlot = vSlot;
        BoardPosition vTile = vSlot.TileDataRef.Position;
        name = (mIsAMeepleTakeBack ? "TakeBack " : "Meeple ") + vTile.x + "," + vTile.y + " " + vSlot.MeepleSlotType + " " + vSlot.m_AssociatedRegion.x + "," + vSlot.m_AssociatedRegion.y;
    }
}
