/*
 * Drives sign-in, silent token sign-in, reconnection and sign-out against a REST API and a game
 * server as one state machine whose states are chained by generic transitions. Each public entry
 * point first cancels any run in progress, stores the credentials and caller callbacks in fields,
 * then starts the machine at a login or logout start state. States perform one asynchronous step
 * each, either subscribing to server-connection events and unsubscribing in their exit action, or
 * checking that the machine is still in that state when a callback returns. Every run ends in a
 * success, failure or cancel state, which closes popups, may disconnect or revoke stored
 * credentials, and calls the matching caller callback. The owner must call Update regularly,
 * because it ticks the machine and fails a state that has lasted past its deadline.
 */
using System;
using RentaBex.Common.Plugin.Domain;
using RentaBex.Common.Plugin.Network;
using com.zenmerix.async;
using RentaBex.Common.Plugin.Utils;
using RentaBex.PlayReal.Plugin.Network;
using UnityEngine;

public class ConnectionWorkflow
{
    /// <summary>
    /// Chooses branches inside shared states: a password login searches for a different user and
    /// saves the password, a token login checks for a refresh token first, a reconnect skips the
    /// popup and gets longer timeouts, and a logout ends after disconnecting.
    /// </summary>
    private enum PROCESS_TYPE
    {
        UNDEFINED = -1,
        LOG_WITH_TOKEN,
        LOG_WITH_PASSWORD,
        RECONNECT,
        LOG_OUT
    }

    /// <summary>
    /// The numeric order matters: IsInProgress treats every value from START_LOG_IN (0) up to
    /// SERVER_AUTHENTICATING (11) as running and SUCCESS (12) or later as finished, so a new
    /// working state must be declared before SUCCESS.
    /// </summary>
    private enum STATE
    {
        UNDEFINED = -1,
        START_LOG_IN,
        START_LOG_OUT,
        CHECKING_CONNECTIVITY,
        RESTAPI_CONNECTING,
        CHECKING_IS_SAME_USER,
        WARN_CHANGE_USER,
        SERVER_UNLINKING_DEVICE,
        SERVER_DISCONNECTING,
        RESTAPI_AUTHENTICATING,
        SERVER_CONNECTING,
        SERVER_RECONNECTING,
        SERVER_AUTHENTICATING,
        SUCCESS,
        FAILURE,
        CANCEL,
        ABOARD,
    }

    /// <summary>
    /// Set by each public entry point before the machine starts and read by most states, so it
    /// stays valid for the whole run.
    /// </summary>
    private PROCESS_TYPE _processType = PROCESS_TYPE.UNDEFINED;
    /// <summary>
    /// Written by Fail just before the FAIL transition and reset by the start states, so the
    /// failure state reports the error of the current run.
    /// </summary>
    private EErrorAsmodee _error = EErrorAsmodee.Undefined;

