/*
 * A login dialog driven by a small state machine: INPUT while the user types, LOG_IN while the
 * connection manager authenticates, then SUCCESS, CONNECTION_LOST and CLOSE. ShowLoginPopup
 * attaches the dialog and stores the caller's callback. That callback gets true on success, or
 * false if the popup closes while still holding it. Paths that hand the callback on, success and
 * registration, clear it first so CLOSE does not report a failure. The Ok button is re-evaluated
 * every frame from field lengths, and Enter and Tab are handled in LateUpdate.
 */
using System;
using RentaBex.Common.Plugin.Network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoginPopup : allalor.screenmanager.BaseScreen
{
    private enum STATE
    {
        UNDEFINED = -1,
        INPUT,
        LOG_IN,
        SUCCESS,
        CONNECTION_LOST,
        CLOSE
    }

    public TMP_InputField Input_UserName;
    public TMP_InputField Input_Password;
    public Button Btn_Ok;
    public Button Btn_Cancel;
    public Button Btn_Register;

    private STATE _state = STATE.UNDEFINED;

   
    private string m_CurrentUserName = string.Empty;
    /// <summary>
    /// The caller's result handler. It is cleared once it has been invoked or handed to another
    /// popup.
    /// </summary>
    public System.Action<bool> OnLogginCallback { get; set; }

    #region Static functions
    /// <summary>
    /// If the player is already logged in, true is reported at once and no popup is attached.
    /// </summary>
    public static void ShowLoginPopup(System.Action<bool> callback)
    {
        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            callback(true);
            return;
        }

        LoginPopup popup = MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.LoginPopup) as LoginPopup;
        popup.OnLogginCallback = callback;
    }
    #endregion

    void Start()
    {
        // Prefills the user name with the last logged-in user, but only when the manager is
        // initialized.
        if(AsmodeeManager2.IsInitialized && !string.IsNullOrEmpty(MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.LastLoggedUser))
        {
            Input_UserName.text = MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.LastLoggedUser;
        }

        SetState(STATE.INPUT);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    
    }

    protected override void Update()
    {
        base.Update();

        // Validation is skipped in these states, so Ok stays disabled as SetState left it.
        if (_state == STATE.CONNECTION_LOST || _state == STATE.CLOSE)
        {
            return;
        }

        if (string.IsNullOrEmpty(Input_UserName.text) || string.IsNullOrEmpty(Input_Password.text))
        {
            Btn_Ok.interactable = false;
            return;
        }

        // Lengths are checked inclusively against the configured minimum (x) and maximum (y). With
        // m_Login (3, 20), "ab" keeps Ok off and "abc" turns it on.
        Btn_Ok.interactable = Input_UserName.text.Length >= MonoSingleton<ApplicationManager>.Instance.Configuration.AccountConfig.m_Login.x
            && Input_UserName.text.Length <= MonoSingleton<ApplicationManager>.Instance.Configuration.AccountConfig.m_Login.y
            && Input_Password.text.Length >= MonoSingleton<ApplicationManager>.Instance.Configuration.AccountConfig.m_Password.x
            && Input_Password.text.Length <= MonoSingleton<ApplicationManager>.Instance.Configuration.AccountConfig.m_Password.y;
    }

    void LateUpdate()
    {
        KeyboardUpdate();
    }

    void SetState(STATE state)
    {
        // A repeated state is ignored, so a second SetState(CLOSE) does not remove the screen
        // twice.
        if (state == _state)
        {
            return;
        }

        //Reset process
        switch (_state)
        {
            // Leaving LOG_IN for any other state, such as cancel or a lost connection, cancels a
            // login still in progress.
            case STATE.LOG_IN:
                {
                    if (AsmodeeManager2.IsInitialized && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.IsLoggingIn)
                    {
                        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.CancelLogProcess(false , false);
                    }
                }
                break;
        }

        // Every button is disabled first, and each state below re-enables only what it allows.
        Btn_Ok.interactable = false;
        Btn_Cancel.interactable = false;
        Btn_Register.interactable = false;

        Debug.LogWarning("LoginPopup - SetState : " + state);
        _state = state;

        switch (_state)
        {
            case STATE.INPUT:
                {
                    Btn_Cancel.interactable = true;
                    Btn_Register.interactable = true;
                    // The password is cleared on each return to input, including after a failed
                    // login.
                    Input_Password.text = string.Empty;
                }
                break;
            case STATE.LOG_IN:
                {
                    // Success leads to SUCCESS. A credentials error (RestAPI_UserConnectionFailed)
                    // returns to INPUT so the user can retry, and any other error closes the
                    // popup. The third callback also returns to INPUT.
                    MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.LogIn(Input_UserName.text, Input_Password.text, () => 
                        {
                            SetState(STATE.SUCCESS);
                        }, (error) =>
                        {
                            if (error == EErrorAsmodee.RestAPI_UserConnectionFailed)
                            {
                                SetState(STATE.INPUT);
                            }
                            else
                            {
                                SetState(STATE.CLOSE);
                            }
                        }, () =>
                        {
                            SetState(STATE.INPUT);
                        });
                }
                break;
            case STATE.SUCCESS:
                {
                    // The callback is cleared before CLOSE so it is not called again with false.
                    OnLogginCallback.SafeInvoke(true);
                    OnLogginCallback = null;
                    SetState(STATE.CLOSE);
                }
                break;
            case STATE.CONNECTION_LOST:
                {
                    // Dismissing the error popup closes the login popup.
                    ConnectionPopupManager.Instance.ShowErrorPopup(EErrorAsmodee.Connectivity_NoConnection, () =>
                        {
                            SetState(STATE.CLOSE);
                        });
                }
                break;
            case STATE.CLOSE:
                {
                    //Close popup
                    if (OnLogginCallback != null)
                    {
                        // The callback is still set only when neither success nor registration
                        // took it, so here it tells the caller that no login happened.
                        OnLogginCallback(false);
                    }

                    MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(this);
                }
                break;
        }
    }

    public void OnCancelClick()
    {
        if (ApplicationManager.useDebugLog && Debug.isDebugBuild)
        {
            Debug.Log(Time.frameCount + " LoginPopup::OnCancelClick ");
        }
        
        OnSecureClick(() =>
        {
            SetState(STATE.CLOSE);
        });
    }

    public void OnOkClick()
    {
        if (ApplicationManager.useDebugLog && Debug.isDebugBuild)
        {
            Debug.Log(Time.frameCount + " LoginPopup::OnOkClick ");
        }
        
        SetState(STATE.LOG_IN);
    }

    public void OnRegisterClick()
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("LoginPopup::OnRegisterClick ");
        }

        // When a login is already saved, a warning naming it must be confirmed before registering.
        // Cancel leaves this popup open.
        if (!string.IsNullOrEmpty(MonoSingleton<IglooSaveGameManager>.Instance.DataLogin.m_Login))
        {
            GenericPopup.Show("CARC_ERROR_DATA_CRUSH_MESSAGE", " " + MonoSingleton<IglooSaveGameManager>.Instance.DataLogin.m_Login, ELocalizationSection.Error_msg, "CARC_ERROR_DATA_CRUSH_TITLE_WARNING", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.OkCancel, (GenericPopup.EPopupResult resutl) =>
            {
                if(resutl == GenericPopup.EPopupResult.Ok)
                {
                    OnSecureClick(() =>
                    {
                        // The callback moves to the register popup and is then cleared, so closing
                        // here does not report false.
                        RegisterPopup.ShowRegisterPopup(OnLogginCallback);
                        OnLogginCallback = null;

                        SetState(STATE.CLOSE);
                    });
                }
            });

        }
        else
        {
            OnSecureClick(() =>
            {
                RegisterPopup.ShowRegisterPopup(OnLogginCallback);
                OnLogginCallback = null;
                SetState(STATE.CLOSE);
            });
        }
    }

    public void OnForgotPassword()
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("LoginPopup::OnForgotPassword ");
        }
        // The reset page opens only when the connectivity check succeeds; a failed check gives no
        // feedback.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.CheckConnectivity(result =>
         {
             if (result)
             {
                 Application.OpenURL("https://account.publisher.example/en/reset");
             }
         }, 0);  
    }

    public void OnUserChange()
    {
        ValidateFields();
    }

    public void OnPasswordChange()
    {
        ValidateFields();
    }

    /// <summary>
    /// Uses trimmed values, so a field holding only whitespace keeps Ok disabled. Update still
    /// recomputes Ok every frame with its length rules.
    /// </summary>
    private void ValidateFields()
    {
        if (string.IsNullOrEmpty(Input_Password.text.Trim()))
        {
            Btn_Ok.interactable = false;
            return;
        }

        if (string.IsNullOrEmpty(Input_UserName.text.Trim()))
        {
            Btn_Ok.interactable = false;
            return;
        }

        Btn_Ok.interactable = true;
    }

    private void KeyboardUpdate()
    {
        // Enter acts as Ok only while the button is enabled, so it follows the same rules as a
        // click.
        if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
        {
            if (Btn_Ok.interactable)
            {
                OnOkClick();
            }
        }

        // Tab moves focus back and forth between the two fields.
        if (Input.GetKeyUp(KeyCode.Tab))
        {
            if (Input_UserName.isFocused)
            {
                Input_Password.Select();
            }
            else if (Input_Password.isFocused)
            {
                Input_UserName.Select();
            }
        }
    }

    public override void LostConnection(EErrorAsmodee error)
    {
        base.LostConnection(error);
        // Only a missing connection changes the state; other errors are left to the base handling.
        if (error == EErrorAsmodee.Connectivity_NoConnection)
        {
            SetState(STATE.CONNECTION_LOST);
        }
    }
}
