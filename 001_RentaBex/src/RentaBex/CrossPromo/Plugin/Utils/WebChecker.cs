/*
 * Coroutine that asks for a connectivity check once, yields one frame at a time until its callback
 * reports, then runs the online or offline action, skipping a null one.
 */
using System;
using System.Collections;

namespace RentaBex.CrossPromo.Plugin.Utils
{
    /// <summary>Runs the online or the offline branch of a request, after a connectivity check.</summary>
    public static class WebChecker
    {
        public static IEnumerator WebRequest(Action onOnline, Action onOffline)
        {
            bool done = false;
            bool online = false;
            MonoSingleton<ConnectivityManager>.Instance.CheckConnectivity(result =>
            {
                online = result;
                done = true;
            });
            // The callback's captured locals end the wait, however late it fires.
            while (!done)
            {
                yield return null;
            }

            Action branch = online ? onOnline : onOffline;
            if (branch != null)
            {
                branch();
            }
        }
    }
}
