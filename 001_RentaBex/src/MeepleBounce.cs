using UnityEngine;

/// <summary>
/// The bounce of a meeple standing on the board, played by its animator.
/// </summary>
public class MeepleBounce : MonoBehaviour
{
    private const string BOUNCE_TRIGGER = "Bounce";
    private const string BOUNCE_3D_TRIGGER = "Bounce3D";
    private const string IDLE_PARAMETER = "Idle";

    private Vector3 m_StartLocalPosition;
    private Quaternion m_StartLocalRotation;

    public bool IsBouncing { get; private set; }

    public bool IsIdle { get; private set; }

    private void Awake()
    {
        ResetStartValues();
    }

    /// <summary>
    /// Takes the current place of the meeple as the one it bounces from.
    /// </summary>
    public void ResetStartValues()
    {
        m_StartLocalPosition = transform.localPosition;
        m_StartLocalRotation = transform.localRotation;
        IsBouncing = false;
    }

    public void StartBounce(bool aIsBirdView)
    {
        IsBouncing = true;
        Animator vAnimator = GetComponent<Animator>();
        if (vAnimator != null)
        {
            vAnimator.SetTrigger(aIsBirdView ? BOUNCE_TRIGGER : BOUNCE_3D_TRIGGER);
        }
    }

    public void CancelBounce()
    {
        IsBouncing = false;
        transform.localPosition = m_StartLocalPosition;
        transform.localRotation = m_StartLocalRotation;
    }

    public void SetBounceIdle(bool aIsBirdView, bool aActive)
    {
        IsIdle = aActive;
        Animator vAnimator = GetComponent<Animator>();
        if (vAnimator != null)
        {
            vAnimator.SetBool(IDLE_PARAMETER, aActive);
        }
    }
}
