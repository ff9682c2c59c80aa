/*
 * Builds, sends and interprets HTTPS calls to one configured REST host, and keeps the access
 * tokens those calls carry. Callers use the GET, POST and DELETE helpers or a RequestCall
 * overload. Each builds an HTTPRequest with an optional bearer header, a User-Agent, an optional
 * body, the pinned-key certificate verifier and timeouts from NetworkParameters. It then sends the
 * request and routes the reply to onSuccess or, through OnResponseError, to onError. Public tokens
 * live only in memory, while setting a private token also saves its data to PlayerPrefs for
 * LoadAuthTokens to read back for the same login.
 */
using RentaBex.Common.Plugin.Utils;
using BestHTTP;
using Org.BouncyCastle.Crypto.Tls;
using UnityEngine;

namespace RentaBex.Common.Plugin.Network
{
    public class RestAPI
    {
        #region ERROR
        /// <summary>
        /// Each value's number equals the three-digit suffix of its server code in the errors table
        /// (API005 is 5, API_ERR_BAD_OWNERSHIP); UNDEFINED (0) is what GetErrorCode returns for a
        /// code the table lacks.
        /// </summary>
        public enum ERROR
        {
            UNDEFINED = 0,
            API_ERR_BAD_FORMAT = 1,
            API_ERR_BAD_JSON = 2,
            API_ERR_MISSING_PARAM = 3,
            API_ERR_NOT_FOUND = 4,
            API_ERR_BAD_OWNERSHIP = 5,
            API_ERR_INVALID_VALUE = 6,
            API_ERR_ACHIEVEMENT_CONFLICT = 7,
            API_ERR_UNEXPECTED = 8,
            API_ERR_TOO_MANY_PARAMS = 9,
            API_ERR_UNKNOWN_URI = 10,
            API_ERR_EMAIL_CONFLICT = 11,
            API_ERR_PARTNER_LINK_CONFLICT = 12,
            API_ERR_LOGIN_CONFLICT = 13,
            API_ERR_LANG_CONFLICT = 14,
            API_ERR_WEBCARD_CONFLICT = 15,
            API_ERR_LEADERBOARD_CONFLICT = 16,
            API_ERR_APP_CONFLICT = 17,
            API_ERR_FORBIDDEN_VALUE = 18,
            API_ERR_GAME_CONFLICT = 19,
            API_ERR_FEATURE_CONFLICT = 20,
            API_ERR_INSUFFICIENT_SCOPE = 21,
            API_ERR_TAG_CONFLICT = 22,
            API_ERR_MAX_SIZE = 23,
            API_ERR_BAD_CONTENT_TYPES = 24,
            API_ERR_STEAM_APP_CONFLICT = 25,
            API_ERR_PARTNER_LINK_ISSUES = 26,
            API_ERR_OAUTH_ERROR = 27,
            API_ERR_SHOWCASE_INVALID_JSON = 28,
            API_ERR_SHOWCASE_GAME_CONFLICT = 29,
            API_ERR_SHOWCASE_INVALID_PUBLICATION = 30,
            API_ERR_BETATEST_KEYS_CONFLICT = 31,
            API_ERR_S3_SIGNATURE_FAILURE = 32,
            API_ERR_TAG_RECEIPT_CONFLICT = 33,
            API_ERR_INVALID_CLIENT_ACTION = 34,
            API_ERR_TAG_USER_RECEIPT_CONFLICT = 35,
            API_ERR_CHALLENGE_INVALID_STAT = 36,
            API_ERR_BUILTIN_AVATAR_CONFLICT = 37,
            API_ERR_USER_SCOPE_ISSUES = 38
        }
        #endregion

        #region Constants
        public const string DebugModuleName = "RestAPI";
        /// <summary>
        /// Both keys are fixed, so PlayerPrefs holds at most one saved login at a time: saving
        /// first deletes the previous pair, and loading only succeeds when the stored name equals
        /// the requested one.
        /// </summary>
        public const string AUTH_TOKEN_USER_PLAYER_PREFS = "AuthTokens_User";
        public const string AUTH_TOKEN_DATA_PLAYER_PREFS = "AuthTokens_Data";
        #endregion

        #region AUTHENTICATION
        /// <summary>
        /// Public tokens are kept in memory only; private tokens are also written to PlayerPrefs by
        /// UpdatePrivateToken.
        /// </summary>
        private AuthenticationTokens m_TokensPublic = null;
        private AuthenticationTokens m_TokensPrivate = null;
        /// <summary>
        /// Login that owns m_TokensPrivate; it is set together with it and cleared together with
        /// it.
        /// </summary>
        private string m_privateTokenUserName = null;
        public bool isAuthenticating = false;
        #endregion AUTHENTICATION

