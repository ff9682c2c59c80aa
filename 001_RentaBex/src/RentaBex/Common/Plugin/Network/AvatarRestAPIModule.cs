/*
 * Fetches a player's avatar URL. GetAvatarURL passes RequestWithPublicToken two lambdas: one that
 * runs _RequestGetAvatarURL and one that forwards errors. _RequestGetAvatarURL sends a GET to
 * /main/v1/user/{id} with the public access token. It then walks the decoded JSON from "data" to
 * "user" to "avatar" and returns the string through Queue. Unparsable JSON, absent keys and
 * transport errors are all sent to onFailure through Queue.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.JSON;
using RentaBex.Common.Plugin.Domain;

namespace RentaBex.Common.Plugin.Network
{
    public class AvatarRestAPIModule : ARestAPIModule
    {
        // =============================================================================================================
        // CONSTANTS
        // =============================================================================================================

        #region Constants

        public const string DebugModuleName = "AvatarRestAPIModule";

        #endregion

        // =============================================================================================================
        // CONSTRUCTOR
        // =============================================================================================================

        #region Constructor

        public AvatarRestAPIModule(RestAPI restAPI)
            : base(restAPI)
        {
        }

        #endregion

        // =============================================================================================================
        // REQUESTS LOGIC - AVATAR
        // =============================================================================================================

        #region Requests logic

        public void GetAvatarURL(int PlayerWWWId, Action<string> onSuccess, Action<RequestError> onFailure = null)
        {
            // The real request is deferred into a lambda for RequestWithPublicToken. The lambda's
            // return value is discarded, so callers get no HTTPRequest handle to track or abort.
            RequestWithPublicToken(new Action(
                                       () =>
                                       {
                                           _RequestGetAvatarURL(PlayerWWWId, onSuccess, onFailure);
                                       }),
                                   new Action<RequestError>(
                                       (dataError) =>
                                       {
                                           // Errors raised before the request is made go to the
                                           // caller the same way as response errors.
                                           Queue(onFailure, dataError);
                                       }
                                    )
            );
        }

        private HTTPRequest _RequestGetAvatarURL(int PlayerWWWId, Action<string> onSuccess,
                                                 Action<RequestError> onFailure)
        {
            return RestAPI.RequestCall(
                RestAPI.PublicAccessToken,
                "/main/v1/user/" + PlayerWWWId,
                true,
                null,
                true,
                HTTPMethods.Get,
                responseText =>
                {
                    bool decodingSuccess = false;
                    // Json.Decode reports success through the ref flag, and the result is cast
                    // with "as". So a well-formed response whose top level is not an object leaves
                    // decodedObject null.
                    var decodedObject = Json.Decode(responseText, ref decodingSuccess) as Dictionary<string, object>;

                    if (decodingSuccess == false)
                    {
                        ARestAPIModule.Log("_RequestGetAvatarURL", "Could not parse json",
                                           ARestAPIModule.LOG_LEVEL.INFORMATION);
                        // The failure callback gets a null RequestError here, so onFailure
                        // handlers must accept null.
                        Queue(onFailure, null);
                        return;
                    }

                    // The expected shape is {"data":{"user":{"avatar":"<url>"}}}. Each level is
                    // tested with ContainsKey before it is read, except "data".
                    var data = decodedObject["data"] as Dictionary<string, object>;
                    if (data.ContainsKey("user"))
                    {
                        var data_user = data["user"] as Dictionary<string, object>;
                        if (data_user.ContainsKey("avatar"))
                        {
                            // Success goes through Queue like the failure paths, not straight from
                            // inside the response lambda.
                            Queue(new Action(
                                      () =>
                                      {
                                          // The cast requires the avatar value to be a JSON
                                          // string. Any other type throws instead of reaching
                                          // onFailure.
                                          onSuccess.SafeInvoke((string) data_user["avatar"]);
                                      }
                                  )
                            );
                            // Returning here keeps the success path from also queuing the failure
                            // below.
                            return;
                        }
                    }
                    // Reached when "user" or "avatar" is absent, again with a null error.
                    Queue(onFailure, null);
                },
                dataError => 
                { 
                    // HTTP or server errors pass the RequestError built by RestAPI through
                    // unchanged.
                    Queue(onFailure, dataError);
                });
        }

        #endregion
    }
}
