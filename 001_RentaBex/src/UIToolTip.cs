/*
 * Shows tooltip text through the text's localization component, optionally shows its button, and
 * runs the stored callback on click.
 */
using System;
using TMPro;
using UnityEngine;

public class UIToolTip : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI m_Text;

	[SerializeField]
	private GameObject m_Button;

	private Action mCallback;

	public void ShowTip(string aText, bool ShowButton = true, Action aCallback = null)
	{
		SetText(aText);
		// When the button is hidden, the previous callback is kept rather than cleared.
		if (ShowButton)
		{
			mCallback = aCallback;
		}
		if (m_Button != null)
		{
			m_Button.SetActive(ShowButton);
		}
	}

	private void SetText(string aText)
	{
		if (m_Text != null)
		{
			m_Text.GetComponent<AutoLocalizationTMP>().SetNewKey(aText);
		}
	}

	public void OnButtonClicked()
	{
		if (mCallback != null)
		{
			mCallback();
		}
	}
}
