/*
 * Owns the client's link to the game server. It builds the REST layer and the ServerConnection
 * from NetworkParameters, subscribes to server and device-connectivity events, and re-raises them
 * both as public Action fields and as global events. Login, logout and reconnect requests go to a
 * ConnectionWorkflow, which advances only when Update is called. Automatic logins use credentials
 * held by the save-game manager. The finalizer detaches every handler the constructor added, and
 * WaitPackets times a ping round trip, reporting through a handle and a callback.
 */
using System;
using System.Threading.Tasks;

using UnityEngine;

using RentaBex.Common.Plugin.Domain.Data;
using RentaBex.PlayReal.Plugin.Network;
using com.zenmerix.game.push;
using com.zenmerix.@async;

public class ConnectionManager 
{
	private ConnectionWorkflow _connectionWorkflow;
	private ConnectivityManager _connectivityManager;
	private ServerConnection _serverConnection;
	private ConnectionPopupManager _connectionPopupManager;
    private ConnectionQualityMonitor _serverConnectionQualityMonitor = new ConnectionQualityMonitor();

    public Action OnConnectivityLost;
	public Action OnConnectivityRestored;
	public Action<ConnectivityManager.STATUS> OnConnectivityStatusChanged;
	public Action OnLoggedOut;
	public Action<AsyncConnectedRequest> OnLoggedIn;
	public Action OnServerConnectionLost;
	public Action OnWillLogOutGracefully;
    public Action OnServerConnected;

    public ConnectionManager(NetworkParameters NetworkParameters)
	{
		// Runs first because the credential and login properties all read RestAPIManager.RestAPI.
		RestAPIManager.Initialize(NetworkParameters, "Carcassonne");
		_serverConnection 										= new ServerConnection(NetworkParameters);
		_serverConnection.LogPacketEnabled 						= MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLog;
		_serverConnection.DisconnectedAnyEvent 					+= DispatchOnLoggedOut;
		_serverConnection.AsyncConnectedEvent 					+= DispatchOnLoggedIn;
		// Forced and error disconnects go to the same handler, so listeners cannot tell the two
		// apart.
		_serverConnection.DisconnectedForcefullyEvent 			+= DispatchOnServerConnectionLost;
		_serverConnection.DisconnectedOnErrorEvent 				+= DispatchOnServerConnectionLost;

		_connectionPopupManager 								= new ConnectionPopupManager();
		_connectionPopupManager.Initialize();
		
		_connectivityManager 									= MonoSingleton<ConnectivityManager>.Instance;
		_connectivityManager.OnConnectivityLost 				+= DispatchOnConnectivityLost;
		_connectivityManager.OnConnectivityRestored 			+= DispatchOnConnectivityRestored;
		_connectivityManager.OnConnectivityStatusChanged 		+= DispatchOnConnectivityStatusChanged;
		// Renewal is not forwarded to listeners; its handler acts on the server connection
		// instead.
		_connectivityManager.OnConnectivityRenewed 				+= OnConnectivityRenewed;

        _connectionWorkflow = new ConnectionWorkflow();
    }

    public ServerConnection _ServerConnection {
		get {
			return _serverConnection;
		}
	}

	public ConnectionQualityMonitor.QUALITY ServerConnectionQuality {
		get {
			return _serverConnectionQualityMonitor.GetQuality() ;
		}
	}
	
	public bool HasConnectivity {
		get {
			return _connectivityManager.HasConnectivity; 
		}
	}
	
	public ConnectivityManager.QUALITY ConnectivityQuality {
		get {
			return _connectivityManager.GetQuality();
		}
	}
	
	public void CheckConnectivity(Action<bool> callback, int retryCount = 0) {
		_connectivityManager.CheckConnectivity(callback, retryCount);
	}
	
	public ConnectivityManager.QUALITY Quality
	{
		get
		{
			// The lower numeric value of the two qualities wins, and the server value is read as
			// ConnectivityManager.QUALITY by number; a server DOWN (-1) makes the result -1 unless
			// connectivity is lower still.
			return (ConnectivityManager.QUALITY)Mathf.Min((int)ServerConnectionQuality, (int)ConnectivityQuality);
		}
	}

