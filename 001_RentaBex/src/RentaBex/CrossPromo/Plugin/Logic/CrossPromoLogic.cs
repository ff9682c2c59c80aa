/*
 * Drives cross-promo content: it tracks the connection to the public REST API and loads banner,
 * more-games and interstitial data in coroutines hosted by CoreApplication. Each loader first
 * checks for a public access token; without one it reads straight from the offline cache. With a
 * token it hands WebChecker.WebRequest an online action that calls the REST module and a fallback
 * that reads the offline cache. Results from every path go through OnGetBanner or
 * OnGetGroupProduct, which store them in the memory cache and raise the matching event for
 * subscribers. Init is meant to be called first to start connecting.
 */
using System;
using System.Collections;
using NordadexNet.Foundation;
using RentaBex.CrossPromo.Plugin.Domain;
using RentaBex.CrossPromo.Plugin.Manager;
using RentaBex.CrossPromo.Plugin.Utils;
using RentaBex.CrossPromo.Plugin.View;

namespace RentaBex.CrossPromo.Plugin.Logic
{
    public class CrossPromoLogic : IDisposable
    {
        public enum RestAPIConnectionStatus
        {
            NotConnected,
            WaitingConnection,
            Connected
        }

        public event Action ConnectedEvent;
        public event Action DisconnectedEvent;
        public event Action<Product> ReceivingBannerEvent;
        public event Action<GroupProduct> ReceivingGroupProductEvent;

        private CrossPromoView _crossPromoView;
        /// <summary>
        /// A public field that starts at NotConnected, the first enum member, which is why Init
        /// leads to a connection attempt.
        /// </summary>
        public RestAPIConnectionStatus ConnectionStatus;

        public CrossPromoLogic(CrossPromoView view)
        {
            _crossPromoView = view;
        }

        #region Connection
        /// <summary>
        /// Method to call first
        /// Will initialize the logic
        /// </summary>
        public void Init()
        {
            // With the default NotConnected status this toggle resolves to Connect.
            ToggleConnection();
        }

        public void ToggleConnection()
        {
            switch (ConnectionStatus)
            {
                case RestAPIConnectionStatus.NotConnected:
                // A pending attempt is not treated as connected, so toggling while waiting starts
                // another Connect call.
                case RestAPIConnectionStatus.WaitingConnection:
                    Connect();
                    break;
                case RestAPIConnectionStatus.Connected:
                    Disconnect();
                    break;
            }
        }

        public void Connect()
        {
            // Set before the API call so that a toggle during the attempt connects again rather
            // than disconnecting.
            ConnectionStatus = RestAPIConnectionStatus.WaitingConnection;
            RestAPIManager.CommonRestAPIModule.ConnectToPublicAPI(
                () =>
                {
                    ConnectionStatus = RestAPIConnectionStatus.Connected;

                    if (ConnectedEvent != null)
                    {
                        ConnectedEvent();
                    }
                },
                (error) =>
                {
                    // The error value is not inspected; any failure resets the status and raises
                    // DisconnectedEvent through Disconnect.
                    Disconnect();
                }
            );
        }

        public void Disconnect()
        {
            // Only the local status changes here; no call is made to the REST API.
            ConnectionStatus = RestAPIConnectionStatus.NotConnected;

            if (DisconnectedEvent != null)
            {
                DisconnectedEvent();
            }
        }
        #endregion

        #region Cross-promo requests
        /// <summary>
        /// Request for banner
        /// </summary>
#pragma warning disable 0618
		public void BannerRequest()
        {
            // The coroutine runs on the CoreApplication instance because this class is not a
            // MonoBehaviour.
            CoreApplication.Instance.StartCoroutine(_LoadBannerCoroutine());
        }

