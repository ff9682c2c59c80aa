using UnityEngine;

/// <summary>
/// Writes the position in both Update and LateUpdate so layout or animation changes made during the
/// frame are overwritten before rendering.
/// </summary>
public class ForceRectTransformToPosition : MonoBehaviour 
{
	public RectTransform m_RectTransform;
	public Vector3 m_Position;

	void Update()
	{
		m_RectTransform.anchoredPosition3D = m_Position;
	}

	private void LateUpdate()
	{
		m_RectTransform.anchoredPosition3D = m_Position;
	}
}
