using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The scores of the players of a game.
/// </summary>
public class ScoreSystem : IDisposable
{
    private readonly List<CarcPlayer> m_Players;
    private readonly Dictionary<CarcPlayer, Score> m_Scores = new Dictionary<CarcPlayer, Score>();

    public ScoreSystem(List<CarcPlayer> aPlayers)
    {
        m_Players = aPlayers != null ? new List<CarcPlayer>(aPlayers) : new List<CarcPlayer>();
        for (int i = 0; i < m_Players.Count; ++i)
        {
            if (m_Players[i] != null && !m_Scores.ContainsKey(m_Players[i]))
            {
                m_Scores.Add(m_Players[i], new Score());
            }
        }
    }

    private Score GetScore(CarcPlayer aPlayer)
    {
        Score lScore;
        if (!m_Scores.TryGetValue(aPlayer, out lScore))
        {
            lScore = new Score();
            m_Scores.Add(aPlayer, lScore);
            m_Players.Add(aPlayer);
        }
        return lScore;
    }

    /// <summary> Gives the points of aReward to aPlayer, counted under the reward's kind of scoring. </summary>
    public void AddRewardToPlayer(CarcPlayer aPlayer, RegionReward aReward, bool aEndGame)
    {
        if (aPlayer == null || aReward == null)
        {
            return;
        }
        GetScore(aPlayer).AddScore(aReward.m_ScoreType, aReward.PointsWon);
    }

    public int GetPlayerTotalScore(CarcPlayer aPlayer)
    {
        return aPlayer == null ? 0 : GetScore(aPlayer).TotalScore;
    }

    public int GetPlayerScoreType(CarcPlayer aPlayer, EScoreType aScoreType)
    {
        return aPlayer == null ? 0 : GetScore(aPlayer).GetScore(aScoreType);
    }

    public Dictionary<CarcPlayer, Score> GetAllPlayerScore()
    {
        return new Dictionary<CarcPlayer, Score>(m_Scores);
    }

    /// <summary> (local id, total score) of every player, the best first. </summary>
    public List<RentaBex.Common.Plugin.Utils.Tuple<int, int>> GetOnlineAllPlayerScore()
    {
        return m_Players
            .OrderByDescending(p => GetPlayerTotalScore(p))
            .Select(p => new RentaBex.Common.Plugin.Utils.Tuple<int, int>(p.LocalPlayerID, GetPlayerTotalScore(p)))
            .ToList();
    }

    /// <summary> The players with the highest total: one for a victory, several for a tie. </summary>
    public List<CarcPlayer> GetWinners()
    {
        List<CarcPlayer> lWinners = new List<CarcPlayer>();
        int lBest = int.MinValue;
        for (int i = 0; i < m_Players.Count; ++i)
        {
            int lTotal = GetPlayerTotalScore(m_Players[i]);
            if (lTotal > lBest)
            {
                lBest = lTotal;
                lWinners.Clear();
                lWinners.Add(m_Players[i]);
            }
            else if (lTotal == lBest)
            {
                lWinners.Add(m_Players[i]);
            }
        }
        return lWinners;
    }

    /// <summary> The player of this device: in a local game the player with local id 0. </summary>
    private CarcPlayer GetMyPlayer()
    {
        for (int i = 0; i < m_Players.Count; ++i)
        {
            if (m_Players[i].IsMeReally())
            {
                return m_Players[i];
            }
        }
        return null;
    }

    public bool IWon()
    {
        CarcPlayer lMe = GetMyPlayer();
        return lMe != null && GetWinners().Contains(lMe);
    }

    public int GetMyTotalScore()
    {
        CarcPlayer lMe = GetMyPlayer();
        return lMe == null ? 0 : GetPlayerTotalScore(lMe);
    }

    public void Dispose()
    {
        m_Scores.Clear();
        m_Players.Clear();
    }
}
