/*
 * Attaches the popup screen through the screen manager, fills in its localized title, text and
 * buttons, and reports the pressed button through one callback. Every Show overload ends in the
 * seven-argument Show, which runs Setup before returning the popup. Both button handlers go
 * through Answer, which closes the screen and calls the callback at most once.
 */
using System;
using allalor.screenmanager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The common message popup: a localized title and text, one or two buttons, and a callback with
/// the button pressed.
/// </summary>
public class GenericPopup : BaseScreen
{
    /// <summary>
    /// Button layouts: Cancel shows only the cancel button, and None shows neither.
    /// </summary>
    public enum EPopupButtons
    {
        Ok,
        YesNo,
        OkCancel,
        Cancel,
        None,
        DeleteCancel,
    }

    /// <summary>
    /// The confirm button answers Ok whatever its label (Ok, Yes, Delete), so Yes is the same
    /// value; the other button answers Cancel.
    /// </summary>
    public enum EPopupResult
    {
        Ok = 0,
        Yes = Ok,
        Cancel = 1,
    }

    public TextMeshProUGUI m_TitleText;
    public TextMeshProUGUI m_ContentText;
    public Button Btn_Confirm;
    public Button Btn_Cancel;
    public AutoLocalizationTMP m_ConfirmLabel;
    public AutoLocalizationTMP m_CancelLabel;

    private Action<EPopupResult> m_OnClose;
    /// <summary>
    /// Set by the first answer; any later click does nothing.
    /// </summary>
    private bool m_Answered;

    public EPopupButtons Buttons { get; private set; }

    public string Title { get; private set; }

    public string Content { get; private set; }

    public static GenericPopup Show(string content, ELocalizationSection aContentSection, EPopupButtons buttons, Action<EPopupResult> onClose)
    {
        // Passing a null title makes Setup hide the title text. The content section is passed
        // again as the title section, where it goes unused.
        return Show(content, string.Empty, aContentSection, null, aContentSection, buttons, onClose);
    }

    public static GenericPopup Show(string content, ELocalizationSection aContentSection, string title, ELocalizationSection aTitleSection, EPopupButtons buttons, Action<EPopupResult> onClose)
    {
        return Show(content, string.Empty, aContentSection, title, aTitleSection, buttons, onClose);
    }

    /// <summary>
    /// aContentSuffix is added as it is after the localized content.
    /// </summary>
    public static GenericPopup Show(string content, string aContentSuffix, ELocalizationSection aContentSection, string title, ELocalizationSection aTitleSection, EPopupButtons buttons, Action<EPopupResult> onClose)
    {
        // When the attached screen is not a GenericPopup, Show returns null and onClose is never
        // called.
        GenericPopup vPopup = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.GenericPopup) as GenericPopup;
        if (vPopup == null)
        {
            return null;
        }
        vPopup.Setup(content, aContentSuffix, aContentSection, title, aTitleSection, buttons, onClose);
        return vPopup;
    }

    private void Setup(string aContent, string aContentSuffix, ELocalizationSection aContentSection, string aTitle, ELocalizationSection aTitleSection, EPopupButtons aButtons, Action<EPopupResult> aOnClose)
    {
        Buttons = aButtons;
        m_OnClose = aOnClose;

        // The suffix is appended even when the content is empty. For example, content "" and
        // suffix " (3)" give " (3)".
        Content = (string.IsNullOrEmpty(aContent) ? string.Empty : LocalizationUtil.LocalizeString(aContentSection, aContent)) + aContentSuffix;
        Title = string.IsNullOrEmpty(aTitle) ? string.Empty : LocalizationUtil.LocalizeString(aTitleSection, aTitle);

        if (m_ContentText != null)
        {
            m_ContentText.text = Content;
        }
        if (m_TitleText != null)
        {
            m_TitleText.text = Title;
            // The title object is hidden whenever the localized title is empty.
            m_TitleText.gameObject.SetActive(!string.IsNullOrEmpty(Title));
        }

        // Ok, YesNo, OkCancel and DeleteCancel show the confirm button. YesNo, OkCancel, Cancel
        // and DeleteCancel show the cancel button.
        bool vHasConfirm = aButtons == EPopupButtons.Ok || aButtons == EPopupButtons.YesNo || aButtons == EPopupButtons.OkCancel || aButtons == EPopupButtons.DeleteCancel;
        bool vHasCancel = aButtons == EPopupButtons.YesNo || aButtons == EPopupButtons.OkCancel || aButtons == EPopupButtons.Cancel || aButtons == EPopupButtons.DeleteCancel;
        if (Btn_Confirm != null)
        {
            Btn_Confirm.gameObject.SetActive(vHasConfirm);
        }
        if (Btn_Cancel != null)
        {
            Btn_Cancel.gameObject.SetActive(vHasCancel);
        }
    }

    public void OnConfirmClick()
    {
        Answer(EPopupResult.Ok);
    }

    public void OnCancelClick()
    {
        Answer(EPopupResult.Cancel);
    }

    /// <summary>
    /// Closes the popup, then reports the answer once.
    /// </summary>
    private void Answer(EPopupResult aResult)
    {
        if (m_Answered)
        {
            return;
        }
        m_Answered = true;
        // The callback is cleared before Close and called after it, so the popup has already
        // closed when the caller gets the answer.
        Action<EPopupResult> vOnClose = m_OnClose;
        m_OnClose = null;
        Close();
        if (vOnClose != null)
        {
            vOnClose(aResult);
        }
    }
}
