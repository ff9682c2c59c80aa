/*
 * Shows the online ranking for a logged-in account. On wake-up it first fetches the connected
 * player's own rank and puts it in a separate row. Only after that answer arrives does it fetch
 * the full ranking and fill a scroll list with pooled rows. Those rows are kept in
 * m_PlayerInfoList, and the Friends and General tabs filter them by switching each row's
 * visibility. Back and tab clicks are reported to the analytics manager before the screen acts on
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RentaBex.Common.Plugin.Network;

public class LeaderboardScreen : allalor.screenmanager.BaseScreen
{
    public RectTransform m_ScrollContent;
    /// <summary>
    /// Rows built by SetRankEntry. The tab filters only walk this list, so a row that is not added
    /// here is never hidden or shown by them.
    /// </summary>
    public List<LeaderboardPlayerInfo> m_PlayerInfoList = new List<LeaderboardPlayerInfo>();

    /// <summary>
    /// Separate row for the connected player. It stays hidden until both requests have answered.
    /// </summary>
    public LeaderboardPlayerInfo m_MyInfo;
    /// <summary>
    /// Unit scale given to each pooled row after it is reparented.
    /// </summary>
    private Vector3 m_Scale = new Vector3(1, 1, 1);

    private OnlineRankData m_OnlineRankData;
    /// <summary>
    /// The connected player's rank. It is null until GetUserRankData's callback runs, which is why
    /// OnLeaderboardInfoClick checks it.
    /// </summary>
    private OnlineRankData.PlayerRank m_Me;

    [SerializeField]
    private GameObject m_InfoButton;
    [SerializeField]
    private Vector3 m_ToolTipOffset;

    protected override void Awake()
    {
        base.Awake();
        // Hidden here; GetGameRanksData turns it back on, so a logged-out user never sees an empty
        // own-rank row.
        m_MyInfo.gameObject.SetActive(false);
  
        // Only logged-in accounts request data; otherwise the list stays empty.
        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            GetUserRankData();
        }       
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public void OnBackClick()
    {
        LockInputs();
        // Returns to the previous screen when there is one, otherwise to the main menu. The
        // analytics destination matches the screen that is actually shown.
        if (CanComeBackToLastScreen())
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.LeaderBoard, GetLastScreen(), AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
            ShowLastScreenAndCloseCurrent();
        }
        else
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.LeaderBoard, EScreen.MainMenuScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
            ShowScreenAndCloseCurrent(EScreen.MainMenuScreen);
        }
    }

    public void OnFriendsLabelClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.LeaderBoard, AmplitudeNavAction.leaderboard_friends_filter_tab, AmplitudeOtherAction.not_applicable);
        ShowFriendsOnly();
    }

    public void OnGeneralLabelClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.LeaderBoard, AmplitudeNavAction.leaderboard_general_filter_tab, AmplitudeOtherAction.not_applicable);
        ShowAllEntry();
    }

    /// <summary>
    /// Tells the player how many more games are needed. The Ok result triggers nothing further.
    /// </summary>
    private void ShowRankInfoPopup(int aNbRankGame)
    {
        string txt = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, ELocalizationSections.UI_HUD.CARC_UI_LEADERBOARD_RANK_INFO_BUTTON_TEXT.ToString());
        txt = string.Format(txt, aNbRankGame);
        GenericPopup.Show(txt, ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok, result =>
        {
            if (result == GenericPopup.EPopupResult.Ok)
            {
            }
        });
    }

    #region Leaderboard Management
    void SetLeaderBoardEntry()
    {
        GameObject player;
        for (int i = 0; i < 99; ++i)
        {
            player = MonoSingleton<GameManager>.Instance.PoolCreatorMenu.GetObject(EPooledObject.ELeaderboardElement);
            player.transform.SetParent(m_ScrollContent);
            player.transform.localPosition = Vector3.zero;
            player.transform.localEulerAngles = Vector3.zero;
            player.transform.localScale = m_Scale;
            LeaderboardPlayerInfo playerInfo = player.GetComponent<LeaderboardPlayerInfo>();
            m_PlayerInfoList.Add(playerInfo);

            AsmodeePlayer friend = MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.GetFriend(m_OnlineRankData.m_Players[i].m_wwwID);
            if(friend != null)
            {
                playerInfo.m_IsFriend = true;
            }
        }
    }

    /// <summary>
    /// Builds one row per ranked player, skipping the connected player, who is already shown in
    /// m_MyInfo. A row is flagged as a friend when the friend directory finds its id.
    /// </summary>
    void SetRankEntry()
    {
        GameObject player;
        for (int i = 0; i < m_OnlineRankData.m_Players.Count; ++i)
        {
            // Matching by id keeps the player's own entry from being listed twice.
            if(m_OnlineRankData.m_Players[i].m_wwwID == m_Me.m_wwwID)
            {
                continue;
            }

            player = MonoSingleton<GameManager>.Instance.PoolCreatorMenu.GetObject(EPooledObject.ELeaderboardElement);
            // The local transform is reset after reparenting, so a reused pooled object does not
            // keep its old position, rotation or scale.
            player.transform.SetParent(m_ScrollContent);
            player.transform.localPosition = Vector3.zero;
            player.transform.localEulerAngles = Vector3.zero;
            player.transform.localScale = m_Scale;
            LeaderboardPlayerInfo playerInfo = player.GetComponent<LeaderboardPlayerInfo>();
            playerInfo.Init(m_OnlineRankData.m_Players[i]);
            m_PlayerInfoList.Add(playerInfo);

            AsmodeePlayer friend = MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.GetFriend(m_OnlineRankData.m_Players[i].m_wwwID);
            if (friend != null)
            {
                playerInfo.m_IsFriend = true;
            }
        }
    }

    /// <summary>
    /// Only non-friends are switched off; friends are never touched here, and ShowAllEntry turns
    /// every row back on. m_MyInfo is not in the list, so it stays visible under both tabs.
    /// </summary>
    private void ShowFriendsOnly()
    {
        for (int i = 0; i < m_PlayerInfoList.Count; ++i)
        {
           if(!m_PlayerInfoList[i].m_IsFriend)
            {
                m_PlayerInfoList[i].gameObject.SetActive(false);
            }
        }
    }

    private void ShowAllEntry()
    {
        for (int i = 0; i < m_PlayerInfoList.Count; ++i)
        {
            m_PlayerInfoList[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// First of the two chained requests. Example: a player with 7 games gets the info popup with
    /// 13, while a player with 20 or more games gets no popup.
    /// </summary>
    private void GetUserRankData()
    {
        RestAPIManager.LeaderboardRestAPIModule.GetUserRank(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id, rank =>
        {
            m_Me = rank;
         
            m_MyInfo.Init(m_Me);

            if(m_Me.m_NbGames < 20)
            {
                ShowRankInfoPopup(20 - m_Me.m_NbGames);
            }

            GetGameRanksData();
        });
    }

    private void GetGameRanksData()
    {
        // True when the player's ranking is empty or equals "provisional". The value is passed
        // straight to GetRanks.
        bool hasChangedRankForPlayerOnly = string.IsNullOrEmpty(m_Me.m_Ranking) || m_Me.m_Ranking == "provisional";
        RestAPIManager.LeaderboardRestAPIModule.GetRanks(hasChangedRankForPlayerOnly, ranks =>
        {
            // The ranking is stored before SetRankEntry reads it. m_Me is already set, because
            // this request only starts from GetUserRankData's callback.
            m_OnlineRankData = ranks;
            m_MyInfo.gameObject.SetActive(true);
            SetRankEntry();
        });
    }

    public void OnLeaderboardInfoClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.LeaderBoard, AmplitudeNavAction.leaderboard_info, AmplitudeOtherAction.not_applicable);

        var screen = MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.TooltipPopup) as TooltipScreen;

        string txt = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, ELocalizationSections.UI_HUD.CARC_UI_LEADERBOARD_RANK_INFO_BUTTON_TEXT.ToString());
        // The tooltip can open before the rank has arrived, so a missing rank falls back to the
        // full 20 games.
        if (m_Me == null)
        {
            txt = string.Format(txt, 20);
        }
        else
        {
            // Clamped at zero: with 25 games, Max(0, 20 − 25) gives 0 instead of −5.
            txt = string.Format(txt, Math.Max(0, 20 - m_Me.m_NbGames));
        }

        screen.SetInfo(this, m_InfoButton.transform, m_ToolTipOffset, LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_LEADERBOARD_TITLE"), txt);
    }
    #endregion

    public override void LostConnection(EErrorAsmodee error)
    {
        base.LostConnection(error);

        // After the error popup is dismissed, the main menu is shown only if it does not already
        // exist.
        ConnectionPopupManager.Instance.ShowErrorPopup(error, delegate
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, Screen, EScreen.MainMenuScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
            if (!MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.ScreenExist(EScreen.MainMenuScreen))
            {
                ShowScreenAndCloseCurrent(EScreen.MainMenuScreen);
            }
        });
    }
}
