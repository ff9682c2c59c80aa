/*
 * Runs a registration form. Edit callbacks store the typed name, mail, password and confirmation
 * and tint the input text, while Update re-checks those stored values every frame to decide
 * whether the confirm button accepts clicks. Confirming copies the values into
 * m_AccountCreationInfo and enters the CREATE state, which sends the account request. On success a
 * message is shown, then SUCCESS logs in with the same credentials and each login outcome reaches
 * CLOSE, which removes the screen. On failure, fields are cleared by error code and the state
 * returns to INPUT. Cancel and lost-connection paths open the login popup with the same caller
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using allalor.screenmanager;
using Allalor;
using RentaBex.Common.Domain;
using RentaBex.Common.Plugin.Network;
using RentaBex.Common.Plugin.Domain;
using ACCOUNT_CREATION_ERROR = RentaBex.Common.Plugin.Network.AccountRestAPIModule.ACCOUNT_CREATION_ERROR;

/// <summary>
/// Handles the register screen.
/// Use RegisterPopup.ShowRegisterPopup method to show this.
/// </summary>
public class RegisterPopup : GenericPopup
{
    /// <summary>
    /// The states drive SetState. Entries without explicit numbers continue the sequence, so LOG_IN
    /// is 2 and so on up to CLOSE at 6.
    /// </summary>
    private enum STATE
    {
        UNDEFINED = -1,
        INPUT = 0,
        CREATE = 1,
        LOG_IN,
        SUCCESS,
        CONNECTION_LOST,
        CLOSE
    }

    #region Serialized Fields
    [Header("Input fields")]
    public TMP_InputField m_InputName;
    public TMP_InputField m_InputMail;
    public TMP_InputField m_InputPassword;
    public TMP_InputField m_InputConfirmPassword;

    [Header("Interactive buttons")]
    public Toggle m_chkNewsletter;

    [Header("Colors")]
    public Color m_Valid;
    public Color m_Wrong;
    public Color m_Writing;

    /// <summary>
    /// Receives true after the post-creation login succeeds or from the connected handler; on
    /// cancel it is handed to the login popup instead.
    /// </summary>
    public System.Action<bool> OnRegisterCallback { get; set; }
    #endregion

    /// <summary>
    /// These hold the latest text from the edit callbacks. OnOkClick reads them rather than the
    /// input fields, and Update reads them except for its confirmation match.
    /// </summary>
    private string m_UserName;
    private string m_UserMail;
    private string m_UserPassword;
    private string m_UserConfirmPassword;
    private bool m_UserPasswordsSame; 

    private AccountCreationInfo m_AccountCreationInfo; //intermediate object : saved as account creation process goes on
    /// <summary>
    /// Set by the first cancel and never cleared in this class, so later cancel clicks on this
    /// instance return at once.
    /// </summary>
    private bool m_SecureClickActivated;

    private STATE _state = STATE.UNDEFINED;

    /// <summary>
    /// If the user is already logged in, the callback fires at once with true and no screen is
    /// attached. Otherwise the popup is attached over the HUD and keeps the callback for later.
    /// </summary>
    public static void ShowRegisterPopup(System.Action<bool> callback)
    {
        if (AsmodeeManager2.Instance.IsLoggedIn)
        {
            callback(true);
        }
        else
        {
            RegisterPopup popup = ScreenManager.Instance.AttachScreen(EScreen.RegisterPopup, EScreen.HUDScreen) as RegisterPopup;
            popup.OnRegisterCallback = callback;
        }
    }

    protected override void Awake()
    {
        // Confirm starts disabled until Update finds every field valid.
        SetActiveBtn(false, true);

        // The y components of the config vectors act as maximum lengths, while Update uses
        // m_Login.x as the name's minimum length. The mail field gets no limit here.
        m_InputName.characterLimit = (int)ApplicationManager.Instance.Configuration.AccountConfig.m_Login.y;
        m_InputPassword.characterLimit = (int)ApplicationManager.Instance.Configuration.AccountConfig.m_Password.y;
        m_InputConfirmPassword.characterLimit = (int)ApplicationManager.Instance.Configuration.AccountConfig.m_Password.y;

        base.Awake();
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

        // Any empty stored field keeps confirm disabled.
        if (string.IsNullOrEmpty(m_UserName) ||
            string.IsNullOrEmpty(m_UserPassword) ||
            string.IsNullOrEmpty(m_UserMail) ||
            string.IsNullOrEmpty(m_UserConfirmPassword))
        {
            SetActiveBtn(false, true);
        }
        else
        {
            if (StringUtil.IsValidLogin(m_UserName) &&
                StringUtil.IsValidMail(m_UserMail) &&
                StringUtil.IsValidPassword(m_UserPassword) &&
                m_InputConfirmPassword.text == m_InputPassword.text)
            {
                // Example: with m_Login.x of 3, a name "ab" that passes IsValidLogin still leaves
                // confirm disabled. The length check uses the stored strings, while the match
                // above compares the live input texts.
                SetActiveBtn(m_UserName.Length >= ApplicationManager.Instance.Configuration.AccountConfig.m_Login.x
                        && m_UserPassword.Length == m_UserConfirmPassword.Length, true);
            }
            else
            {
                SetActiveBtn(false, true);
            }
        }
    }

    // LateUpdate is called after Update methods
    void LateUpdate()
    {

    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    void SetState(STATE state)
    {
        _state = state;

        // Callbacks below call SetState again, so each state's actions run once when it is
        // entered, not every frame.
        switch (_state)
        {
            case STATE.INPUT:
                break;
            case STATE.CREATE:
                SetActiveBtn(false, false);
                // Reports the creation attempt with the newsletter choice before the request is
                // sent.
                AmplitudeManager.Instance.CreateAsmodeeNetAccount(m_chkNewsletter.isOn);

                // A popup with no buttons covers the wait; the success and error paths below show
                // their own popups.
                ConnectionPopupManager.Instance.ShowConnectionPopup(EPopupButtons.None, null);

                RestAPIManager.AccountRestAPIModule.CreateAccount(m_AccountCreationInfo.username, m_AccountCreationInfo.password,  m_AccountCreationInfo.mail, m_AccountCreationInfo.newsletter, 
                    () => {
                        // SUCCESS is entered only after the user dismisses the success message.
                        GenericPopup.Show("CARC_HUD_POPUP_ACCOUNT_CREATION_SUCCESS", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok, delegate(GenericPopup.EPopupResult result)
                        {
                            SetState(STATE.SUCCESS);
                        });
                    },
                    (error, errorCode) => {
                        // Shows the server error, clears the fields that match the error code,
                        // then returns to INPUT without invoking OnRegisterCallback.
                        ConnectionPopupManager.Instance.ShowErrorPopup(errorCode, null);
                        OnAccountCreationError(errorCode);
                        SetState(STATE.INPUT);
                    });
                break;
            case STATE.CONNECTION_LOST:
				// CLOSE runs once the no-connection popup is dismissed.
				ConnectionPopupManager.Instance.ShowErrorPopup(EErrorAsmodee.Connectivity_NoConnection, delegate(){	SetState(STATE.CLOSE); });
                break;
            case STATE.SUCCESS:
                // Logs in with the credentials just created. Success, error and the third callback
                // all end in CLOSE, but only success reports true to the caller.
                AsmodeeManager2.Instance.ConnectionManager.LogIn( m_AccountCreationInfo.username, m_AccountCreationInfo.password, 
                                () => {
                                    OnRegisterCallback.SafeInvoke(true);
                                    SetState(STATE.CLOSE);
                                },
                                (error) => {
                                    SetState(STATE.CLOSE);
                                },
                                () =>{ 
                                    SetState(STATE.CLOSE);
                                });
            break;
            case STATE.CLOSE:
                ScreenManager.Instance.RemoveScreen(this);
                break;
            default:
                break;
        }
    }

    public void OnOkClick()
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("DEBUG JDOE_REGISTER RegisterPopup::OnOkClick");
        }

        // Copies the stored strings, not the input fields, so the values are those from the last
        // edit or value-change callback.
        m_AccountCreationInfo.username = m_UserName;
        m_AccountCreationInfo.password = m_UserPassword;
        m_AccountCreationInfo.mail = m_UserMail;
        m_AccountCreationInfo.newsletter = m_chkNewsletter.isOn;

        SetState(STATE.CREATE);
    }

    public void OnCancelClick()
    {
        if (m_SecureClickActivated)
        {
            // Avoid scam by pressing many times on Cancel button when a server error occurs, instanciating new LoginPopup
            return;
        }
        m_SecureClickActivated = true;

        if (ApplicationManager.useDebugLog && Debug.isDebugBuild)
        {
            Debug.Log("DEBUG JDOE_REGISTER RegisterPopup::OnCancelClick ");
        }

        // The caller's callback is handed to the login popup before this screen is removed.
        LoginPopup.ShowLoginPopup(OnRegisterCallback);

        ScreenManager.Instance.RemoveScreen(this);
    }


    void AsmodeeManager_OnAsmodeeError(EErrorAsmodee aError)
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("DEBUG JDOE_REGISTER RegisterPopup::AsmodeeManager_OnAsmodeeError : " + aError);
        }

		// Dismissing the error acts like Cancel and reopens the login popup.
		ConnectionPopupManager.Instance.ShowErrorPopup(aError,delegate(){			OnCancelClick();		});
    }


    void AsmodeeManager_OnUserIsConnected()
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("DEBUG JDOE_REGISTER RegisterPopup::AsmodeeManager_OnUserIsConnected");
        }

        // Screen removal and the callback wait until the user closes the message.
        GenericPopup.Show("CARC_HUD_POPUP_ACCOUNT_CREATION_SUCCESS", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok, delegate(GenericPopup.EPopupResult result)
        {
            ScreenManager.Instance.RemoveScreen(this);
            OnRegisterCallback.SafeInvoke(true);
        });

        // Clearing the stored values makes Update disable confirm while the message is up.
        m_UserName = string.Empty;
        m_UserMail = string.Empty;
        m_UserPassword = string.Empty;
        m_UserConfirmPassword = string.Empty;
    }

    public void OnEndEditName(string aString)
    {
        CheckInputText(m_InputName, aString);
        m_UserName = aString;
    }

    public void OnEndEditMail(string aString)
    {
        aString = aString.Trim();
        CheckInputMail(m_InputMail, aString);
        m_UserMail = aString;
    }

    public void OnEndEditPassword(string aString)
    {
        CheckInputPassword(m_InputPassword, aString);
        m_UserPassword = aString;
    }

    public void OnEndEditConfirmPassword(string aString)
    {
        CheckInputPassword(m_InputConfirmPassword, aString);

        // A match needs a non-empty password; with none entered, the flag is false.
        if (!string.IsNullOrEmpty(m_UserPassword))
        {
            m_UserPasswordsSame = m_UserPassword.Equals(aString);
        }
        else
        {
            m_UserPasswordsSame = false;
        }

        if(!m_UserPasswordsSame)
        {
            // A mismatch uses plain red rather than m_Wrong.
            m_InputConfirmPassword.textComponent.color = Color.red;
        }

        m_UserConfirmPassword = aString;
    }

    public void OnConfirmPasswordValueChanged(string aString)
    {
        // Typing resets the color to m_Writing, and the end-edit checks then apply m_Wrong if the
        // text is invalid.
        m_InputConfirmPassword.textComponent.color = m_Writing;

        m_UserConfirmPassword = aString;
    }

    public void OnMailValueChanged(string aString)
    {
        m_InputMail.textComponent.color = m_Writing;

        m_UserMail = aString;
    }

    public void OnNameValueChanged(string aString)
    {
        m_InputName.textComponent.color = m_Writing;

        m_UserName = aString;
    }

    public void OnPasswordValueChanged(string aString)
    {
        m_InputPassword.textComponent.color = m_Writing;

        m_UserPassword = aString;
    }

    /// <summary>
    /// Only failure changes the color; valid text keeps whatever color it already had.
    /// </summary>
    private bool CheckInputText(TMP_InputField aInput, string aString)
    {
        bool state =  StringUtil.IsValidLogin(aString);

        if (!state)
        {
            aInput.textComponent.color = m_Wrong;
        }

        return state;
    }

    private bool CheckInputPassword(TMP_InputField aInput, string aString)
    {
        bool state = StringUtil.IsValidPassword(aString);

        if (!state)
        {
            aInput.textComponent.color = m_Wrong;
        }

        return state;
    }

    private bool CheckInputMail(TMP_InputField aInput, string aString)
    {
        bool state =  StringUtil.IsValidMail(aString);

        if (!state)
        {
            aInput.textComponent.color = m_Wrong;
        }

        return state;
    }

    public void SetActiveBtn(bool aBtnConfirm, bool aBtnCancel)
    {
        // Only the confirm button is toggled.
        Btn_Confirm.interactable = aBtnConfirm;
    }
        
    /// <summary>
    /// Called when we tried to create a Asmodee.net account and failed
    /// </summary>
    private void OnAccountCreationError(ACCOUNT_CREATION_ERROR aErrorCode)
    {
        Debug.LogWarning("DEBUG JDOE_REGISTER LoginPopup::AsmodeeManager_OnError " + aErrorCode);

        // Login errors clear only the name and mail errors clear only the mail; any other code
        // clears all four stored values and their input fields.
        if (aErrorCode == ACCOUNT_CREATION_ERROR.LOGIN_ALREADY_EXISTS || aErrorCode == ACCOUNT_CREATION_ERROR.LOGIN_TOO_SHORT)
        {
            m_UserName = string.Empty;
            m_InputName.text = string.Empty;
        }
        else if (aErrorCode == ACCOUNT_CREATION_ERROR.EMAIL_INVALID || aErrorCode == ACCOUNT_CREATION_ERROR.EMAIL_ALREADY_EXISTS)
        {
            m_UserMail = string.Empty;
            m_InputMail.text = string.Empty;
        }
        else
        {
            m_UserPasswordsSame = false;

            m_UserName = string.Empty;
            m_UserMail = string.Empty;
            m_UserPassword = string.Empty;
            m_UserConfirmPassword = string.Empty;

            m_InputName.text = string.Empty;
            m_InputMail.text = string.Empty;
            m_InputPassword.text = string.Empty;
            m_InputConfirmPassword.text = string.Empty;
        }

        SetActiveBtn(false, true);
    }

    public override void LostConnection(EErrorAsmodee error)
    {
        // Base handling always runs; only the no-connection error adds the popup, whose dismissal
        // acts like Cancel.
        base.LostConnection(error);

        if (error != EErrorAsmodee.Connectivity_NoConnection)
        {
            return;
        }

		ConnectionPopupManager.Instance.ShowErrorPopup(error,delegate(){			OnCancelClick();		});
    }
}
