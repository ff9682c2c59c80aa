/*
 * Posts scores to named leaderboards per period, reads those leaderboards, and fetches rank tables
 * and a user's rank for the current game. Score submission uses the private-token wrapper and the
 * "me" path, while all reads use the public-token wrapper and the public token. Each read decodes
 * the response text as JSON into OnlineLeaderboardData or OnlineRankData and reports an unparsable
 * body as a failure with a null error. Success and failure callbacks are handed to Queue instead
 * of being called directly.
 */
using System;
using UnityEngine;
using RentaBex.Common.Plugin.Domain;
using BestHTTP.JSON;
using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Network
{
    public class LeaderboardRestAPIModule : ARestAPIModule
    {
	    #region CONST
	    /// <summary>
	    /// ToString() of these members goes straight into URL path segments, so the lowercase names
	    /// are exactly what the server receives.
	    /// </summary>
	    public enum ELeaderboardPeriod { ever, week, day }
	    public const string DebugModuleName = "LeaderBoardRestAPIModule";
	    #endregion
	    #region CONSTRUCTORS
	    public LeaderboardRestAPIModule(RestAPI restAPI) : base(restAPI)
	    {

	    }
	    #endregion

	    #region Leaderboard
	    public void PutScore(int score, ELeaderboardPeriod period, string aLeaderboardName, System.Action onSuccess = null, System.Action<RequestError> onFailure = null)
	    {
		    // Building the request is left to the private-token wrapper, whose error callback
		    // forwards to onFailure.
		    RequestWithPrivateToken(() => _RequestPutScoreLeaderboard(score, period, aLeaderboardName, onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });
	    }

	    public void GetLeaderboard(ELeaderboardPeriod period, string aLeaderboardName, System.Action<OnlineLeaderboardData> onSuccess, System.Action<RequestError> onFailure = null)
	    {
		    RequestWithPublicToken(() => _RequestGetLeaderboard(period, aLeaderboardName, onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });
	    }


	    /// <summary>
	    /// Get the full list of established or provisional ranks, from the less important to the highest.
	    /// Ranks have a name, a global rating, etc.
	    /// Plus an "is provisional" parameters, meaning the player has not played enough games to be "trusted" with his rank, so he will be ranked from top to bottom until he ranks up or down a certain amount of time.
	    /// </summary>
	    /// <param name="isProvisionalType"></param>
	    /// Set to true to get provisional ranks, false for established ranks.
	    /// <param name="onSuccess"></param>
	    /// <param name="onFailure"></param>
	    public void GetRanks(bool isProvisionalType, Action<OnlineRankData> onSuccess, Action<RequestError> onFailure = null)
	    {
		    RequestWithPublicToken(() => _RequestGetRanks(isProvisionalType, onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });
	    }

	    public void GetMyRank(System.Action<OnlineRankData.PlayerRank> onSuccess, System.Action<RequestError> onFailure = null)
	    {
		    // The id is read from the connected player at call time, so a connected player must
		    // exist when this runs; the request itself goes through GetUserRank.
		    var wwwId = AsmodeeManager2.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id;
		    GetUserRank(wwwId, onSuccess, onFailure);
	    }

	    public void GetUserRank(int wwwId, System.Action<OnlineRankData.PlayerRank> onSuccess, System.Action<RequestError> onFailure = null)
	    {
		    RequestWithPublicToken(() => _RequestGetUserRank(wwwId, onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });
	    }

	    BestHTTP.HTTPRequest _RequestPutScoreLeaderboard(int score, ELeaderboardPeriod period, string aLeaderboardName, System.Action onSuccess, System.Action<RequestError> onFailure)
	    {
		    // The body is built by concatenation; for example, score 150 gives {"score":150}.
		    var data = "{\"score\":"+score.ToString()+"}";
		    // Example: leaderboard main with period week gives /main/v1/user/me/scores/, then the
		    // game id, then /main/week.
		    var url = string.Format("/main/v1/user/me/scores/" + RestAPI.GameId + "/{0}/{1}", aLeaderboardName, period.ToString());

            // The URL and body are printed only when the application's debug logging flag is on.
            if (ApplicationManager.useDebugLog)
            {
                Debug.Log(url);
                Debug.Log(data);
            }

		    return RestAPI.RequestCall(RestAPI.PrivateAccessToken, url, BestHTTP.HTTPMethods.Put, data, (string responseText) =>
			    {
				    Queue(onSuccess);
			    },
			    (dataError) => { Queue(onFailure, dataError); });
	    }

	    BestHTTP.HTTPRequest _RequestGetLeaderboard(ELeaderboardPeriod period, string aLeaderboardName, System.Action<OnlineLeaderboardData> onSuccess, System.Action<RequestError> onFailure)
	    {
		    // The game id sits in the path ahead of leaderboard name and period, ending for
		    // example in /leaderboards/main/day for period day.
		    var url = string.Format("/main/v1/game/" + RestAPI.GameId + "/leaderboards/{0}/{1}", aLeaderboardName, period.ToString());
		    return RestAPI.RequestCall(RestAPI.PublicAccessToken, url, BestHTTP.HTTPMethods.Get, null,
				    (string responseText) =>
			    {
				    bool decodeSuccess = false;
				    Dictionary<string, object> json = Json.Decode(responseText, ref decodeSuccess) as Dictionary<string, object>;

				    if(!decodeSuccess)
				    {
					    Log("_RequestGetLeaderboard", "Could not parse JSON response!", LOG_LEVEL.WARNING);
					    Queue(onFailure, null);
					    return;
				    }
				    // The object is built inside the HTTP callback, before queuing, so only the
				    // finished result is handed to Queue.
				    var leaderboard = new OnlineLeaderboardData(json);

				    Queue(() => onSuccess.SafeInvoke(leaderboard));
			    },

			    (dataError) =>
			    {
				    Queue(onFailure, dataError);
			    }
		    );
	    }

	    BestHTTP.HTTPRequest _RequestGetRanks(bool isProvisionalType, Action<OnlineRankData> onSuccess, Action<RequestError> onFailure)
	    {
		    // The flag picks the path segment: true gives /rank/provisional and false gives
		    // /rank/established after the game id.
		    var type = isProvisionalType ? "provisional" : "established";
		    var url = string.Format("/main/v1/game/" + RestAPI.GameId + "/rank/{0}" , type);
		    return RestAPI.RequestCall(RestAPI.PublicAccessToken, url, BestHTTP.HTTPMethods.Get, null,
			    responseText =>
			    {
				    bool decodeSuccess = false;
				    // decodeSuccess only reports whether the text parsed; a valid JSON value that
				    // isn't an object still passes the check and leaves json null.
				    var json = Json.Decode(responseText, ref decodeSuccess) as Dictionary<string, object>;

				    if(!decodeSuccess)
				    {
					    Log("_RequestGetRanks", "Could not parse JSON response!", LOG_LEVEL.WARNING);
					    Queue(onFailure, null);
					    return;
				    }
				    var ranks = new OnlineRankData(json);

				    Queue(() => onSuccess.SafeInvoke(ranks));
			    },

			    dataError =>
			    {
				    Queue(onFailure, dataError);
			    }
		    );
	    }

	    BestHTTP.HTTPRequest _RequestGetUserRank(int aWWWId, Action<OnlineRankData.PlayerRank> onSuccess, Action<RequestError> onFailure)
	    {
		    var wwwId = aWWWId.ToString();
		    // The user id goes into the path; for example, 42 gives /main/v1/user/42/rank/
		    // followed by the game id, and the public token is used even for the caller's own
		    // rank.
		    var url = string.Format("/main/v1/user/{0}/rank/" + RestAPI.GameId, wwwId);
		    return RestAPI.RequestCall(RestAPI.PublicAccessToken, url, BestHTTP.HTTPMethods.Get, null,
			    responseText =>
			    {
				    bool decodeSuccess = false;
				    var json = Json.Decode(responseText, ref decodeSuccess) as Dictionary<string, object>;

				    if(!decodeSuccess)
				    {
					    Log("_RequestGetUserRank", "Could not parse JSON response!", LOG_LEVEL.WARNING);
					    Queue(onFailure, null);
					    return;
				    }
				    OnlineRankData rank = new OnlineRankData(json);

				    // The whole response is parsed as OnlineRankData, but only its m_User entry is
				    // passed to the caller.
				    Queue(() => onSuccess.SafeInvoke(rank.m_User));
			    },

			    dataError =>
			    {
				    Queue(onFailure, dataError);
			    }
		    );
	    }
	    #endregion
    }
}
