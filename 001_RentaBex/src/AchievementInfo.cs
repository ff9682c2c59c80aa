using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Detail panel of the achievement screen: icon, name, done mark and progress of the selected
/// achievement, progress read from the local achievement counters.
/// </summary>
public class AchievementInfo : MonoBehaviour
{
    public Image m_Icon;
    public AutoLocalizationTMP m_Name;
    public TextMeshProUGUI m_Progress;
    public GameObject m_DoneMark;

    public void SetInfo(AchievementData aData)
    {
        if (aData == null)
        {
            return;
        }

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
        if (m_Progress != null)
        {
            int current = MonoSingleton<IglooSaveGameManager>.Instance.DataAchievements.GetAchievementGoal(aData.m_Type);
            if (aData.IsDone)
            {
                current = aData.m_Goal;
            }
            current = Mathf.Clamp(current, 0, aData.m_Goal);
            m_Progress.text = current + "/" + aData.m_Goal;
        }
    }
}