        #region ACCESS
        /// <summary>
        /// Levels checked by CheckAccess against the tokens currently held; ANY passes even with no
        /// token at all.
        /// </summary>
        public enum ACCESS
        {
            ANY, // aucun accès existant
            PUBLIC, // ok si on a un accès publique
            PRIVATE, // ok si on a un accès privé
            PUBLIC_OR_PRIVATE // ok si on a au moins un des deux accès
        }
        #endregion ACCESS

        // LOG
        private enum LOG_LEVEL { UNDEFINED = -1, INFORMATION, WARNING, ERROR } // This enum is used with the static Log method
        /// <summary>
        /// Supplies the host name, the pinned public keys and both timeouts; every request reads
        /// it, so it must be non-null before the first call.
        /// </summary>
        private RentaBex.Common.Plugin.Domain.Data.NetworkParameters _networkParameters;

        /// <summary>
        /// Server certificate check used on each request: the connection is accepted only when a
        /// certificate in the presented chain carries one of the pinned public keys from
        /// NetworkParameters.
        /// </summary>
        private class CustomVerifier : ICertificateVerifyer
        {
            private RentaBex.Common.Plugin.Domain.Data.NetworkParameters _networkParameters;

            public CustomVerifier(RentaBex.Common.Plugin.Domain.Data.NetworkParameters networkParameters)
            {
                _networkParameters = networkParameters;
            }

            public bool IsValid(System.Uri serverUri, Org.BouncyCastle.Asn1.X509.X509CertificateStructure[] certs)
            {
                // Trace for a chain [leaf, intermediate, root] with only the intermediate pinned:
                // i = 0 finds no match, IsSignedByNext(0) verifies the leaf against the
                // intermediate, so i = 1 matches and the result is true. If only the root were
                // pinned and the intermediate did not verify against it, the loop would break at i
                // = 1 and return false.
                bool isValid = false;

                // The loop stops at the first certificate in the chain whose public key matches a
                // pinned key. Every certificate before it must be signed by the next one in the
                // chain. An empty chain or an empty pin list leaves isValid false, so the
                // connection is rejected.
                for (int i = 0; i < certs.Length && isValid == false; i++)
                {
                    // The key is compared as the string GetString produces, by exact equality, so
                    // pinned keys must be stored in that same string form.
                    string publicKey = certs[i].SubjectPublicKeyInfo.PublicKeyData.GetString();
                    foreach (string pinnedKey in _networkParameters.RestAPIPinPublicKeys)
                    {
                        if (publicKey == pinnedKey)
                        {
                            isValid = true;
                            break;
                        }
                    }
                    // An unpinned certificate lets the search go on only if its signature verifies
                    // against the next certificate's key; the last certificate has no next one, so
                    // an unmatched last entry ends the loop.
                    if (isValid == false && !IsSignedByNext(certs, i))
                    {
                        break;
                    }
                }
                return (isValid);
            }

