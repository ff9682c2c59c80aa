using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gathers the vegetation of the placed tiles so it can be drawn as one mesh. Nothing is drawn
/// here, so the objects are only recorded.
/// </summary>
[Serializable]
public class MeshCombinerRuntime
{
    private readonly List<GameObject> m_Combined = new List<GameObject>();

    public int CombinedCount
    {
        get { return m_Combined.Count; }
    }

    public void Combine(GameObject aObject)
    {
        if (aObject != null && !m_Combined.Contains(aObject))
        {
            m_Combined.Add(aObject);
        }
    }

    public void Clear()
    {
        m_Combined.Clear();
    }
}
