/*
 * Keeps the latest server statistics while the user is logged in. The constructor subscribes to
 * the connection manager's login and logout events. Login starts monitoring: it subscribes to the
 * statistics event and sends a request with true. Logout or a graceful logout stops monitoring: it
 * unsubscribes and, when authenticated, sends a request with false. Each statistics message
 * replaces the stored one and dispatches a global event. The finalizer removes the subscriptions
 * and stops monitoring.
 */
using com.zenmerix.async;

public class OnlineServerInfo
{
    private ServerStatisticsRequest _serverStats = null;
    private bool _isMonitoring;

    public OnlineServerInfo()
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnLoggedIn += OnLoggedIn;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnLoggedOut += OnLoggedOut;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnWillLogOutGracefully += OnLoggedOut;
    }

    public int ConnectedPlayersCount
    {
        // Stays 0 until the first statistics arrive; stopping does not clear the last value
        // received.
        get { return _serverStats == null ? 0 : _serverStats.connected_players; }
    }

    ~OnlineServerInfo()
    {
        // Checks that the singleton and its connection manager still exist, since they may already
        // be gone at teardown.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated
            && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnLoggedIn -= OnLoggedIn;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnLoggedOut -= OnLoggedOut;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnWillLogOutGracefully -= OnLoggedOut;
        }

        StopMonitoring();
    }

    private void OnLoggedIn(com.zenmerix.async.AsyncConnectedRequest request)
    {
        StartMonitoring();
    }

    private void OnLoggedOut()
    {
        StopMonitoring();
    }

    private void StartMonitoring()
    {
        // Guards against subscribing twice when login fires again.
        if (_isMonitoring)
        {
            return;
        }

        _isMonitoring = true;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ServerStatisticsEvent += OnReceiveServerStats;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AskServerStatisticsRequest(true);
    }

    private void StopMonitoring()
    {
        if (!_isMonitoring)
        {
            return;
        }

        _isMonitoring = false;
        // Each link in the chain is null-checked because stopping can happen during shutdown.
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated
            && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null
            && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ServerStatisticsEvent -= OnReceiveServerStats;

            // The false request is sent only while the connection is authenticated.
            if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ConnectionState == RentaBex.PlayReal.Plugin.Network.ConnectionState.Authenticated)
            {
                MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AskServerStatisticsRequest(false);
            }
        }
    }
    
    private void OnReceiveServerStats(ServerStatisticsRequest request)
    {
        _serverStats = request;
        // Notifies listeners, which can then read ConnectedPlayersCount.
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnReceiveServerStatistics);
    }
}
