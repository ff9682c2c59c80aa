/*
 * Lets the host fill five player slots with friends. Start builds the five InviteFriendSlot
 * objects from the game info and then the friend rows, and the rows are rebuilt on every
 * OnFriendsUpdated until OnDestroy unsubscribes. Rows call InvitePlayer, which puts the friend
 * into the slot chosen by GetNextAvailableSlot. Slots call KickPlayer, which marks the matching
 * row available again.
 */
using allalor.screenmanager;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class InviteFriendScreen : BaseScreen
{
    public GameObject m_FriendListPrefab;
    public Transform m_FriendListParent;

    public GameObject m_FriendSlotPrefab;
    public Transform m_FriendSlotParent;

    public TextMeshProUGUI m_FriendSearch;

    /// <summary>
    /// Slots in index order 0 to 4; the index is also the slot's position in the game info.
    /// </summary>
    private List<InviteFriendSlot> m_FriendSlot;
    private List<InviteFriendElement> m_FriendObj;

    private void Start()
    {
        m_FriendObj = new List<InviteFriendElement>();
        m_FriendSlot = new List<InviteFriendSlot>();

        MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.OnFriendsUpdated += RefreshFriendList;

        // Slot i starts with the game info player at index i, or empty when that index has no
        // player.
        for (int i = 0; i < 5; ++i)
        {
            GameObject lFriendSlot = GameObject.Instantiate(m_FriendSlotPrefab);
            lFriendSlot.transform.SetParent(m_FriendSlotParent);
            lFriendSlot.transform.localScale = Vector3.one;
            lFriendSlot.transform.localPosition = Vector3.zero;
            InviteFriendSlot lFriendSlotObj = lFriendSlot.GetComponent<InviteFriendSlot>();

            if (MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.ContainsKey(i))
            {
                lFriendSlotObj.SetInitialPlayer(this, MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex[i], i);
            }
            else
            {
                lFriendSlotObj.SetInitialPlayer(this, null, i);
            }

            m_FriendSlot.Add(lFriendSlotObj);
        }

        RefreshFriendList();
    }

    protected override void OnDestroy()
    {
        MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.OnFriendsUpdated -= RefreshFriendList;

        base.OnDestroy();
    }

    private void RefreshFriendList()
    {
        // The list is rebuilt on every update, so the existing rows are removed first.
        for (int i = 0; i < m_FriendObj.Count; ++i)
        {
            GameObject.Destroy(m_FriendObj[i].gameObject);
        }
        m_FriendObj.Clear();

        // Rows follow the directory order. New rows start active, so a search filter is applied
        // again only when OnSearchFriendClick runs.
        for (int i = 0; i < MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.Friends.Count; ++i)
        {
            GameObject lFriendListObj = GameObject.Instantiate(m_FriendListPrefab);
            lFriendListObj.transform.SetParent(m_FriendListParent);
            lFriendListObj.transform.localScale = Vector3.one;
            lFriendListObj.transform.localPosition = Vector3.zero;
            InviteFriendElement lFriendElement = lFriendListObj.GetComponent<InviteFriendElement>();
            lFriendElement.SetPlayer(this, MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.Friends[i].DOWPlayer);
            m_FriendObj.Add(lFriendElement);
        }
    }

    public void OnBackClick()
    {
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
    }

    /// <summary>
    /// Case-insensitive substring match against the trimmed search text; an empty search shows
    /// every row.
    /// </summary>
    public void OnSearchFriendClick()
    {
        for(int i = 0; i < m_FriendObj.Count; ++i)
        {
            InviteFriendElement lFriendElement = m_FriendObj[i];
            lFriendElement.gameObject.SetActive(lFriendElement.Player.Name.ToLower().Contains(m_FriendSearch.text.ToLower().Trim()));
        }
    }

    /// <summary>
    /// Only the text is cleared; hidden rows stay hidden until a search runs again.
    /// </summary>
    public void OnCancelSearchFriendClick()
    {
        m_FriendSearch.text = string.Empty;
    }

    public void InvitePlayer(AsmodeePlayer aPlayer)
    {
        GetNextAvailableSlot().ChangePlayer(aPlayer);
    }

    /// <summary>
    /// Marks the kicked player's friend row available again. If no row matches, no row is changed.
    /// </summary>
    public void KickPlayer(int aPlayerSlotIndex)
    {
        // The player is read from the game info at the slot index, so this must run before that
        // player is removed. Rows match on www id, and only the first match is reset.
        AsmodeePlayer lKickerPlayer = MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerAtIndex(aPlayerSlotIndex);

        int lIndex = -1;
        for(int i = 0; i < m_FriendObj.Count; ++i)
        {
            if(m_FriendObj[i].Player.WWWPlayerID != lKickerPlayer.DOWPlayer.w_w_w_id)
            {
                continue;
            }

            lIndex = i;
            break;
        }

        if (lIndex >= 0)
        {
            m_FriendObj[lIndex].OnPlayerKicked();
        }
    }

    /// <summary>
    /// Chooses the slot for a new invite: the first empty slot, else the first AI slot, else slot
    /// 0. For example, with slots [human, AI, human, empty, AI] slot 3 is chosen. The second loop
    /// runs only when every slot has a player.
    /// </summary>
    private InviteFriendSlot GetNextAvailableSlot()
    {
        for(int i = 0; i < m_FriendSlot.Count; ++i)
        {
            if(m_FriendSlot[i].Player == null)
            {
                return m_FriendSlot[i];
            }
        }

        for(int i = 0; i < m_FriendSlot.Count; ++i)
        {
            if(m_FriendSlot[i].Player.Agent.PlayerType == EPlayerType.AI)
            {
                return m_FriendSlot[i];
            }
        }

        return m_FriendSlot[0];
    }
}
