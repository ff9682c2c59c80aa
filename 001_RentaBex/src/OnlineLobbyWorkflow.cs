/*
 * Drives entering and leaving the server's main lobby as a small state machine. EnterLobby and
 * ExitLobby only record the user's wish in IsUserInLobby. CheckState compares that wish with
 * _state and sends at most one request, and only while logged in. Server replies, the
 * ALREADY_IN_THE_LOBBY and NOT_IN_THE_LOBBY errors, and disconnects move _state to IN or OUT,
 * create or dispose the OnlineLobby, and call CheckState again, so a wish changed mid-transition
 * is acted on. Reconnecting also re-runs CheckState.
 */
using System;
using RentaBex.Common.Plugin.Manager.Event;
using com.zenmerix.@async;

public class OnlineLobbyWorkflow
{
    public Action OnLobbyEntered;
    public Action OnLobbyExited;

    private OnlineLobby m_Lobby;
    /// <summary>The lobby left or replaced is disposed, so it stops handling server events.</summary>
    public OnlineLobby Lobby { get { return m_Lobby; } private set { m_Lobby?.Dispose(); m_Lobby = value; } }

    /// <summary>
    /// Starts as OUT. ENTERING and EXITING mean a request is pending, and CheckState sends nothing
    /// in those states.
    /// </summary>
    private STATE _state;

    public OnlineLobbyWorkflow()
    {
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyEnteredEvent    += OnEnter;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyExitedEvent     += OnExit;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ErrorEvent           += OnError;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent += OnDisconnected;
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncConnectedEvent  += OnConnected;
        
        // A graceful logout clears the user's wish to be in the lobby through ExitLobby.
        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnWillLogOutGracefully += ExitLobby;
    }

    ~OnlineLobbyWorkflow()
    {
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
        {
            // If the state is still IN, an exit is requested before the handlers are detached.
            if (_state == STATE.IN)
                ExitLobby();

            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyEnteredEvent    -= OnEnter;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LobbyExitedEvent     -= OnExit;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ErrorEvent           -= OnError;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent -= OnDisconnected;
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AsyncConnectedEvent -= OnConnected;
        }
        
        if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.OnWillLogOutGracefully -= ExitLobby;
        }
    }

    public bool IsUserInLobby { get; private set; }

    // -------------------------------------------------------------------------
    // STATE

    public enum STATE
    {
        OUT,
        ENTERING,
        IN,
        EXITING
    }

    // ---------------------------------------------------------------------------
    // STATE
    // ---------------------------------------------------------------------------

    public void EnterLobby()
    {
        if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogAsmodeeManager)
            UnityEngine.Debug.Log($"{nameof(OnlineLobbyWorkflow)} - ENTER LOBBY");

        // The wish is stored even when not logged in or mid-transition; a later CheckState call
        // acts on it.
        IsUserInLobby = true;

        CheckState();
    }

    public void ExitLobby()
    {
        if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogAsmodeeManager)
            UnityEngine.Debug.Log($"{nameof(OnlineLobbyWorkflow)} - EXIT LOBBY");

        IsUserInLobby = false;

        CheckState();
    }

    private void CheckState()
    {
        // When not logged in nothing is sent, and the stored wish is rechecked on a later
        // CheckState call, for example from OnConnected.
        if (!MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
            return;
        
        // Only OUT to ENTERING and IN to EXITING are started here. Example: ExitLobby during
        // ENTERING sends nothing; when the enter reply arrives, OnEnter sets IN and its CheckState
        // starts the exit.
        if (IsUserInLobby && _state == STATE.OUT)
        {
            StartEnter();
        }
        else if (!IsUserInLobby && _state == STATE.IN)
        {
            StartExit();
        }
    }

    private void StartEnter()
    {
        // The state changes before the request, so a repeated call sees ENTERING and sends no
        // second request.
        _state = STATE.ENTERING;

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.EnterLobbyRequest();
    }

    private void StartExit()
    {
        _state = STATE.EXITING;

        MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ExitLobbyRequest();
    }

    // ---------------------------------------------------------------------------
    // EVENTS
    // ---------------------------------------------------------------------------

    private void OnEnter(LobbyEnteredRequest request) => OnEnter();
    private void OnExit (LobbyExitedRequest  request) => OnExit();

    private void OnError(ErrorRequest request)
    {
        switch (request.code)
        {
            // The server reports the user is already in the lobby; unless the state is already IN,
            // this is handled as a successful enter.
            case ErrorCode.ALREADY_IN_THE_LOBBY:
                if (_state == STATE.IN)
                    return;

                OnEnter();

                CheckState();

                break;
            
            // Only reconcile when we believed we were IN or EXITING; the error is ignored in other states.
            case ErrorCode.NOT_IN_THE_LOBBY:

                if (_state != STATE.IN && _state != STATE.EXITING)
                    return;

                OnExit();

                CheckState();

                break;
        }
    }

    // ---------------------------------------------------------------------------

    private void OnEnter()
    {   
        // Repeated enter notifications are ignored so the lobby is not rebuilt.
        if (_state == STATE.IN)
            return;

        _state = STATE.IN;

        // The Lobby setter disposes any previous lobby before storing the new one.
        Lobby = new OnlineLobby();

        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnMainLobbyEntered);

        OnLobbyEntered.SafeInvoke();

        // Acts on a wish that changed while ENTERING, such as an ExitLobby call.
        CheckState();
    }

    private void OnExit()
    {
        // If the state is already OUT there is nothing to dispose or announce, which covers
        // disconnects outside the lobby.
        if (_state == STATE.OUT)
            return;

        _state = STATE.OUT;

        // Disposing the old lobby unsubscribes it from the server events.
        Lobby = null;

        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnMainLobbyExited);

        OnLobbyExited.SafeInvoke();

        CheckState();
    }

    /// <summary>
    /// A disconnect is handled as an exit from any state other than OUT, so a pending ENTERING or
    /// EXITING ends at OUT.
    /// </summary>
    private void OnDisconnected() => OnExit();
    /// <summary>
    /// After reconnecting, the enter request is sent again if the user still wants the lobby and
    /// the state is OUT.
    /// </summary>
    private void OnConnected(AsyncConnectedRequest request) => CheckState();
}