    public ConnectionWorkflow()
    {
        // Given the machine and the target state id; besides logging, it moves the deadline
        // forward on each transition, so the timeout counts per state: 30 seconds normally and 120
        // seconds during a reconnect.
        _stateMachine = new StateMachineLite<STATE>((sm, nextStateId) =>
        {
            if (ApplicationManager.useDebugLog && ApplicationManager.Instance.Configuration.UseDebugLogAsmodeeManager)
            {
                Debug.Log("ConnectionFlow - " + ((sm.CurrentState == null) ? "NONE" : sm.CurrentState.Id.ToString()) + " => " + nextStateId); 
            }
            _timeoutTimestamp = Time.time + (_processType== PROCESS_TYPE.RECONNECT ?RECONNECTION_STATE_TIMEOUT:ANY_STATE_TIMEOUT);
        });
        //generic
        _stateMachine.AddFallbackTransition<TRANSITION_GENERIC>(STATE.FAILURE, TRANSITION_GENERIC.FAIL);
        // Together with the FAIL fallback, this lets Fail and Cancel send the machine to FAILURE
        // or CANCEL from any working state, none of which declares those transitions itself.
        _stateMachine.AddFallbackTransition<TRANSITION_GENERIC>(STATE.CANCEL, TRANSITION_GENERIC.CANCEL);
        //transitions
        State<STATE> startLogInState = CreateStartLogInState();
        // Login path: connectivity check, public REST access, same-user check, then optionally a
        // user-change warning and device unlinking, then server disconnection, REST
        // authentication, server connection and server authentication.
        startLogInState.AddTransition(STATE.CHECKING_CONNECTIVITY, TRANSITION_GENERIC.SUCCEED);
        this._stateMachine.AddState(startLogInState);

        State<STATE> startLogOutState = CreateStartLogOutState();
        // Logout path: it skips connectivity and REST steps and goes straight to unlinking the
        // device and disconnecting.
        startLogOutState.AddTransition(STATE.SERVER_UNLINKING_DEVICE, TRANSITION_GENERIC.SUCCEED);
        this._stateMachine.AddState(startLogOutState);

        State<STATE> checkingInternetState = CreateCheckingConnectivityState();
        checkingInternetState.AddTransition(STATE.RESTAPI_CONNECTING, TRANSITION_GENERIC.SUCCEED);
        this._stateMachine.AddState(checkingInternetState);

        State<STATE> restApiConnectingState = CreateRestApiConnectingState();
        restApiConnectingState.AddTransition(STATE.CHECKING_IS_SAME_USER, TRANSITION_GENERIC.SUCCEED);
        this._stateMachine.AddState(restApiConnectingState);
        
        State<STATE> checkingSameUseState = CreateCheckingIsSameUserState();
        // PROCEED means a different user is signing in and leads to the warning; SKIP goes
        // straight to disconnecting without unlinking the device.
        checkingSameUseState.AddTransition(STATE.WARN_CHANGE_USER, TRANSITION_GENERIC.PROCEED);
        checkingSameUseState.AddTransition(STATE.SERVER_DISCONNECTING, TRANSITION_GENERIC.SKIP);
        this._stateMachine.AddState(checkingSameUseState);

        State<STATE> warnChangeUserState = CreateWarnChangeUserState();
        warnChangeUserState.AddTransition(STATE.SERVER_UNLINKING_DEVICE, TRANSITION_GENERIC.PROCEED);
        this._stateMachine.AddState(warnChangeUserState);


        State<STATE> unlinkingDeviceState = CreateServerUnlinkingDeviceState();
        unlinkingDeviceState.AddTransition(STATE.SERVER_DISCONNECTING, TRANSITION_GENERIC.SUCCEED);
        this._stateMachine.AddState(unlinkingDeviceState);

        State<STATE> serverDisconnectingState = CreateServerDisconnectingState();
        // FINISH is applied only for a logout, which ends here; the login variants carry on with
        // SUCCEED into REST authentication.
        serverDisconnectingState.AddTransition(STATE.SUCCESS, TRANSITION_GENERIC.FINISH);
        serverDisconnectingState.AddTransition(STATE.RESTAPI_AUTHENTICATING, TRANSITION_GENERIC.SUCCEED);
        this._stateMachine.AddState(serverDisconnectingState);

        State<STATE> restApiAuthenticatingState = CreateRestApiAuthenticatingState();
        restApiAuthenticatingState.AddTransition(STATE.SERVER_CONNECTING, TRANSITION_GENERIC.SUCCEED);
        this._stateMachine.AddState(restApiAuthenticatingState);

        State<STATE> serverConnectingState = CreateServerConnectingState();
        serverConnectingState.AddTransition(STATE.SERVER_AUTHENTICATING, TRANSITION_GENERIC.SUCCEED);
        // GO_NEXT is used only for reconnects, which go through the reconnection route instead of
        // a fresh connect.
        serverConnectingState.AddTransition(STATE.SERVER_RECONNECTING, TRANSITION_GENERIC.GO_NEXT);
        this._stateMachine.AddState(serverConnectingState);

        State<STATE> serverReconnectingState = CreateServerReconnectingState();
        serverReconnectingState.AddTransition(STATE.SERVER_AUTHENTICATING, TRANSITION_GENERIC.SUCCEED);
        this._stateMachine.AddState(serverReconnectingState);

        State<STATE> serverAuthentigatingState = CreateServerAuthenticatingState();
        serverAuthentigatingState.AddTransition(STATE.SUCCESS, TRANSITION_GENERIC.SUCCEED);
        this._stateMachine.AddState(serverAuthentigatingState);

        //end states

        State<STATE> successState = CreateSuccessState();
        // End states declare no outgoing transitions; a new run leaves them through Start.
        this._stateMachine.AddState(successState);
        State<STATE> failureState = CreateFailureState();
        this._stateMachine.AddState(failureState);
        State<STATE> cancelState = CreateCancelState();
        this._stateMachine.AddState(cancelState);
    }


    #region PUBLIC_API