	public bool HasPublicCredentials
	{
		get
		{
			return RestAPIManager.RestAPI.HasPublicAccessToken;
		}
	}
	
	public bool HasPrivateCredentials
	{
		get
		{
			return RestAPIManager.RestAPI.HasPrivateAccessToken;
		}
	}

	public bool IsLoggingIn
	{
		get
		{
			return _connectionWorkflow != null && _connectionWorkflow.IsLoggingIn;
		}
	}

	public bool IsLoggedIn
	{
		get
		{
			// Both a private access token and an Authenticated socket are required; a token alone
			// does not count as logged in.
			return RestAPIManager.RestAPI != null 
				   && RestAPIManager.RestAPI.HasPrivateAccessToken 
				   && _serverConnection != null 
				   && _serverConnection.ConnectionState == ConnectionState.Authenticated;
		}
	}

	public bool IsLoggingOut
	{
		get
		{
			return _connectionWorkflow != null && _connectionWorkflow.IsLoggingOut;
		}
	}

	public bool IsReconnecting
	{
		get
		{
			return _connectionWorkflow != null && _connectionWorkflow.IsReconnecting;
		}
	}

	public string LastLoggedUser
	{
		get
		{
			return MonoSingleton<IglooSaveGameManager>.IsInstantiated ? MonoSingleton<IglooSaveGameManager>.Instance.DataLogin?.m_Login : null;
		}
	}
	
	public string LastLoggedObfuscatedPassword
	{
		get
		{
			return MonoSingleton<IglooSaveGameManager>.IsInstantiated ? MonoSingleton<IglooSaveGameManager>.Instance.DataLogin?.m_ObfuscatedPassword : null;
		}
	}
	
	public string LastLoggedPassword
	{
		get
		{
			return !string.IsNullOrEmpty(LastLoggedObfuscatedPassword) ? ObfuscationUtils.DeObfuscateString(LastLoggedObfuscatedPassword, 0) : null;
		}
	}
	
	public bool CanAutoConnectWithRefreshToken
	{
		get
		{
			// Needs a saved login and a valid token stored for that exact user name.
			return !string.IsNullOrEmpty(LastLoggedUser) && RestAPIManager.RestAPI.CheckHasValidAuthTokenForUserName(LastLoggedUser);
		}
	}
	
	public bool CanAutoConnectWithPassword
	{
		get
		{
			return !string.IsNullOrEmpty(LastLoggedUser) && !string.IsNullOrEmpty(LastLoggedObfuscatedPassword);
		}
	}

	public void LogIn(string login, string password, Action onSuccess = null, Action<EErrorAsmodee> onFailure = null, Action onCancel = null)
	{
		_connectionWorkflow.LogIn(login, password, onSuccess, onFailure, onCancel);
	}
	
	public void LogIn(Action onSuccess = null, Action<EErrorAsmodee> onFailure = null, Action onCancel = null)
	{
		// Without a saved login and password the workflow is not started and onFailure receives
		// Undefined.
		if (!CanAutoConnectWithPassword)
		{
			onFailure.SafeInvoke(EErrorAsmodee.Undefined);
		}
		else
		{
			_connectionWorkflow.LogIn(LastLoggedUser, LastLoggedPassword, onSuccess, onFailure, onCancel);
		}
	}
	
	public void LogInWithRefreshToken(Action onSuccess = null, Action<EErrorAsmodee> onFailure = null, Action onCancel = null)
	{
		if (!CanAutoConnectWithRefreshToken)
		{
			onFailure.SafeInvoke(EErrorAsmodee.Undefined);
		}
		else
		{
			_connectionWorkflow.LogInWithRefreshToken(LastLoggedUser, onSuccess, onFailure, onCancel);
		}
	}
	
	public void LogOut(Action onSuccess = null, Action<EErrorAsmodee> onFailure = null, Action onCancel = null)
	{
		if (IsLoggedIn)
		{
			// Raised before the workflow starts logging out, and only when fully logged in.
			OnWillLogOutGracefully.SafeInvoke();
		}
		_connectionWorkflow.LogOut(onSuccess, onFailure, onCancel);
	}
	
