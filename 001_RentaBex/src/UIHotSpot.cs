/*
 * A UIToolTip subtype that adds serialized blocker, UI camera, parent and canvas references.
 */
using UnityEngine;

public class UIHotSpot : UIToolTip
{
	[SerializeField]
	private GameObject m_Blocker;

	[SerializeField]
	private Camera m_UICamera;

	[SerializeField]
	private GameObject m_Parent;

	[SerializeField]
	private Canvas m_Canvas;
}