    /// <summary>
    /// False before the first run and after any end state, which is what lets Cancel and Update
    /// ignore an idle workflow.
    /// </summary>
    public bool IsInProgress 
    {
        get { return _stateMachine.CurrentState != null && _stateMachine.CurrentState.Id > STATE.UNDEFINED && _stateMachine.CurrentState.Id < STATE.SUCCESS; }
    }

    public bool IsLoggingIn
    {
        // Token and password logins both count as logging in; a reconnect does not.
        get { return (_processType == PROCESS_TYPE.LOG_WITH_PASSWORD || _processType == PROCESS_TYPE.LOG_WITH_TOKEN) && IsInProgress; }
    }

    public bool IsLoggingOut
    {
        get { return _processType == PROCESS_TYPE.LOG_OUT && IsInProgress; }
    }

    public bool IsReconnecting
    {
        get { return _processType == PROCESS_TYPE.RECONNECT && IsInProgress; }
    }

    public void LogIn(string login, string password, Action onSuccess = null, Action<EErrorAsmodee> onFailure = null, Action onCancel = null)
    {
        // The previous run is cancelled with its own callback and without dropping the password,
        // before its fields are overwritten by the new request.
        if (IsInProgress)
        {
            Cancel(true, false);
        }
        _login = login;
        _password = password;
        _onSuccess = onSuccess;
        _onFailure = onFailure;
        _onCancel = onCancel;
        _processType = PROCESS_TYPE.LOG_WITH_PASSWORD;
        _dropPasswordOnCancelation = false;
        // The machine starts at START_LOG_IN, whose enter action resets the error and opens the
        // connection popup.
        _stateMachine.Start(STATE.START_LOG_IN);
    }

    public void LogInWithRefreshToken(string login, Action onSuccess = null, Action<EErrorAsmodee> onFailure = null, Action onCancel = null)
    {
        if (IsInProgress)
        {
            Cancel(true, false);
        }
        _login = login;
        // No password is kept, so the server authentication step saves a null password for token
        // logins.
        _password = null;
        _onSuccess = onSuccess;
        _onFailure = onFailure;
        _onCancel = onCancel;
        _processType = PROCESS_TYPE.LOG_WITH_TOKEN;
        _dropPasswordOnCancelation = false;
        _stateMachine.Start(STATE.START_LOG_IN);
    }

    public void Reconnect(string login, Action onSuccess = null, Action<EErrorAsmodee> onFailure = null, Action onCancel = null)
    {
        if (IsInProgress)
        {
            Cancel(true, false);
        }
        _login = login;
        _password = null;
        _onSuccess = onSuccess;
        _onFailure = onFailure;
        _onCancel = onCancel;
        // A reconnect shares the login path, but the start state shows no popup, the connectivity
        // check gets 3 instead of 1 as its last argument, REST authentication uses the refresh
        // token, and server connection goes through SERVER_RECONNECTING.
        _processType = PROCESS_TYPE.RECONNECT;
        _dropPasswordOnCancelation = false;
        _stateMachine.Start(STATE.START_LOG_IN);
    }
    
    public void LogOut(Action onSuccess = null, Action<EErrorAsmodee> onFailure = null, Action onCancel = null)
    {
        if (IsInProgress)
        {
            Cancel(true, false);
        }
        // The login is cleared, and the disconnecting step revokes the token, password and login
        // for every logout regardless of it.
        _login = null;
        _password = null;
        _onSuccess = onSuccess;
        _onFailure = onFailure;
        _onCancel = onCancel;
        _processType = PROCESS_TYPE.LOG_OUT;
        _dropPasswordOnCancelation = false;
        _stateMachine.Start(STATE.START_LOG_OUT);
    }
    
    /// <summary>
    /// forgetPassword is stored for the cancel state, which then revokes the password along with
    /// the token; useCancelCallback false drops the caller's cancel callback before the transition
    /// so it is not called.
    /// </summary>
    public void Cancel(bool useCancelCallback, bool forgetPassword)
    {
        // Doing nothing when idle keeps an end state from being re-entered by a late popup button
        // or a repeated Cancel.
        if (!IsInProgress) return;
        if (!useCancelCallback) _onCancel = null;
        _dropPasswordOnCancelation = forgetPassword;
        _stateMachine.ApplyTransition(TRANSITION_GENERIC.CANCEL);
    }
    #endregion

