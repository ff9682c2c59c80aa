/*
 * Drives private invitation games through the server connection and keeps at most one pending
 * OnlinePrivateGameRoom. Its handlers are attached in the constructor for the object's whole life
 * and removed in the finalizer. A room is built when the server reports a created game with an
 * inviter, joined when the local player's acceptance is reported or on rejoin, and disposed
 * through the GameRoom setter whenever it is left, declined, forfeited or the connection drops. A
 * second invitation while a room exists is declined at once.
 */
using System.Collections.Generic;
using com.zenmerix;
using com.zenmerix.async;
using UnityEngine;

public class OnlineInvitationWorkflow
{
	public OnlineInvitationWorkflow()
	{

		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameCreatedEvent += OnGameCreated;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.InvitationAnsweredEvent += OnInvitationAnswered;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameForfeitedEvent += OnGameForfeited;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ErrorEvent += OnError;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent += OnDisconnected;

	}

	private OnlinePrivateGameRoom m_GameRoom;
	/// <summary>The room left or replaced is disposed, so it stops handling server events.</summary>
	public OnlinePrivateGameRoom GameRoom { get { return m_GameRoom; } private set { m_GameRoom?.Dispose(); m_GameRoom = value; } }

	~OnlineInvitationWorkflow()
	{
		if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null &&
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
		{
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameCreatedEvent -= OnGameCreated;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.InvitationAnsweredEvent -= OnInvitationAnswered;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameForfeitedEvent -= OnGameForfeited;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ErrorEvent -= OnError;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent -= OnDisconnected;
		}
	}

	/// <summary>
	/// Does nothing when not logged in. The room is not built here; OnGameCreated builds it when
	/// the server reports the game with the local player as inviter.
	/// </summary>
	public void CreateInvitationGame(List<int> aInvitedFriendsWwWIds, GameConfiguration.GameMode aGameMode, int aMinKarma,int aMinRank, int aGameClock, CarcGameInfo gameInfo)
	{
		if (!MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn || MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount == null)
		{
			return;
		}

		GameConfiguration configuration = new GameConfiguration();
		configuration.name = string.Format(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_LOBBY_BROWSER_GAME_NAME"), MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.name);
		// The creator plus every invited friend, so with 3 friends both limits are 4 and the room
		// can only start full.
		configuration.min_players = aInvitedFriendsWwWIds.Count + 1;
		configuration.max_players = aInvitedFriendsWwWIds.Count + 1;
		configuration.first_player = 1;
		configuration.min_karma = aMinKarma;
		configuration.min_rankscore = aMinRank;
		configuration.@private = true;
		configuration.rated = gameInfo.IsRanked;
		configuration.timeout = (int) aGameClock;
		configuration.lurkable = false;
		configuration.game_mode = aGameMode;

		CarcGameConfigurationData gameConfigurationData = gameInfo.GetGameData() as CarcGameConfigurationData;
		// Stores the creator's account id in the serialized game data sent with the configuration.
		gameConfigurationData.PrivateGameCreator = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id;

		configuration.data = ByteConverter.ObjectToByteArray(gameConfigurationData);

		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.CreateInvitationGame(configuration, aInvitedFriendsWwWIds);
	}

	public void AcceptGameInvite(long aGameId)
	{
		// The room was built in OnGameCreated; it is entered when the server reports this
		// acceptance through OnInvitationAnswered.
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.AcceptInvitation(aGameId);
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.SwitchedToGameRequest(aGameId);
	}

	public void DeclineGameInvite(long aGameId)
	{
		// Disposes the room before declining so that it stops handling server events.
		GameRoom = null;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DeclineInvitation(aGameId);
	}

	public void RejoinGameRoom(StatusReport statusReport)
	{
		// The local player owns the room when the report's owner has the local account id.
		GameRoom = new OnlinePrivateGameRoom(statusReport, statusReport.GetOwner().w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id);
		GameRoom.OnStatusReport(statusReport);
		// Treats the local player as entering, so the room is entered and the server is told the
		// client is in this game.
		OnPlayerEnterGameRoom(GameRoom.GameDetails.GetPlayerByWWWId(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id));
	}

	/// <summary>
	/// Does nothing without a room. The request sent depends on the game mode, and the room is
	/// disposed afterwards.
	/// </summary>
	public void LeaveRoom()
	{
		if(GameRoom == null)
			return;
		switch (GameRoom.GameDetails.configuration.game_mode)
		{
			case GameConfiguration.GameMode.DEFAULT:
			{
				MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.SwitchedToGameRequest(null);
				break;
			}
			
			case GameConfiguration.GameMode.SYNC:
			{
				MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LeaveSyncGameRequest(GameRoom.GameDetails.game_id);
				break;
			}
		}
		GameRoom = null;
	}

	public void SwitchToInGame()
	{
		GameRoom = null;
	}

	public void Forfeit()
	{
		if (GameRoom == null) return;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameForfeitRequest(GameRoom.GameDetails.game_id);
		LeaveRoom();
		GameRoom = null;
	}

	private void OnGameCreated(GameCreatedRequest request)
	{

		// invited_by 0 means the game was not created through an invitation.
		if (request.invited_by == 0)
			return;
		
		// Only one room is kept, so any further invitation is declined at once.
		if (GameRoom != null)
		{
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DeclineInvitation(request.game_id);
			return;
		}

		Player inviter = request.details.GetPlayerByLocalId(request.invited_by);
		// True when the local player is the inviter, meaning this is the game the local player
		// created.
		bool isPrivateInvitation = inviter.w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id;
		GameRoom = new OnlinePrivateGameRoom(request.details, isPrivateInvitation);
		if (isPrivateInvitation)
		{
			OnInvitationSent(request);
		}
		else
		{
            MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnReceiveInvitation, request.details, inviter);
		}
	}

