using UnityEngine;

/// <summary>
/// Moves a camera after a followed target, keeping the target's offset. The target with the
/// highest priority wins; EnterOriFollowTarget puts the camera back on its target at once.
/// </summary>
public class CameraController : MonoBehaviour
{
    public Camera m_Camera;
    public bool m_IsInBirdView;

    private CamFollowTarget m_Target;
    private CAM_PRIORITY m_TargetPriority = CAM_PRIORITY.LOW;
    private CAM_STATE m_State = CAM_STATE.IDLE;

    public Camera CurCamera
    {
        get
        {
            if (m_Camera == null)
            {
                m_Camera = GetComponentInChildren<Camera>();
            }
            return m_Camera;
        }
    }

    public CAM_STATE State
    {
        get { return m_State; }
    }

    /// <summary> Follows aTarget unless a target of higher priority is followed. </summary>
    public void FollowTarget(CamFollowTarget aTarget, CAM_PRIORITY aPriority)
    {
        if (m_Target != null && m_Target != aTarget && aPriority < m_TargetPriority)
        {
            return;
        }
        m_Target = aTarget;
        m_TargetPriority = aPriority;
        m_State = aTarget != null ? CAM_STATE.FOLLOWTARGET : CAM_STATE.IDLE;
    }

    public void StopFollowTarget()
    {
        m_Target = null;
        m_TargetPriority = CAM_PRIORITY.LOW;
        m_State = CAM_STATE.IDLE;
    }

    /// <summary> Places the camera on its target's position and offset at once. </summary>
    public void EnterOriFollowTarget()
    {
        if (m_Target == null)
        {
            return;
        }
        transform.position = GetTargetPosition();
        m_State = CAM_STATE.FOLLOWTARGET;
    }

    private Vector3 GetTargetPosition()
    {
        Transform lTarget = m_Target.m_Pos.m_Target != null ? m_Target.m_Pos.m_Target : m_Target.transform;
        return lTarget.position + m_Target.m_Pos.m_Offset;
    }

    private void LateUpdate()
    {
        if (m_State != CAM_STATE.FOLLOWTARGET || m_Target == null)
        {
            return;
        }
        float lSmooth = m_Target.m_Pos.m_Smooth;
        Vector3 lGoal = GetTargetPosition();
        transform.position = lSmooth > 0f ? Vector3.Lerp(transform.position, lGoal, Mathf.Clamp01(Time.deltaTime * lSmooth)) : lGoal;
    }
}
