using System;
using UnityEngine;
using RentaBex.Common.Plugin.Network;

/// <summary>
/// One row of the achievement table (AchievementManager.m_Data): what it counts to, how it is shown
/// and which expansion owns it (Classic for the base game). IsDone and Award are run-time state
/// filled from local progress and the award service.
/// </summary>
[Serializable]
public class AchievementData
{
    public AchievementList m_Type = AchievementList.NONE;
    public int m_Goal = 1;
    public bool m_ShowNotification = true;
    public string m_Name;
    public string m_NameId;
    public Sprite m_Icon;
    public EGameVersion m_ExpansionOwner = EGameVersion.Classic;

    [NonSerialized]
    private bool m_IsDone;
    [NonSerialized]
    private AwardStructure m_Award;

    public bool IsDone
    {
        get { return m_IsDone; }
        set { m_IsDone = value; }
    }

    public AwardStructure Award
    {
        get { return m_Award; }
        set { m_Award = value; }
    }
}