	/// <summary>
	/// The creator enters the room right away and copies its player data from the game details.
	/// </summary>
	private void OnInvitationSent(GameCreatedRequest request)
	{
		GameRoom.EnterRoom( );


		MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.UpdateFromGameDetails(request.details);
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnLobbyCreated);
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.SwitchedToGameRequest(GameRoom.GameDetails.game_id);

	}

	private void OnInvitationAnswered(InvitationAnsweredRequest request)
	{
		if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount == null)
		{
			return;
		}

		// Answers for another game or when no room exists are ignored.
		if (GameRoom == null || request.game_id != GameRoom.GameDetails.game_id)
		{
			return;
		}

		if (!request.accept)
		{
			OnInvitationDeclined (request);
		}
		else
		{
			OnPlayerEnterGameRoom(request.invitee);
		}
	}

	/// <summary>
	/// Both events are dispatched for every player who joins; only the local player also enters the
	/// room and tells the server it is in this game.
	/// </summary>
	private void OnPlayerEnterGameRoom(Player player)
	{
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnLobbyJoined, GameRoom.GameDetails.players.Count);
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerJoinedLobby, player);

		if (player.w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id)
		{
			GameRoom.EnterRoom();
			MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.Update(player);
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.SwitchedToGameRequest(GameRoom.GameDetails.game_id);
		}
	}

	private void OnInvitationDeclined(InvitationAnsweredRequest request)
	{
		GameRoom = null;
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnDeclineInvite, request);
	}

	/// <summary>
	/// Reports a forfeited room as a decline by the game's first player, so listeners handle it
	/// like a refused invitation. Needs at least one player in the details.
	/// </summary>
	private void DispatchDeclinedInvite(IGameDetails gameDetails)
	{
		InvitationAnsweredRequest declineRequest = new InvitationAnsweredRequest();
		declineRequest.invitee = gameDetails.players[0];
		declineRequest.game_id = gameDetails.game_id;
		declineRequest.accept = false;
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnDeclineInvite, declineRequest);
	}

	private void OnGameForfeited(GameForfeitedRequest request)
	{
		if (GameRoom == null || request.game_id != GameRoom.GameDetails.game_id)
			return;
		
		// The details are copied first because setting GameRoom to null disposes the room.
		IGameDetails game_details = GameRoom.GameDetails;
		GameRoom = null;

		DispatchDeclinedInvite(game_details);		
	}

	private void OnError(ErrorRequest request)
	{
		ErrorCode errorCode = request.code;

		// Only a forbidden invitation is logged; other error codes are ignored here.
		if (errorCode == ErrorCode.INVITATION_FORBIDDEN)
		{
			Debug.LogError( "OnlineInvitations - Invitation denied");
		}
	}

	/// <summary>
	/// A lost connection disposes the room.
	/// </summary>
	private void OnDisconnected()
	{
		if (GameRoom == null)
			return;
		
		GameRoom = null;
	}
}
