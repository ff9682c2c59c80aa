/*
 * Drives a dragon meeple's Animator through named parameters and keeps completion callbacks that
 * run once. SetMoving picks one of three bool parameters from the long-distance and view flags.
 * TriggerSpawn fires one of two spawn triggers. The two On...AnimationComplete methods each run
 * their stored callback and then clear it.
 */
using System;
using UnityEngine;

public class DragonMeepleAnimHelper : MonoBehaviour
{
    [SerializeField]
    private Animator m_Animator;

    private const string FLOAT_ANIM_SPEED = "FloatAnimationSpeed";
    private const string BOOL_ANIM_MOVING = "BoolMoving";
    private const string BOOL_ANIM_MOVING_LONG_DISTANCE_PERSPVIEW = "BoolMovingLongDistancePerspView";
    private const string BOOL_ANIM_MOVING_LONG_DISTANCE_ORTHOVIEW = "BoolMovingLongDistanceOrthoView";

    private const string TRIGGER_ANIM_SPAWN_PERSPVIEW = "TriggerSpawnInPerspView";
    private const string TRIGGER_ANIM_SPAWN_ORTHOVIEW = "TriggerSpawnInOrthoView";

    private Action m_OnMovingInCompleteCallback;
    private Action m_OnMovingOutCompleteCallback;

    public void OnEnable()
    {
        // Re-applied on every enable, so the animator speed follows the saved
        // AnimationSpeedFactor.
        m_Animator.SetFloat(FLOAT_ANIM_SPEED, MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor);
    }

    public void SetMoving(bool aActivate, bool aLongDistance = false, bool aOrthoView = false, Action aOnMovingInComplete = null, Action aOnMovingOutComplete = null)
    {
        // A null argument leaves any earlier callback in place, so an earlier completion handler
        // is not lost.
        if (aOnMovingInComplete != null)
        {
            m_OnMovingInCompleteCallback = aOnMovingInComplete;
        }

        if (aOnMovingOutComplete != null)
        {
            m_OnMovingOutCompleteCallback = aOnMovingOutComplete;
        }

        // The view flag only matters for long moves. For example, aLongDistance true and
        // aOrthoView false selects the perspective parameter, while aLongDistance false always
        // selects BOOL_ANIM_MOVING.
        string movingAnimParam = aLongDistance
            ? aOrthoView ? BOOL_ANIM_MOVING_LONG_DISTANCE_ORTHOVIEW : BOOL_ANIM_MOVING_LONG_DISTANCE_PERSPVIEW
            : BOOL_ANIM_MOVING
            ;
        m_Animator.SetBool(movingAnimParam, aActivate);
    }

    public void TriggerSpawn(bool aOrthoView = false, Action aOnAnimationComplete = null)
    {
        // The spawn callback shares the moving-out slot, so it fires from
        // OnMovingOutAnimationComplete. Unlike SetMoving, this call overwrites the slot even with
        // null.
        m_OnMovingOutCompleteCallback = aOnAnimationComplete;
        m_Animator.SetTrigger(aOrthoView ? TRIGGER_ANIM_SPAWN_ORTHOVIEW : TRIGGER_ANIM_SPAWN_PERSPVIEW);
    }

    public void OnMovingInAnimationComplete()
    {
        if (m_OnMovingInCompleteCallback != null)
        {
            m_OnMovingInCompleteCallback();
            // Cleared after the call, so each stored callback runs at most once per completion.
            m_OnMovingInCompleteCallback = null;
        }
    }

    public void OnMovingOutAnimationComplete()
    {
        if (m_OnMovingOutCompleteCallback != null)
        {
            m_OnMovingOutCompleteCallback();
            m_OnMovingOutCompleteCallback = null;
        }
    }
}
