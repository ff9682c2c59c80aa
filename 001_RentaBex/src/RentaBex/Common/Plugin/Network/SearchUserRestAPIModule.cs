/*
 * Looks up a single user by email or by login, optionally as a prefix match, using the public
 * token. Both searches build an escaped query string and share one request path. That path checks
 * public access, issues a GET to the users endpoint and reports only the first matching user.
 */
using System;
using BestHTTP.JSON;
using RentaBex.Common.Plugin.Domain;
using UnityEngine;

namespace RentaBex.Common.Plugin.Network
{
    public class SearchUserRestAPIModule : ARestAPIModule
    {
        public const string DebugModuleName = "SearchUserRestAPIModule";

        public SearchUserRestAPIModule(RestAPI restAPI) : base(restAPI)
        {
        }

        #region Search User

        public void SearchByMail(string email, Action<ApiResponseUser> onSuccess, Action<RequestError> onFailure = null)
        {
            RequestWithPublicToken(() => _RequestSearchByEmail(email, onSuccess, onFailure), dataError => { Queue(onFailure, dataError); });
        }

        public void SearchByLogin(string login, bool useWildcardAtTheEnd, Action<ApiResponseUser> onSuccess, Action<RequestError> onFailure = null)
        {
            RequestWithPublicToken(() => _RequestSearchByLogin(login, useWildcardAtTheEnd, onSuccess, onFailure), dataError => { Queue(onFailure, dataError); });
        }

        BestHTTP.HTTPRequest _RequestSearchByEmail(string email, Action<ApiResponseUser> onSuccess, Action<RequestError> onFailure)
        {
            // The email is percent-escaped so characters such as + or & stay inside the query
            // value.
            var query = string.Format("email={0}", Uri.EscapeDataString(email));
            return _RequestSearchUser(query, onSuccess, onFailure);
        }

        BestHTTP.HTTPRequest _RequestSearchByLogin(string login, bool useWildcardAtTheEnd, Action<ApiResponseUser> onSuccess, Action<RequestError> onFailure)
        {
            // Escaping % yields %25, which the server decodes back to a literal % after the login;
            // for example, ann with the flag set gives login=ann%25.
            var wildcard = useWildcardAtTheEnd ? Uri.EscapeDataString ("%") : String.Empty;
            var query = string.Format("login={0}{1}", Uri.EscapeDataString(login), wildcard);
            return _RequestSearchUser(query, onSuccess, onFailure);
        }

        BestHTTP.HTTPRequest _RequestSearchUser(string query, Action<ApiResponseUser> onSuccess, Action<RequestError> onFailure)
        {
            // Without public access this returns null, and neither callback is called from here.
            if (!RestAPI.CheckAccess ("_RequestSearchUser", RestAPI.ACCESS.PUBLIC)) {
                return null;
            }

            var url = "/main/v1/users?" + query;
            return RestAPI.RequestCallGet(
                RestAPI.PublicAccessToken,
                url,
                data =>
                {
                    // Only the first match is passed on; an empty users array is reported as a
                    // failure with a null error.
                    if (data.users.Length > 0)
                        Queue(() => onSuccess.SafeInvoke(data.users[0]));
                    else
                        Queue(onFailure, null);
                },

                dataError => { Queue(onFailure, dataError); });
        }
        #endregion
    }
}