    #region STATES creation
    private State<STATE> CreateStartLogInState()
    {
        State<STATE> logginState = new State<STATE>(STATE.START_LOG_IN, (sm) =>
        {
            _error = EErrorAsmodee.Undefined;
            // A token login with no usable refresh token fails right away, and the
            // authentication-error overload of Fail maps this code to
            // RestAPI_ConnectionToPublicFailed.
            if (_processType == PROCESS_TYPE.LOG_WITH_TOKEN && !MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.CanAutoConnectWithRefreshToken)
            {
                Fail(CommonRestAPIModule.AUTHENTICATION_ERROR.REFRESH_TOKEN_MISSING_OR_EXPIRED, sm);
            }
            else
            {
                // The popup's Cancel button cancels with forgetPassword true, so the cancel state
                // revokes both the token and the password.
                if(_processType != PROCESS_TYPE.RECONNECT)
                    ConnectionPopupManager.Instance.ShowConnectionPopup(GenericPopup.EPopupButtons.Cancel, () => { 
                        Cancel(true, true); 
                    });
                sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
            }
        });
        return logginState;
    }

    private State<STATE> CreateStartLogOutState()
    {
        State<STATE> logoutState = new State<STATE>(STATE.START_LOG_OUT, (sm) =>
        {
            _error = EErrorAsmodee.Undefined;
            sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
        });
        return logoutState;
    }

    private State<STATE> CreateCheckingConnectivityState()
    {
        State<STATE> checkingInternetState = new State<STATE>(STATE.CHECKING_CONNECTIVITY, (sm) =>
        {
            // The callback compares the current state first, because a cancel, failure or timeout
            // may have moved the machine on before the check returns.
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.CheckConnectivity((result)=>
            {
                if (sm.CurrentState.Id != STATE.CHECKING_CONNECTIVITY)
                    return;
                if (result)
                    sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
                else
                    Fail(EErrorAsmodee.Connectivity_NoConnection, sm);
            }, _processType == PROCESS_TYPE.RECONNECT ? 3 : 1);
        });
        return checkingInternetState;
    }

    private State<STATE> CreateRestApiConnectingState()
    {
        State<STATE> restApiConnectingState = new State<STATE>(STATE.RESTAPI_CONNECTING, (sm) =>
        {
            // An existing public access token lets the state pass without a request.
            if (RestAPIManager.RestAPI.HasPublicAccessToken)
            {
                sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
                return;
            }
            RestAPIManager.CommonRestAPIModule.ConnectToPublicAPI(() =>
            {
                if (sm.CurrentState.Id != STATE.RESTAPI_CONNECTING)
                    return;// if someone left (cancel) we do nothing

                sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
            },
            (RequestError error) =>
            {
                if (sm.CurrentState.Id != STATE.RESTAPI_CONNECTING) 
                    return;// if someone left (cancel) we do nothing

                Fail(EErrorAsmodee.RestAPI_ConnectionToPublicFailed, sm);
            });
        });
        return restApiConnectingState;
    }

    private State<STATE> CreateCheckingIsSameUserState()
    {
        State<STATE> checkingSameUseState = new State<STATE>(STATE.CHECKING_IS_SAME_USER, (sm) =>
        {
            // The search only runs for a password login with player search enabled and a stored
            // login with a positive id; every other case goes straight to disconnecting.
            if (_processType != PROCESS_TYPE.LOG_WITH_PASSWORD || !ApplicationManager.Instance.Configuration.AccountConfig.m_SearchPlayer || string.IsNullOrEmpty(MonoSingleton<IglooSaveGameManager>.Instance.DataLogin.m_Login) || MonoSingleton<IglooSaveGameManager>.Instance.DataLogin.m_WWW_Id <= 0)
            {
                sm.ApplyTransition(TRANSITION_GENERIC.SKIP);
                return;
            }
            RestAPIManager.SearchUserRestAPIModule.SearchByLogin(_login, false, (user) =>
            {
                if (sm.CurrentState.Id != STATE.CHECKING_IS_SAME_USER)
                    return;// if someone left (cancel) we do nothing

                // Example: stored id 42 and a found user_id of 42 give SKIP, meaning the same
                // account; any other id gives PROCEED and the overwrite warning.
                TRANSITION_GENERIC transition = user.user_id == MonoSingleton<IglooSaveGameManager>.Instance.DataLogin.m_WWW_Id ? TRANSITION_GENERIC.SKIP : TRANSITION_GENERIC.PROCEED;
                sm.ApplyTransition(transition);
            },
            (error) =>
            {
                if (sm.CurrentState.Id != STATE.CHECKING_IS_SAME_USER) 
                    return;// if someone left (cancel) we do nothing

                Fail(EErrorAsmodee.RestAPI_UserConnectionFailed, sm);
            });
        });
        return checkingSameUseState;
    }

