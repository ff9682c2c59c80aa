/*
 * Fills one leaderboard row from a PlayerRank. A rank of -1 marks a player without a ranking:
 * rank, games played and score all show "---", and no avatar is loaded.
 */
using static RentaBex.Common.Plugin.Network.OnlineRankData;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class LeaderboardPlayerInfo : MonoBehaviour
{
    public bool m_IsFriend;
    public GameObject m_Darker;
    public Image m_Avatar;
    public TextMeshProUGUI m_RankPosText;
    public TextMeshProUGUI m_PlayerNameText;
    public TextMeshProUGUI m_RankingText;
    public TextMeshProUGUI m_MatchesPlayedText;

    /// <summary>
    /// Rows at even positions turn on the darker overlay.
    /// </summary>
    private int m_RankPosition;
    public PlayerAvatar m_PlayerAvatar;

    public void Init(PlayerRank aData)
    {
        m_PlayerNameText.text = aData.m_Name;

        if (aData.m_Rank == -1)
        {
            m_RankPosText.text = "---";
            m_MatchesPlayedText.text = "---";
            m_RankingText.text = "---";
        }
        else
        {
            m_RankPosText.text = aData.m_Rank.ToString();
            m_MatchesPlayedText.text = aData.m_NbGames.ToString();
            m_RankingText.text = aData.m_Score.ToString();
        }

        // m_Darker may be unassigned, so it is checked before use.
        if (m_RankPosition % 2 == 0 && m_Darker != null)
        {
            m_Darker.SetActive(true);
        }

        // The avatar is looked up by www id only for a ranked entry.
        if (aData.m_Rank != -1)
        {
            m_PlayerAvatar.InitAvatar(aData.m_wwwID, false);
        }
    }
}
