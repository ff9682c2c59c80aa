using System.Collections.Generic;
using NodeEditorFramework.Standard;
using UnityEngine;

/// <summary>
/// What the decision graph computed for one AI action, kept for the debug view.
/// FuzzyValues holds (input, low, mid, high) per fuzzified node; FuzzyConfidenceValues holds
/// (very undesirable, undesirable, desirable, very desirable).
/// </summary>
public class AiInfo
{
    public bool ShowInfo;
    public float FinalScore;
    public float CompiledConfidence;
    public float PointGain;
    public float PotentielPointGain;
    public float LeadPointGain;
    public float LeadPotentielPointGain;
    public BoardPosition AttackOrigin;
    public BoardPosition AttackTarget;
    public List<EAIFuzzyNodeType> FuzzyNodes = new List<EAIFuzzyNodeType>();
    public List<Vector4> FuzzyValues = new List<Vector4>();
    public List<Vector4> FuzzyConfidenceValues = new List<Vector4>();

    public void AddFuzzyValues(EAIFuzzyNodeType aNodeType, Vector4 aValues)
    {
        FuzzyNodes.Add(aNodeType);
        FuzzyValues.Add(aValues);
    }

    public void AddConfidenceValues(Vector4 aConfidences)
    {
        FuzzyConfidenceValues.Add(aConfidences);
    }
}
