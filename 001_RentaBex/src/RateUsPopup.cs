/*
 * A rate-the-app popup with three answers: now, later, never. Show attaches the screen, starts its
 * intro animation and subscribes the caller's callback. Start fills in localized texts and wires
 * each button to RaiseButtonClick, which reports the answer and removes the popup. OnDestroy then
 * drops subscribers and button listeners.
 */
using allalor.screenmanager;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RateUsPopup : BaseScreen
{
    public TextMeshProUGUI Txt_Header;
    public TextMeshProUGUI Txt_Content;

    public Button Btn_Now;
    public Button Btn_Never;
    public Button Btn_Later;

    /// <summary>
    /// These setters relabel a button, but Start writes the localized labels. A value set between
    /// Show and Start is therefore overwritten, so set labels after Start has run.
    /// </summary>
    public string NowBtnText
    {
        set
        {
            SetButtonText(value, Btn_Now);
        }
    }

    public string NeverBtnText
    {
        set
        {
            SetButtonText(value, Btn_Never);
        }
    }

    public string LaterBtnText
    {
        set
        {
            SetButtonText(value, Btn_Later);
        }
    }

    private string HEADER_KEY = "CARC_UI_RATE_MY_APP_HEADER";
    private string DESCRIPTION_KEY = "CARC_UI_RATE_MY_APP_DESC";
    private string NOW_KEY = "CARC_UI_RATE_MY_APP_RATE_CARCASSONNE";
    private string LATER_KEY = "CARC_UI_RATE_MY_APP_NOT_NOW";
    private string NEVER_KEY = "CARC_UI_RATE_MY_APP_DONT_ASK_AGAIN";

    public enum EPopupResult
    {
        Now,
        Later,
        Never
    }

    public event Action<EPopupResult> OnButtonClick;

    /// <summary>
    /// Returns null when the attached screen is not a RateUsPopup. The caller must handle that,
    /// because no callback will ever fire.
    /// </summary>
    public static RateUsPopup Show(Action<EPopupResult> resultCallback)
    {
        RateUsPopup popup = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.RateUsPopup) as RateUsPopup;

        if (popup == null)
        {
            Debug.LogError("Spawn screen does not have the RateUsPopup screen");
            return null;
        }

        Animator popupAnimator = popup.GetComponentInChildren<Animator>(true);
        // Playing from layer 0 at normalized time 0 and calling Update(0) applies the first
        // animation pose immediately, before the popup is drawn.
        popupAnimator.Play("ANIM_Popup_In", 0, 0);
        popupAnimator.Update(0);

        popup.OnButtonClick += resultCallback;

        return popup;
    }

    protected override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        if (Txt_Header != null)
        {
            Txt_Header.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, HEADER_KEY);
        }

        if (Txt_Content != null)
        {
            Txt_Content.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, DESCRIPTION_KEY);
        }

        // Each button is optional. A missing one is simply not labelled or wired.
        if (Btn_Now != null)
        {
            SetButtonText(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, NOW_KEY), Btn_Now);
            Btn_Now.onClick.AddListener(() =>
            {
                RaiseButtonClick(EPopupResult.Now);
            });
        }

        if (Btn_Later != null)
        {
            SetButtonText(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, LATER_KEY), Btn_Later);
            Btn_Later.onClick.AddListener(() =>
            {
                RaiseButtonClick(EPopupResult.Later);
            });
        }

        if (Btn_Never != null)
        {
            SetButtonText(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, NEVER_KEY), Btn_Never);
            Btn_Never.onClick.AddListener(() =>
            {
                RaiseButtonClick(EPopupResult.Never);
            });
        }
    }

    protected override void OnDestroy()
    {
        // Clearing the event here means callbacks cannot outlive the popup.
        OnButtonClick = null;

        if (Btn_Now != null)
        {
            Btn_Now.onClick.RemoveAllListeners();
        }

        if (Btn_Later != null)
        {
            Btn_Later.onClick.RemoveAllListeners();
        }

        if (Btn_Never != null)
        {
            Btn_Never.onClick.RemoveAllListeners();
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Writes to the first TextMeshProUGUI found under the button and silently does nothing if the
    /// button or the text is missing.
    /// </summary>
    private void SetButtonText(string text, Button btn)
    {
        if (btn == null)
        {
            return;
        }

        var txt = btn.GetComponentInChildren<TextMeshProUGUI>();
        if (txt == null)
        {
            return;
        }

        txt.text = text;
    }

    /// <summary>
    /// Subscribers run before the popup is removed, so they still see it alive. Having no
    /// subscriber is allowed, and the popup still closes.
    /// </summary>
    private void RaiseButtonClick(EPopupResult result)
    {
        if (OnButtonClick != null)
        {
            OnButtonClick(result);
        }

        MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
    }
}
