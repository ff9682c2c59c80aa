using UnityEngine;

/// <summary>
/// The object of one meeple on the board or in a player's supply.
/// </summary>
public class Meeple : MonoBehaviour
{
    public EMeepleType m_MeepleType = EMeepleType.Follower;
    public Renderer[] m_ColoredRenderers = new Renderer[0];

    private CarcPlayer m_Owner;

    public CarcPlayer Owner
    {
        get { return m_Owner; }
    }

    public EMeepleType MeepleType
    {
        get { return m_MeepleType; }
        set { m_MeepleType = value; }
    }

    /// <summary> Gives the meeple to aOwner (null for a neutral figure) and, when asked, tints it with the owner's colour. </summary>
    public void Initialize(CarcPlayer aOwner, bool aApplyOwnerColor = true)
    {
        m_Owner = aOwner;
        if (aApplyOwnerColor && aOwner != null)
        {
            for (int i = 0; i < m_ColoredRenderers.Length; ++i)
            {
                if (m_ColoredRenderers[i] != null)
                {
                    m_ColoredRenderers[i].material.color = aOwner.PlayerColor;
                }
            }
        }
    }
}
