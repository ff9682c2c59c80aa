/*
 * Creates user accounts and requests password resets against the main user endpoint, both under
 * the public access token. Each public method wraps a private request builder in
 * RequestWithPublicToken, so a token failure reaches onFailure just as a server error does. Server
 * errors for account creation are mapped to ACCOUNT_CREATION_ERROR by matching fragments of the
 * lowercased error description, and every success or failure is delivered through the base Queue.
 */
namespace RentaBex.Common.Plugin.Network
{
    using RentaBex.Common.Plugin.Domain;
    using RentaBex.Common.Plugin.Utils;
    using System;

    public class AccountRestAPIModule : ARestAPIModule
    {
        public enum ACCOUNT_CREATION_ERROR
        {
            UNDEFINED,
            CONNECTIVITY_FAILURE,
            CREDENTIALS_MISSING,
            LOGIN_MISSING,
            LOGIN_INVALID_CHARACTERS,
            LOGIN_ALREADY_EXISTS,
            LOGIN_TOO_SHORT,
            PASSWORD_MISSING,
            PASSWORD_TOO_WEAK,
            EMAIL_INVALID,
            EMAIL_ALREADY_EXISTS
        }

        public const string DebugModuleName = "LoginRestAPIModule";

        public AccountRestAPIModule(RestAPI restAPI) : base(restAPI)
        {
        }

        /// <summary>
        /// A failure to obtain the public token is reported as CREDENTIALS_MISSING, with the token
        /// error passed along.
        /// </summary>
        public void CreateAccount(string login, string password, string email, bool subscribeNewsletter, Action onSuccess, Action<RequestError, ACCOUNT_CREATION_ERROR> onFailure)
        {
            RequestWithPublicToken(() =>
            {
                _RequestCreateAccount(login, password, email, subscribeNewsletter, onSuccess, onFailure);
            }, (errorData) =>
            {
                onFailure.SafeInvoke(errorData, ACCOUNT_CREATION_ERROR.CREDENTIALS_MISSING);
            });
        }

        /// <summary>
        /// Token and request failures both reach onFailure with the RequestError.
        /// </summary>
        public void ResetPassword(int userID, Action onSuccess, Action<RequestError> onFailure)
        {
            RequestWithPublicToken(() =>
            {
                _RequestResetPassword(userID, onSuccess, onFailure);
            }, (errorData) =>
            {
                onFailure.SafeInvoke(errorData);
            });
        }

        #region private

        /// <summary>
        /// Returns the HTTP request, although CreateAccount ignores it.
        /// </summary>
        private BestHTTP.HTTPRequest _RequestCreateAccount(string login, string password, string email, bool subscribeNewsletter, Action onSuccess, Action<RequestError, ACCOUNT_CREATION_ERROR> onFailure)
        {
            string url = "/main/v1/user";
            var postData = new System.Collections.Hashtable{ { "login_name", login }, { "password", password }, { "email", email }, { "newsletter", subscribeNewsletter } };
            bool forceExperimentalApi = false;

            // The log copy drops password and email so they are not written to the log, and adds
            // the full URI built from the relative path.
            System.Collections.Hashtable logParams = postData.Clone() as System.Collections.Hashtable;
            logParams.Remove("password");
            logParams.Remove("email");
            logParams.Add("uri", RestAPI.GetApiUri(url));

            AsmoLogger.Info("LoginRestAPIModule.sender", "Creating account", logParams);

            return RestAPI.RequestCallPost(RestAPI.PublicAccessToken, url, true, postData, forceExperimentalApi, (data) =>
            {
                AsmoLogger.Info("LoginRestAPIModule.receiver", "Account created", logParams);

                ApiResponseUser dataUser = new ApiResponseUser(data.user_id, data.login_name);

                Queue(onSuccess);

            }, (dataError) =>
            {
                // The error is classified inside the queued action, so the mapping runs when the
                // queue is processed.
                Queue(() =>
                {
                    onFailure.SafeInvoke(dataError, _GetAccountCreationError(dataError));
                });
            });
        }

        private BestHTTP.HTTPRequest _RequestResetPassword(int userID, Action onSuccess, Action<RequestError> onFailure)
        {
            // For userID 42 this yields "/main/v1/user/42/password", sent as a DELETE.
            string url = string.Format("/main/v1/user/{0}/password", userID);

            return RestAPI.RequestCallDelete(RestAPI.PublicAccessToken, url, (data) =>
            {
                //SUCCESS
                Queue(onSuccess);
            }, (dataError) =>
            {
                //ERROR
                Queue(onFailure, dataError);
            });
        }

        #endregion

        #region attribution errors

        /// <summary>
        /// Checks run in order and the first match wins; null errors, connectivity and credential
        /// failures are decided before the description is read, and a missing response or
        /// description gives UNDEFINED.
        /// </summary>
        private ACCOUNT_CREATION_ERROR _GetAccountCreationError(RequestError error)
        {
            if (error == null) { return ACCOUNT_CREATION_ERROR.UNDEFINED; }
            if (error.IsConnectivityFailure) { return ACCOUNT_CREATION_ERROR.CONNECTIVITY_FAILURE; }
            if (error.IsCredentialFailure) { return ACCOUNT_CREATION_ERROR.CREDENTIALS_MISSING; }
            if (error.response == null ||  error.response.error_description == null){ return ACCOUNT_CREATION_ERROR.UNDEFINED; }

            string descriptor = error.response.error_description != null ? error.response.error_description.ToLower() : null;

            // Matching is on the lowercased text, so "Invalid Email" also hits this case.
            if (descriptor.Contains("invalid email")) { return ACCOUNT_CREATION_ERROR.EMAIL_INVALID; }
            if (descriptor.Contains("invalid characters")) { return ACCOUNT_CREATION_ERROR.LOGIN_INVALID_CHARACTERS; }
            if (descriptor.Contains("login must be set")) { return ACCOUNT_CREATION_ERROR.LOGIN_MISSING; }
            if (descriptor.Contains("password too weak")) { return ACCOUNT_CREATION_ERROR.PASSWORD_TOO_WEAK; }
            if (descriptor.Contains("email already exists")) { return ACCOUNT_CREATION_ERROR.EMAIL_ALREADY_EXISTS; }
            if (descriptor.Contains("login already exists")) { return ACCOUNT_CREATION_ERROR.LOGIN_ALREADY_EXISTS; }
            if (descriptor.Contains("missing property 'password'")) { return ACCOUNT_CREATION_ERROR.PASSWORD_MISSING; }
            // This broad "invalid" test comes last so the more specific phrases above win; for
            // example the description "Invalid login" with an error code containing "API006" gives
            // LOGIN_TOO_SHORT.
            if (descriptor.Contains("invalid") && error.response.error_code.Contains("API006")) { return ACCOUNT_CREATION_ERROR.LOGIN_TOO_SHORT; }

            return ACCOUNT_CREATION_ERROR.UNDEFINED;
        }

        #endregion
    }
}
