/*
 * Fetches cross-promotion content from showcase endpoints: a single banner product, a "more games"
 * product group and an interstitial product group. The constructor sets a store identifier from
 * the runtime platform and a language code from the system language, and every URL is built from
 * both. Each public Get method hands a request-building lambda to the base class's public-token
 * wrapper, and any error from that step is queued to onFailure. The private builders issue a GET
 * with the public access token, wrap the parsed response, and pass results or errors through Queue
 * rather than calling back directly.
 */
using System;
using UnityEngine;
using RentaBex.CrossPromo.Plugin.Domain;
using RentaBex.Common.Plugin.Domain;
using RentaBex.Common.Plugin.Utils;
namespace RentaBex.Common.Plugin.Network
{
	public class CrossPromoRestAPIModule : ARestAPIModule
	{

		#region CONST
		public enum ProductType { Banner, MoreGames, Interstitial }
		public const string DebugModuleName = "CrossPromoRestAPIModule";
		#endregion

		#region VARS
        /// <summary>
        /// Store identifier used as the first path segment of every showcase URL; set once in the
        /// constructor.
        /// </summary>
        string _plateform;
        string _language;
		#endregion

        #region CONSTRUCTORS
        public CrossPromoRestAPIModule(RestAPI restAPI) : base(restAPI)
		{
            // Read once at construction, so a later change of system language doesn't reach this
            // instance.
            _language =  LanguageHelper.Get2LetterISOCodeFromSystemLanguage(Application.systemLanguage); 

            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    _plateform = "appstore";
                    break;
                case RuntimePlatform.Android:
                    _plateform = "googleplay";
                    break;
                // Any platform other than iPhone player and Android, including editor and desktop
                // players, ends up here.
                default:
                    // steam
                    _plateform = "steam";
                    break;
            }
		}
        #endregion

        #region GameData
        public void GetBanner(System.Action<Product> onSuccess, System.Action<RequestError> onFailure = null)
        {
            // The request isn't built here: the lambda goes to the base wrapper to run, and the
            // wrapper's error callback forwards its error to onFailure through Queue.
            RequestWithPublicToken(() => _RequestBanner(onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });
        }

        public void GetMoreGames(MoreGamesFilters moreGamesFilters, int nbCol, System.Action<GroupProduct> onSuccess, System.Action<RequestError> onFailure = null)
        {
            RequestWithPublicToken(() => _RequestMoreGames(moreGamesFilters, nbCol, onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });
        }

        public void GetInterstitial(int nbCol, System.Action<GroupProduct> onSuccess, System.Action<RequestError> onFailure = null)
        {
            RequestWithPublicToken(() => _RequestInterstitial(nbCol, onSuccess, onFailure), (dataError) => { Queue(onFailure, dataError); });
        }

        BestHTTP.HTTPRequest _RequestBanner(System.Action<Product> onSuccess, System.Action<RequestError> onFailure)
        {
            // Example: on Android with a language code of fr this yields
            // /main/v2/showcase/banner/googleplay/fr/, trailing slash included.
            string url = string.Format("/main/v2/showcase/banner/{0}/{1}/",_plateform, _language);
            return RestAPI.RequestCallGet(
                RestAPI.PublicAccessToken,
                url,
               (ApiResponse data) =>
               {
                   // Only the product field of the parsed response is passed on, and the callback
                   // is queued rather than invoked inside the HTTP callback.
                   Queue(() => onSuccess.SafeInvoke(data.product));
               },
               (dataError) =>
               {
                   Queue(onFailure, dataError);
               }
                );
        }

        BestHTTP.HTTPRequest _RequestMoreGames(MoreGamesFilters moreGamesFilters, int nbCol, System.Action<GroupProduct> onSuccess, System.Action<RequestError> onFailure)
        {
            // The filter's enum name is lowercased into the tag parameter; for example, None with
            // nbCol 3 on Android in fr gives
            // /main/v2/showcase/games/googleplay/fr/?tag=none&nbcol=3.
            string url = string.Format("/main/v2/showcase/games/{0}/{1}/?tag={2}&nbcol={3}", _plateform, _language, moreGamesFilters.ToString().ToLower(), nbCol);
            return RestAPI.RequestCallGet(
                RestAPI.PublicAccessToken,
                url,
               (ApiResponse data) =>
               {
                   GroupProduct groupP = new GroupProduct();
                   // The requested filter is copied onto the result so the receiver can tell which
                   // tag the product list belongs to.
                   groupP.Filters = moreGamesFilters;
                   groupP.products = data.products;

                   Queue(() => onSuccess.SafeInvoke(groupP));
               },
               (dataError) =>
               {
                   Queue(onFailure, dataError);
               }
                );
        }
        

        BestHTTP.HTTPRequest _RequestInterstitial(int nbCol, System.Action<GroupProduct> onSuccess, System.Action<RequestError> onFailure)
        {
            string url = string.Format("/main/v2/showcase/interstitial/{0}/{1}/?nbcol={2}", _plateform, _language, nbCol);
            return RestAPI.RequestCallGet(
                RestAPI.PublicAccessToken,
                url,
               (ApiResponse data) =>
               {
                   GroupProduct groupP = new GroupProduct();
                   groupP.products = data.products;
                   // Interstitials are requested without a tag, so the group is marked with the
                   // None filter.
                   groupP.Filters = MoreGamesFilters.None;

                   Queue(() => onSuccess.SafeInvoke(groupP));
               },
               (dataError) =>
               {
                   Queue(onFailure, dataError);
               }
                );
        }
        #endregion
    }
}
