/*
 * Pop-up that shows an unlocked achievement's localized name and icon, plays a completion sound if
 * the sound manager exists, then closes itself after an in and out animation. Initialize must be
 * called to fill it and start the timed sequence.
 */
using System.Collections;
using System.Collections.Generic;
using allalor.screenmanager;
using UnityEngine;
using UnityEngine.UI;

public class AchievementUnlockedNotification : BaseScreen
{
    public AutoLocalizationTMP AchievementUnloked;
    public Image AchievementImage;
    public Animator m_Animator;
    public AchievementData m_AchievementData;
    /// <summary>
    /// Seconds the notification stays in before the out animation starts; the screen closes one
    /// second after that.
    /// </summary>
    public float m_TimeOnScreen = 5.0f;

    public void Initialize(AchievementData aAchievementData)
    {
        m_AchievementData = aAchievementData;
        AchievementUnloked.SetNewKey(m_AchievementData.m_NameId);
        AchievementImage.sprite = m_AchievementData.m_Icon;

        if (MonoSingleton<SoundManager>.IsInstantiated)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.FeatureCompleted);
        }

        StartCoroutine(DoWaitAndClose());
    }

    /// <summary>
    /// Resetting In before setting Out keeps a still-pending In trigger from firing again during
    /// the exit.
    /// </summary>
    IEnumerator DoWaitAndClose()
    {
        m_Animator.SetTrigger("In");
        yield return new WaitForSeconds(m_TimeOnScreen);
        m_Animator.ResetTrigger("In");
        m_Animator.SetTrigger("Out");
        yield return new WaitForSeconds(1.0f);
        Close();
    }
}
