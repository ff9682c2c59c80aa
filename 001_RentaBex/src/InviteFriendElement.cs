/*
 * One row of the friend list on the invite screen. SetPlayer binds it to a friend, starts loading
 * the avatar, tints the presence dot, and marks the row available when the friend is not already a
 * player in the current game info. Availability drives the Animator bool "Available": selecting
 * the row invites the friend through the parent screen and makes it unavailable, and a kick makes
 * it available again.
 */
using com.zenmerix;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InviteFriendElement : MonoBehaviour
{
    public TextMeshProUGUI m_NameText;
    public Animator m_Animator;
    public Image m_Avatar;
    public Image m_OnlineDot;

    private bool m_Available;
    private InviteFriendScreen m_ParentScreen;
    private AsmodeePlayer m_Player;
    private PlayerAvatarLoader m_playerAvatarLoader;

    public AsmodeePlayer Player { get { return m_Player; } }

    /// <summary>
    /// Rows that have not yet been set up are skipped. Otherwise the Animator bool is applied again
    /// when the row becomes active, as after a search filter hides and shows it.
    /// </summary>
    private void OnEnable()
    {
        if(m_ParentScreen == null)
        {
            return;
        }

        UpdateAnim();
    }

    /// <summary>
    /// Releases the avatar loader created in SetPlayer.
    /// </summary>
    private void OnDestroy()
    {
        if (m_playerAvatarLoader != null)
        {
            m_playerAvatarLoader.Clean();
        }
    }

    public void SetPlayer(InviteFriendScreen aParentScreen, com.zenmerix.Player aPlayer)
    {
        m_ParentScreen = aParentScreen;

        m_NameText.text = aPlayer.name;

        // The displayed name comes from the passed player, while the row's player object is looked
        // up in the friend directory by its www id.
        m_Player = MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.GetFriend(aPlayer.w_w_w_id);

        m_playerAvatarLoader = new PlayerAvatarLoader();
        m_playerAvatarLoader.Init(m_Player.WWWPlayerID, m_Avatar);

        // Available means no player with this www id is present in the game info.
        m_Available = (MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerWithWWWId(aPlayer.w_w_w_id) == null);

        m_OnlineDot.color = (m_Player.Presence == EPlayerPresence.Absent ? MonoSingleton<GameManager>.Instance.m_DotOfflineColor : MonoSingleton<GameManager>.Instance.m_DotOnlineColor);

        UpdateAnim();
    }

    /// <summary>
    /// The invite goes through the screen, which puts the friend into a slot; the row then shows as
    /// unavailable.
    /// </summary>
    public void OnSelectClick()
    {
        m_ParentScreen.InvitePlayer(m_Player);
        m_Available = false;
        UpdateAnim();
    }

    public void OnPlayerKicked()
    {
        m_Available = true;
        UpdateAnim();
    }

    private void UpdateAnim()
    {
        m_Animator.SetBool("Available", m_Available);
    }
}
