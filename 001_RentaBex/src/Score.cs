using System.Collections.Generic;

/// <summary>
/// A player's points in a game, per kind of scoring.
/// </summary>
public class Score
{
    private readonly int[] m_ScoreByType = new int[(int)EScoreType.Count];
    private int m_OtherScore;

    public int TotalScore
    {
        get
        {
            int lTotal = m_OtherScore;
            for (int i = 0; i < m_ScoreByType.Length; ++i)
            {
                lTotal += m_ScoreByType[i];
            }
            return lTotal;
        }
    }

    public int GetScore(EScoreType aScoreType)
    {
        if (aScoreType < 0 || aScoreType >= EScoreType.Count)
        {
            return m_OtherScore;
        }
        return m_ScoreByType[(int)aScoreType];
    }

    /// <summary> Adds points of a kind; points of no kind (EScoreType.Count) count only in the total. </summary>
    public void AddScore(EScoreType aScoreType, int aPoints)
    {
        if (aScoreType < 0 || aScoreType >= EScoreType.Count)
        {
            m_OtherScore += aPoints;
            return;
        }
        m_ScoreByType[(int)aScoreType] += aPoints;
    }
}