            /// <summary>
            /// Returns false both at the end of the chain and when Verify throws, so any
            /// verification failure ends the search in IsValid instead of propagating.
            /// </summary>
            private static bool IsSignedByNext(Org.BouncyCastle.Asn1.X509.X509CertificateStructure[] certs, int i)
            {
                if (i + 1 >= certs.Length)
                {
                    return false;
                }
                try
                {
                    new Org.BouncyCastle.X509.X509Certificate(certs[i]).Verify(new Org.BouncyCastle.X509.X509Certificate(certs[i + 1]).GetPublicKey());
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Created once in the constructor and attached to every request built here.
        /// </summary>
        private CustomVerifier _customVerifyer;

        /// <summary>
        /// Store name chosen from Application.platform in the constructor.
        /// </summary>
        private string _platform;

        /// <summary>
        /// Two-letter language code set by SetLanguage.
        /// </summary>
        private string _language;

        /// <summary>
        /// Maps the error_code string of a server error body to ERROR for GetErrorCode; a code
        /// absent here, such as the "-1" of the locally built error responses, maps to UNDEFINED.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, RestAPI.ERROR> errors = new System.Collections.Generic.Dictionary<string, ERROR>() {
        { "API001", RestAPI.ERROR.API_ERR_BAD_FORMAT },
        { "API002", RestAPI.ERROR.API_ERR_BAD_JSON },
        { "API003", RestAPI.ERROR.API_ERR_MISSING_PARAM },
        { "API004", RestAPI.ERROR.API_ERR_NOT_FOUND },
        { "API005", RestAPI.ERROR.API_ERR_BAD_OWNERSHIP },
        { "API006", RestAPI.ERROR.API_ERR_INVALID_VALUE },
        { "API007", RestAPI.ERROR.API_ERR_ACHIEVEMENT_CONFLICT },
        { "API008", RestAPI.ERROR.API_ERR_UNEXPECTED },
        { "API009", RestAPI.ERROR.API_ERR_TOO_MANY_PARAMS },
        { "API010", RestAPI.ERROR.API_ERR_UNKNOWN_URI },
        { "API011", RestAPI.ERROR.API_ERR_EMAIL_CONFLICT },
        { "API012", RestAPI.ERROR.API_ERR_PARTNER_LINK_CONFLICT },
        { "API013", RestAPI.ERROR.API_ERR_LOGIN_CONFLICT },
        { "API014", RestAPI.ERROR.API_ERR_LANG_CONFLICT },
        { "API015", RestAPI.ERROR.API_ERR_WEBCARD_CONFLICT },
        { "API016", RestAPI.ERROR.API_ERR_LEADERBOARD_CONFLICT },
        { "API017", RestAPI.ERROR.API_ERR_APP_CONFLICT },
        { "API018", RestAPI.ERROR.API_ERR_FORBIDDEN_VALUE },
        { "API019", RestAPI.ERROR.API_ERR_GAME_CONFLICT },
        { "API020", RestAPI.ERROR.API_ERR_FEATURE_CONFLICT },
        { "API021", RestAPI.ERROR.API_ERR_INSUFFICIENT_SCOPE },
        { "API022", RestAPI.ERROR.API_ERR_TAG_CONFLICT },
        { "API023", RestAPI.ERROR.API_ERR_MAX_SIZE },
        { "API024", RestAPI.ERROR.API_ERR_BAD_CONTENT_TYPES },
        { "API025", RestAPI.ERROR.API_ERR_STEAM_APP_CONFLICT },
        { "API026", RestAPI.ERROR.API_ERR_PARTNER_LINK_ISSUES },
        { "API027", RestAPI.ERROR.API_ERR_OAUTH_ERROR },
        { "API028", RestAPI.ERROR.API_ERR_SHOWCASE_INVALID_JSON },
        { "API029", RestAPI.ERROR.API_ERR_SHOWCASE_GAME_CONFLICT },
        { "API030", RestAPI.ERROR.API_ERR_SHOWCASE_INVALID_PUBLICATION },
        { "API031", RestAPI.ERROR.API_ERR_BETATEST_KEYS_CONFLICT },
        { "API032", RestAPI.ERROR.API_ERR_S3_SIGNATURE_FAILURE },
        { "API033", RestAPI.ERROR.API_ERR_TAG_RECEIPT_CONFLICT },
        { "API034", RestAPI.ERROR.API_ERR_INVALID_CLIENT_ACTION },
        { "API035", RestAPI.ERROR.API_ERR_TAG_USER_RECEIPT_CONFLICT },
        { "API036", RestAPI.ERROR.API_ERR_CHALLENGE_INVALID_STAT },
        { "API037", RestAPI.ERROR.API_ERR_BUILTIN_AVATAR_CONFLICT },
        { "API038", RestAPI.ERROR.API_ERR_USER_SCOPE_ISSUES }
    };

        /// <summary>
        /// A null networkParameters is only logged here; construction still finishes, but the
        /// verifier and every request read the value, so requests need it set.
        /// </summary>
        public RestAPI(RentaBex.Common.Plugin.Domain.Data.NetworkParameters networkParameters, string gameId)
        {
            _networkParameters = networkParameters;
            GameId = gameId;
            if (_networkParameters == null)
            {
                AsmoLogger.Error(DebugModuleName, "NetworkParameters is missing (Create > NetworkParameters)", null);
            }
            _customVerifyer = new CustomVerifier(networkParameters);

            // Windows and macOS players and editors share one store string with the default case;
            // only iPhone and Android get their own.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    _platform = "steam";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    _platform = "appstore";
                    break;
                case RuntimePlatform.Android:
                    _platform = "googleplay";
                    break;
                default:
                    _platform = "steam";
                    break;
            }

            // Starts from the device's system language; a later SetLanguage call replaces it.
            SetLanguage(Application.systemLanguage);

            AsmoLogger.Info(DebugModuleName, "REST API initialized"
                    , new System.Collections.Hashtable { { "Platform", _platform }, { "Language", _language } });
        }

        #region Getter
        public string AuthenticatedUserName { get { return this.m_privateTokenUserName; } }

        /// <summary>
        /// The token getters return string.Empty rather than null when no token or no value is
        /// present, so the Has... properties only need an emptiness check.
        /// </summary>
        public string PublicAccessToken { get { return (this.m_TokensPublic != null && !string.IsNullOrEmpty(this.m_TokensPublic.access_token)) ? this.m_TokensPublic.access_token : string.Empty; } }

        public string PrivateAccessToken { get { return (this.m_TokensPrivate != null && !string.IsNullOrEmpty(this.m_TokensPrivate.access_token)) ? this.m_TokensPrivate.access_token : string.Empty; } }

