/*
 * Tracks the local client's presence in one online match and relays server events about it to the
 * game. Enter stores the game details, tells the server which game the client is in and subscribes
 * to match events; Reconnect repeats the server requests and arms a one-time history check; Exit
 * undoes both and clears GameDetails. RequiredActionTurnIndex, IsWaitingActionConfirmation and
 * m_SendingState are shared by the turn methods and the ActionRequired and ActionCommited handlers
 * to check that server turns arrive in order, and any mismatch goes to
 * GameManager.ProcessErrorDuringMatch. The handlers read GameDetails.game_id, so Subscribe must
 * only run after GameDetails is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.zenmerix;
using com.zenmerix.async;

using RentaBex.PlayReal.Plugin.Domain.GameState;
using RentaBex.Common.Plugin.Utils;
using RentaBex.Common.Plugin.Utils.Extensions;

using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

public class OnlineInGameWorkflow
{
	/// <summary>
	/// Guards Subscribe and Unsubscribe so that handlers are added at most once and removed only
	/// when they were added.
	/// </summary>
	private bool _hasSubscribed;
	public bool m_SendingState;
	/// <summary>
	/// Set by Reconnect so that the next status report after the game is ready is compared with the
	/// local game state; cleared once that report is handled.
	/// </summary>
	private bool m_needCheckSyncronization;

	/// <summary>
	/// The disconnect handler is attached for the whole life of the object, while the match
	/// handlers are attached only between Enter (or Reconnect) and Exit or a disconnect.
	/// </summary>
	public OnlineInGameWorkflow()
	{
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent += OnDisconnected;

		Chat = new OnlineChat();
	}

	public IGameDetails GameDetails { get; private set; }

	public OnlineChat Chat { get; private set; }

	public bool IsInside
	{
		get { return GameDetails != null; }
	}

	/// <summary>
	/// -1 means no server turn is pending for the local player; otherwise it holds the turn index
	/// the server asked the local player to play.
	/// </summary>
	public int RequiredActionTurnIndex { get; private set; } = -1;

	public bool IsReady { get; private set; }

	public bool IsWaitingActionConfirmation { get; private set; }

	/// <summary>
	/// Removes the disconnect handler only if the manager and its connection still exist, then
	/// drops the match handlers and the chat.
	/// </summary>
	~OnlineInGameWorkflow()
	{
		if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null &&
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
		{
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.DisconnectedAnyEvent -= OnDisconnected;
		}

		Unsubscribe();
		Chat = null;
	}

	private void Subscribe()
	{
		// A repeated call would add every handler a second time and each event would then be
		// handled twice.
		if (_hasSubscribed) return;
		_hasSubscribed = true;

		Chat.OnMessageReceived += DispatchReceivedMessage;

		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClientChatHistoryEvent += OnReceiveChatHistoryEvent;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClientChatEvent += OnReceiveChatMessageEvent;
		// Needs GameDetails to be set, which Enter does before calling Subscribe.
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GetChatHistoryRequest(GameDetails.game_id);

		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClocksStatusEvent += OnClocksStatusEvent;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.PlayerReplacedEvent += OnPlayerReplacedEvent;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.PlayerTimeoutEvent += OnPlayerTimeoutEvent;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ActionRequiredEvent += ActionRequiredEvent;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ActionCommitedEvent += ActionCommitedEvent;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameStatusReportEvent += OnReceiveUserGame;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.PlayerPresenceUpdatedEvent += OnPlayerPresenceUpdatedEvent;
	}

	private void ActionCommitedEvent(ActionCommitedRequest request)
	{
		// The commit is accepted only while a confirmation is awaited and, when a turn is pending,
		// only for the next turn: with RequiredActionTurnIndex 4 a commit for turn 5 is accepted
		// and turn 6 is an error. With no pending turn (-1) any turn index is accepted while
		// waiting.
		if ( !IsWaitingActionConfirmation || RequiredActionTurnIndex >= 0 && request.turn_index != (RequiredActionTurnIndex + 1))
		{
			Debug.LogError( "OnlineInGameWorkflow::ActionCommitedEvent - Awaited turn index does not match. Awaited: " + (RequiredActionTurnIndex+1) + ", received: " + request.turn_index);
			MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
		}
		else
		{
			// Accepting the commit clears the pending turn, so the next ActionRequired for a new
			// index is not taken as a mismatch.
			IsWaitingActionConfirmation = false;
			RequiredActionTurnIndex = -1;
		}
	}

	private void Unsubscribe()
	{
		if (!_hasSubscribed) return;
		_hasSubscribed = false;

		if (Chat != null)
		{
			Chat.OnMessageReceived -= DispatchReceivedMessage;
		}

		// Server handlers are removed only while the connection still exists, since this also runs
		// from the finalizer and from the disconnect handler.
		if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager != null &&
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection != null)
		{
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClientChatHistoryEvent -= OnReceiveChatHistoryEvent;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClientChatEvent -= OnReceiveChatMessageEvent;

			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ClocksStatusEvent -= OnClocksStatusEvent;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.PlayerReplacedEvent -= OnPlayerReplacedEvent;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.PlayerTimeoutEvent -= OnPlayerTimeoutEvent;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ActionRequiredEvent -= ActionRequiredEvent;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ActionCommitedEvent -= ActionCommitedEvent;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameStatusReportEvent -= OnReceiveUserGame;
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.PlayerPresenceUpdatedEvent -= OnPlayerPresenceUpdatedEvent;

		}
	}

	/// <summary>
	/// Reports for other games are ignored. The first report after Enter marks the workflow ready
	/// and stores the report as the game details; later reports are only checked when Reconnect
	/// asked for it.
	/// </summary>
	private void OnReceiveUserGame(StatusReport request)
	{
		if (request.game_id != GameDetails.game_id) return;
		if (!IsReady)
		{
			IsReady = true;
			GameDetails = request;
			// The server's active player is a local seat id, so the account's id is converted
			// before comparing.
			if (request.active_player == request.GetLocalIdForWWWId(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id))
			{
				if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogAsmodeeManager)
					Debug.Log("OnlineInGameWorkflow::OnReceiveUserGame - Is ready and will be my turn ! IsLoading: " + MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading);
				MonoSingleton<GameManager>.Instance.GameInfo.WillBeMyTurn = true;
				// Records the turn already handed to the local player, so a later ActionRequired
				// for the same index is ignored as a repeat.
				RequiredActionTurnIndex = request.turn_index;
			}
		}

		else if (m_needCheckSyncronization)
		{
			if (MonoSingleton<GameManager>.Instance.GameInfo != null && MonoSingleton<GameManager>.Instance.GameInfo.GameState != null)
			{
				GameStateBase aGameState = null;
				try
				{
					// If Deserialize throws, aGameState stays null and the comparison is skipped;
					// if only CheckGameState throws, the state already read is still compared.
					using (var memoryStream = new MemoryStream(request.data))
					{
						aGameState = (GameStateBase) MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameDataModel.Deserialize(memoryStream, aGameState, typeof(GameStateBase));
						aGameState.CheckGameState();
					}
				}
				catch (Exception)
				{
				}

				if (aGameState != null)
				{
					// Two failures are possible: the histories differ, or the local player thinks
					// it is their turn while the server state already holds more events than the
					// local one, e.g. 12 local events against 13 on the server.
					bool isSynchronized = GameState.IsSharingSameHistory(MonoSingleton<GameManager>.Instance.GameInfo.GameState.GetBaseState(), aGameState);
					if (!isSynchronized)
					{
						MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
					}
					else if (MonoSingleton<GameManager>.Instance.GameInfo.MyTurn && MonoSingleton<GameManager>.Instance.GameInfo.GameState.GetBaseState().Events.Count < aGameState.Events.Count)
					{
						MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
					}
				}
			}

			// Cleared even when no local game state exists, so each Reconnect checks at most one
			// report.
			m_needCheckSyncronization = false;
		}
	}

	/// <summary>
	/// Resets every turn flag after the server requests and then subscribes, so the first status
	/// report that arrives is handled as the initial one.
	/// </summary>
	public void Enter(IGameDetails gameDetails)
	{
		GameDetails = gameDetails;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.SwitchedToGameRequest(GameDetails.game_id);
		// Reads the mode from the manager's workflow, whose GameDetails was just set here when
		// this is that workflow.
		if ( MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails.configuration.game_mode == GameConfiguration.GameMode.SYNC)
		{
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ResumeSyncGameRequest(GameDetails.game_id);
		}

		MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.Update(GameDetails.GetPlayerByWWWId(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id));
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GetChatHistoryRequest(GameDetails.game_id);
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.WhatsNewPussycat(GameDetails.game_id);

		IsReady = false;
		IsWaitingActionConfirmation = false;
		RequiredActionTurnIndex = -1;
		m_SendingState = false;
		m_needCheckSyncronization = false;

		Subscribe();
	}

	/// <summary>
	/// Uses the stored GameDetails, so it can only follow Enter. Subscribes again only if a
	/// disconnect removed the handlers.
	/// </summary>
	public void Reconnect()
	{
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.SwitchedToGameRequest(GameDetails.game_id);
		if ( MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails.configuration.game_mode == GameConfiguration.GameMode.SYNC)
		{
			MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.ResumeSyncGameRequest(GameDetails.game_id);
		}

		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GetChatHistoryRequest(GameDetails.game_id);
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.WhatsNewPussycat(GameDetails.game_id);
		m_needCheckSyncronization = true;

		if (!_hasSubscribed)
		{
			Subscribe();
		}
	}

	/// <summary>
	/// Needs GameDetails set. Only a SYNC game also sends a leave request; after cleanup and
	/// unsubscribing, GameDetails becomes null, so IsInside is false.
	/// </summary>
	public void Exit( )
	{
		switch (GameDetails.configuration.game_mode)
		{
			case GameConfiguration.GameMode.DEFAULT:
			{
				MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.SwitchedToGameRequest(null);
				break;
			}

			case GameConfiguration.GameMode.SYNC:
			{
				MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.SwitchedToGameRequest(null);					
				MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.LeaveSyncGameRequest(GameDetails.game_id);
				break;
			}
		}

		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.CleanUp();
		Unsubscribe();
		IsReady = false;
		m_needCheckSyncronization = false;
		GameDetails = null;
	}

	public void SendChatMessage(string aMessage)
	{
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.MultiCastChatRequest(aMessage, GameDetails.game_id);
	}

	public void Update(IGameDetails gameDetails)
	{
		GameDetails = gameDetails;
	}

	public void Forfeit()
	{
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameForfeitRequest(GameDetails.game_id);
	}

	public void UpdatePlayerClock()
	{
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GetClocksRequest(GameDetails.game_id);
	}

	/// <summary>
	/// Nothing is sent when no ordered player/score list is given.
	/// </summary>
	public void GameOver(List<RentaBex.Common.Plugin.Utils.Tuple<int,int>> orderedPlayersAndScore, GameStateBase aGameState, bool aIsRanked)
	{
		if (orderedPlayersAndScore == null)
			return;
		
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameOverRequest<GameStateBase>(GameDetails.game_id, orderedPlayersAndScore, aGameState, aIsRanked);
	}

	/// <summary>
	/// Clears the local turn first and marks a commit as awaited, which ActionCommitedEvent then
	/// checks against the pending turn.
	/// </summary>
	public void EndTurn(int aPlayersId, GameState aGameState)
	{
		MonoSingleton<GameManager>.Instance.GameInfo.MyTurn = false;
		IsWaitingActionConfirmation = true;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.CommitAction(GameDetails.game_id, aPlayersId, aGameState.NextPlayers, aGameState.GetBaseState());
	}

	/// <summary>
	/// Commits on behalf of the first next player and sets m_SendingState, so the ActionRequired
	/// event that follows this commit is skipped once.
	/// </summary>
	public void SendStateToServer( GameState aGameState)
	{
		var id = aGameState.NextPlayers.First();
		m_SendingState = true;
		IsWaitingActionConfirmation = true;
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.CommitAction(GameDetails.game_id, id, aGameState.NextPlayers, aGameState.GetBaseState());
	}

	public void ConfirmGameOutcome()
	{
		MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameOutcomeConfirmationRequest(GameDetails.game_id, GameDetails.GetLocalIdForWWWId(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id));
	}

	private void OnReceiveChatMessageEvent(ClientChatRequest chatMessage)
	{
		if (chatMessage.game_id != GameDetails.game_id)
			return;

		Chat.ReceiveMessage(chatMessage);
	}

	private void OnReceiveChatHistoryEvent(ClientChatHistoryRequest chatHistory)
	{
		if (chatHistory.game_id != GameDetails.game_id) return;
		// Server history uses local seat ids; each non-zero id is rewritten in place to the
		// account id, and entries with id 0 are left as they are.
		foreach (ChatHistoryEntry entry in chatHistory.entry)
		{
			if (entry.player_id == 0) continue;
			entry.player_id = GameDetails.GetWWWIdForLocalId(entry.player_id);
		}
		
		Chat.ReceiveHistory(chatHistory, true);
	}

	private void DispatchReceivedMessage(OnlineChat.OnGameChatMessageData messageData)
	{
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnGameChatMessage, messageData);
	}

	private void OnClocksStatusEvent(ClocksStatusRequest request)
	{
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnClocksStatus, request);
	}

	/// <summary>
	/// Handled in order: one event is skipped after SendStateToServer, a repeat of the pending turn
	/// is ignored, and a different turn while one is pending is an error. Only with no pending turn
	/// (-1) and a matching game is the turn handed to the local player.
	/// </summary>
	private void ActionRequiredEvent(ActionRequiredRequest actionRequiredRequest)
	{
		if (m_SendingState)
		{
			m_SendingState = false;
			return;
		}
		if (RequiredActionTurnIndex == actionRequiredRequest.turn_index)
		{
			return;
		}
		else if(RequiredActionTurnIndex != -1 && RequiredActionTurnIndex != actionRequiredRequest.turn_index)
		{
			MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
			return;
		}
		
		if (GameDetails.game_id == actionRequiredRequest.game_id)
		{
			MonoSingleton<GameManager>.Instance.GameInfo.WillBeMyTurn = true;
			// false here, while OnPlayerTimeoutEvent dispatches the same event with true.
			MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerTurn, false);
			RequiredActionTurnIndex = actionRequiredRequest.turn_index;
		}
	}

	private void OnPlayerReplacedEvent(PlayerReplacedRequest playerReplacedRequest)
	{
		if (GameDetails.game_id != playerReplacedRequest.game_id)
			return;
		
		// Presence is only updated when the player becomes human again, so inside this branch the
		// player is always marked Present.
		if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline && !playerReplacedRequest.become_robot)
		{
			MonoSingleton<GameManager>.Instance.GameInfo.UpdatePlayerPresence(MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerByLocalId(playerReplacedRequest.player_id), playerReplacedRequest.become_robot ? EPlayerPresence.Absent : EPlayerPresence.Present);
		}

		// A replacement of the local player does not change its agent here.
		if (GameDetails.GetLocalIdForWWWId(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id) == playerReplacedRequest.player_id)
			return;
		
		
		// Skips the change when the agent already has the requested type; for example a Human
		// player with become_robot set is switched to AI.
		if ((MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerByLocalId(playerReplacedRequest.player_id).Agent.PlayerType == EPlayerType.AI && playerReplacedRequest.become_robot) ||
		    (MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerByLocalId(playerReplacedRequest.player_id).Agent.PlayerType == EPlayerType.Human && !playerReplacedRequest.become_robot))
			return;
		
		EPlayerType type = playerReplacedRequest.become_robot ? EPlayerType.AI : EPlayerType.Human;
		MonoSingleton<GameManager>.Instance.GameInfo.ChangePlayerAgent(playerReplacedRequest.player_id, type);
	}

	private void OnPlayerTimeoutEvent(PlayerTimeoutRequest playerTimeoutRequest)
	{
		if (GameDetails.game_id != playerTimeoutRequest.game_id)
			return;
		
		MonoSingleton<GameManager>.Instance.GameInfo.WillBeMyTurn = true;
		MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnPlayerTurn, true);
	}

	private void OnPlayerPresenceUpdatedEvent(PlayerPresenceUpdateRequest playerPresenceUpdateRequest)
	{
		if (GameDetails.game_id != playerPresenceUpdateRequest.game_id)
			return;

		MonoSingleton<GameManager>.Instance.GameInfo.UpdatePlayerPresence(playerPresenceUpdateRequest.absent, playerPresenceUpdateRequest.present, playerPresenceUpdateRequest.in_game);		
	}

	/// <summary>
	/// A lost connection drops the match handlers; Reconnect subscribes again.
	/// </summary>
	private void OnDisconnected()
	{
		Unsubscribe();
	}
}
