/*
 * Shows on an Image the icon sprite that the game manager's expansion data map returns for a given
 * expansion.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpansionIcon : MonoBehaviour
{
	public Image m_ExpansionImage;

	public void SetExpansion(EGameVersion aExpansion)
	{
		Sprite lSprite = MonoSingleton<GameManager>.Instance.ExpansionDataMap.GetExpansionIcon(aExpansion);
		m_ExpansionImage.sprite = lSprite;
	}
}