        public string PrivateRefreshToken { get { return (this.m_TokensPrivate != null && !string.IsNullOrEmpty(this.m_TokensPrivate.refresh_token)) ? this.m_TokensPrivate.refresh_token : string.Empty; } }

        public bool HasPublicAccessToken { get { return !string.IsNullOrEmpty(this.PublicAccessToken); } }

        public bool HasPrivateAccessToken { get { return !string.IsNullOrEmpty(this.PrivateAccessToken); } }

        /// <summary>
        /// The &amp;&amp; order matters: a non-empty PrivateRefreshToken implies m_TokensPrivate is
        /// not null, so HasExpired is only read on an existing object.
        /// </summary>
        public bool HasValidPrivateRefreshToken { get { return !string.IsNullOrEmpty(this.PrivateRefreshToken) && this.m_TokensPrivate.HasExpired == false; } }
        #endregion

        public string GameId { get; private set; }

        /// <summary>
        /// Stores the two-letter code that LanguageHelper returns for the given SystemLanguage; the
        /// constructor calls it with the system language.
        /// </summary>
        public void SetLanguage(SystemLanguage language)
        {
            _language = LanguageHelper.Get2LetterISOCodeFromSystemLanguage(language);
        }

        /// <summary>
        /// Produces "productName/version platform/ Unity/unityVersion", so the platform segment
        /// ends in a bare slash followed by a space.
        /// </summary>
        private string GetUserAgent()
        {
            return string.Format("{0}/{1} {2}/ Unity/{3}", Application.productName, Application.version, Application.platform, Application.unityVersion);
        }

        #region Calls
        /// <summary>
        /// GET with no body; the ApiResponse callback selects the overload that unwraps the data
        /// field of the JSON reply.
        /// </summary>
        public HTTPRequest RequestCallGet(string accessToken, string endpoint, System.Action<Domain.ApiResponse> onSuccess, System.Action<Domain.RequestError> error = null)
        {
            return RequestCall(accessToken, endpoint, true, null, true, HTTPMethods.Get, onSuccess, error);
        }

        /// <summary>
        /// Overload resolution picks this one when onSuccess takes the raw response text, and the
        /// next one when it takes ApiResponse.
        /// </summary>
        public HTTPRequest RequestCallPost(string accessToken, string endpoint, bool transformParametersToJson, System.Collections.Hashtable parameters, bool useDefaultLogs, System.Action<string> onSuccess, System.Action<RentaBex.Common.Plugin.Domain.RequestError> error = null)
        {
            return RequestCall(accessToken, endpoint, transformParametersToJson, parameters, useDefaultLogs, HTTPMethods.Post, onSuccess, error);
        }

        /// <summary>
        /// Routes through the RequestCall overload that parses the reply into ApiResponseContainer
        /// and hands its data to onSuccess.
        /// </summary>
        public HTTPRequest RequestCallPost(string accessToken, string endpoint, bool transformParametersToJson, System.Collections.Hashtable parameters, bool useDefaultLogs, System.Action<Domain.ApiResponse> onSuccess, System.Action<Domain.RequestError> error = null)
        {
            return RequestCall(accessToken, endpoint, transformParametersToJson, parameters, true, HTTPMethods.Post, onSuccess, error);
        }

        /// <summary>
        /// DELETE with no body: the first RequestCall overload writes a body only for POST, so the
        /// false and null arguments do not shape the request content.
        /// </summary>
        public HTTPRequest RequestCallDelete(string accessToken, string endpoint, System.Action<Domain.ApiResponse> onSuccess, System.Action<Domain.RequestError> error = null)
        {
            return RequestCall(accessToken, endpoint, false, null, true, HTTPMethods.Delete, onSuccess, error);
        }

