using System.Collections.Generic;

/// <summary>
/// One candidate move of an AI turn: where and how the current tile goes, and which meeple is
/// placed or taken back. The decision graph fills its confidences, then CalculateFuzzyScore turns
/// them into the score the agent compares.
/// </summary>
public class AIPossibleAction
{
    /// <summary>
    /// Representative desirability of each rule category, on a 0 to 100 scale.
    /// </summary>
    private const float VERY_UNDESIRABLE_VALUE = 12.5f;
    private const float UNDESIRABLE_VALUE = 37.5f;
    private const float DESIRABLE_VALUE = 62.5f;
    private const float VERY_DESIRABLE_VALUE = 87.5f;

    public int TileKey;
    public BoardPosition Position;
    public ETileEdge Rotation;
    public MeepleSlot MeepleSlot;
    public MeepleData MeepleData;
    public bool RemoveMeeple;

    public List<float> VeryUndesirableConfidences = new List<float>();
    public List<float> UndesirableConfidences = new List<float>();
    public List<float> DesirableConfidences = new List<float>();
    public List<float> VeryDesirableConfidences = new List<float>();

    public AiInfo m_AiInfo = new AiInfo();

    public AIPossibleAction(int aTileKey, BoardPosition aPosition, ETileEdge aRotation, MeepleSlot aMeepleSlot = null, MeepleData aMeepleData = null, bool aRemoveMeeple = false)
    {
        TileKey = aTileKey;
        Position = aPosition;
        Rotation = aRotation;
        MeepleSlot = aMeepleSlot;
        MeepleData = aMeepleData;
        RemoveMeeple = aRemoveMeeple;
        m_AiInfo.FinalScore = float.MinValue;
    }

    /// <summary>
    /// Defuzzifies by the average of the category values weighted by their summed confidences.
    /// Example: Desirable 1 and Undesirable 0.5 give (62.5 + 18.75) / 1.5 = 54.17. An action with
    /// no confidence at all scores float.MinValue.
    /// </summary>
    public void CalculateFuzzyScore()
    {
        float lVeryUndesirable = Sum(VeryUndesirableConfidences);
        float lUndesirable = Sum(UndesirableConfidences);
        float lDesirable = Sum(DesirableConfidences);
        float lVeryDesirable = Sum(VeryDesirableConfidences);
        float lTotal = lVeryUndesirable + lUndesirable + lDesirable + lVeryDesirable;

        m_AiInfo.CompiledConfidence = lTotal;
        if (lTotal <= 0f)
        {
            m_AiInfo.FinalScore = float.MinValue;
            return;
        }
        m_AiInfo.FinalScore = (lVeryUndesirable * VERY_UNDESIRABLE_VALUE
            + lUndesirable * UNDESIRABLE_VALUE
            + lDesirable * DESIRABLE_VALUE
            + lVeryDesirable * VERY_DESIRABLE_VALUE) / lTotal;
    }

    public float GetScore()
    {
        return m_AiInfo.FinalScore;
    }

    private static float Sum(List<float> aValues)
    {
        float lSum = 0f;
        for (int i = 0; i < aValues.Count; i++)
        {
            lSum += aValues[i];
        }
        return lSum;
    }
}
