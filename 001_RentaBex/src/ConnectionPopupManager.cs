/*
 * Keeps at most one waiting popup and one error popup open, mapping error codes to localization
 * keys for the error text. Initialize publishes the instance through the static Instance field and
 * subscribes to global events, so a successful connection closes the waiting popup and a REST
 * no-response closes both; Dispose removes these listeners. Showing an error first closes the
 * waiting popup, and showing the waiting popup closes both, so this class never displays the two
 * together.
 */
using UnityEngine;

public class ConnectionPopupManager
{
    /// <summary>
    /// Assigned only by Initialize, so it is null until that has run.
    /// </summary>
    public static ConnectionPopupManager Instance = null;

    private GenericPopup m_ErrorPopup;
    private GenericPopup m_ConnectingPopup;

    public void Initialize()
    {
        Instance = this;

        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnUserIsConnected, CloseConnectionPopup);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnRestAPINoResponse, ClosePopups);
    }

    public void Dispose()
    {
        // Removal is skipped if the event manager no longer exists.
        if (MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnUserIsConnected, CloseConnectionPopup);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnRestAPINoResponse, ClosePopups);
        }
    }

    public void ClosePopups()
    {
        CloseConnectionPopup();
        CloseErrorPopup();
    }

    public void CloseConnectionPopup()
    {
        if (m_ConnectingPopup == null)
            return;

        allalor.screenmanager.ScreenManager.Instance.RemoveScreen(m_ConnectingPopup);
        m_ConnectingPopup = null;
    }

    public void CloseErrorPopup()
    {
        if (m_ErrorPopup == null)
            return;

        allalor.screenmanager.ScreenManager.Instance.RemoveScreen(m_ErrorPopup);
        m_ErrorPopup = null;
    }

    /// <summary>
    /// Each account-creation code maps to a register-popup key. Any code not listed falls back to
    /// the server-not-responding message.
    /// </summary>
    public void ShowErrorPopup(RentaBex.Common.Plugin.Network.AccountRestAPIModule.ACCOUNT_CREATION_ERROR aError, System.Action onValidate = null)
    {
        string errorMessage = string.Empty;
        switch (aError)
        {
            case RentaBex.Common.Plugin.Network.AccountRestAPIModule.ACCOUNT_CREATION_ERROR.LOGIN_ALREADY_EXISTS:
                errorMessage = "CARC_ERROR_REGISTER_POPUP_USERNAME_ALREADY_REGISTERED";
                break;
            case RentaBex.Common.Plugin.Network.AccountRestAPIModule.ACCOUNT_CREATION_ERROR.LOGIN_MISSING:
                errorMessage = "CARC_ERROR_REGISTER_POPUP_NEED_USERNAME";
                break;
            case RentaBex.Common.Plugin.Network.AccountRestAPIModule.ACCOUNT_CREATION_ERROR.LOGIN_TOO_SHORT:
                errorMessage = "CARC_ERROR_REGISTER_POPUP_USERNAME_TOO_SHORT";
                break;
            case RentaBex.Common.Plugin.Network.AccountRestAPIModule.ACCOUNT_CREATION_ERROR.PASSWORD_TOO_WEAK:
                errorMessage = "CARC_ERROR_REGISTER_POPUP_PASSWORD_TOO_WEAK";
                break;
            case RentaBex.Common.Plugin.Network.AccountRestAPIModule.ACCOUNT_CREATION_ERROR.EMAIL_INVALID:
                errorMessage = "CARC_ERROR_REGISTER_POPUP_INVALID_EMAIL";
                break;
            case RentaBex.Common.Plugin.Network.AccountRestAPIModule.ACCOUNT_CREATION_ERROR.EMAIL_ALREADY_EXISTS:
                errorMessage = "CARC_ERROR_REGISTER_POPUP_EMAIL_ALREADY_REGISTERED";
                break;
            default:
                errorMessage = "CARC_ERROR_MAIN_MENU_POPUP_SERVER_NOT_RESPONDING";
                break;
        }

        ShowErrorPopup(errorMessage, onValidate);
    }

    /// <summary>
    /// Only login failure and no connection have their own keys; every other code shows the
    /// server-not-responding message.
    /// </summary>
    public void ShowErrorPopup(EErrorAsmodee aError, System.Action onValidate = null)
    {
        string errorMessage = string.Empty;
        switch (aError)
        {
            case EErrorAsmodee.RestAPI_UserConnectionFailed:
                errorMessage = "CARC_ERROR_LOGIN_FAILED";
                break;
            case EErrorAsmodee.Connectivity_NoConnection:
                errorMessage = "CARC_ERROR_MAIN_MENU_POPUP_NO_CONNECTION";
                break;
            default:
                errorMessage = "CARC_ERROR_MAIN_MENU_POPUP_SERVER_NOT_RESPONDING";
                break;
        }

        ShowErrorPopup(errorMessage, onValidate);
    }

    /// <summary>
    /// Closes the waiting popup first. If an error popup is already open, the new message and its
    /// onValidate are dropped.
    /// </summary>
    public void ShowErrorPopup(string errorMessage, System.Action onValidate = null)
    {
        CloseConnectionPopup();

        if (m_ErrorPopup != null)
            return;

        m_ErrorPopup = GenericPopup.Show(errorMessage, ELocalizationSection.Error_msg, "CARC_ERROR_GENERIC_ERROR_TITLE", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.Ok,
            (GenericPopup.EPopupResult aResult) =>
            {
                // onValidate runs before the field is cleared, and clearing it lets the next error
                // show.
                onValidate.SafeInvoke();
                m_ErrorPopup = null;
            });
    }

    /// <summary>
    /// Any open popup of either kind is closed first. The new popup's close callback clears
    /// m_ConnectingPopup, and CloseConnectionPopup removes it through the screen manager.
    /// </summary>
    public void ShowConnectionPopup(GenericPopup.EPopupButtons button = GenericPopup.EPopupButtons.None, System.Action onClose = null)
    { 
        CloseConnectionPopup();
        CloseErrorPopup();

        m_ConnectingPopup = GenericPopup.Show(ELocalizationSections.UI_HUD.CARC_UI_POPUP_LOGIN_WAIT_DESC.ToString(), ELocalizationSection.UI_HUD, button,
            (result) =>
            {
                onClose.SafeInvoke();
                m_ConnectingPopup = null;
            });
    }
}
