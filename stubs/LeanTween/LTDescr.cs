// Stand-in for LeanTween: one running tween; it jumps to its end value on the next pump.
using System;
using UnityEngine;

/// <summary>
/// Describes a tween. Easing and timing are kept only as state: <see cref="LeanTween.Update"/>
/// sets the end value, calls the update callback with it, then the completion callback.
/// </summary>
public class LTDescr
{
    internal enum Kind
    {
        DelayedCall,
        Value,
        Move,
        MoveAnchored,
        MoveX,
        MoveY,
        MoveZ,
        Scale,
        RotateLocal
    }

    private Action m_OnComplete;
    private Action<object> m_OnCompleteObject;
    private object m_OnCompleteParam;
    private Action<float, object> m_OnUpdateFloatObject;
    private object m_OnUpdateParam;

    internal LTDescr(int id, Kind kind, GameObject target, RectTransform rectTarget, float time)
    {
        this.id = id;
        TweenKind = kind;
        Target = target;
        RectTarget = rectTarget;
        HasTarget = target != null || rectTarget != null;
        this.time = time;
        easeType = LeanTweenType.linear;
    }

    public int id { get; private set; }

    /// <summary>
    /// Here this is simply equal to id; in LeanTween it also packs a reuse counter into the upper
    /// bits, so a recycled tween slot gives a new value.
    /// </summary>
    public int uniqueId
    {
        get { return id; }
    }

    public float time { get; private set; }

    public LeanTweenType easeType { get; private set; }

    public AnimationCurve animationCurve { get; private set; }

    public bool isPaused { get; private set; }

    public GameObject gameObject
    {
        get { return RectTarget != null ? RectTarget.gameObject : Target; }
    }

    internal Kind TweenKind { get; private set; }

    internal GameObject Target { get; private set; }

    internal RectTransform RectTarget { get; private set; }

    internal bool HasTarget { get; private set; }

    internal bool Cancelled { get; set; }

    internal float ToFloat { get; set; }

    internal Vector3 ToVector { get; set; }

    public LTDescr setEase(LeanTweenType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    public LTDescr setEase(AnimationCurve easeCurve)
    {
        animationCurve = easeCurve;
        easeType = LeanTweenType.animationCurve;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        m_OnComplete = onComplete;
        return this;
    }

    public LTDescr setOnComplete(Action<object> onComplete)
    {
        m_OnCompleteObject = onComplete;
        return this;
    }

    public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam)
    {
        m_OnCompleteObject = onComplete;
        m_OnCompleteParam = onCompleteParam;
        return this;
    }

    public LTDescr setOnCompleteParam(object onCompleteParam)
    {
        m_OnCompleteParam = onCompleteParam;
        return this;
    }

    public LTDescr setOnUpdate(Action<float, object> onUpdate, object onUpdateParam = null)
    {
        m_OnUpdateFloatObject = onUpdate;
        if (onUpdateParam != null)
        {
            m_OnUpdateParam = onUpdateParam;
        }
        return this;
    }

    public LTDescr setOnUpdateParam(object onUpdateParam)
    {
        m_OnUpdateParam = onUpdateParam;
        return this;
    }

    public LTDescr pause()
    {
        isPaused = true;
        return this;
    }

    public LTDescr resume()
    {
        isPaused = false;
        return this;
    }

    /// <summary>True when the tween had a target that has since been destroyed.</summary>
    internal bool TargetLost
    {
        get { return HasTarget && gameObject == null; }
    }

    internal void ApplyEndValue()
    {
        switch (TweenKind)
        {
            case Kind.Move:
                Target.transform.position = ToVector;
                break;
            case Kind.MoveAnchored:
                RectTarget.anchoredPosition3D = ToVector;
                break;
            case Kind.MoveX:
                {
                    Vector3 position = Target.transform.position;
                    position.x = ToFloat;
                    Target.transform.position = position;
                }
                break;
            case Kind.MoveY:
                {
                    Vector3 position = Target.transform.position;
                    position.y = ToFloat;
                    Target.transform.position = position;
                }
                break;
            case Kind.MoveZ:
                {
                    Vector3 position = Target.transform.position;
                    position.z = ToFloat;
                    Target.transform.position = position;
                }
                break;
            case Kind.Scale:
                Target.transform.localScale = ToVector;
                break;
            case Kind.RotateLocal:
                Target.transform.localEulerAngles = ToVector;
                break;
        }
    }

    internal void CallOnUpdate()
    {
        float value = TweenKind == Kind.Value ? ToFloat : 1f;
        if (m_OnUpdateFloatObject != null)
        {
            m_OnUpdateFloatObject(value, m_OnUpdateParam);
        }
    }

    internal void CallOnComplete()
    {
        if (m_OnComplete != null)
        {
            m_OnComplete();
        }
        if (m_OnCompleteObject != null)
        {
            m_OnCompleteObject(m_OnCompleteParam);
        }
    }
}
