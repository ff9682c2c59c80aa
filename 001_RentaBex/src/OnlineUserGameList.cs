/*
 * Keeps the signed-in player's online games from server status reports and sorts them into views.
 * Logging in attaches the status-report and aborted-game handlers and asks for data; logging out
 * detaches them. Every report, single or as a full list, goes into UnfilteredGameList.
 * UpdateGameList then rebuilds GameList, WaitingInvitationGames and InProgressGames from it, and
 * may send abort confirmations or forfeits along the way. The owner calls Update every frame so a
 * timer can request fresh data each refresh period.
 */
using System;
using System.Collections.Generic;
using com.zenmerix.async;
using com.zenmerix;

public class OnlineUserGameList
{
    public List<StatusReport> GameList { get; private set; } = new List<StatusReport>();
    /// <summary>
    /// Holds all received reports; a single report replaces any with the same game_id, and a
    /// non-empty full list replaces the whole list.
    /// </summary>
    public List<StatusReport> UnfilteredGameList { get; private set; } = new List<StatusReport>();

    private List<StatusReport> _waitingInvitationGames = new List<StatusReport>();
    private List<StatusReport> _inProgressGames = new List<StatusReport>();

    float _refreshPeriod = -1;
    private bool _isMonitoring;
    /// <summary>
    /// Seconds since the last full data request. Update advances it and UpdateAllGameData resets
    /// it.
    /// </summary>
    float m_FetchGameListTimer;

    public OnlineUserGameList(float refreshPeriod)
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnLoggedIn += OnLoggedIn;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnLoggedOut += OnLoggedOut;
        _refreshPeriod = refreshPeriod;
    }

    public List<StatusReport> InProgressGames { get { return _inProgressGames; } }
    public List<StatusReport> WaitingInvitationGames { get { return _waitingInvitationGames; } }

    ~OnlineUserGameList()
    {
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnLoggedIn -= OnLoggedIn;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnLoggedOut -= OnLoggedOut;
        }

        StopMonitoring();
    }

    private void OnLoggedIn(AsyncConnectedRequest request)
    {
        StartMonitoring();
    }

    private void OnLoggedOut()
    {
        StopMonitoring();
    }

    private void StartMonitoring()
    {
        if (_isMonitoring)
            return;

        _isMonitoring = true;

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameStatusReportAllEvent += OnReceiveUserGameList;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameStatusReportEvent += OnReceiveUserGame;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameAbortedEvent += GameAbortedEvent;

        // Data is requested at once on login instead of after one refresh period.
        UpdateAllGameData();
    }

    private void StopMonitoring()
    {
        if (!_isMonitoring)
            return;

        _isMonitoring = false;

        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameStatusReportAllEvent -= OnReceiveUserGameList;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameStatusReportEvent -= OnReceiveUserGame;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameAbortedEvent -= GameAbortedEvent;
        }
    }

    public void UpdateAllGameData()
    {
        if (!MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.IsLoggedIn)
            return;

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.WhatsNewPussycat();

        // The timer restarts only when the request is actually sent; while logged out it keeps
        // growing, so a refresh follows on the first frame after login.
        m_FetchGameListTimer = 0;
    }

    public void UpdateGameData(long aGameId)
    {
        if (!MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.IsLoggedIn)
            return;

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.WhatsNewPussycat(aGameId);
    }

    public void Update()
    {
        // Example: with a period of 30 and frames of 0.5 s, the sixtieth frame brings the timer to
        // 30 and triggers a full request, which resets it to 0.
        if (_refreshPeriod > 0)
            m_FetchGameListTimer += UnityEngine.Time.deltaTime;

        if (m_FetchGameListTimer >= _refreshPeriod)
            UpdateAllGameData();
    }

    private void OnReceiveUserGame(StatusReport report)
    {
        // Remove existing entry with the same id
        UnfilteredGameList.RemoveAll(x => x.game_id == report.game_id);

        // Add new
        UnfilteredGameList.Add(report);

        UpdateGameList();

        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnReceiveUserGameList);
    }

    private void OnReceiveUserGameList(List<StatusReport> aGameList)
    {
        // An empty list is ignored, so the previous games stay listed.
        if (aGameList.Count == 0)
            return;

        // The received list becomes the unfiltered list, and later single reports are merged into
        // it.
        UnfilteredGameList = aGameList;
        UpdateGameList();

        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnReceiveUserGameList);
    }

    private void UpdateGameList()
    {
        // Without an account the filtered lists are left as they were, since the local player
        // cannot be identified.
        if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount == null)
            return;

        GameList.Clear();
        _waitingInvitationGames.Clear();
        _inProgressGames.Clear();

        foreach (StatusReport report in UnfilteredGameList)
        {
            bool add = true;

            // Statuses not handled below keep add true and go into GameList only.
            switch (report.status)
            {
                case GameStatus.PROPOSAL:
                    _waitingInvitationGames.Add(report);
                    break;

                case GameStatus.ENDED:
                case GameStatus.FORFEITED:
                    add = false;
                    break;

                case GameStatus.ABORTED:
                    // The confirmation is sent on every rebuild while this report stays in the
                    // unfiltered list.
                    ConfirmAbortion(report);
                    add = false;
                    break;

                case GameStatus.ONGOING:
                    // The local player is found by w_w_w_id, but outcome_not_seen, forfeiters and
                    // the clock use the report's own player id.
                    Player player = report.players.Find(x => x.w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id);

                    // Listed only while the local player is in the game and that player's id is
                    // still in outcome_not_seen.
                    add = player != null && report.outcome_not_seen.Contains(player.id);

                    if (add)
                    {
                        _inProgressGames.Add(report);
                    }

                    break;

                case GameStatus.UNKNOWN:
                case GameStatus.CHALLENGED:
                case GameStatus.COUNTERPROPOSAL:
                    Player found = report.players.Find(x => x.w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id);

                    if (found != null)
                    {
                        bool forfeited = report.forfeiters.Exists(x => x == found.id);

                        if (forfeited)
                        {
                            add = false;
                        }
                        else
                        {
                            StatusReport.PlayerClock clock = report.clock.Find(x => x.player_id == found.id);
                            // Example: a remaining value of 0 sends a forfeit for the game and
                            // hides it; any positive value puts it in InProgressGames and
                            // GameList.
                            if (clock.clock.remaining <= 0)
                            {
                                UnityEngine.Debug.LogWarning("Automatic game forfeit due to timeout: " + report.game_id);
                                Forfeit(report.game_id);
                                add = false;
                            }
                            else
                            {
                                _inProgressGames.Add(report);
                            }
                        }
                    }
                    else
                    {
                        add = false;
                    }

                    break;
            }

            if (add)
            {
                GameList.Add(report);
            }
        }
    }

    private void GameAbortedEvent(GameAbortedRequest gameAbortedRequest)
    {
        // Only the game id is passed on to listeners of the global event.
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnGameAborted, new object[] { gameAbortedRequest.game_id });
    }

    public void Forfeit(long gameId)
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameForfeitRequest(gameId);
    }

    private void ConfirmAbortion(IGameDetails gameDetails)
    {
        // Maps the signed-in player's w_w_w_id to the game's local id. A negative result means no
        // match, and nothing is sent.
        int localId = gameDetails.GetLocalIdForWWWId(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id);

        if (localId < 0)
            return;

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameAbortedConfirmationRequest(gameDetails.game_id, localId);
    }
}
