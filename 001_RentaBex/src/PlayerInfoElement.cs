/*
 * Shows one player entry (avatar and name) and opens a shared detail panel for it. SetPlayer
 * stores the shared PlayerDetailInfoElement plus the offset, close flag and position marker, which
 * OnPlayerInfoClick forwards to the panel. UpdatePlayer swaps only the player. Every refresh
 * replaces the avatar loader, and hiding this entry closes the detail panel when the panel shows
 * the same player.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class PlayerInfoElement : MonoBehaviour
{
    public Image m_ProfileImg;

    public TextMeshProUGUI m_NameText;

    private AsmodeePlayer m_Player;
    public AsmodeePlayer Player { get { return m_Player; } }

    private PlayerDetailInfoElement m_DetailInfo;

    private Vector3 m_PanelOffset;

    /// <summary>
    /// Passed to the detail panel as its close-on-friend-or-ignore flag.
    /// </summary>
    private bool m_CloseOnFriendOrClose;

    private RectTransform m_DummyPosPlayerDetail;

    private PlayerAvatarLoader m_playerAvatarLoader = null;

    public void SetPlayer(PlayerDetailInfoElement aDetailInfo, AsmodeePlayer aPlayer, Vector3 aPanelOffset, bool aCloseOnFriendOrClose, RectTransform aDummyPosDetail)
    {
        m_Player = aPlayer;
        m_DummyPosPlayerDetail = aDummyPosDetail;
        m_DetailInfo = aDetailInfo;
        m_PanelOffset = aPanelOffset;
        m_CloseOnFriendOrClose = aCloseOnFriendOrClose;
        UpdatePlayerInfo();
    }

    public void UpdatePlayer(AsmodeePlayer aPlayer)
    {
        m_Player = aPlayer;
        UpdatePlayerInfo();
    }

    void OnDestroy()
    {
        m_Player = null;

        if(m_playerAvatarLoader != null)
        {
            m_playerAvatarLoader.Clean();
        }
    }

    void UpdatePlayerInfo()
    {
        if (m_Player != null)
        {
            // Each refresh cleans the previous loader before building a fresh one, and OnDestroy
            // cleans the last one.
            if(m_playerAvatarLoader != null)
            {
                m_playerAvatarLoader.Clean();
            }

            m_playerAvatarLoader = new PlayerAvatarLoader();
            m_playerAvatarLoader.Init(m_Player.WWWPlayerID, m_ProfileImg, null);
        }

        m_NameText.text = m_Player.Name;
    }

    public void UpdateDisplay(bool aShow)
    {
        gameObject.SetActive(aShow);
        // Hiding closes the detail panel only when it currently shows this same player, compared
        // by WWWPlayerID.
        if (!aShow && Player != null && m_DetailInfo.Player != null && Player.WWWPlayerID == m_DetailInfo.Player.WWWPlayerID)
            m_DetailInfo.OnCloseClick();
    }

    public void OnPlayerInfoClick()
    {
        // Deactivates the shared panel and refills it with this player, which reactivates it. It
        // then positions the panel from this entry's RectTransform and the stored offset and
        // marker.
        m_DetailInfo.gameObject.SetActive(false);
        m_DetailInfo.SetPlayer(m_Player, m_CloseOnFriendOrClose);
        m_DetailInfo.SetPosition(m_PanelOffset, transform as RectTransform, m_DummyPosPlayerDetail);
    }
}