        /// <summary>
        /// Main request path. Its callback treats any body whose JSON has a non-empty
        /// error_description as a failure whatever the HTTP status. It reports unparsable bodies as
        /// a JSON parse error, and otherwise calls onSuccess with the raw text only when the
        /// request state is Finished.
        /// </summary>
        public HTTPRequest RequestCall(string accessToken, string endpoint, bool transformParametersToJson, System.Collections.Hashtable parameters, bool useDefaultLogs, BestHTTP.HTTPMethods httpMethod, System.Action<string> onSuccess, System.Action<Domain.RequestError> onError = null)
        {
            // new Uri throws UriFormatException before anything is sent if host plus endpoint do
            // not form a valid absolute URI.
            System.Uri uri = GetApiUri(endpoint);

            // One table serves both the send log and the reply log; the sender adds only
            // "parameters" and the reply branches add other keys, which matters because
            // Hashtable.Add throws on a duplicate key.
            System.Collections.Hashtable logParams = new System.Collections.Hashtable { { "method", httpMethod.ToString().ToUpper() }, { "uri", uri.ToString() } };
            HTTPRequest request = new HTTPRequest(uri,

                        httpMethod, (req, resp) =>
                        {
                            // A null response is reported with the locally built "No response"
                            // error, whose error_code is "-1".
                            if (resp == null)
                            {
                                AsmoLogger.Error("RestAPI.receiver", "No response", logParams);
                                OnResponseError(onError, req, CreatNoResponseErrorResponse());
                            }
                            else
                            {
                                Domain.ErrorResponse errorResponse = null;
                                bool parsed = false;
                                try
                                {
                                    // Every reply body is first read as an ErrorResponse; a body
                                    // without an error_description value fails the test below and
                                    // so reaches the success branch.
                                    errorResponse = JsonUtility.FromJson<Domain.ErrorResponse>(resp.DataAsText);
                                    parsed = true;
                                }
                                catch (System.Exception ex)
                                {
                                    Debug.LogError(ex.Message);
                                    Debug.LogError(ex.StackTrace);
                                }

                                // A server error body wins over the HTTP state: its parsed
                                // ErrorResponse is passed unchanged to onError.
                                if (errorResponse != null && !string.IsNullOrEmpty(errorResponse.error_description))
                                {
                                    if (useDefaultLogs)
                                    {
                                        logParams.Add("error_code", errorResponse.error_code);
                                        logParams.Add("error_description", errorResponse.error_description);
                                        AsmoLogger.Error("RestAPI.receiver", "Request Failure", logParams);
                                    }
                                    OnResponseError(onError, req, errorResponse);
                                }
                                else if (!parsed && errorResponse == null)
                                {
                                    // When parsing threw and no onError is given, the reply ends
                                    // here with no callback and no log beyond the exception
                                    // messages.
                                    if (onError != null)
                                    {
                                        errorResponse = CreateJSonParseErrorResponse(resp.DataAsText);
                                        OnResponseError(onError, req, errorResponse);
                                    }
                                }
                                else
                                {
                                    // Reached when parsing produced no error description, whatever
                                    // the request state; the success log is written before that
                                    // state is checked.
                                    if (useDefaultLogs)
                                    {
                                        logParams.Add("result", (resp.Data != null ? resp.Data.Length : 0) + " bytes");
                                        logParams.Add("state", req.State);
                                        logParams.Add("message", resp.Message);
                                        AsmoLogger.Info("RestAPI.receiver", "Request Success", logParams);
                                    }
                                    // A parsed but unfinished request, for example aborted or
                                    // timed out, goes to onError with the parsed object, whose
                                    // error fields may be empty.
                                    if (req.State != BestHTTP.HTTPRequestStates.Finished)
                                    {
                                        OnResponseError(onError, req, errorResponse);
                                    }
                                    else if (onSuccess != null)
                                    {
                                        onSuccess(resp.DataAsText);
                                    }
                                }
                            }
                        });

            //Set Header
            if (!string.IsNullOrEmpty(accessToken))
            {
                // The header is omitted for a null or empty token, so the same method serves
                // unauthenticated calls.
                request.AddHeader("Authorization", "bearer " + accessToken);
            }
            request.AddHeader("User-Agent", GetUserAgent());

            //Set Body
            if (httpMethod == HTTPMethods.Post)
            {
                // Only POST gets these headers and a body here; GET and DELETE are sent without
                // Content-Type even if parameters are passed.
                request.AddHeader("Cache-Control", "no-cache");

                if (transformParametersToJson)
                {
                    request.AddHeader("Content-Type", "application/json; charset=UTF-8");
                }
                else
                {
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                }
                if (parameters != null)
                {
                    if (transformParametersToJson)
                    {
                        // JSON mode serializes the whole Hashtable with MiniJSON and sends it as
                        // UTF-8 raw data.
                        string json = MiniJSON.Json.Serialize(parameters);
                        request.RawData = System.Text.Encoding.UTF8.GetBytes(json);
                    }
                    else
                    {
                        // Form mode needs string keys, because the foreach casts each key, and
                        // non-null values, because each value is sent through ToString.
                        foreach (string key in parameters.Keys)
                        {
                            request.AddField(key, parameters[key].ToString());
                        }
                    }
                }

            }

            //Set Custom Server Certificate On Every Platform
            request.CustomCertificateVerifyer = _customVerifyer;

            // The custom verifier is paired with UseAlternateSSL, the BouncyCastle-based TLS path
            // whose ICertificateVerifyer interface CustomVerifier implements.
            request.UseAlternateSSL = true;

            if (useDefaultLogs)
            {
                // Only parameter names are logged, never their values; a null table logs a null
                // entry.
                System.Collections.ArrayList parameterNames = parameters != null ? new System.Collections.ArrayList(parameters.Keys) : null;
                logParams.Add("parameters", parameterNames);
                AsmoLogger.Info("RestAPI.sender", "Sending Request", logParams);
            }
            // Both limits are read as seconds, so a parameter of 10 becomes a TimeSpan of 10
            // seconds; ConnectTimeout uses ReachServerTimeout and Timeout uses RespondTimeout.
            request.ConnectTimeout = System.TimeSpan.FromSeconds(_networkParameters.ReachServerTimeout);
            request.Timeout = System.TimeSpan.FromSeconds(_networkParameters.RespondTimeout);

            // Send starts the request and returns at once; the result arrives later in the
            // callback above, and the returned request lets callers keep track of it.
            request.Send();
            return request;
        }

