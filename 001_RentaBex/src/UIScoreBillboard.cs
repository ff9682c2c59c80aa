/*
 * Keeps this object facing the gameplay camera by pointing its forward opposite the camera's
 * forward, with the camera's up, and skips the LookAt when nothing changed. The camera is taken
 * from the GameManager's camera target only when the singleton, target and camera all exist. The
 * lookup is retried every Update, so the billboard starts turning as soon as a camera appears.
 */
using UnityEngine;

public class UIScoreBillboard : MonoBehaviour
{
	private Transform m_CameraTransform;

	private Vector3 m_PreviousFramePosition;

	private Vector3 m_PreviousWorldUp;

	private void OnEnable()
	{
		m_CameraTransform = null;
		TryToCacheCamera();
	}

	private void TryToCacheCamera()
	{
		if (MonoSingleton<GameManager>.IsInstantiated && MonoSingleton<GameManager>.Instance.CamTarget != null && MonoSingleton<GameManager>.Instance.CamTarget.CameraGamePlay != null)
		{
			m_CameraTransform = MonoSingleton<GameManager>.Instance.CamTarget.CameraGamePlay.transform;
		}
	}

	private void OnDisable()
	{
		// Cleared so a later OnEnable looks the camera up again.
		m_CameraTransform = null;
	}

	private void Update()
	{
		TryToCacheCamera();
		if (m_CameraTransform != null)
		{
			Vector3 vector = base.transform.position + m_CameraTransform.rotation * Vector3.back;
			Vector3 vector2 = m_CameraTransform.rotation * Vector3.up;
			if (!vector.Equals(m_PreviousFramePosition) || !vector2.Equals(m_PreviousWorldUp))
			{
				base.transform.LookAt(base.transform.position + m_CameraTransform.rotation * Vector3.back, m_CameraTransform.rotation * Vector3.up);
				m_PreviousWorldUp = vector2;
				m_PreviousFramePosition = vector;
			}
		}
	}
}
