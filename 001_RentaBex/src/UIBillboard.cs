/*
 * Turns the container so its forward axis points opposite the chosen camera's forward, with the
 * camera's up, which keeps it facing the camera. The LookAt is skipped when neither the target
 * point nor the up vector has changed since it was last applied.
 */
using UnityEngine;

public class UIBillboard : MonoBehaviour
{
	public Camera m_Camera;

	public bool m_IsActive;

	public bool m_UseMainCamera;

	public GameObject m_Container;

	private Vector3 m_PreviousFramePosition;

	private Vector3 m_PreviousWorldUp;

	private void Update()
	{
		if (m_IsActive && m_Container != null)
		{
			Transform transform = ((!m_UseMainCamera) ? m_Camera.transform : Camera.main.transform);
			Vector3 vector = m_Container.transform.position + transform.rotation * Vector3.back;
			Vector3 vector2 = transform.rotation * Vector3.up;
			if (!vector.Equals(m_PreviousFramePosition) || !vector2.Equals(m_PreviousWorldUp))
			{
				m_Container.transform.LookAt(m_Container.transform.position + transform.rotation * Vector3.back, transform.rotation * Vector3.up);
				m_PreviousWorldUp = vector2;
				m_PreviousFramePosition = vector;
			}
		}
	}
}