        /// <summary>
        /// Variant taking a prebuilt JSON string: success is decided by status code alone (200, 201
        /// or 204), and any other status goes to onError with whatever ErrorResponse could be
        /// parsed, possibly null.
        /// </summary>
        public HTTPRequest RequestCall(string accessToken, string endpoint, BestHTTP.HTTPMethods httpMethod, string jsonData, System.Action<string> onSuccess, System.Action<Domain.RequestError> onError = null)
        {
            System.Uri uri = GetApiUri(endpoint);
            System.Collections.Hashtable logParams = new System.Collections.Hashtable { { "method", httpMethod.ToString().ToUpper() }, { "uri", uri.ToString() } };
            HTTPRequest request = new HTTPRequest(uri,
                httpMethod, (req, resp) =>
                {
                    // Both cases get the local "No response" body; the request's own state and
                    // Exception still travel in the RequestError that OnResponseError builds.
                    if (req.State != BestHTTP.HTTPRequestStates.Finished || resp == null)
                    {
                        AsmoLogger.Error("RestAPI.receiver", "No response", logParams);
                        OnResponseError(onError, req, CreatNoResponseErrorResponse());
                        return;
                    }

                    // Under HTTP a 204 carries no body, so onSuccess must expect empty text in
                    // that case.
                    if (resp.StatusCode == 204 || resp.StatusCode == 200 || resp.StatusCode == 201)
                    {
                        if (onSuccess != null)
                        {
                            onSuccess(resp.DataAsText);
                        }
                    }
                    else
                    {
                        // Parse failures are swallowed, so onError can receive a RequestError
                        // whose response is null.
                        Domain.ErrorResponse errorResponse = null;
                        try
                        {
                            errorResponse = JsonUtility.FromJson<Domain.ErrorResponse>(resp.DataAsText);
                        }
                        catch { }
                        OnResponseError(onError, req, errorResponse);
                    }
                });

            // Set Header
            if (!string.IsNullOrEmpty(accessToken))
            {
                request.AddHeader("Authorization", "bearer " + accessToken);
            }

            request.AddHeader("User-Agent", GetUserAgent());

            // Set Body
            if (httpMethod == HTTPMethods.Post || httpMethod == HTTPMethods.Put || httpMethod == HTTPMethods.Delete)
            {
                request.AddHeader("Cache-Control", "no-cache");
                request.AddHeader("Content-Type", "application/json; charset=UTF-8");
                // POST, PUT and DELETE all send jsonData as the body, so it must be non-null for
                // them, since Encoding.UTF8.GetBytes throws on a null string; other methods ignore
                // it.
                request.RawData = System.Text.Encoding.UTF8.GetBytes(jsonData);
            }

            // Set Custom Server Certificate On Every Platform
            request.CustomCertificateVerifyer = _customVerifyer;

            request.UseAlternateSSL = true;

            request.ConnectTimeout = System.TimeSpan.FromSeconds(_networkParameters.ReachServerTimeout);
            request.Timeout = System.TimeSpan.FromSeconds(_networkParameters.RespondTimeout);

            request.Send();
            return request;
        }

        /// <summary>
        /// Adapter over the string overload: a non-empty reply is parsed into ApiResponseContainer
        /// and only its data field reaches onSuccess.
        /// </summary>
        public HTTPRequest RequestCall(string accessToken, string endpoint, bool transformParametersToJson, System.Collections.Hashtable parameters, bool useDefaultLogs, BestHTTP.HTTPMethods httpMethod, System.Action<Domain.ApiResponse> onSuccess, System.Action<Domain.RequestError> error = null)
        {
            return RequestCall(accessToken, endpoint, transformParametersToJson, parameters, useDefaultLogs, httpMethod, (string response) =>
            {
                Domain.ApiResponseContainer apiResponseContainer = new Domain.ApiResponseContainer();
                // An empty reply skips parsing and passes on the data of a freshly constructed
                // container instead.
                if (!string.IsNullOrEmpty(response))
                {
                    apiResponseContainer = JsonUtility.FromJson<Domain.ApiResponseContainer>(response);
                }

                if (onSuccess != null)
                {
                    onSuccess(apiResponseContainer.data);
                }
            }, error);
        }
        #endregion Calls

