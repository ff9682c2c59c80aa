/*
 * Reads, writes and deletes per-user game data stored under the current game id. Reading another
 * user's data by numeric id goes through the public-token wrapper with the public token. Reading,
 * posting or deleting one's own data uses the private-token wrapper, the "me" path segment and the
 * private token. Post and delete first compare the given user name with the authenticated one and
 * fail without any request on a mismatch. All outcomes reach the caller through Queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RentaBex.Common.Plugin.Domain;
using BestHTTP.JSON;

namespace RentaBex.Common.Plugin.Network
{
    public class GameDataRestAPIModule : ARestAPIModule
    {
	    #region CONST
	    public const string DebugModuleName = "GetGameDataRestAPIModule";
	    #endregion
	    #region CONSTRUCTORS
	    public GameDataRestAPIModule(RestAPI restAPI) : base(restAPI)
	    {

	    }
	    #endregion

	    #region GameData

	    public void GetGameData(System.Action<Dictionary<string, object>> onSuccess, System.Action<RequestError> onFailure)
	    {
		    // This overload always reads the caller's own data, exactly as GetSelfGameData does.
		    GetSelfGameData(onSuccess, onFailure);
	    }

	    public void GetGameData(int wwwId, System.Action<Dictionary<string, object>> onSuccess, System.Action<RequestError> onFailure = null)
	    {
		    RequestWithPublicToken(() => _RequestGetGameData(wwwId, false, onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });
	    }

	    public void GetSelfGameData(System.Action<Dictionary<string, object>> onSuccess, System.Action<RequestError> onFailure = null)
	    {
		    RequestWithPrivateToken(() => _RequestGetGameData(-1, true, onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });

	    }

	    public void PostGameData(string userName, string data, System.Action onSuccess = null, System.Action<RequestError> onFailure = null)
	    {
		    // On a mismatch an error is logged, onFailure is queued with a null RequestError, and
		    // no request is sent.
		    if (userName != RestAPI.AuthenticatedUserName)
		    {
			    Debug.LogError ("Should never post data if userName in DataProfile doesn't match authenticatedUserName");
			    Queue (onFailure, null);
			    return;
		    }
		    RequestWithPrivateToken(() => _RequestPostGameData(data, onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });
	    }

	    public void DeleteGameData(string userName, List<int> gameIds, System.Action onSuccess = null, System.Action<RequestError> onFailure = null)
	    {
		    // Same guard as PostGameData: a mismatched name fails with a null error before any
		    // request.
		    if (userName != RestAPI.AuthenticatedUserName)
		    {
			    Debug.LogError ("Should never delete data if userName in DataProfile doesn't match authenticatedUserName");
			    Queue (onFailure, null);
			    return;
		    }
		    RequestWithPrivateToken(() => _RequestDeleteGameData(gameIds, onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });
	    }

	    BestHTTP.HTTPRequest _RequestGetGameData(int aWWWId, bool isSelf, System.Action<Dictionary<string, object>> onSuccess, System.Action<RequestError> onFailure)
	    {
		    // The -1 passed by GetSelfGameData is not used, because isSelf selects "me" instead;
		    // for example, id 42 with isSelf false gives /main/v1/user/42/data/ followed by the
		    // game id.
		    var id = isSelf ? "me" : aWWWId.ToString();
		    var url = string.Format("/main/v1/user/{0}/data/" + RestAPI.GameId, id);
		    // Self reads use the private token and reads by id the public one, matching the
		    // wrapper each public method goes through.
		    var token = isSelf ? RestAPI.PrivateAccessToken : RestAPI.PublicAccessToken;
		    return RestAPI.RequestCall(token, url, true, null, true, BestHTTP.HTTPMethods.Get,
			    (string responseText) =>
			    {
				    bool decodeSuccess = false;
				    Dictionary<string, object> json = Json.Decode(responseText, ref decodeSuccess) as Dictionary<string, object>;

				    // A body that isn't valid JSON is logged with its text and reported as a
				    // failure with a null error.
				    if(!decodeSuccess)
				    {
					    Log("_RequestGetGameData", "Could not parse JSON response: text = \n" + responseText, LOG_LEVEL.WARNING);
					    Queue(onFailure, null);
					    return;
				    }

				    try {

					    Dictionary<string, object> gameData = null;

					    var data =  json["data"] as Dictionary<string, object>;
					    // If the data object has no entry for this game id, gameData stays null
					    // and success is still reported, with null.
					    if (data.ContainsKey(RestAPI.GameId)){
						    gameData = data[RestAPI.GameId] as Dictionary<string, object>;
					    }

					    Queue(() => onSuccess.SafeInvoke(gameData));
				    } catch { // error parsing data ? Weird...
						Queue(onFailure, null);
				    }
			    },

			    (dataError) =>
			    {
				    Queue(onFailure, dataError);
			    }
		    );
	    }

	    BestHTTP.HTTPRequest _RequestPostGameData(string data, System.Action onSuccess, System.Action<RequestError> onFailure)
	    {
		    // The data string is sent unchanged as the POST body; the response text is ignored and
		    // onSuccess gets no arguments.
		    return RestAPI.RequestCall(RestAPI.PrivateAccessToken, "/main/v1/user/me/data/" + RestAPI.GameId, BestHTTP.HTTPMethods.Post, data, (string responseText) =>
			    {
				    Queue(onSuccess);
			    },
			    (dataError) => { Queue(onFailure, dataError); });
	    }

	    BestHTTP.HTTPRequest _RequestDeleteGameData(List<int> gameIds, System.Action onSuccess, System.Action<RequestError> onFailure)
	    {
		    // The ids are sent as a JSON array in the DELETE body; for example, ids 3 and 7 become
		    // [3,7].
		    var json = Json.Encode(gameIds.ToArray());
		    return RestAPI.RequestCall(RestAPI.PrivateAccessToken, "/main/v1/user/me/data/" + RestAPI.GameId, BestHTTP.HTTPMethods.Delete, json, (string responseText) =>
			    {
				    Queue(onSuccess);
			    },
			    (dataError) => { Queue(onFailure, dataError); });
	    }
	    #endregion
    }
}
