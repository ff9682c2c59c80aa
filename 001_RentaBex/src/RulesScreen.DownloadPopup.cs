using System;
using UnityEngine;

/// <summary>
/// The download popup of the tabbed rules layout.
/// </summary>
public partial class RulesScreen
{
    private const int DOWNLOAD_POPUP_CLOSED_STATE = 1;

    /// <summary>
    /// Closes the download popup, then runs aOnClosed.
    /// </summary>
    private void ClosePopupWindow(Action aOnClosed, bool aImmediate)
    {
        Animator vAnimator = m_DownloadPopUpButton != null ? m_DownloadPopUpButton.GetComponent<Animator>() : null;
        if (vAnimator != null)
        {
            vAnimator.SetInteger("ButtonState", DOWNLOAD_POPUP_CLOSED_STATE);
        }
        if (aOnClosed != null)
        {
            aOnClosed();
        }
    }
}
