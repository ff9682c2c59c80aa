using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One button of the achievement list: icon, name and done mark of an achievement; a click hands
/// the achievement to the screen's callback.
/// </summary>
public class AchievementElement : MonoBehaviour
{
    public Image m_Icon;
    public AutoLocalizationTMP m_Name;
    public GameObject m_DoneMark;
    public Button m_Button;

    private AchievementData m_Data;
    private Action<AchievementData> m_OnClick;

    public AchievementData Data
    {
        get { return m_Data; }
    }

    public void SetData(AchievementData aData, Action<AchievementData> aOnClick)
    {
        m_Data = aData;
        m_OnClick = aOnClick;

        if (m_Icon != null)
        {
            m_Icon.sprite = aData.m_Icon;
        }
        if (m_Name != null)
        {
            m_Name.SetNewKey(aData.m_NameId);
        }
        if (m_DoneMark != null)
        {
            m_DoneMark.SetActive(aData.IsDone);
        }
        if (m_Button != null)
        {
            m_Button.onClick.RemoveListener(OnClick);
            m_Button.onClick.AddListener(OnClick);
        }
    }

    public void OnClick()
    {
        if (m_OnClick != null)
        {
            m_OnClick(m_Data);
        }
    }
}
