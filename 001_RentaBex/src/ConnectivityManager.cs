/*
 * Tracks internet reachability by pinging m_PingURL every m_PingInterval seconds of unscaled time
 * and moving between DISCONNECTED, DEGRADED and CONNECTED. While connected, Update also stops and
 * resumes everything when Unity's reported IP, port or GUID changes. PerformPing waits up to
 * m_PingTimeout, treats a response header containing "204" as success, stores the elapsed time as
 * a sample and passes the result to OnConnectivityCheckEnd. That method sets the status, answers
 * queued CheckConnectivity callbacks and counts failures, and GetQuality turns recent samples into
 * a QUALITY band. The m_isConnectivityCheckInProgress flag keeps pings to one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that manages connectivity. Offer some helpers to test connectivity, and send you back events when connectivity drops or rise back.
/// Connectivity is checked by launching regular test pings at a configurable interval.
/// Test ping done with WWW.
/// </summary>
public class ConnectivityManager : MonoSingleton<ConnectivityManager>
{
    public enum QUALITY
    {
        DOWN = -1,
        LOW = 0,
        MEDIUM = 1,
        HIGH = 2,
        BEST = 3,
    }

    /// <summary>
    /// Thresholds in seconds, checked from slowest, and each index equals its QUALITY value: an
    /// average of 3 or more gives LOW, 1 or more MEDIUM, 0.5 or more HIGH, and anything faster
    /// BEST.
    /// </summary>
    private float[] _qualityThresholds = new float[] { 3.0f, 1.0f, 0.5f };

    /// <summary>
    /// A pending caller answer. tryLeft is the number of failed pings it waits through before it
    /// receives false.
    /// </summary>
    private class ConnectivityCallback
    {
        public System.Action<bool> action;
        public int tryLeft;

        public ConnectivityCallback(System.Action<bool> action, int tryLeft)
        {
            this.action = action;
            this.tryLeft = tryLeft;
        }
    }

    public enum STATUS
    {
        DISCONNECTED,
        DEGRADED,
        CONNECTED,
    }

    /// <summary>
    /// Consecutive failed pings that move a connected state to DISCONNECTED; m_tryLeft is reset to
    /// this value after each success.
    /// </summary>
    public const int PING_MAX_TRY = 3;

    [SerializeField]
    private float m_PingInterval = 8f;
    [SerializeField]
    private float m_PingTimeout = 6f;
    [SerializeField]
    private bool m_PingEnabled = true;
    [SerializeField]
    private string m_PingURL = "https://clients3.google.com/generate_204";
    [SerializeField]
    private int m_PingSamplesCount = 2;

    /// <summary>
    /// Starts at 0 after Init or Resume, so the first failed ping takes it to -1 and leaves the
    /// status DISCONNECTED.
    /// </summary>
    private int m_tryLeft;
    private float m_PingCountdown;
    private List<float> m_pingSamples = new List<float>();

    public System.Action OnConnectivityLost;
    public System.Action OnConnectivityRestored;
    public System.Action<STATUS> OnConnectivityStatusChanged;
    public System.Action OnConnectivityRenewed;

    private List<ConnectivityCallback> m_callback = new List<ConnectivityCallback>();
    private bool m_isConnectivityCheckInProgress = false;

    private string m_PlayerIP = string.Empty;
    private string m_ExternalPlayerIP = string.Empty;

    private int m_PlayerPort = -1;
    private int m_ExternalPlayerPort = -1;

    private string m_PlayerGUID = string.Empty;

    private STATUS m_Status;

    #region Public Attributes
    public float PingTimeout
    {
        get { return m_PingTimeout; }
    }

    public STATUS Status
    {
        get { return m_Status; }
    }

    public bool HasConnectivity
    {
        get { return m_Status != STATUS.DISCONNECTED; }
    }

    public bool IsLastPingSuccess
    {
        get; private set;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// With pinging disabled, the callback is answered false at once. Otherwise it is stored with
    /// retryCount + 1 tries: retryCount 0 answers false on the first failed ping and 2 on the
    /// third, while any success answers true. If a ping is already running, the callback waits for
    /// that ping's result.
    /// </summary>
    public void CheckConnectivity(System.Action<bool> aCallback = null, int retryCount = 0)
    {
        if (!m_PingEnabled)
        {
            aCallback.SafeInvoke(false);
            return;
        }

        if (aCallback != null)
        {
            m_callback.Add(new ConnectivityCallback(aCallback, retryCount + 1));
        }

        // Start coroutine only if no other coroutine may call StopAllCoroutines (that would recursively kill WWW ping awaiting and triggers
        // rest api unexpected 'failed' callbacks).
        if (!m_isConnectivityCheckInProgress)
            StartConnectivityCheck();
    }

    /// <summary>
    /// Stops the running ping and answers every pending callback false. It then runs the failure
    /// path with m_tryLeft at 0, which sets DISCONNECTED and fires OnConnectivityLost if the state
    /// was connected or degraded.
    /// </summary>
    public void Stop()
    {
        m_PingEnabled = false;
        m_PingCountdown = 0;
        m_tryLeft = 0;
        ResetPingSample(false);

        if (m_isConnectivityCheckInProgress)
            StopAllCoroutines();

        foreach (var item in m_callback)
        {
            item.action.SafeInvoke(false);
        }
        m_callback.Clear();

        OnConnectivityCheckEnd(false);
    }

    /// <summary>
    /// The status is set directly rather than through SetStatus, so no events fire. A countdown of
    /// 0 makes the next Update ping at once, and refreshing the snapshot keeps Update from seeing
    /// the same IP change again.
    /// </summary>
    public void Resume()
    {
        m_PingEnabled = true;
        m_PingCountdown = 0;
        m_Status = STATUS.DISCONNECTED;
        m_tryLeft = 0;

        ResetPingSample(false);

        RefreshIpAndPortChange();
    }
    #endregion

    #region Private Methods
    protected override void Init()
    {
        m_tryLeft = 0;
        ResetPingSample(false);
        m_Status = STATUS.DISCONNECTED;
        RefreshIpAndPortChange();
    }

    /// <summary>
    /// IP changes are only checked while connected. After Stop and Resume the status is
    /// DISCONNECTED, so the restart cannot repeat every frame.
    /// </summary>
    void Update()
    {
        if (HasConnectivity)
        {
            bool ipPortChange = RefreshIpAndPortChange();
            if (ipPortChange)
            {
                if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogConnectivity)
                {
                    Debug.Log("ConnectivityManager :: Update : IP address or port has changed. Calling internet error.");
                }

                Stop();
                Resume();
                OnConnectivityRenewed.SafeInvoke();
                return;
            }
        }

        if (m_PingEnabled)
        {
            // Uses unscaled time, so a time scale of zero does not stop the pings.
            m_PingCountdown -= Time.unscaledDeltaTime;

            if (m_PingCountdown <= 0 && !m_isConnectivityCheckInProgress)
            {
                if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogConnectivity)
                {
                    Debug.Log("Start WaitForInternetStatus (Interval)");
                }
                StartConnectivityCheck();
            }
        }
    }

    /// <summary>
    /// Leaving DISCONNECTED keeps only the latest sample and fires OnConnectivityRestored before
    /// m_Status changes, so those listeners still read DISCONNECTED. Entering DISCONNECTED clears
    /// the samples and fires OnConnectivityLost. Moving between DEGRADED and CONNECTED only fires
    /// OnConnectivityStatusChanged.
    /// </summary>
    void SetStatus(STATUS status)
    {
        if (status == m_Status)
            return;

        switch (m_Status)
        {
            case STATUS.DISCONNECTED:
                RefreshIpAndPortChange();
                ResetPingSample(true);
                OnConnectivityRestored.SafeInvoke();
                if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogConnectivity)
                {
                    Debug.Log("ConnectivityManager :: Connectivity restored !");
                }
                break;
        }

        m_Status = status;

        switch (m_Status)
        {
            case STATUS.DISCONNECTED:
                RefreshIpAndPortChange();
                ResetPingSample(false);
                OnConnectivityLost.SafeInvoke();
                ResetPingSample(false);
                break;
        }

        OnConnectivityStatusChanged.SafeInvoke(m_Status);
    }

    /// <summary>
    /// Compares five Network.player values with stored snapshots, updates the snapshots and returns
    /// true if any value differed. Init calls it to take the first baseline.
    /// </summary>
    private bool RefreshIpAndPortChange()
    {
        bool ipPortChange = false;

        if (m_PlayerIP != Network.player.ipAddress)
        {
            m_PlayerIP = Network.player.ipAddress;
            ipPortChange = true;
        }

        if (m_PlayerPort != Network.player.port)
        {
            m_PlayerPort = Network.player.port;
            ipPortChange = true;
        }

        if (m_ExternalPlayerIP != Network.player.externalIP)
        {
            m_ExternalPlayerIP = Network.player.externalIP;
            ipPortChange = true;
        }

        if (m_ExternalPlayerPort != Network.player.externalPort)
        {
            m_ExternalPlayerPort = Network.player.externalPort;
            ipPortChange = true;
        }

        if (m_PlayerGUID != Network.player.guid)
        {
            m_PlayerGUID = Network.player.guid;
            ipPortChange = true;
        }

        return ipPortChange;
    }

    /// <summary>
    /// The countdown restarts when a ping starts, so the interval is measured from ping start to
    /// ping start.
    /// </summary>
    private void StartConnectivityCheck()
    {
        if (m_isConnectivityCheckInProgress)
            return;

        m_isConnectivityCheckInProgress = true;
        m_PingCountdown = m_PingInterval;

        StartCoroutine(PerformPing());
    }

    /// <summary>
    /// A success restores m_TryLeft to PING_MAX_TRY, sets CONNECTED and answers all callbacks true.
    /// Failures from CONNECTED with 3 tries go 3→2 and set DEGRADED, then 2→1 and stay DEGRADED,
    /// then 1→0 and set DISCONNECTED.
    /// </summary>
    private void OnConnectivityCheckEnd(bool isSuccess)
    {
        m_isConnectivityCheckInProgress = false;
        IsLastPingSuccess = isSuccess;
        if (isSuccess)
        {
            m_tryLeft = PING_MAX_TRY;
            SetStatus(STATUS.CONNECTED);
            m_callback.ForEach((callback) =>
            {
                callback.action.SafeInvoke(true);
            });
            m_callback.Clear();
        }
        else
        {
            m_tryLeft--;

            if (m_tryLeft > 0)
            {
                if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogConnectivity)
                {
                    Debug.Log("ConnectivityManager :: WaitForInternetStatus WARNING : Ping failed " + (PING_MAX_TRY - m_tryLeft) + "/" + PING_MAX_TRY + ", waiting few seconds and retrying...");
                }

                if (m_Status == STATUS.CONNECTED)
                {
                    SetStatus(STATUS.DEGRADED);
                }
            }
            else
            {
                if (HasConnectivity)
                {
                    if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogConnectivity)
                    {
                        Debug.Log("ConnectivityManager :: WaitForInternetStatus WARNING : Ping failed " + PING_MAX_TRY + "/" + PING_MAX_TRY + ", Connectivity lost!");
                    }

                    SetStatus(STATUS.DISCONNECTED);
                }
                else
                {
                    if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogConnectivity)
                    {
                        Debug.Log("ConnectivityManager :: WaitForInternetStatus WARNING : Ping failed, Connectivity still down.");
                    }
                }
            }

            // Iterates over a snapshot copy. Each callback loses one try and is answered false
            // when its tries reach zero; RemoveAll then drops the answered ones.
            foreach (var item in m_callback.ToArray())
            {
                item.tryLeft--;
                if (item.tryLeft <= 0)
                {
                    item.action.SafeInvoke(false);
                }
            }

            m_callback.RemoveAll(x => x.tryLeft == 0);
        }
    }

    private IEnumerator PerformPing()
    {
        float tStatusElapsed = 0f;
        WWW request = new WWW(m_PingURL);

        // A ping still unfinished at timeout counts as a failure. Elapsed time is summed per
        // frame, so the sample is rounded up to frame boundaries.
        while (!request.isDone && tStatusElapsed < m_PingTimeout)
        {
            yield return null;
            tStatusElapsed += Time.unscaledDeltaTime;
        }

        bool connected = false;
        if (request.isDone)
        {
            foreach (var element in request.responseHeaders)
            {
                if (element.Value.Contains("204"))
                {
                    connected = true;
                    break;
                }
            }
        }

        request.Dispose();

        // A sample is recorded for failed pings too, capped at the timeout by PushPingSample.
        PushPingSample(tStatusElapsed);

        OnConnectivityCheckEnd(connected);
    }
    #endregion

    #region Ping times handling
    /// <summary>
    /// keepLatest keeps only the last sample. That path is reached only after a successful ping has
    /// pushed one, so the list is never empty there.
    /// </summary>
    void ResetPingSample(bool keepLatest = false)
    {
        if (!keepLatest)
            m_pingSamples.Clear();
        else
            m_pingSamples.RemoveRange(0, m_pingSamples.Count - 1);
    }

    /// <summary>
    /// Keeps a rolling window of m_PingSamplesCount samples: with 2, the samples [0.4, 1.2] plus a
    /// new 0.7 become [1.2, 0.7], averaging 0.95, which GetQuality rates HIGH.
    /// </summary>
    void PushPingSample(float pingDuration)
    {
        if (m_pingSamples.Count >= m_PingSamplesCount)
            m_pingSamples.RemoveAt(0);

        m_pingSamples.Add(Mathf.Min(pingDuration, m_PingTimeout));
    }

    float ComputePingSampleAverage()
    {
        if (m_pingSamples.Count == 0)
            return 0f;

        float mean = 0f;
        foreach (float sample in m_pingSamples)
            mean += sample;
        return mean / m_pingSamples.Count;
    }

    /// <summary>
    /// Returns DOWN when disconnected and LOW after any failed ping while degraded. Otherwise the
    /// sample average picks the first threshold it meets or exceeds.
    /// </summary>
    public QUALITY GetQuality()
    {
        if (m_Status == STATUS.DISCONNECTED)
            return QUALITY.DOWN;
        else if (!IsLastPingSuccess)
            return QUALITY.LOW;

        float pingTime = ComputePingSampleAverage();

        for (int qualityIndex = 0; qualityIndex < _qualityThresholds.Length; ++qualityIndex)
        {
            if (pingTime >= _qualityThresholds[qualityIndex])
                return (QUALITY)qualityIndex;
        }

        return QUALITY.BEST;
    }
    #endregion
}
