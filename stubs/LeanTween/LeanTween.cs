// Stand-in for LeanTween: starts tweens and completes them all on the next frame's pump.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// No animation runs: every tween started before a call to <see cref="Update"/> is finished by
/// it (end value set, update callback with the end value, then completion callback). The engine
/// loop calls <see cref="Update"/> once per frame.
/// </summary>
public static class LeanTween
{
    private static readonly List<LTDescr> s_Running = new List<LTDescr>();
    private static int s_NextId = 1;

    /// <summary>Number of tweens waiting for the next pump.</summary>
    public static int tweensRunning
    {
        get { return s_Running.Count; }
    }

    public static void Update()
    {
        if (s_Running.Count == 0)
        {
            return;
        }
        LTDescr[] due = s_Running.ToArray();
        foreach (LTDescr tween in due)
        {
            if (tween.Cancelled || tween.isPaused)
            {
                continue;
            }
            s_Running.Remove(tween);
            if (tween.TargetLost)
            {
                continue;
            }
            try
            {
                tween.ApplyEndValue();
                tween.CallOnUpdate();
                tween.CallOnComplete();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }

    /// <summary>
    /// delayTime is not waited for, so the callback runs on the next Update, whereas LeanTween
    /// waits that many seconds before calling it.
    /// </summary>
    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(LTDescr.Kind.DelayedCall, null, null, delayTime).setOnComplete(callback);
    }

    /// <summary>
    /// The from argument is ignored, so the update callback only ever gets to; LeanTween's value
    /// tween starts at from and passes each value in between.
    /// </summary>
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr tween = Add(LTDescr.Kind.Value, gameObject, null, time);
        tween.ToFloat = to;
        return tween;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return AddVector(LTDescr.Kind.Move, gameObject, null, to, time);
    }

    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        return AddVector(LTDescr.Kind.MoveAnchored, null, rectTrans, to, time);
    }

    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        return AddFloat(LTDescr.Kind.MoveX, gameObject, to, time);
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        return AddFloat(LTDescr.Kind.MoveY, gameObject, to, time);
    }

    public static LTDescr moveZ(GameObject gameObject, float to, float time)
    {
        return AddFloat(LTDescr.Kind.MoveZ, gameObject, to, time);
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return AddVector(LTDescr.Kind.Scale, gameObject, null, to, time);
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        return AddVector(LTDescr.Kind.RotateLocal, gameObject, null, to, time);
    }

    public static LTDescr descr(int uniqueId)
    {
        foreach (LTDescr tween in s_Running)
        {
            if (tween.uniqueId == uniqueId && !tween.Cancelled)
            {
                return tween;
            }
        }
        return null;
    }

    public static bool isTweening(GameObject gameObject)
    {
        if (gameObject == null)
        {
            return false;
        }
        foreach (LTDescr tween in s_Running)
        {
            if (!tween.Cancelled && !tween.isPaused && ReferenceEquals(tween.gameObject, gameObject))
            {
                return true;
            }
        }
        return false;
    }

    public static bool isTweening(RectTransform rect)
    {
        return rect != null && isTweening(rect.gameObject);
    }

    public static void cancel(GameObject gameObject, bool callOnComplete = false)
    {
        if (gameObject == null)
        {
            return;
        }
        foreach (LTDescr tween in s_Running.ToArray())
        {
            if (ReferenceEquals(tween.gameObject, gameObject))
            {
                Cancel(tween, callOnComplete);
            }
        }
    }

    public static void cancel(GameObject gameObject, int uniqueId, bool callOnComplete = false)
    {
        LTDescr tween = descr(uniqueId);
        if (tween != null && ReferenceEquals(tween.gameObject, gameObject))
        {
            Cancel(tween, callOnComplete);
        }
    }

    public static void cancelAll(bool callComplete = false)
    {
        foreach (LTDescr tween in s_Running.ToArray())
        {
            Cancel(tween, callComplete);
        }
    }

    private static void Cancel(LTDescr tween, bool callOnComplete)
    {
        tween.Cancelled = true;
        s_Running.Remove(tween);
        if (callOnComplete)
        {
            tween.CallOnComplete();
        }
    }

    private static LTDescr Add(LTDescr.Kind kind, GameObject gameObject, RectTransform rect, float time)
    {
        LTDescr tween = new LTDescr(s_NextId++, kind, gameObject, rect, time);
        s_Running.Add(tween);
        return tween;
    }

    private static LTDescr AddVector(LTDescr.Kind kind, GameObject gameObject, RectTransform rect, Vector3 to, float time)
    {
        LTDescr tween = Add(kind, gameObject, rect, time);
        tween.ToVector = to;
        return tween;
    }

    private static LTDescr AddFloat(LTDescr.Kind kind, GameObject gameObject, float to, float time)
    {
        LTDescr tween = Add(kind, gameObject, null, time);
        tween.ToFloat = to;
        return tween;
    }
}