        private IEnumerator _LoadBannerCoroutine()
        {
            // No public token means no successful connection yet, so the network is skipped and
            // the cached banner is used directly.
            if (!RestAPIManager.RestAPI.HasPublicAccessToken)
            {
                //no connection with the server since last time, load cache is there is one.
                OnGetBanner(CrossPromoCacheManager.LoadBannerOffline());
                yield break;
            }
            // Either delegate ends in OnGetBanner, so subscribers get a banner from the web or
            // from the offline cache.
            yield return WebChecker.WebRequest(
                () =>
                {
                    //if connection, call web and save the cache
                    RestAPIManager.CrossPromoRestAPIModule.GetBanner(
                    OnGetBanner
                    , null);
                }
                , () =>
                {
                    OnGetBanner(CrossPromoCacheManager.LoadBannerOffline());
                }
            );
        }

        /// <summary>
        /// Request for More Game (with given filters)
        /// </summary>
        /// <param name="moreGamefilters"></param>
        public void MoreGameRequest(MoreGamesFilters moreGamefilters)
        {
            // The column count is read from the view when the request starts and stays fixed for
            // that coroutine.
            CoreApplication.Instance.StartCoroutine(LoadMoreGame(_crossPromoView.NbColumns, moreGamefilters));
        }
        /// <summary>
        /// More Game Coroutine
        /// </summary>
        /// <param name="nbColumns"></param>
        /// <param name="moreGamefilters"></param>
        /// <returns></returns>
        public IEnumerator LoadMoreGame(int nbColumns, MoreGamesFilters moreGamefilters)
        {
            // Same token check as the banner: without one, the filtered offline data is returned
            // and the coroutine ends.
            if (!RestAPIManager.RestAPI.HasPublicAccessToken)
            {
                OnGetGroupProduct(CrossPromoCacheManager.LoadMoreGameOffline(nbColumns,moreGamefilters));
                yield break;
            }
            yield return WebChecker.WebRequest(
                () =>
                {
                    RestAPIManager.CrossPromoRestAPIModule.GetMoreGames(
                    moreGamefilters,
                    nbColumns,
                    OnGetGroupProduct
                    , null);
                }
                , () =>
                {
                    OnGetGroupProduct(CrossPromoCacheManager.LoadMoreGameOffline(nbColumns, moreGamefilters));
                }
            );
        }

        /// <summary>
        /// InterstitialRequest
        /// </summary>
        public void InterstitialRequest()
        {
            // Uses the view's column count, as the more-games request does.
            CoreApplication.Instance.StartCoroutine(LoadInterstitial(_crossPromoView.NbColumns));
        }

        /// <summary>
        /// Interstitial Coroutine
        /// </summary>
        /// <returns></returns>
        public IEnumerator LoadInterstitial(int nbColumns)
        {
            // Offline interstitial data is sized by the same column count the online request would
            // use.
            if (!RestAPIManager.RestAPI.HasPublicAccessToken)
            {
                OnGetGroupProduct(CrossPromoCacheManager.LoadInterstitialOffline(nbColumns));
                yield break;
            }
            yield return WebChecker.WebRequest(
            () =>
            {
                RestAPIManager.CrossPromoRestAPIModule.GetInterstitial(
                nbColumns,
                OnGetGroupProduct
                , null);
            }
            , () =>
            {
                OnGetGroupProduct(CrossPromoCacheManager.LoadInterstitialOffline(nbColumns));
            }
            );
        }
        #endregion

        /// <summary>
        /// Raises the get banner event.
        /// </summary>
        /// <param name="banner">Banner.</param>
        private void OnGetBanner(Product banner)
        {
            // Results loaded from the offline cache are saved back as well; this write stays in
            // memory and keeps earlier entries.
            CrossPromoCacheManager.SaveBannerInCache(banner, useDiskSpace: false, clearPreviousCache: false);

            if (ReceivingBannerEvent != null)
            {
                ReceivingBannerEvent(banner);
            }
        }

        private void OnGetGroupProduct(GroupProduct groupProduct)
        {
            // Banner and group results share this path, so more-games and interstitial responses
            // both raise ReceivingGroupProductEvent.
            CrossPromoCacheManager.SaveGroupProductInCache(groupProduct, useDiskSpace: false);

            if (ReceivingGroupProductEvent != null)
            {
                ReceivingGroupProductEvent(groupProduct);
            }
        }

        /// <summary>
        /// The class holds no resources of its own, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
