using UnityEngine;

/// <summary>
/// Turns an object (a shield, a good) about the vertical axis to face a camera: mainCam, or the
/// main camera when it is null. It turns when the camera moves, or on the frame after
/// ForceUpdateNextFrame.
/// </summary>
public class OrientTowardsCam : MonoBehaviour
{
    public Camera mainCam;

    private bool m_ForceUpdate = true;
    private Vector3 m_LastCamPosition;

    public void ForceUpdateNextFrame()
    {
        m_ForceUpdate = true;
    }

    private void LateUpdate()
    {
        Camera lCamera = mainCam != null ? mainCam : Camera.main;
        if (lCamera == null)
        {
            return;
        }
        Vector3 lCamPosition = lCamera.transform.position;
        if (!m_ForceUpdate && lCamPosition == m_LastCamPosition)
        {
            return;
        }
        m_ForceUpdate = false;
        m_LastCamPosition = lCamPosition;

        Vector3 lDirection = lCamPosition - transform.position;
        lDirection.y = 0f;
        if (lDirection.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(lDirection.normalized, Vector3.up);
        }
    }
}
