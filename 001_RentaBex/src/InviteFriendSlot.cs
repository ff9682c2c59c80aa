/*
 * One of the five seats on the invite screen, keeping its player and the game info in step for its
 * slot index. ChangePlayer replaces whatever the game info holds at that index with the invited
 * player. A kick first tells the parent screen, then removes the player. UpdateVisual shows the
 * current player and fires an Animator trigger named after the player's created type, or "Empty".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InviteFriendSlot : MonoBehaviour
{
    public TextMeshProUGUI m_SelectPlayerText;
    public TextMeshProUGUI m_NameText;
    public Image m_Avatar;
    public Image m_OnlineDot;

    private int m_PlayerSlotIndex;
    private AsmodeePlayer m_Player;
    private InviteFriendScreen m_ParentScreen;
    private PlayerAvatarLoader m_playerAvatarLoader;

    public AsmodeePlayer Player { get { return m_Player; } }

    private void OnDestroy()
    {
        if (m_playerAvatarLoader != null)
        {
            m_playerAvatarLoader.Clean();
        }
    }

    /// <summary>
    /// Sets the slot's state without touching the game info, because the player already comes from
    /// it.
    /// </summary>
    public void SetInitialPlayer(InviteFriendScreen aParentScreen, AsmodeePlayer aPlayer, int aPlayerSlotIndex)
    {
        m_ParentScreen = aParentScreen;
        m_Player = aPlayer;
        m_PlayerSlotIndex = aPlayerSlotIndex;

        UpdateVisual();
    }

    public void ChangePlayer(AsmodeePlayer aPlayer)
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log(Time.frameCount + "InviteFriendSlot::ChangePlayer");
        }
        // The slot's old player is removed before the new one is added at the same index.
        MonoSingleton<GameManager>.Instance.GameInfo.RemovePlayer(m_PlayerSlotIndex);
        // The slot keeps the player object returned by AddPlayer.
        m_Player = MonoSingleton<GameManager>.Instance.GameInfo.AddPlayer(aPlayer, m_PlayerSlotIndex);

        UpdateVisual();
    }

    public void OnKickPlayerClick()
    {
        // KickPlayer reads this slot's player from the game info, so it has to run before
        // RemovePlayer.
        m_ParentScreen.KickPlayer(m_PlayerSlotIndex);

        MonoSingleton<GameManager>.Instance.GameInfo.RemovePlayer(m_PlayerSlotIndex);
        m_Player = null;

        UpdateVisual();
    }

    private void UpdateVisual()
    {
        // The trigger names must exist in the slot's Animator.
        string lCreatedPlayerType = "Empty";
        if(m_Player != null)
        {
            m_SelectPlayerText.text = m_Player.CreatedPlayerType.ToString();
            m_NameText.text = m_Player.Name;
            lCreatedPlayerType = m_Player.CreatedPlayerType.ToString();

            m_playerAvatarLoader = new PlayerAvatarLoader();
            m_playerAvatarLoader.Init(m_Player.WWWPlayerID, m_Avatar);

            // An absent player gets the offline dot colour; any other presence gets the online
            // colour.
            m_OnlineDot.color = (m_Player.Presence == EPlayerPresence.Absent ? MonoSingleton<GameManager>.Instance.m_DotOfflineColor : MonoSingleton<GameManager>.Instance.m_DotOnlineColor);
        }
        else
        {
            m_SelectPlayerText.text = "Select a Player";
        }

        GetComponent<Animator>().SetTrigger(lCreatedPlayerType);
    }
}