	public void Reconnect(Action onSuccess = null, Action<EErrorAsmodee> onFailure = null, Action onCancel = null)
	{
		if (string.IsNullOrEmpty(LastLoggedUser))
		{
			onFailure.SafeInvoke(EErrorAsmodee.Undefined);
		}
		else
		{
			// Each callback is wrapped so every outcome also raises a global event; failure and
			// cancellation both raise OnCantReconnectToServerEvent.
			_connectionWorkflow.Reconnect(LastLoggedUser, 
				() => 
				{
					MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnReconnectedToServer);
					onSuccess.SafeInvoke();
				}, 
				(error) => 
				{
					MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnCantReconnectToServerEvent);
					onFailure.SafeInvoke(error);
				}, 
				() => 
				{
					MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnCantReconnectToServerEvent);
					onCancel.SafeInvoke();
				});
		}
	}
	
	public void CancelLogProcess(bool useCancelCallback, bool forgetPassword)
	{
		_connectionWorkflow.Cancel(useCancelCallback, forgetPassword);
	}

	public static Devices.Type GetDeviceType()
	{
		Devices.Type DeviceType;
		
		DeviceType = Devices.Type.GOOGLE;
		
		return DeviceType;
	}

	public static byte[ ] GetPushNotificationToken()
	{
		byte[ ] Token = null;

		return Token;
	}

	/// <summary>
	/// Runs when the object is collected: closes popups, cancels the workflow without callbacks and
	/// removes every handler added in the constructor.
	/// </summary>
	~ConnectionManager()
	{
		if (_connectionPopupManager != null)
		{
			_connectionPopupManager.ClosePopups();
		}
		if (_connectionWorkflow != null)
		{
			_connectionWorkflow.Cancel(false, false);
		}
		if (_serverConnection != null)
		{
			_serverConnection.AsyncConnectedEvent 					-= DispatchOnLoggedIn;
			_serverConnection.DisconnectedAnyEvent 					-= DispatchOnLoggedOut;
			_serverConnection.DisconnectedForcefullyEvent 			-= DispatchOnServerConnectionLost;
			_serverConnection.DisconnectedOnErrorEvent 				-= DispatchOnServerConnectionLost;
		}
		if (_connectivityManager != null)
		{
			_connectivityManager.OnConnectivityLost 				-= DispatchOnConnectivityLost;
			_connectivityManager.OnConnectivityRestored 			-= DispatchOnConnectivityRestored;
			_connectivityManager.OnConnectivityStatusChanged 		-= DispatchOnConnectivityStatusChanged;
			_connectivityManager.OnConnectivityRenewed 				-= OnConnectivityRenewed;
		}
	}

	private void DispatchOnConnectivityLost()
	{
		OnConnectivityLost.SafeInvoke();
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnConnectivityLostEvent);
	}

	private void DispatchOnConnectivityRestored()
	{
		OnConnectivityRestored.SafeInvoke();
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnConnectivityRestoredEvent);
	}

	private void DispatchOnConnectivityStatusChanged(ConnectivityManager.STATUS status)
	{
		OnConnectivityStatusChanged.SafeInvoke(status);
	}

	private void OnConnectivityRenewed()
	{
		// Compares the state's numeric value: any state numbered 1 or higher is dropped through
		// DisconnectOnError once connectivity renews.
		if ((int)_ServerConnection.ConnectionState >= 1)
		{
			_ServerConnection.DisconnectOnError();
		}
	}
    
	private void DispatchOnLoggedOut()
	{
		OnLoggedOut.SafeInvoke();
	}
	
	private void DispatchOnLoggedIn(AsyncConnectedRequest request)
	{
		OnLoggedIn.SafeInvoke(request);
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnAsyncConnectedEvent);
	}

	/// <summary>
	/// Unlike the other dispatchers, this one queues the global event before running the local
	/// action.
	/// </summary>
	private void DispatchOnServerConnectionLost()
	{
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnConnectionToServerLostEvent);
		OnServerConnectionLost.SafeInvoke();
	}

    public void Update()
    {
        if (_connectionWorkflow == null)
            return;

        // The workflow has no timer of its own here; login, logout and reconnect advance only
        // through this call.
        _connectionWorkflow.Update();
    }

    /// <summary>
    /// The token is revoked in every case. TOKEN_AND_PASSWORD also saves the login with an empty
    /// password. TOKEN_PASSWORD_AND_LOGIN empties both, after which CanAutoConnectWithPassword is
    /// false and Reconnect fails.
    /// </summary>
    public void RevokePrivateCredentials(CREDENTIAL_TO_REVOKE credentialsToRevoke)
	{
		RestAPIManager.RestAPI.RevokePrivateAuthentication();
		if (credentialsToRevoke == CREDENTIAL_TO_REVOKE.TOKEN_AND_PASSWORD)
		{
			MonoSingleton<IglooSaveGameManager>.Instance.SaveLoginAndUpdateProfile(MonoSingleton<IglooSaveGameManager>.Instance.DataLogin.m_Login, string.Empty);
		}
		else if (credentialsToRevoke == CREDENTIAL_TO_REVOKE.TOKEN_PASSWORD_AND_LOGIN)
		{
			MonoSingleton<IglooSaveGameManager>.Instance.SaveLoginAndUpdateProfile(string.Empty, string.Empty);
		}
	}
	
	public enum CREDENTIAL_TO_REVOKE
	{
		TOKEN,
		TOKEN_AND_PASSWORD,
		TOKEN_PASSWORD_AND_LOGIN,
	}

	/// <summary>
	/// isSent and isReceived mark the two phases, isDone is set on every ending (a disconnect
	/// included), and isSuccess is set only once the pong arrived.
	/// </summary>
	public class WaitPacketsHandle
	{
		public bool isSent;
		public bool isReceived;
		public bool isDone;
		public bool isSuccess;
		public Action<bool> callback;
	}

	public WaitPacketsHandle WaitPackets(Action<bool> callback = null)
	{
		var handle = new WaitPacketsHandle { callback = callback };

		var task = new Task(async () =>
		{
			var pingStartTime = DateTime.UtcNow;
			// One 60-second budget, measured from pingStartTime, covers both phases: if the ping
			// goes out after 50 s, the pong has about 10 s left.
			var timeout = 60; //seconds
			var hasTimeout = false;

			// A disconnect at any point ends the waiting loops early; this handler is removed on
			// each of the three exit paths.
			Action onDisconnect = () => { handle.isDone = true; };
			_ServerConnection.DisconnectedAnyEvent += onDisconnect;
			
			// wait for ping to be sent or timeout or done
			{
				Action onPingSent = () => { handle.isSent = true; };
				_ServerConnection.SendPingEvent += onPingSent;

				_ServerConnection.SchedulePing();
				
				// Polls every 15 ms until sent, timed out or disconnected.
				while (!handle.isSent && !hasTimeout && !handle.isDone)
				{
					await Task.Delay(15);
					hasTimeout = (DateTime.UtcNow - pingStartTime).TotalSeconds > timeout;
				}

				_ServerConnection.SendPingEvent -= onPingSent;

				// Timeout and disconnect end the same way: the handle is marked done and the
				// callback receives false.
				if (!handle.isSent)
				{
					_ServerConnection.DisconnectedAnyEvent -= onDisconnect;

					handle.isDone = true;
					handle.callback.SafeInvoke(false);
					return;
				}
			}
			
			// wait for pong to be received or timeout or done
			{
				Action<PingRequest> onPongReceived = (PingRequest pingRequest) => { handle.isReceived = true; };
				_ServerConnection.ReceivePingEvent += onPongReceived;
				
				while (!handle.isReceived && !hasTimeout && !handle.isDone)
				{
					await Task.Delay(15);
					hasTimeout = (DateTime.UtcNow - pingStartTime).TotalSeconds > timeout;
				}
				
				_ServerConnection.ReceivePingEvent -= onPongReceived;

				if (!handle.isReceived)
				{
					_ServerConnection.DisconnectedAnyEvent -= onDisconnect;
					
					handle.isDone = true;
					handle.callback.SafeInvoke(false);
					return;
				}

				_ServerConnection.DisconnectedAnyEvent -= onDisconnect;
			}
			
			handle.isDone = true;
			handle.isSuccess = true;
			handle.callback.SafeInvoke(true);
		});
		
		// RunSynchronously runs the body only up to its first await, so the handle usually comes
		// back while the wait is still going; callers poll isDone or rely on the callback.
		task.RunSynchronously();
		return handle;
	}
}
