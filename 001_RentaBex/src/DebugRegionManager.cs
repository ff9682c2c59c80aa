using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug aid: keeps the regions marked for inspection during a game; Reset forgets them.
/// </summary>
public class DebugRegionManager : MonoSingleton<DebugRegionManager>
{
    private readonly List<int> m_WatchedRegionIds = new List<int>();

    public List<int> WatchedRegionIds
    {
        get { return m_WatchedRegionIds; }
    }

    public void Watch(int aRegionId)
    {
        if (!m_WatchedRegionIds.Contains(aRegionId))
        {
            m_WatchedRegionIds.Add(aRegionId);
        }
    }

    public void Reset()
    {
        m_WatchedRegionIds.Clear();
    }
}