        #region Auth
        public System.Uri GetApiUri(string endpoint)
        {
            return new System.Uri(string.Format("https://{0}{1}", _networkParameters.RestAPIHostName, endpoint));
        }

        /// <summary>
        /// Clears both the saved PlayerPrefs pair and the in-memory private token and login; the
        /// public token is kept.
        /// </summary>
        public void RevokePrivateAuthentication()
        {
            DeleteAuthTokenSave();

            this.m_privateTokenUserName = null;
            this.m_TokensPrivate = null;
        }

        /// <summary>
        /// The public token is only replaced in memory; passing null makes HasPublicAccessToken
        /// false.
        /// </summary>
        public void UpdatePublicToken(AuthenticationTokens token)
        {
            this.m_TokensPublic = token;
        }

        /// <summary>
        /// Revoking first deletes any earlier saved login and clears the private fields; then the
        /// new pair is stored in memory and saved under the fixed keys.
        /// </summary>
        public void UpdatePrivateToken(string login, AuthenticationTokens token)
        {
            RevokePrivateAuthentication();

            this.m_privateTokenUserName = login;
            this.m_TokensPrivate = token;

            SaveAuthTokens(login, token);

        }

        /// <summary>
        /// Writes the token data and the login under the two fixed keys, replacing any earlier
        /// save.
        /// </summary>
        private void SaveAuthTokens(string userName, AuthenticationTokens tokens)
        {
            DeleteAuthTokenSave();

            // Save
            AuthenticationTokens tokenToSave = new AuthenticationTokens(tokens);
            // Only the access token is blanked before serializing; the remaining fields, including
            // the refresh token that GetRefreshToken later reads back, are encoded and stored.
            tokenToSave.access_token = null;
            string coded = ObfuscationUtils.ObfuscateString(JsonSerializer.Serialize(tokenToSave), 0);
            PlayerPrefs.SetString(AUTH_TOKEN_DATA_PLAYER_PREFS, coded);
            PlayerPrefs.SetString(AUTH_TOKEN_USER_PLAYER_PREFS, userName);
        }

        /// <summary>
        /// Returns null when the saved login differs from userName, when no data is stored, or when
        /// decoding or deserializing throws; otherwise the tokens as saved, without access_token.
        /// </summary>
        private AuthenticationTokens LoadAuthTokens(string userName)
        {
            AuthenticationTokens decoded = null;

            if (!HasAuthTokenSave(userName))
            {
                return null;
            }

            string raw = PlayerPrefs.GetString(AUTH_TOKEN_DATA_PLAYER_PREFS);
            if (string.IsNullOrEmpty(raw))
            {
                return null;
            }
            try
            {
                raw = ObfuscationUtils.DeObfuscateString(raw, 0);
                decoded = JsonSerializer.Deserialize<AuthenticationTokens>(raw);
                return decoded;
            }
            catch { }
            return null;
        }

        private void DeleteAuthTokenSave()
        {
            PlayerPrefs.DeleteKey(AUTH_TOKEN_USER_PLAYER_PREFS);
            PlayerPrefs.DeleteKey(AUTH_TOKEN_DATA_PLAYER_PREFS);
        }

        /// <summary>
        /// True only if a login is saved and it equals userName exactly.
        /// </summary>
        private bool HasAuthTokenSave(string userName)
        {
            return PlayerPrefs.HasKey(AUTH_TOKEN_USER_PLAYER_PREFS) && PlayerPrefs.GetString(AUTH_TOKEN_USER_PLAYER_PREFS) == userName;
        }

        /// <summary>
        /// Reads PlayerPrefs, not memory, so it reflects the last saved login even before
        /// UpdatePrivateToken runs in this session.
        /// </summary>
        public bool CheckHasValidAuthTokenForUserName(string userName)
        {
            AuthenticationTokens tokens = LoadAuthTokens(userName);
            return tokens != null && tokens.HasExpired == false;
        }

        /// <summary>
        /// Returns null for a different or missing login, an empty refresh token or expired tokens;
        /// otherwise the saved refresh token.
        /// </summary>
        public string GetRefreshToken(string userName)
        {
            AuthenticationTokens tokens = LoadAuthTokens(userName);
            if (tokens == null || string.IsNullOrEmpty(tokens.refresh_token) || tokens.HasExpired)
            {
                return null;
            }

            return tokens.refresh_token;
        }
        #endregion AUTH

