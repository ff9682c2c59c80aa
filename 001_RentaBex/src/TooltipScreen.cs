/*
 * Fills a tooltip screen with a title and a message, and places its text box at a target transform
 * plus an offset. OnCloseClick removes the screen through ScreenManager.
 */
using allalor.screenmanager;
using UnityEngine;
using TMPro;

public class TooltipScreen : BaseScreen
{
    public TextMeshProUGUI m_TitleText;
    public TextMeshProUGUI m_MessageText;
    public Transform m_TextBoxParent;

    public void SetInfo(BaseScreen aParentScreen, Transform aPosition, Vector3 aOffset, string aTitle, string aMessage)
    {
        transform.position = aParentScreen.transform.position; //Standardize the worldspace relative to its parent

        m_TitleText.text = aTitle;
        m_MessageText.text = aMessage;
        // Positions are set in world space, so aOffset is measured in world units.
        m_TextBoxParent.position = aPosition.position + aOffset;
    }

    public void OnCloseClick()
    {
        MonoSingleton<ScreenManager>.Instance.RemoveScreen( this );
    }
}
