/*
 * Keeps the player a HUD panel belongs to and which of its three sub-panels is open. Initialize
 * binds the player and opens the points panel. DisplayPanelType turns on the matching panel object
 * and turns off the other two.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The HUD panel of one player: it shows one of its sub-panels (points, meeples, goods) at a time.
/// </summary>
public class HUDPlayer : MonoBehaviour
{
    public GameObject m_PointsPanel;
    public GameObject m_MeeplePanel;
    public GameObject m_ResourcePanel;

    private CarcPlayer m_Player;
    /// <summary>
    /// Starts at Points, the same panel that Initialize shows.
    /// </summary>
    private EHudPlayerPanelTypes m_CurrentlyOpenedPlayerPanelType = EHudPlayerPanelTypes.Points;

    public CarcPlayer Player
    {
        get { return m_Player; }
    }

    public EHudPlayerPanelTypes CurrentlyOpenedPlayerPanelType
    {
        get { return m_CurrentlyOpenedPlayerPanelType; }
    }

    public void Initialize(CarcPlayer aPlayer)
    {
        m_Player = aPlayer;
        DisplayPanelType(EHudPlayerPanelTypes.Points);
    }

    public void DisplayPanelType(EHudPlayerPanelTypes aPanelType)
    {
        // The type is recorded even when a panel reference is unassigned. Any value other than the
        // three panel types hides all three panels.
        m_CurrentlyOpenedPlayerPanelType = aPanelType;
        if (m_PointsPanel != null)
        {
            m_PointsPanel.SetActive(aPanelType == EHudPlayerPanelTypes.Points);
        }
        if (m_MeeplePanel != null)
        {
            m_MeeplePanel.SetActive(aPanelType == EHudPlayerPanelTypes.Meeple);
        }
        if (m_ResourcePanel != null)
        {
            m_ResourcePanel.SetActive(aPanelType == EHudPlayerPanelTypes.Resource);
        }
    }
}
