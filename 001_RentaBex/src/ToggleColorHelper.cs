/*
 * Tints an image with one of two serialized colors: the active color when the toggle value is true
 * and the inactive color otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleColorHelper : MonoBehaviour
{
	[SerializeField]
	private Color m_ActiveColor;

	[SerializeField]
	private Color m_InactiveColor;

	[SerializeField]
	private Image m_ColorIndicator;

	public void OnToggleChangeValue(bool aActive)
	{
		m_ColorIndicator.color = ((!aActive) ? m_InactiveColor : m_ActiveColor);
	}
}