        /// <summary>
        /// Check if an authentication methode is required/allow of a request
        /// </summary>
        /// <param name="requestName">Name of the request</param>
        /// <param name="accessLevel">Type of the authentication</param>
        public bool CheckAccess(string requestName, ACCESS accessLevel)
        {
            // A true value means the request may proceed: ANY always passes, PUBLIC and PRIVATE
            // each need their own token, and PUBLIC_OR_PRIVATE passes with either. Example:
            // holding only a private token, PUBLIC fails and PUBLIC_OR_PRIVATE passes.
            bool hasCheckFail = accessLevel == RestAPI.ACCESS.ANY
                                    || (accessLevel == RestAPI.ACCESS.PUBLIC && HasPublicAccessToken)
                                    || (accessLevel == RestAPI.ACCESS.PRIVATE && HasPrivateAccessToken)
                                    || (accessLevel == RestAPI.ACCESS.PUBLIC_OR_PRIVATE && (HasPublicAccessToken || HasPrivateAccessToken));

            // A refused check is only logged through Log, which may print nothing depending on
            // configuration.
            if (!hasCheckFail)
            { 
                Log(requestName, "Unable to perform request. Requires access token: " + accessLevel, LOG_LEVEL.INFORMATION);
                                  
            }
            
            return hasCheckFail;
        }

        public ERROR GetErrorCode(Domain.RequestError errorData)
        {
            RestAPI.ERROR errorCode;
            // A null errorData, a null response, a null code or a code missing from errors all
            // yield UNDEFINED. Example: "API027" from CreateMissingOAuthTokenError gives
            // API_ERR_OAUTH_ERROR, and "-1" gives UNDEFINED.
            if (errorData == null || errorData.response == null || errorData.response.error_code == null || !this.errors.TryGetValue(errorData.response.error_code, out errorCode))
            {
                return RestAPI.ERROR.UNDEFINED; // Error unknown
            }
            return errorCode;
        }

        /// <summary>
        /// Central error route for the request callbacks: with no onError the failure is only
        /// logged; otherwise the request's state and exception are bundled with the response, which
        /// may be null.
        /// </summary>
        public void OnResponseError(System.Action<Domain.RequestError> onError, HTTPRequest request, Domain.ErrorResponse response)
        {
            if (onError == null)
            {
                Log("RequestCall", "No response Methode: " + request.MethodType.ToString() + " Uri: " + request.Uri, LOG_LEVEL.INFORMATION);
                return;
            }

            onError(new Domain.RequestError(request.State, request.Exception, response));
        }

        /// <summary>
        /// Builds a failure without any network call, with state Aborted and code API027, so
        /// GetErrorCode maps it to API_ERR_OAUTH_ERROR.
        /// </summary>
        public Domain.RequestError CreateMissingOAuthTokenError()
        {
            var response = new Domain.ErrorResponse();
            response.error_description = "client credentials are required";
            response.error_code = "API027";
            response.status = 400;
            response.error = "invalid_client";

            return new Domain.RequestError(HTTPRequestStates.Aborted, null, response);
        }
        /// <summary>
        /// Puts the raw unparsable body into error_description; code "-1" and status -1 mark it as
        /// locally built, and GetErrorCode returns UNDEFINED for it.
        /// </summary>
        public RentaBex.Common.Plugin.Domain.ErrorResponse CreateJSonParseErrorResponse(string dataAsText)
        {
            var error = new Domain.ErrorResponse();
            error.error_description = dataAsText;
            error.error_code = "-1";
            error.status = -1;
            error.error = "JSON parse error: Invalid value";
            return error;
        }

        /// <summary>
        /// Same -1 markers as the parse error; used when a callback gets no response or an
        /// unfinished request.
        /// </summary>
        public RentaBex.Common.Plugin.Domain.ErrorResponse CreatNoResponseErrorResponse()
        {
            var error = new Domain.ErrorResponse();
            error.error_description = "No response";
            error.error_code = "-1";
            error.status = -1;
            error.error = "No response";
            return error;
        }

        #region LOG

        /// <summary>
        /// Static, and prints nothing unless ApplicationManager exists and both debug flags in its
        /// Configuration are on. Example: Log("RequestCall", "x") prints
        /// "ServerConnection::RequestCall - x"; UNDEFINED and INFORMATION both fall to Debug.Log.
        /// </summary>
        private static void Log(string methodeName, string message = "", LOG_LEVEL logLevel = LOG_LEVEL.INFORMATION)
        {
            if (!ApplicationManager.IsInstantiated ||
                !ApplicationManager.Instance.Configuration.UseDebugLog ||
                !ApplicationManager.Instance.Configuration.UseDebugLogAsmodeeManager)
            {
                return;
            }
            string prefixMessage = "ServerConnection::" + methodeName + " - ";
            string output = prefixMessage + message;

            switch (logLevel)
            {
                case LOG_LEVEL.ERROR:
                    Debug.LogError(output);
                    break;
                case LOG_LEVEL.WARNING:
                    Debug.LogWarning(output);
                    break;
                default:
                    Debug.Log(output);
                    break;
            }
        }
        #endregion LOG
    }
}
