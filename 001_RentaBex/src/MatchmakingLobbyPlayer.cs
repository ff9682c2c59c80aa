/*
 * Drives one player slot in the matchmaking lobby: a meeple tinted in the player's colour, a
 * waiting or name label, an accepted icon and an avatar. SetPlayer binds a CarcPlayer to the slot,
 * subscribing to its colour changes and to the global OnDOWPlayerChanged event. Both events
 * refresh the slot through UpdateColor and UpdatePresence. In private games, presence comes from
 * the invitation confirmations of the current online game rather than from whether a DOWPlayer
 * exists. OnDestroy removes both subscriptions.
 */
using com.zenmerix.async;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MatchmakingLobbyPlayer: MonoBehaviour
{
    public Image m_MeepleImg;
    public Image m_ProfileImg;
    public Image m_AcceptedIco;

    public TextMeshProUGUI m_WaitingText;
    public TextMeshProUGUI m_NameText;

    [SerializeField] private PlayerAvatar m_PlayerAvatar;

    CarcPlayer m_Player;

    public CarcPlayer GetPlayer()
    {
        return m_Player;
    }

    /// <summary>
    /// Clears the slot; with no player, UpdatePresence takes the non-private branch, showing the
    /// waiting label and an empty avatar.
    /// </summary>
    public void Reset()
    {
        m_MeepleImg.gameObject.SetActive(true);
        m_Player = null;
        UpdatePresence(null);
        UpdateColor();
    }

    public void SetPlayer(CarcPlayer aPlayer)
    {
        m_MeepleImg.gameObject.SetActive(aPlayer == null);
        // The previous player's colour event is detached first, so it no longer repaints this
        // slot.
        if (m_Player != null)
            m_Player.OnPlayerColorChanged -= UpdateColor;
        m_Player = aPlayer;
        MonoSingleton<GenericEventManager>.Instance.AddListener<com.zenmerix.Player>(EGlobalEvent.OnDOWPlayerChanged, UpdatePresence);
        m_Player.OnPlayerColorChanged += UpdateColor;
        UpdatePresence(aPlayer.DOWPlayer);
        UpdateColor();
    }

    public void PlayerJoinedLobby(com.zenmerix.Player aPlayer)
    {
        // Only private games switch the slot to its joined look here, and only when the joining
        // player is the one bound to this slot.
        if (GameManager.Instance.GameInfo.IsPrivate)
        {
            if (m_Player != null && aPlayer == m_Player.DOWPlayer)
            {
                m_WaitingText.gameObject.SetActive(false);
                m_NameText.gameObject.SetActive(true);
                m_AcceptedIco.gameObject.SetActive(true);
            }
        }
    }

    void OnDestroy()
    {
        if (m_Player != null)
            m_Player.OnPlayerColorChanged -= UpdateColor;

        // The listener is removed only while the event manager singleton exists.
        if (MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<com.zenmerix.Player>(EGlobalEvent.OnDOWPlayerChanged, UpdatePresence);
        }
    }

    public void UpdatePresence(com.zenmerix.Player aPlayer)
    {
        bool isConnected = true;

        if (m_Player == null || m_Player.DOWPlayer == null)
            isConnected = false;

        // Events for other players are ignored, so one global event can serve every slot.
        if (m_Player != null && aPlayer != m_Player.DOWPlayer)
            return;

        // In a private game, only an accepted confirmation for this LocalPlayerID counts as
        // connected. If several entries match, the last one wins.
        if (m_Player != null && GameManager.Instance.GameInfo.IsPrivate)
        {
            isConnected = false;
            foreach (com.zenmerix.async.StatusReport info in MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.GameList)
            {
                if (info.game_id == MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id)
                {
                    if (info.invitation?.confirmation != null)
                    {
                        for (int i = 0; i < info.invitation.confirmation.Count; i++)
                        {
                            if (m_Player.LocalPlayerID == info.invitation.confirmation[i].player_id)
                            {
                                isConnected = info.invitation.confirmation[i].accepted;
                            }
                        }
                    }
                }
            }

            // Update sprites
            m_WaitingText.gameObject.SetActive(!isConnected);
            m_NameText.gameObject.SetActive(isConnected);
            m_AcceptedIco.gameObject.SetActive(isConnected);
            // Both labels get the name, so it shows whether the player is still waiting or has
            // accepted.
            m_WaitingText.text = m_Player.Name;
            m_NameText.text = m_Player.Name;

            m_PlayerAvatar.InitAvatar(aPlayer);
        }
        else
        {
            // Outside private games, connected just means a player with a non-null DOWPlayer is
            // bound.
            m_WaitingText.gameObject.SetActive(!isConnected);
            m_NameText.gameObject.SetActive(isConnected);
            m_AcceptedIco.gameObject.SetActive(isConnected);
            if (isConnected)
            {
                m_NameText.text = m_Player.Name;
                m_PlayerAvatar.InitAvatar(aPlayer);
            }
            else
            {
                m_PlayerAvatar.InitAvatar(null);
            }
        }
    }

    /// <summary>
    /// The meeple is always shown. Without a player, its previous colour is kept.
    /// </summary>
    public void UpdateColor()
    {
        m_MeepleImg.gameObject.SetActive(true);
        if (m_Player != null)
            m_MeepleImg.color = m_Player.PlayerColor;
    }

    public void OnPlayerInfoClick()
    {
    }

}
