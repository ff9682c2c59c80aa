/*
 * Unity component that builds analytics records for screen navigation and ad display. Awake fills
 * a shared header dictionary with the environment, first party, trial flag, screen resolution and
 * owned DLC, using the platform and the save data; the public setters can change any header later.
 * Each tracking call builds an item from that dictionary, adds its own fields, writes a debug log
 * through AsmoLogger and queues the item on CoreApplication's EventManager for AnalyticsEvent
 * subscribers. Screen tracking keeps the previous screen name, running counters and a timer based
 * on Time.unscaledTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using NordadexNet.Foundation;
using RentaBex.Common.Plugin.Utils;
using RentaBex.CrossPromo.Plugin.Domain;

namespace RentaBex.CrossPromo.Plugin.Manager
{
    public class AnalyticsManager : MonoBehaviour
    {
        /// <summary>
        /// Member names are used verbatim as header keys through Enum.GetName, so renaming a member
        /// changes the key that is sent.
        /// </summary>
        private enum Headers
        {
            playfab_id,
            first_party,
            environment,
            time_session,
            time_session_gameplay,
            is_trial,
            screen_resolution,
            dlc_owned
        }
        public enum Environments
        {
            dev,
            test,
            prod
        }
        public enum FirstParties
        {
            Steam,
            AppStore,
            GooglePlay,
            Nordadex
        }

        /// <summary>
        /// One dictionary shared by all later items; values are boxed objects, and enum headers are
        /// stored as enum values, not strings.
        /// </summary>
        private Dictionary<string, object> _headersDic = new Dictionary<string, object>();
        /// <summary>
        /// Stays at float.MinValue until OnEnable sets it, which happens after Awake when the
        /// component is enabled.
        /// </summary>
        private float _elapsedTime = float.MinValue;
        /// <summary>
        /// The first SetCurrentScreen call reports this value as the previous screen.
        /// </summary>
        private string _screen = "not_applicable";
        /// <summary>
        /// Post-increment in SetCurrentScreen gives the first item 1, the next one 2, and so on.
        /// </summary>
        private uint _screenCount = 1;
        private uint _screenCountContext = 1;
        private string _context;
        private const string _debugModuleName = "AnalyticsManager";

        public event Action<AnalyticsItem> AnalyticsEvent;

        public string Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
                // Any assignment, even of the same value, restarts the per-context count at 1.
                _screenCountContext = 1;
            }
        }

        private void Awake()
        {
            RuntimePlatform platform = Application.platform;
            switch (platform)
            {
                // Only editor platforms report dev; every player build reports test, and nothing
                // here sets prod.
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                    SetEnvironnement(Environments.dev);
                    break;
                default:
                    SetEnvironnement(Environments.test);
                    break;
            }

            switch (platform)
            {
                // Every platform other than iPhone and Android, the editor included, falls back to
                // Steam.
                case RuntimePlatform.IPhonePlayer:
                    SetFirstParty(FirstParties.AppStore);
                    break;
                case RuntimePlatform.Android:
                    SetFirstParty(FirstParties.GooglePlay);
                    break;
                default:
                    SetFirstParty(FirstParties.Steam);
                    break;
            }

            SetIsTrial(false);

            SetScreenResolution(Screen.currentResolution.width, Screen.currentResolution.height);
            SetDlcOwned();
        }

        private void OnEnable()
        {
            // Re-enabling restarts the timer, so the next screen duration is measured from that
            // point.
            _elapsedTime = Time.unscaledTime;
        }

        private string GetHeaderName(Headers header)
        {
            return Enum.GetName(typeof(Headers), header);
        }
        public void SetPlayfabId(string id)
        {
            _headersDic[GetHeaderName(Headers.playfab_id)] = id;
        }
        public void SetFirstParty(FirstParties firstParty)
        {
            _headersDic[GetHeaderName(Headers.first_party)] = firstParty;
        }
        public void SetEnvironnement(Environments env)
        {
            _headersDic[GetHeaderName(Headers.environment)] = env;
        }
        public void SetTimeSession(float timeSession)
        {
            // Rounded to three decimals, e.g. 12.34567 becomes 12.346.
            _headersDic[GetHeaderName(Headers.time_session)] = (float)Math.Round(timeSession, 3);
        }
        public void SetTimeSessionGameplay(float timeSessionGameplay)
        {
            _headersDic[GetHeaderName(Headers.time_session_gameplay)] = (float)Math.Round(timeSessionGameplay, 3);
        }
        public void SetIsTrial(bool isTrial)
        {
            _headersDic[GetHeaderName(Headers.is_trial)] = isTrial;
        }
        public void SetScreenResolution(int w, int h)
        {
            // Written as width x height, e.g. 1920 and 1080 give "1920x1080".
            _headersDic[GetHeaderName(Headers.screen_resolution)] = string.Format("{0}x{1}", w, h);
        }
        public void SetDlcOwned()
        {
            // Needs the save game manager instance to exist when Awake runs.
            IAPStoreData DataIAPStore = IglooSaveGameManager.Instance.DataIAPStore;
            string value = string.Empty;
            // Owned versions are joined with commas in enum declaration order, e.g. owning A and B
            // gives "A,B"; owning none gives the fallback text below.
            foreach (EGameVersion e in Enum.GetValues(typeof(EGameVersion)))
            {
                if (DataIAPStore.IsBuy(e))
                {
                    if (value != string.Empty)
                    {
                        value += ",";
                    }
                    value += e.ToString();
                }
            }
            if (value == string.Empty)
            {
                value = "no DLC owned";
            }
            _headersDic[GetHeaderName(Headers.dlc_owned)] = value;
        }


        /// <summary>
        /// Tracks a navigation action on the current screen.
        /// </summary>
        /// <param name="navigationAction"></param>
        /// <param name="product"></param>
        public void NavigateOnScreen(string navigationAction, Product product)
        {
            // Reports an action within the same screen: the previous and current screen are both
            // _screen, but the counters and timer still advance.
            SetCurrentScreen(_screen, navigationAction, product);
        }
        /// <summary>
        /// This method is to use with every StateMachine.Transition
        /// </summary>
        /// <param name="currentScreen">Pass the Id of New State</param>
        /// <param name="navigationAction">String to say the Event that causes the Transition</param>
        /// <param name="product">the clicked product (or the Game the player just get)</param>
        public void SetCurrentScreen(string currentScreen, string navigationAction, Product product = null)
        {
            AnalyticsScreenDisplayItem Item = new AnalyticsScreenDisplayItem(_headersDic);
            // The previous screen must be read before _screen is overwritten on the next line.
            Item.ScreenPrevious = _screen;
            _screen = currentScreen;
            Item.ScreenCurrent = currentScreen;
            Item.ScreenPreviousNavAction = navigationAction;
            Item.ScreenCount = _screenCount++;
            Item.Product = product;

            // Context fields are added only when a context is set; with a null context the
            // per-context counter does not move.
            if (Context != null)
            {
                Item.Context = Context;
                Item.ScreenCountContext = _screenCountContext++;
            }

            // Seconds since the last screen change or enable, e.g. unscaled time 10.5 minus 4.25
            // gives 6.25; the timer is then reset.
            Item.TimeScreenPreviousSec = (float)Math.Round(Time.unscaledTime - _elapsedTime, 3);
            _elapsedTime = Time.unscaledTime;

            AsmoLogger.Debug(_debugModuleName, Item.MetricName + " Event", new Hashtable(Item.ToDictionary()));
            // The item goes to the EventManager queue rather than invoking AnalyticsEvent
            // directly.
            CoreApplication.Instance.EventManager.QueueEvent<AnalyticsItem>(AnalyticsEvent, Item);
        }

        /// <summary>
        /// Ad tracking uses the shared headers but leaves the screen name, counters and timer
        /// unchanged.
        /// </summary>
        public void TrackAdDisplay(AnalyticsAdDisplayItem.AdTypes adType, bool isSkippable, bool isSkipped, float duration)
        {
            AnalyticsAdDisplayItem Item = new AnalyticsAdDisplayItem(_headersDic);
            Item.AdType = adType;
            Item.IsSkippable = isSkippable;
            Item.IsSkipped = isSkipped;
            Item.Time = duration;

            AsmoLogger.Debug(_debugModuleName, Item.MetricName + " Event", new Hashtable(Item.ToDictionary()));
            CoreApplication.Instance.EventManager.QueueEvent<AnalyticsItem>(AnalyticsEvent, Item);
        }
    }
}
