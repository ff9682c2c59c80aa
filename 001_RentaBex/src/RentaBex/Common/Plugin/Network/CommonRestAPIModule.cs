/*
 * Obtains OAuth-style tokens from /main/v2/oauth/token. It uses a client-credentials grant for the
 * public API and password or refresh-token grants for a user session. All three grants run through
 * _RequestAccessToken. m_connectionRequest and m_authenticationRequest hold the pending request of
 * each kind. A caller arriving while one is pending polls it and judges the outcome by whether
 * RestAPI now holds the matching token. Each new request also starts a fail-safe poller that
 * aborts and clears it after its timeouts plus ten seconds. Outcomes go to the per-call callbacks
 * and to registered Listener objects, mostly through Queue. The constructor publishes the newest
 * instance in the static Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using BestHTTP;
using RentaBex.Common.Plugin.Domain;
using RentaBex.Common.Plugin.Domain.Data;
using RentaBex.Common.Plugin.Utils;

namespace RentaBex.Common.Plugin.Network
{
    public class CommonRestAPIModule : ARestAPIModule
    {
        private const string DebugModuleName = "CommonRestAPI";

        // =============================================================================================================
        // VARIABLES
        // =============================================================================================================

        #region Variables

        public static CommonRestAPIModule Instance { get; private set; }
        /// <summary>
        /// Supplies the client id and client secret sent with every token request.
        /// </summary>
        private NetworkParameters _networkParameters;
        /// <summary>
        /// Login of the most recent authentication attempt. It is read inside a queued action when
        /// the private token is stored, so it holds whatever value is current when that action
        /// runs.
        /// </summary>
        private string m_userName;
        /// <summary>
        /// Non-null while a password or refresh-token request is pending. It is cleared by that
        /// request's callbacks or by the fail-safe, and it drives IsAuthenticating.
        /// </summary>
        private HTTPRequest m_authenticationRequest;
        /// <summary>
        /// Non-null while a client-credentials request is pending. It stays null when a public
        /// token already existed, and it drives IsConnecting.
        /// </summary>
        private HTTPRequest m_connectionRequest;
        /// <summary>
        /// Listeners receive only outcomes produced by _RequestAccessToken or by AutoAutenticate's
        /// missing-token path. Callers that join a pending request do not cause listener calls.
        /// </summary>
        private List<Listener> m_listeners = new List<Listener>();
        #endregion

        // =============================================================================================================
        // PROPERTIES
        // =============================================================================================================

        #region Properties
        public bool IsAuthenticating { get { return m_authenticationRequest != null; } }
        public bool IsConnecting { get { return m_connectionRequest != null; } }
        #endregion

        // =============================================================================================================
        // PUBLIC INTERFACE
        // =============================================================================================================

        #region Public interface

        #region Enums
        public enum AUTHENTICATION_ERROR
        {
            /// <summary>
            /// Returned for a null error, an error with no description, or a description and status
            /// that match no other case.
            /// </summary>
            UNDEFINED,
            CONNECTIVITY_FAILURE,
            /// <summary>
            /// Produced only by AutoAutenticate when no refresh token is stored for the login.
            /// </summary>
            REFRESH_TOKEN_MISSING_OR_EXPIRED,
            /// <summary>
            /// Any HTTP 400 whose description does not match the password-combination text.
            /// </summary>
            INVALID_GRANT,
            INVALID_USER_PASSWORD_COMBINATION,
        }
        #endregion

        #region Listener interface
        public interface Listener
        {
            void OnConnectionSuccess();
            void OnConnectionFailure(RequestError error);
            void OnAuthenticationSuccess();
            void OnAuthenticationFailure(RequestError error, AUTHENTICATION_ERROR errorCode);
        }
        #endregion

        #region Listeners dispatching
        public void Register(Listener listener)
        {
            m_listeners.AddUnique(listener);
        }

        public void Unregister(Listener listener)
        {
            // Removing a listener that was never registered does nothing, because List.Remove just
            // returns false.
            m_listeners.Remove(listener);
        }
        #endregion

        #region Connection
        public void ConnectToPublicAPI(Action onSuccess = null, Action<RequestError> onFailure = null)
        {
            // A second caller does not start another request; it waits on the pending one.
            if (IsConnecting)
            {
                _WaitRequestAndRespond(false, m_connectionRequest, onSuccess, onFailure);
                return;
            }

            // When a public token already exists, _RequestConnectToPublicAPI queues success itself
            // and returns null. The field then stays null and the fail-safe below exits at once.
            m_connectionRequest = _RequestConnectToPublicAPI(
                new Action(
                    () =>
                    {
                        // The field is cleared before the caller's callback runs. A caller that
                        // reconnects from inside the callback then starts a fresh request instead
                        // of waiting on the finished one.
                        m_connectionRequest = null;

                        onSuccess.SafeInvoke();
                    }
                ),
                new Action<RequestError>(
                    (error) =>
                    {
                        m_connectionRequest = null;

                        onFailure.SafeInvoke(error);
                    }
                )
            );
            // Must come after the assignment, because the fail-safe reads m_connectionRequest when
            // it starts.
            _StartFailSafeTask(false);
        }

        public void AuthenticateWithPassword(string login, string password, Action onSuccess = null,
                                             Action<RequestError, AUTHENTICATION_ERROR> onFailure = null)
        {
            if (IsAuthenticating)
            {
                _WaitRequestAndRespond(true, m_authenticationRequest, onSuccess,
                                       (error) =>
                                       {
                                           // The joining caller's raw error is mapped to the same
                                           // AUTHENTICATION_ERROR values the original caller gets.
                                           onFailure.SafeInvoke(error, _GetAuthenticationError(error));
                                       }
                );
                return;
            }

            // The old private token is dropped first. Waiters and callers then see a private token
            // only if this login stores a new one.
            RestAPI.RevokePrivateAuthentication();

            // Set before the request so that UpdatePrivateToken files the new tokens under this
            // login.
            m_userName = login;
            m_authenticationRequest = _RequestAuthenticateWithPassword(
                login, password,
                new Action(
                    () =>
                    {
                        m_authenticationRequest = null;

                        onSuccess.SafeInvoke();
                    }
                ),
                new Action<RequestError>(
                    (error) =>
                    {
                        m_authenticationRequest = null;

                        onFailure.SafeInvoke(error, _GetAuthenticationError(error));
                    }
                )
            );
            _StartFailSafeTask(true);
        }

        public void AutoAutenticate(string login, Action onSuccess = null,
                                    Action<RequestError, AUTHENTICATION_ERROR> onFailure = null)
        {
            if (IsAuthenticating)
            {
                _WaitRequestAndRespond(true, m_authenticationRequest, onSuccess,
                                       (error) =>
                                       {
                                           onFailure.SafeInvoke(error, _GetAuthenticationError(error));
                                       }
                );
                return;
            }

            // Refresh tokens are stored per login, so switching login looks up that user's own
            // token.
            string refreshToken = RestAPI.GetRefreshToken(login);
            if (string.IsNullOrEmpty(refreshToken))
            {
                RestAPI.RevokePrivateAuthentication();

                // No request is created here, so IsAuthenticating stays false. The failure is
                // queued first for the caller and then for the listeners.
                Queue(new Action(
                          () =>
                          {
                              onFailure.SafeInvoke(null, AUTHENTICATION_ERROR.REFRESH_TOKEN_MISSING_OR_EXPIRED);
                          }
                      )
                );

                Queue(new Action(
                          () =>
                          {
                              m_listeners.ForEach(x =>x.OnAuthenticationFailure(null, AUTHENTICATION_ERROR.REFRESH_TOKEN_MISSING_OR_EXPIRED));
                          }));
                return;
            }

            m_userName = login;
            m_authenticationRequest = _RequestAuthenticateWithRefreshToken(
                login, refreshToken,
                new Action(
                    () =>
                    {
                        m_authenticationRequest = null;

                        onSuccess.SafeInvoke();
                    }
                ),
                new Action<RequestError>(
                    (error) =>
                    {
                        m_authenticationRequest = null;

                        var authError = _GetAuthenticationError(error);
                        // An INVALID_GRANT means the server rejected the refresh token, so private
                        // authentication is revoked. Connectivity failures keep it so a later
                        // retry can reuse it.
                        if (authError == AUTHENTICATION_ERROR.INVALID_GRANT)
                        {
                            RestAPI.RevokePrivateAuthentication();
                        }

                        onFailure.SafeInvoke(error, authError);
                    }
                )
            );
            _StartFailSafeTask(true);
        }

        /// <summary>
        /// Captures the pending request once at start, so a newer request stored in the field later
        /// is neither aborted nor cleared. With a 60 s Timeout and a 20 s ConnectTimeout, it aborts
        /// after about 90 s.
        /// </summary>
        private async void _StartFailSafeTask(bool isPrivate)
        {
            HTTPRequest request = isPrivate ? m_authenticationRequest : m_connectionRequest;
            if (request == null)
                return;

            var startTime = DateTime.UtcNow;
            var delay = new TimeSpan(0, 0, 10);

            // Polls every 15 ms. Every state that the enum orders at or after Finished counts as
            // ended.
            while (request.State < HTTPRequestStates.Finished &&
                   DateTime.UtcNow - startTime < request.Timeout + request.ConnectTimeout + delay)
            {
                await Task.Delay(15);
            }

            if (request.State < HTTPRequestStates.Finished)
            {
                // After aborting, the field is cleared only if it still points to this request.
                // This leaves any newer request untouched.
                request.Abort();

                if (isPrivate)
                {
                    if (request == m_authenticationRequest)
                    {
                        m_authenticationRequest = null;
                    }
                }
                else if (request == m_connectionRequest)
                {
                    m_connectionRequest = null;
                }
            }
        }

        /// <summary>
        /// The request must be non-null; both callers pass the field right after checking it is
        /// set. The outcome is judged from whether RestAPI now holds the token, not from the
        /// request's own result.
        /// </summary>
        private async void _WaitRequestAndRespond(bool isPrivate, HTTPRequest request, Action onSuccess = null, Action<RequestError> onFailure = null)
        {
            while (request.State < HTTPRequestStates.Finished)
            {
                await Task.Delay(15);
            }

            if ((!isPrivate && RestAPI.HasPublicAccessToken) || (isPrivate && RestAPI.HasPrivateAccessToken))
            {
                Queue(onSuccess);
            }
            else
            {
                RequestError requestError;
                try
                {
                    // Tries to read the server's error body. A missing response or unreadable JSON
                    // throws into the catch.
                    requestError = UnityEngine.JsonUtility.FromJson<RequestError>(request.Response.DataAsText);
                }
                catch
                {
                    // Builds an error from the request state, its exception and a parse-error
                    // response. The null-conditional covers requests that never received a
                    // response.
                    requestError = new RequestError(request.State, request.Exception, RestAPI.CreateJSonParseErrorResponse(request.Response?.DataAsText));
                }
                Queue(onFailure, requestError);
            }
        }

        #endregion

        #endregion

        // =============================================================================================================
        // INIT
        // =============================================================================================================

        #region Constructor

        public CommonRestAPIModule(RestAPI restAPI, NetworkParameters parameters) : base(restAPI)
        {
            _networkParameters = parameters;
            // The most recently constructed module replaces Instance.
            Instance = this;
        }

        #endregion

        #region Connection logic

        private HTTPRequest _RequestConnectToPublicAPI(Action onSuccess, Action<RequestError> onFailure)
        {
            // An existing public token short-circuits the request. Success and the listener
            // notification are queued, and null is returned so nothing is tracked.
            if (RestAPI.HasPublicAccessToken)
            {
                Queue(onSuccess);
                Queue(new Action(
                          () =>
                          {
                              m_listeners.ForEach(x => x.OnConnectionSuccess());
                          }));
                return null;
            }

            var parameters = new Hashtable
            {
                {"grant_type", "client_credentials" },
                {"client_id", _networkParameters.ClientId },
                {"client_secret", _networkParameters.ClientSecret },
            };
            return _RequestAccessToken(parameters, onSuccess, onFailure);
        }

        private HTTPRequest _RequestAuthenticateWithPassword(string login, string password, Action onSuccess, Action<RequestError> onFailure)
        {
            var parameters = new Hashtable
            {
                {"grant_type", "password" },
                {"client_id", _networkParameters.ClientId },
                {"client_secret", _networkParameters.ClientSecret },
                {"username", login },
                {"password", password},
            };
            return _RequestAccessToken(parameters, onSuccess, onFailure);
        }

        private HTTPRequest _RequestAuthenticateWithRefreshToken(string login, string refreshToken, Action onSuccess, Action<RequestError> onFailure)
        {
            var parameters = new Hashtable
            {
                {"grant_type", "refresh_token" },
                {"client_id", _networkParameters.ClientId },
                {"client_secret", _networkParameters.ClientSecret },
                {"refresh_token", refreshToken},
            };
            return _RequestAccessToken(parameters, onSuccess, onFailure);
        }

        private HTTPRequest _RequestAccessToken(Hashtable parameters, Action onSuccess, Action<RequestError> onFailure)
        {
            bool bAllowCache = false;
            // The Hashtable is cloned so that removing the client secret, refresh token and
            // password affects only the logged copy, never the sent parameters.
            var logParams = parameters.Clone() as Hashtable;
            if (logParams.Contains("client_secret"))
            {
                logParams.Remove("client_secret");
            }
            if (logParams.Contains("refresh_token"))
            {
                logParams.Remove("refresh_token");
            }
            if (logParams.Contains("password"))
            {
                logParams.Remove("password");
            }
            // A grant carrying a refresh token or password is a user session. This decides which
            // token store is updated and which listener events fire.
            bool isPrivate = parameters.Contains("refresh_token") || parameters.Contains("password");
            logParams.Add("uri", this.RestAPI.GetApiUri("/main/v2/oauth/token"));
            AsmoLogger.Info("CommonRestAPI.sender", "Authenticating", logParams);

            return RestAPI.RequestCallPost(
                string.Empty,
                "/main/v2/oauth/token",
                false,
                parameters,
                bAllowCache,
                responseText =>
                {
                    // The response is parsed into AuthenticationTokens, then InitExpiration runs
                    // on it.
                    var _authenticationTokens = UnityEngine.JsonUtility.FromJson<AuthenticationTokens>(responseText);
                    _authenticationTokens.InitExpiration();

                    logParams.Add("expires_in", _authenticationTokens.expires_in);
                    logParams.Add("scope", _authenticationTokens.scope);
                    AsmoLogger.Info("CommonRestAPI.receiver", "Authentication successful", logParams);

                    if (isPrivate)
                    {
                        // Queued in this order: store the token, notify listeners, then run the
                        // caller's onSuccess. The onSuccess wrapper is what clears the pending
                        // request field.
                        Queue(new Action(
                                  () =>
                                  {
                                      RestAPI.UpdatePrivateToken(m_userName, _authenticationTokens);
                                  }
                              )
                        );

                        Queue(new Action(
                                  () =>
                                  {
                                      m_listeners.ForEach(x => x.OnAuthenticationSuccess());
                                  }));
                    }
                    else
                    {
                        Queue(new Action(
                                  () =>
                                  {
                                      RestAPI.UpdatePublicToken(_authenticationTokens);
                                  }
                              )
                        );

                        Queue(new Action(
                                  () =>
                                  {
                                      m_listeners.ForEach(x => x.OnConnectionSuccess());
                                  }));
                    }

                    Queue(onSuccess);
                },
                dataError =>
                {
                    UnityEngine.Debug.LogError("_RequestAccessToken : Error");
                    // The server's error description, when present, is added to the logged
                    // parameters for diagnosis.
                    logParams.Add("error_description", dataError.response?.error_description);
                    AsmoLogger.Error("CommonRestAPI.receiver","Authentication failed" , logParams);

                    if (isPrivate)
                    {
                        Queue(new Action(
                                  () =>
                                  {
                                      // Listeners get the same error classification the caller
                                      // receives.
                                      m_listeners.ForEach(x => x.OnAuthenticationFailure(dataError, _GetAuthenticationError(dataError)));
                                  }));
                    }
                    else
                    {
                        Queue(new Action(
                                  () =>
                                  {
                                      m_listeners.ForEach(x => x.OnConnectionFailure(dataError));
                                  }));
                    }

                    Queue(onFailure, dataError);
                });
        }

        /// <summary>
        /// Checks run in order: null, connectivity, missing description, password-combination text,
        /// then status 400. For example, a 400 whose description contains "Invalid username and
        /// password combination" gives INVALID_USER_PASSWORD_COMBINATION. A 400 with other text
        /// gives INVALID_GRANT, and a 401 with other text gives UNDEFINED.
        /// </summary>
        private AUTHENTICATION_ERROR _GetAuthenticationError(RequestError error)
        {
            if (error == null)
            {
                return AUTHENTICATION_ERROR.UNDEFINED;
            }

            if (error.IsConnectivityFailure)
            {
                return AUTHENTICATION_ERROR.CONNECTIVITY_FAILURE;
            }

            if (error.response == null || error.response.error_description == null)
            {
                return AUTHENTICATION_ERROR.UNDEFINED;
            }

            // The description is lower-cased so the text match ignores case.
            string descr = error.response.error_description.ToLower();
            if (descr.Contains("invalid username and password combination"))
            {
                return AUTHENTICATION_ERROR.INVALID_USER_PASSWORD_COMBINATION;
            }

            if (error.response.status == 400)
            {
                return AUTHENTICATION_ERROR.INVALID_GRANT;
            }

            return AUTHENTICATION_ERROR.UNDEFINED;
        }
        #endregion
    }
}
