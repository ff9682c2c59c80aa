using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of tabs: each tab can be enabled or not, one is current, and OnTabActive is raised when
/// the current tab changes.
/// </summary>
public class TabButtons : MonoBehaviour
{
    /// <summary>
    /// One tab: enabled or not, the localisation key of its label and its content.
    /// </summary>
    [Serializable]
    public class TabData
    {
        public bool m_Active;
        public string m_PrefabKey;
        public TabContent m_Object;
    }

    private List<TabData> m_Tabs = new List<TabData>();
    private int m_CurrentIndex = -1;

    public event Action OnTabActive;

    public float RectWidth { get; private set; }

    public int TabCount
    {
        get { return m_Tabs.Count; }
    }

    public void CreateTab(List<TabData> aTabs)
    {
        m_Tabs = aTabs ?? new List<TabData>();
        m_CurrentIndex = -1;
    }

    public TabData GetTab(int aIndex)
    {
        return (aIndex >= 0 && aIndex < m_Tabs.Count) ? m_Tabs[aIndex] : null;
    }

    public TabData GetCurrentTab()
    {
        return GetTab(m_CurrentIndex);
    }

    public TabContent GetCurrentObject()
    {
        TabData vTab = GetCurrentTab();
        return vTab == null ? null : vTab.m_Object;
    }

    public bool IsTabActive(int aIndex)
    {
        TabData vTab = GetTab(aIndex);
        return vTab != null && vTab.m_Active;
    }

    public void SetTabActive(int aIndex, bool aActive)
    {
        TabData vTab = GetTab(aIndex);
        if (vTab != null)
        {
            vTab.m_Active = aActive;
        }
    }

    /// <summary>
    /// Makes tab aIndex the current one and shows only its content.
    /// </summary>
    public void SetTabsActive(int aIndex)
    {
        if (GetTab(aIndex) == null)
        {
            return;
        }
        m_CurrentIndex = aIndex;
        for (int i = 0; i < m_Tabs.Count; i++)
        {
            if (m_Tabs[i].m_Object != null)
            {
                m_Tabs[i].m_Object.gameObject.SetActive(i == aIndex);
            }
        }
        if (OnTabActive != null)
        {
            OnTabActive();
        }
    }

    public void SetRectWidth(float aWidth)
    {
        RectWidth = aWidth;
    }
}
