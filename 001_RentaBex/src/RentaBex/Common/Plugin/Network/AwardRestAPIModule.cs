/*
 * Defines the award record and the calls that grant, revoke and list a user's awards. UnlockAward
 * and RemoveAward send POST and DELETE requests to the current user's awards endpoint with the
 * private token. Both carry a single award tag in a JSON body and ignore the response text.
 * GetUserAchievements uses the public token to GET one page of up to 40 awards for any user id.
 * _DecodeAchievements turns that page into AwardStructure objects. Results and errors return
 * through Queue, and a decoding failure reaches onFailure with a null error.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.JSON;
using RentaBex.Common.Plugin.Domain;

namespace RentaBex.Common.Plugin.Network
{
    /// <summary>
    /// One decoded award entry. _DecodeAchievements fills each field from the JSON key of the same
    /// name.
    /// </summary>
    [Serializable]
    public class AwardStructure
    {
        public int id;
        /// <summary>
        /// Filled with DateTime.Parse on the string form of the JSON value, so the current
        /// culture's parsing rules apply and no time-zone conversion is done.
        /// </summary>
        public DateTime awarded_cet;
        /// <summary>
        /// Parsed with Int32.Parse, so the JSON value must fit in a 32-bit signed integer or the
        /// whole decode fails.
        /// </summary>
        public Int32 awarded_ts;
        /// <summary>
        /// Stays 0 when the JSON value is null.
        /// </summary>
        public int table_id;
        /// <summary>
        /// Stays 0 when the JSON value is null.
        /// </summary>
        public int info_id;
        public string tag;
    }

    public class AwardRestAPIModule : ARestAPIModule
    {
        // =============================================================================================================
        // CONSTANTS
        // =============================================================================================================

        #region Constants

        public const string DebugModuleName = "AccountRestAPI";

        #endregion

        // =============================================================================================================
        // CONSTRUCTOR
        // =============================================================================================================

        #region Constructor

        public AwardRestAPIModule(RestAPI restAPI)
            : base(restAPI)
        {
        }

        #endregion

        // =============================================================================================================
        // REQUESTS LOGIC - ACHIEVEMENTS
        // =============================================================================================================

        #region Requests logic

        public void UnlockAward(string award, Action onSuccess = null, Action<RequestError> onFailure = null)
        {
            // Runs the POST inside RequestWithPrivateToken. onSuccess and onFailure may both be
            // left null by callers.
            RequestWithPrivateToken(new Action(
                                        () =>
                                        {
                                            _RequestUnlockAward(award, onSuccess, onFailure);
                                        }),
                                    new Action<RequestError>(
                                        (dataError) =>
                                        {
                                            Queue(onFailure, dataError);
                                        }
                                    )
            );
        }

        /// <summary>
        /// Same flow as UnlockAward, with DELETE and the same body shape.
        /// </summary>
        public void RemoveAward(string award, Action onSuccess = null, Action<RequestError> onFailure = null)
        {
            RequestWithPrivateToken(new Action(
                                        () =>
                                        {
                                            _RequestRemoveAward(award, onSuccess, onFailure);
                                        }),
                                    new Action<RequestError>(
                                        (dataError) =>
                                        {
                                            Queue(onFailure, dataError);
                                        }
                                    )
            );
        }

        /// <summary>
        /// Reads any user's awards by numeric id, so it uses the public token rather than the
        /// private one.
        /// </summary>
        public void GetUserAchievements(int userWWWId, Action<List<AwardStructure>> onSuccess,
                                        Action<RequestError> onFailure = null)
        {
            RequestWithPublicToken(new Action(
                                       () =>
                                       {
                                           _RequestGetAchievements(userWWWId, onSuccess, onFailure);
                                       }),
                                   new Action<RequestError>(
                                       (dataError) =>
                                       {
                                           Queue(onFailure, dataError);
                                       }
                                    )
            );
        }

        private HTTPRequest _RequestUnlockAward(string aAward, Action onSuccess, Action<RequestError> onFailure)
        {
            string uri = "/main/v1/user/me/awards";
            // The body always names exactly one award, e.g. {"achievements":[{"achievement":
            // "first_win" }]}, though the array form could hold more.
            string body = "{ \"achievements\":[{\"achievement\": \"" + aAward + "\" }]}";

            return RestAPI.RequestCall(
                RestAPI.PrivateAccessToken,
                uri,
                HTTPMethods.Post,
                body,
                responseText =>
                {
                    // The response text is not inspected. Any response the transport treats as
                    // success counts as unlocked.
                    Queue(onSuccess);
                },
                dataError => 
                { 
                    Queue(onFailure, dataError);
                });
        }

        private HTTPRequest _RequestRemoveAward(string aAward, Action onSuccess, Action<RequestError> onFailure)
        {
            string uri = "/main/v1/user/me/awards";
            // The body is identical to the unlock request; only the DELETE method distinguishes
            // removal.
            string body = "{\"achievements\":[{\"achievement\": \"" + aAward + "\" }]}";

            return RestAPI.RequestCall(
                RestAPI.PrivateAccessToken,
                uri,
                HTTPMethods.Delete,
                body,
                responseText =>
                {
                    Queue(onSuccess);
                },
                dataError => 
                { 
                    Queue(onFailure, dataError);
                });
        }

        private HTTPRequest _RequestGetAchievements(int PlayerWWWId, Action<List<AwardStructure>> onSuccess,
                                                    Action<RequestError> onFailure)
        {
            // Example: id 42 yields "/main/v1/user/42/awards?game=<GameId>&offset=0&limit=40".
            // Only the first 40 awards are ever requested, and escaping the digits of an int
            // leaves them unchanged.
            string uri = String.Format("/main/v1/user/{0}/awards?game={1}&offset={2}&limit={3}",
                                       Uri.EscapeDataString(PlayerWWWId.ToString()), RestAPI.GameId, 0, 40);

            return RestAPI.RequestCall(
                RestAPI.PublicAccessToken,
                uri,
                false,
                null,
                false,
                HTTPMethods.Get,
                responseText =>
                {
                    List<AwardStructure> achievements = _DecodeAchievements(responseText);
                    // Null means the payload could not be decoded. An empty list is a valid
                    // success with no awards.
                    if (achievements == null)
                    {
                        Queue(onFailure, null);
                        return;
                    }

                    // The success call is wrapped in a lambda so the decoded list reaches
                    // onSuccess through Queue.
                    Queue(new Action(
                              () =>
                              {
                                  onSuccess.SafeInvoke(achievements);
                              }
                          )
                    );
                },
                dataError => 
                { 
                    Queue(onFailure, dataError);
                });
        }

        /// <summary>
        /// All-or-nothing decoding. It returns null if the JSON fails to parse or any entry is
        /// malformed, otherwise a list in server order.
        /// </summary>
        private List<AwardStructure> _DecodeAchievements(string aJsonData)
        {
            bool decodingSuccess = false;
            var decodedObject = Json.Decode(aJsonData, ref decodingSuccess) as Dictionary<string, object>;

            if (decodingSuccess == false)
                return null;

            var achievements = new List<AwardStructure>();
            // The catch turns a missing key (KeyNotFoundException), a failed cast (null reference)
            // or a Parse error into null. So one bad entry discards the whole list.
            try
            {
                var data = decodedObject["data"] as Dictionary<string, object>;
                // Expects the shape {"data":{"awards":[{...}, ...]}} with the awards array decoded
                // as a List<object>.
                var list_user_achievements = data["awards"] as List<System.Object>;

                int size = list_user_achievements.Count;
                for (int i = 0; i < size; i++)
                {
                    var user_achievement = list_user_achievements[i] as Dictionary<string, object>;
                    var achievement = new AwardStructure();
                    // Values are converted with ToString and then parsed. That accepts whatever
                    // boxed numeric or string type the JSON decoder produced, as long as its text
                    // form is an integer.
                    achievement.id = Int32.Parse(user_achievement["id"].ToString());
                    achievement.awarded_cet = DateTime.Parse(user_achievement["awarded_cet"].ToString());
                    achievement.awarded_ts = Int32.Parse(user_achievement["awarded_ts"].ToString());
                    // The "info_id" key must exist even though its value may be null. A null value
                    // leaves the field at 0.
                    if (user_achievement["info_id"] != null)
                    {
                        achievement.info_id = Int32.Parse(user_achievement["info_id"].ToString());
                    }
                    if (user_achievement["table_id"] != null)
                    {
                        achievement.table_id = Int32.Parse(user_achievement["table_id"].ToString());
                    }
                    // "tag" must be present and non-null. A null tag throws inside the try and
                    // voids the whole list.
                    achievement.tag = user_achievement["tag"].ToString();
                    achievements.Add(achievement);
                }
            }
            catch
            {
                return null;
            }


            return achievements;
        }

        #endregion
    }
}
