/*
 * Wraps a fairy meeple's Animator. It has three triggers (appear, disappear, bonus), each with its
 * own callback slot, plus two bool states and a speed float set on enable. Each trigger call
 * replaces its slot's callback, even with null. The matching On...Complete method runs that
 * callback and then clears it. Triggering again before completion therefore drops the earlier
 * callback without running it.
 */
using System;
using UnityEngine;

public class FairyMeepleAnimHelper : MonoBehaviour
{
    [SerializeField]
    private Animator m_Animator;

    private const string FLOAT_ANIM_SPEED = "FloatAnimationSpeed";
    private const string TRIGGER_ANIM_APPEAR = "TriggerAppear";
    private const string TRIGGER_ANIM_DISAPPEAR = "TriggerDisappear";
    private const string TRIGGER_ANIM_BONUS = "TriggerBonus";
    private const string BOOL_ANIM_HOVER_IDLE = "BoolHoverIdle";
    private const string BOOL_ANIM_HAS_OWNER = "BoolHasOwner";

    private Action m_OnAppearAnimationCompleteCallback;
    private Action m_OnDisappearAnimationCompleteCallback;
    private Action m_OnBonusAnimationCompleteCallback;

    public void OnEnable()
    {
        // Applied on every enable from the saved AnimationSpeedFactor.
        m_Animator.SetFloat(FLOAT_ANIM_SPEED, MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor);
    }

    public void TriggerAppear(Action aOnAnimationComplete = null)
    {
        // Overwrites any pending appear callback, including with null.
        m_OnAppearAnimationCompleteCallback = aOnAnimationComplete;
        m_Animator.SetTrigger(TRIGGER_ANIM_APPEAR);
    }

    public void TriggerDisappear(Action aOnAnimationComplete = null)
    {
        m_OnDisappearAnimationCompleteCallback = aOnAnimationComplete;
        m_Animator.SetTrigger(TRIGGER_ANIM_DISAPPEAR);
    }

    public void TriggerBonus(Action aOnAnimationComplete = null)
    {
        m_OnBonusAnimationCompleteCallback = aOnAnimationComplete;
        m_Animator.SetTrigger(TRIGGER_ANIM_BONUS);
    }

    public void SetHoverIdle(bool aActivate)
    {
        // Bool parameters persist in the animator until set again, unlike the triggers above.
        m_Animator.SetBool(BOOL_ANIM_HOVER_IDLE, aActivate);
    }

    public void SetHasOwner(bool aActivate)
    {
        m_Animator.SetBool(BOOL_ANIM_HAS_OWNER, aActivate);
    }

    public void OnAppearAnimationComplete()
    {
        if (m_OnAppearAnimationCompleteCallback != null)
        {
            m_OnAppearAnimationCompleteCallback();
            // Clearing happens after the call. A callback that re-triggers appear from inside
            // itself has its new callback discarded here.
            m_OnAppearAnimationCompleteCallback = null;
        }
    }

    public void OnDisappearAnimationComplete()
    {
        if (m_OnDisappearAnimationCompleteCallback != null)
        {
            m_OnDisappearAnimationCompleteCallback();
            // The same invoke-then-clear order applies to the disappear slot.
            m_OnDisappearAnimationCompleteCallback = null;
        }
    }

    public void OnBonusAnimationComplete()
    {
        if(m_OnBonusAnimationCompleteCallback != null)
        {
            // The same invoke-then-clear order applies to the bonus slot.
            m_OnBonusAnimationCompleteCallback();
            m_OnBonusAnimationCompleteCallback = null;
        }
    }
}
