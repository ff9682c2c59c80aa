using UnityEngine;

/// <summary>
/// Turns a meeple standing on a slot to face the gameplay camera about the vertical axis.
/// </summary>
public class OrientMeepleTowardsCam : MonoBehaviour
{
    public MeepleSlot Slot;

    private bool m_IsInitialized;

    /// <summary> Starts orienting the meeple for its slot (set Slot first). </summary>
    public void Init()
    {
        m_IsInitialized = true;
        Orient();
    }

    private void LateUpdate()
    {
        if (m_IsInitialized)
        {
            Orient();
        }
    }

    private void Orient()
    {
        Camera lCamera = Camera.main;
        if (lCamera == null)
        {
            return;
        }
        Vector3 lDirection = lCamera.transform.position - transform.position;
        lDirection.y = 0f;
        if (lDirection.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(lDirection.normalized, Vector3.up);
        }
    }
}
