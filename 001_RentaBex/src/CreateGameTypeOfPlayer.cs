using System;
using System.Collections.Generic;
using allalor.screenmanager;

/// <summary>
/// Popup of the game creation that chooses who takes a seat: a human, an AI level or (online) a
/// friend. The choice comes back as a new player (a friend as the game's own player class, with
/// the agent of a person, as the friend list makes its players).
/// </summary>
public class CreateGameTypeOfPlayer : BaseScreen
{
    private AsmodeePlayer m_Player;
    private List<int> m_ExcludedFriendIds;
    private Action<AsmodeePlayer> m_OnSelected;

    public bool IsOnline { get; private set; }

    /// <summary>
    /// Friend ids that are already seated and can't be chosen again.
    /// </summary>
    public List<int> ExcludedFriendIds
    {
        get { return m_ExcludedFriendIds; }
    }

    public static CreateGameTypeOfPlayer ShowPopup(AsmodeePlayer aPlayer, List<int> aExcludedFriendIds, bool aIsOnline, Action<AsmodeePlayer> aOnSelected)
    {
        CreateGameTypeOfPlayer vPopup = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.CreateGameTypeOfPlayerPopup) as CreateGameTypeOfPlayer;
        if (vPopup != null)
        {
            vPopup.m_Player = aPlayer;
            vPopup.m_ExcludedFriendIds = aExcludedFriendIds ?? new List<int>();
            vPopup.IsOnline = aIsOnline;
            vPopup.m_OnSelected = aOnSelected;
        }
        return vPopup;
    }

    /// <summary>
    /// aPlayerType is an ECreatePlayerType value (Human or an AI level).
    /// </summary>
    public void OnPlayerTypeClick(int aPlayerType)
    {
        SelectType((ECreatePlayerType)aPlayerType);
    }

    public void OnHumanClick()
    {
        SelectType(ECreatePlayerType.Human);
    }

    public void OnAIEasyClick()
    {
        SelectType(ECreatePlayerType.AIEasy);
    }

    public void OnAIMediumClick()
    {
        SelectType(ECreatePlayerType.AIMedium);
    }

    public void OnAIHardClick()
    {
        SelectType(ECreatePlayerType.AIHard);
    }

    public void OnAIExpertClick()
    {
        SelectType(ECreatePlayerType.AIExpert);
    }

    public void OnFriendSelected(com.zenmerix.Player aFriend)
    {
        if (aFriend == null || m_ExcludedFriendIds.Contains(aFriend.w_w_w_id))
        {
            return;
        }
        CarcPlayer vFriend = new CarcPlayer(aFriend);
        vFriend.Agent = new HumanAgent();
        Answer(vFriend);
    }

    /// <summary> Online: the friend at aIndex of the friend list takes the seat. </summary>
    public void OnFriendClick(int aIndex)
    {
        OnFriendSelected(MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.Friends[aIndex].DOWPlayer);
    }

    public void OnCancelClick()
    {
        Close();
    }

    private void SelectType(ECreatePlayerType aPlayerType)
    {
        int vLocalId = m_Player != null ? m_Player.LocalPlayerID : -1;
        Answer(new AsmodeePlayer(aPlayerType, vLocalId, -1, string.Empty));
    }

    private void Answer(AsmodeePlayer aPlayer)
    {
        Action<AsmodeePlayer> vOnSelected = m_OnSelected;
        m_OnSelected = null;
        Close();
        if (vOnSelected != null)
        {
            vOnSelected(aPlayer);
        }
    }
}