    private State<STATE> CreateWarnChangeUserState()
    {
        State<STATE> warnChangeUserState = new State<STATE>(STATE.WARN_CHANGE_USER, (sm) =>
        {
            // The stored login, not the one being typed, is put into the message, prefixed with a
            // space.
            GenericPopup.Show("CARC_ERROR_DATA_CRUSH_MESSAGE", " " + MonoSingleton<IglooSaveGameManager>.Instance.DataLogin.m_Login, ELocalizationSection.Error_msg, "CARC_ERROR_DATA_CRUSH_TITLE_WARNING", ELocalizationSection.Error_msg, GenericPopup.EPopupButtons.OkCancel, (resutl) =>
            {
                if (sm.CurrentState.Id != STATE.WARN_CHANGE_USER) 
                    return;// if someone left (cancel) we do nothing

                // Any result other than Ok cancels the whole login while keeping the stored
                // password.
                if(resutl==GenericPopup.EPopupResult.Ok)
                    sm.ApplyTransition(TRANSITION_GENERIC.PROCEED);
                else
                    Cancel(true, false);
            });
        });
        return warnChangeUserState;
    }

    /// <summary>
    /// The three handlers are created once per state object, so the exit action removes the same
    /// delegate instances that the enter action added; they act on _stateMachine because they run
    /// outside the enter action.
    /// </summary>
    private State<STATE> CreateServerUnlinkingDeviceState()
    {
        //declare callbacks 
        Action<AsyncDeviceUnlinkedRequest> onRequestSuccessCallback = (request) =>
        {
            this._stateMachine.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
        };
        // Only ALREADY_DISCONNECTED moves on; any other error code leaves the state waiting for
        // another event or the Update timeout.
        Action<ErrorRequest> onRequestErrorCallback = (request)=>
        {
            if(request.code==ErrorCode.ALREADY_DISCONNECTED)
                this._stateMachine.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
        };
        // A disconnection while unlinking is treated as done, since the next step disconnects
        // anyway.
        Action onDisconnectedCallback = () =>
        {
            this._stateMachine.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
        };
        

        State<STATE> unlinkingDeviceState = new State<STATE>(STATE.SERVER_UNLINKING_DEVICE, (sm) =>
        {//state begin
            // Unlinking needs an authenticated session, so any other connection state passes
            // through.
            if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectionState != ConnectionState.Authenticated)
            {
                //if not connected we skip this state and go forward
                sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
                return;
            }
            byte[] token = ConnectionManager.GetPushNotificationToken();
            // With no push notification token there is no device to unlink.
            if (token==null)
            {
                sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
            }
            else
            {
                //here we make callbacks on async request
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncDeviceUnlinkedEvent += onRequestSuccessCallback;
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent += onDisconnectedCallback;
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ErrorEvent += onRequestErrorCallback;
                // The handlers are attached before the request is sent, so a reply raised during
                // the call is not missed.
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncUnlinkDeviceRequest(ConnectionManager.GetDeviceType(), token);
            }
        }, (sm) =>
        {//state end
         //remove requests
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncDeviceUnlinkedEvent -= onRequestSuccessCallback;
            // Removing the handlers on exit stops a late event from applying SUCCEED in whatever
            // state comes next, because these handlers do not check the current state.
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent -= onDisconnectedCallback;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ErrorEvent -= onRequestErrorCallback;
        });
        return unlinkingDeviceState;
    }

    /// <summary>
    /// The disconnect handler is shared by the direct path and the event path, so both decide about
    /// credentials and the next transition the same way.
    /// </summary>
    private State<STATE> CreateServerDisconnectingState()
    {
        //declare callback for success server disconnection
        Action onDisconnectCallback = () =>
        {
            //if we change user 
            bool needToForgetCredentials = _processType == PROCESS_TYPE.LOG_OUT || ((_processType == PROCESS_TYPE.LOG_WITH_TOKEN || _processType == PROCESS_TYPE.LOG_WITH_PASSWORD) && !string.IsNullOrEmpty(MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.LastLoggedUser) && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.LastLoggedUser!=_login);
            // Example: LastLoggedUser "alice" and _login "bob" revoke token, password and login;
            // an empty LastLoggedUser or the same name keeps them, and a reconnect never revokes
            // here.
            if (needToForgetCredentials)
            {
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.RevokePrivateCredentials(ConnectionManager.CREDENTIAL_TO_REVOKE.TOKEN_PASSWORD_AND_LOGIN);
            }
            // FINISH ends a logout at SUCCESS; the other processes continue to REST
            // authentication.
            if (_processType == PROCESS_TYPE.LOG_OUT)
            {
                _stateMachine.ApplyTransition(TRANSITION_GENERIC.FINISH);
            }
            else
            {
                _stateMachine.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
            }
        };
        
        State<STATE> serverDisconnectingState = new State<STATE>(STATE.SERVER_DISCONNECTING,
            (sm) =>
            {//begin
                // Relies on the ConnectionState order: values below Connecting mean nothing to
                // disconnect, so the handler runs at once from the enter action.
                if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectionState < ConnectionState.Connecting)
                {
                    onDisconnectCallback();
                }
                else
                {
                    //kind of logout
                    bool isAuthenticated=(MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectionState == ConnectionState.Authenticated);
                    bool needsToRevokeCredentials =_processType==PROCESS_TYPE.RECONNECT || !isAuthenticated;//do not revoke credentials if we are connected but not yet authentified -> we may be here because unlinking device failed
                    //here we do callback
                    MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent += onDisconnectCallback;
                    // The handler is attached before Disconnect so a synchronous disconnect event
                    // still reaches it; the exit action removes it.
                    MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.Disconnect(needsToRevokeCredentials);
                }
            },
            (sm) =>
            {//end
                //remove requests
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent -= onDisconnectCallback;
            });
        return serverDisconnectingState;
    }

    private State<STATE> CreateRestApiAuthenticatingState()
    {
        State<STATE> restApiAuthenticatingState = new State<STATE>(STATE.RESTAPI_AUTHENTICATING, (sm) =>
        {
            // Authentication is skipped only when the existing private token belongs to the same
            // login; a token for another user forces a new authentication.
            if (RestAPIManager.RestAPI.HasPrivateAccessToken && RestAPIManager.RestAPI.AuthenticatedUserName == _login)
            {
                sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
                return;
            }
            Action onSuccess = () =>
            {
                if (sm.CurrentState.Id != STATE.RESTAPI_AUTHENTICATING)
                    return;// if someone left (cancel) we do nothing

                sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
            };
            Action<RequestError, CommonRestAPIModule.AUTHENTICATION_ERROR> onFailure= (error, errorCode) =>
            {
                if (sm.CurrentState.Id != STATE.RESTAPI_AUTHENTICATING)
                    return; // if someone left (cancel) we do nothing
                Fail(errorCode, sm);
            };
            // Only a password login sends the password; token logins and reconnects both use the
            // refresh-token authentication.
            if (_processType == PROCESS_TYPE.LOG_WITH_PASSWORD)
            {
                RestAPIManager.CommonRestAPIModule.AuthenticateWithPassword(_login, _password, onSuccess, onFailure);
            }
            else
            {
                RestAPIManager.CommonRestAPIModule.AutoAutenticate(_login, onSuccess, onFailure);
            }
        });
        return restApiAuthenticatingState;
    }

    private State<STATE> CreateServerConnectingState()
    {
        State<STATE> serverConnectingState = new State<STATE>(STATE.SERVER_CONNECTING, (sm) =>
        {
            // Relies on the ConnectionState order: Connected or any later value skips straight to
            // server authentication.
            if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectionState >= ConnectionState.Connected)
            {
                sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
            }
            else if (_processType == PROCESS_TYPE.RECONNECT)
            {
                // A reconnect that is not connected uses the server's own reconnect logic in the
                // next state instead of Connect.
                sm.ApplyTransition(TRANSITION_GENERIC.GO_NEXT);
            }
            else
            {
                //connect
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.Connect(() =>
                {
                    if (sm.CurrentState.Id != STATE.SERVER_CONNECTING)
                        return;// if someone left (cancel) we do nothing

                    sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
                },
                () =>
                {
                    if (sm.CurrentState.Id != STATE.SERVER_CONNECTING) 
                        return;// if someone left (cancel) we do nothing

                    Fail(EErrorAsmodee.GameServer_ConnectionFailed, sm);
                });
            }
        });
        return serverConnectingState;
    }

    /// <summary>
    /// Like the unlinking handlers, these are built once so the exit action can remove them, and
    /// they still check the state because connection events can arrive at any time.
    /// </summary>
    private State<STATE> CreateServerReconnectingState()
    {
        Action onSuccess = () =>
        {
            if (_stateMachine.CurrentState.Id != STATE.SERVER_RECONNECTING)
                return;// if someone left (cancel) we do nothing

            _stateMachine.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
        };
        Action onFailure = () =>
        {
            if (_stateMachine.CurrentState.Id != STATE.SERVER_RECONNECTING)
                return;// if someone left (cancel) we do nothing
                       
            Fail(EErrorAsmodee.GameServer_ConnectionFailed, _stateMachine);
        };
        State<STATE> serverReconnectingState = new State<STATE>(STATE.SERVER_RECONNECTING, (sm) =>
        {//state begin
            // An already restored connection needs no Reconnect call.
            if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectionState >= ConnectionState.Connected)
            {
                sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
                return;
            }    
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.CantReconnectToServerEvent += onFailure;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectedToServerEvent += onSuccess;
            // Both events are subscribed before Reconnect starts, so an immediate result is still
            // handled.
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.Reconnect();
        }, (sm) =>
        {//state end
            // Unsubscribing here keeps later connect or reconnect-failure events from affecting
            // other runs.
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.CantReconnectToServerEvent -= onFailure;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectedToServerEvent -= onSuccess;
        });
        return serverReconnectingState;
    }

    /// <summary>
    /// Authenticates the game server session with the credentials obtained in the REST step; the
    /// handlers live outside the enter action so the exit action can detach the same instances.
    /// </summary>
    private State<STATE> CreateServerAuthenticatingState()
    {
        //declare callbacks
        Action<AsyncConnectedRequest> onAuthenticationSuccessCallback = (request) =>
        {
            // The login is saved only after the server accepts it; for token logins and reconnects
            // _password is null here.
            MonoSingleton<IglooSaveGameManager>.Instance.SaveLoginAndUpdateProfile(_login, _password);
            _stateMachine.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
        };
        Action<AsyncConnectionErrorRequest> onAuthenticationFailureCallback = (request) =>
        {
                Fail(EErrorAsmodee.GameServer_ConnectionFailed, _stateMachine);
        };
        //create state
        State<STATE> serverAuthentigatingState = new State<STATE>(STATE.SERVER_AUTHENTICATING, (sm) =>
        {
            // An already authenticated session passes straight to SUCCESS.
            if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectionState == ConnectionState.Authenticated)
            {
                sm.ApplyTransition(TRANSITION_GENERIC.SUCCEED);
                return;
            }
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncConnectedEvent += onAuthenticationSuccessCallback;
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncAuthenticationErrorEvent += onAuthenticationFailureCallback;
                // Uses the user name and private token held by the REST API after the previous
                // step, not _login directly.
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AuthenticateUserByToken(RestAPIManager.RestAPI.AuthenticatedUserName, RestAPIManager.RestAPI.PrivateAccessToken, ConnectionManager.GetDeviceType(), ConnectionManager.GetPushNotificationToken());

        }, (sm) =>
        {//free ressources
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncConnectedEvent -= onAuthenticationSuccessCallback;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncAuthenticationErrorEvent -= onAuthenticationFailureCallback;
        });
        return serverAuthentigatingState;
    }



    private State<STATE> CreateSuccessState()
    {
        State<STATE> successState = new State<STATE>(STATE.SUCCESS, (sm) =>
        {
            // Closes the popup opened at login start before telling the caller.
            ConnectionPopupManager.Instance.CloseConnectionPopup();
            _onSuccess.SafeInvoke();
        });
        return successState;
    }

    private State<STATE> CreateFailureState()
    {
        State<STATE> failureState = new State<STATE>(STATE.FAILURE, (sm) =>
        {
            // A half-open connection is dropped after a failure, so a later run starts from a
            // disconnected server.
            if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectionState >= ConnectionState.Connecting)
               MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.Disconnect(true);
            // Carries the error that Fail stored; a timeout reports Undefined.
            _onFailure.SafeInvoke(_error);
        });
        return failureState;
    }

    private State<STATE> CreateCancelState()
    {
        State<STATE> cancelState = new State<STATE>(STATE.CANCEL, (sm) =>
        {
            if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectionState >= ConnectionState.Connecting)
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.Disconnect(true);
            // A cancelled logout still forgets the login; otherwise the revocation narrows: token
            // and password when forgetPassword was given, just the token in all other cases.
            bool needsToDropLogin = _processType == PROCESS_TYPE.LOG_OUT;
            if(needsToDropLogin)
            {
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.RevokePrivateCredentials(ConnectionManager.CREDENTIAL_TO_REVOKE.TOKEN_PASSWORD_AND_LOGIN);
            }
            else if (_dropPasswordOnCancelation)
            {
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.RevokePrivateCredentials(ConnectionManager.CREDENTIAL_TO_REVOKE.TOKEN_AND_PASSWORD);
             }
            else
            {
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.RevokePrivateCredentials(ConnectionManager.CREDENTIAL_TO_REVOKE.TOKEN);
            }
            // Resetting the flag keeps a later cancel from dropping the password unless asked
            // again.
            _dropPasswordOnCancelation = false;
            ConnectionPopupManager.Instance.ClosePopups();
            // The caller's cancel callback runs last, after popups are closed; it is absent when
            // Cancel was called with useCancelCallback false.
            _onCancel.SafeInvoke();
        });
        return cancelState;
    }
    #endregion

    #region FAIL
    /// <summary>
    /// Maps REST authentication codes onto the error values the callers see; example:
    /// INVALID_USER_PASSWORD_COMBINATION becomes RestAPI_UserConnectionFailed, and both
    /// INVALID_GRANT and REFRESH_TOKEN_MISSING_OR_EXPIRED become RestAPI_ConnectionToPublicFailed.
    /// </summary>
    private void Fail(CommonRestAPIModule.AUTHENTICATION_ERROR errorCode, StateMachineLite<STATE> stateMachine)
    {
        // Any code not listed in the switch is reported as a missing connection.
        EErrorAsmodee error = EErrorAsmodee.Connectivity_NoConnection;
        switch (errorCode)
        {
            case CommonRestAPIModule.AUTHENTICATION_ERROR.INVALID_GRANT:
                error = EErrorAsmodee.RestAPI_ConnectionToPublicFailed;
                break;
            case CommonRestAPIModule.AUTHENTICATION_ERROR.REFRESH_TOKEN_MISSING_OR_EXPIRED:
                error = EErrorAsmodee.RestAPI_ConnectionToPublicFailed;
                break;
            case CommonRestAPIModule.AUTHENTICATION_ERROR.INVALID_USER_PASSWORD_COMBINATION:
                error = EErrorAsmodee.RestAPI_UserConnectionFailed;
                break;
        }
        Fail(error, stateMachine);
    }

    private void Fail(EErrorAsmodee error, StateMachineLite<STATE> stateMachine)
    {
        // The error is stored before the transition because the failure state reads it to call the
        // caller's failure callback.
        _error = error;
        ConnectionPopupManager.Instance.ShowErrorPopup(error, null);
        stateMachine.ApplyTransition(TRANSITION_GENERIC.FAIL);
    }
    #endregion

    #region Update
    /// <summary>
    /// Absolute Time.time deadline, moved forward by the transition callback each time the machine
    /// changes state.
    /// </summary>
    public float _timeoutTimestamp;
    private const float ANY_STATE_TIMEOUT = 30.0f;
    private const float RECONNECTION_STATE_TIMEOUT = 120.0f;

    /// <summary>
    /// Does nothing when no run is active, so it can be called every frame.
    /// </summary>
    public void Update()
    {
        if (IsInProgress)
        {
            _stateMachine.Update();

            // Example: a login entering a state at time 100 gets a deadline of 130 and fails on
            // the first Update after that; a reconnect entering at 100 has until 220.
            if (_timeoutTimestamp < Time.time)
            {
                Fail(EErrorAsmodee.Undefined, _stateMachine);
            }
        }
    }
    #endregion//update

    #region CALLBACKS
    /// <summary>
    /// Credentials and callbacks of the current run; every entry point overwrites all of them, so a
    /// cancelled run's values do not leak into the next.
    /// </summary>
    private string _login;
    private string _password;
    private Action _onSuccess;
    private Action<EErrorAsmodee> _onFailure;
    private Action _onCancel;
    /// <summary>
    /// Set only by Cancel and consumed by the cancel state, which clears it again.
    /// </summary>
    private bool _dropPasswordOnCancelation;
     #endregion
    /// <summary>
    /// Built once in the constructor and reused for every run, which is why the state handlers can
    /// refer to this field.
    /// </summary>
    private StateMachineLite<STATE> _stateMachine;
}
