using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Table of ExpansionData by game version (an asset that GameManager points at).
/// </summary>
public class ExpansionDataMap : ScriptableObject
{
    public List<ExpansionData> m_Expansions = new List<ExpansionData>();

    /// <summary>
    /// The entry for aVersion, or null when the table has none.
    /// </summary>
    public ExpansionData GetExpansionData(EGameVersion aVersion)
    {
        if (m_Expansions == null)
        {
            return null;
        }

        for (int i = 0; i < m_Expansions.Count; i++)
        {
            if (m_Expansions[i] != null && m_Expansions[i].GameVersion == aVersion)
            {
                return m_Expansions[i];
            }
        }

        return null;
    }

    public Sprite GetExpansionIcon(EGameVersion aVersion)
    {
        ExpansionData data = GetExpansionData(aVersion);
        return data != null ? data.Icon : null;
    }
}
