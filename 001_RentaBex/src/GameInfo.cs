/*
 * Keeps the roster and turn-order state for one match, local or online. Players live in
 * PlayersBySlotIndex keyed by slot 0 to 5, while GameState.NextPlayers holds their local ids as a
 * turn queue that CycleNextPlayer rotates. Adding and removing players keeps both in step, and a
 * removal shifts the local ids of higher slots down by one. Lobby, clock and custom-message events
 * from GenericEventManager are subscribed only once ApplicationReady fires. Turn ownership
 * combines MyTurn, CurrentPlayer and the connected online account, and virtual factory methods let
 * subclasses supply their own state, players and agents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.zenmerix;
using com.zenmerix.async;
using allalor.screenmanager;
using UnityEngine;

public class GameInfo : IDisposable
{
	private bool _willBeMyTurn;

	private bool m_MyTurn;

	private bool m_IsTuto;

	/// <summary>
	/// Upper bound on slots. GetNextAvailablePlayerSlotIndex, GetPlayerTypeList and
	/// GetPlayerNameList loop to the literal 6, so changing this alone does not widen those scans.
	/// </summary>
	public const int MAX_PLAYER_COUNT = 6;

	public Action<AsmodeePlayer> OnCurrentPlayerChanged;

	public Action<AsmodeePlayer> OnGingerMeeplePlacement;

	public Action<AsmodeePlayer> OnDoubleTurn;

	private AsmodeePlayer m_CurrentPlayer;

	/// <summary>
	/// Next local id handed out to offline players whose id is not given. It is raised by
	/// AddPlayer, lowered by RemovePlayer (clamped at 0) and zeroed by Reset.
	/// </summary>
	private int m_OfflinePlayerIdCounter;

	private GameState m_GameState;

	/// <summary>
	/// Set while a switch back to a human agent is deferred until the current turn ends. An AI
	/// change for the same player clears it, which cancels the pending switch in
	/// WaitForEndOfTurnForAgentSwap.
	/// </summary>
	private bool m_HackForAISwapOngoing;

	/// <summary>
	/// Local id of the player whose deferred human-agent switch is pending, or -1 when none is
	/// pending.
	/// </summary>
	private int m_HackForAISwapPlayerId = -1;

	/// <summary>
	/// Label written into log lines only; Reset overwrites it with its argument.
	/// </summary>
	protected string m_MyManager = string.Empty;

	public Dictionary<int, AsmodeePlayer> PlayersBySlotIndex { get; set; }

	public int PlayerCount
	{
		get
		{
			return PlayersBySlotIndex.Values.Count;
		}
	}

	public bool IsOnline { get; set; }

	public bool IsRanked { get; set; }

	public bool IsPrivate { get; set; }

	public bool WillBeMyTurn
	{
		get
		{
			return _willBeMyTurn;
		}
		set
		{
			if (ApplicationManager.useDebugLog)
			{
				Debug.Log("WillBeMyTurn : " + value);
			}
			_willBeMyTurn = value;
		}
	}

	/// <summary>
	/// Offline this always reads true, whatever was stored, so offline turn checks fall through to
	/// the agent type in IsMyPlayerTurn.
	/// </summary>
	public bool MyTurn
	{
		get
		{
			if (!IsOnline)
			{
				return true;
			}
			return m_MyTurn;
		}
		set
		{
			if (ApplicationManager.useDebugLog)
			{
				Debug.Log("MyTurn : " + value);
			}
			m_MyTurn = value;
		}
	}

	public bool PlayTurnAfterLastEvent { get; set; }

	public StatusReport RejoinGameData { get; set; }

	public void TriggerOnCurrentPlayerChanged()
	{
		if (OnCurrentPlayerChanged != null)
		{
			OnCurrentPlayerChanged(CurrentPlayer);
		}
	}

	public void TriggerOnDoubleTurn()
	{
		if (OnDoubleTurn != null)
		{
			OnDoubleTurn(CurrentPlayer);
		}
	}

	public AsmodeePlayer CurrentPlayer
	{
		get
		{
			return m_CurrentPlayer;
		}
		// Assigning the same player again returns early, so listeners and the online refresh fire
		// only on a real change. Assigning null stores it but raises no event.
		set
		{
			if (m_CurrentPlayer == value)
			{
				return;
			}
			m_CurrentPlayer = value;
			if (m_CurrentPlayer != null)
			{
				// The online refresh of the game list and player clock is skipped while the game
				// state is still loading.
				if (IsOnline && MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn && GameState != null && !GameState.IsLoading)
				{
					MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateAllGameData();
					MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.UpdatePlayerClock();
				}
				TriggerOnCurrentPlayerChanged();
			}
		}
	}

	public GameState GameState
	{
		get
		{
			return m_GameState;
		}
		set
		{
			m_GameState = value;
		}
	}

	/// <summary>
	/// Reset runs last, so construction leaves the same empty state as a later Reset. Events are
	/// not wired here; RegisterEvents waits for ApplicationReady.
	/// </summary>
	public GameInfo(string aMyManager)
	{
		m_MyManager = aMyManager;
		PlayersBySlotIndex = new Dictionary<int, AsmodeePlayer>();
		GameState = CreateGameState();
		IsOnline = false;
		MonoSingleton<ApplicationManager>.Instance.ApplicationReady += RegisterEvents;
		Reset(aMyManager);
	}

	/// <summary>
	/// Reset must run before m_GameState is nulled, because RemoveAllPlayer and GameState.Reset
	/// both go through GameState. After this the instance has no game state, and most other methods
	/// would throw.
	/// </summary>
	public void Dispose()
	{
		Reset(m_MyManager);
		if (PlayersBySlotIndex != null)
		{
			PlayersBySlotIndex.Clear();
		}
		m_GameState = null;
		m_CurrentPlayer = null;
		RejoinGameData = null;
		MonoSingleton<ApplicationManager>.Instance.ApplicationReady -= RegisterEvents;
		UnregisterEvents();
	}

	protected virtual void RegisterEvents()
	{
		MonoSingleton<GenericEventManager>.Instance.AddListener<int>(EGlobalEvent.OnLobbyJoined, OnLobbyJoined);
		MonoSingleton<GenericEventManager>.Instance.AddListener<Player>(EGlobalEvent.OnPlayerJoinedLobby, OnPlayerJoinedLobby);
		MonoSingleton<GenericEventManager>.Instance.AddListener<int>(EGlobalEvent.OnPlayerLeftLobby, OnPlayerLeftLobby);
		MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnLobbyCreated, OnLobbyCreated);
		MonoSingleton<GenericEventManager>.Instance.AddListener<ClocksStatusRequest>(EGlobalEvent.OnClocksStatus, UpdatePlayersClocks);
		MonoSingleton<GenericEventManager>.Instance.AddListener<RentaBex.PlayReal.Allalor.Domain.Message.Message>(EGlobalEvent.OnReceiveCustomMessage, OnReceiveCustomMessage);
	}

	protected virtual void UnregisterEvents()
	{
		if (MonoSingleton<GenericEventManager>.IsInstantiated)
		{
			MonoSingleton<GenericEventManager>.Instance.RemoveListener<int>(EGlobalEvent.OnLobbyJoined, OnLobbyJoined);
			MonoSingleton<GenericEventManager>.Instance.RemoveListener<Player>(EGlobalEvent.OnPlayerJoinedLobby, OnPlayerJoinedLobby);
			MonoSingleton<GenericEventManager>.Instance.RemoveListener<int>(EGlobalEvent.OnPlayerLeftLobby, OnPlayerLeftLobby);
			MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnLobbyCreated, OnLobbyCreated);
			MonoSingleton<GenericEventManager>.Instance.RemoveListener<ClocksStatusRequest>(EGlobalEvent.OnClocksStatus, UpdatePlayersClocks);
			MonoSingleton<GenericEventManager>.Instance.RemoveListener<RentaBex.PlayReal.Allalor.Domain.Message.Message>(EGlobalEvent.OnReceiveCustomMessage, OnReceiveCustomMessage);
		}
		// Also detaches RegisterEvents from ApplicationReady, so a later ready signal cannot
		// re-subscribe a disposed instance.
		MonoSingleton<ApplicationManager>.Instance.ApplicationReady -= RegisterEvents;
	}

	protected virtual GameState CreateGameState()
	{
		return new GameState();
	}

	protected virtual AsmodeePlayer CreatePlayer(ECreatePlayerType aCreatePlayerType, int aLocalPlayerId, int aWWWPlayerId, string aName)
	{
		return new AsmodeePlayer(aCreatePlayerType, aLocalPlayerId, aWWWPlayerId, aName);
	}

	protected virtual AsmodeePlayer CreatePlayer(Player aPlayer)
	{
		return new AsmodeePlayer(aPlayer);
	}

	protected virtual Agent CreateHumanAgent()
	{
		return new Agent(EPlayerType.Human);
	}

	protected virtual Agent CreateTutorialAgent()
	{
		return new Agent(EPlayerType.Tutorial);
	}

	/// <summary>
	/// The level is accepted for overriding classes; this base version returns the same AI agent
	/// for every level.
	/// </summary>
	protected virtual Agent CreateAIAgent(EAILevel aAILevel)
	{
		return new Agent(EPlayerType.AI);
	}

	public virtual GameConfigurationData GetGameData()
	{
		return null;
	}

	public virtual GameConfigurationData ExtractGameData(GameConfiguration aConfig)
	{
		// Reads the configuration's raw bytes back into a GameConfigurationData object.
		return ByteConverter.ByteArrayToObject<GameConfigurationData>(aConfig.data);
	}

	/// <summary>
	/// Order matters: ResetGameOptions clears CurrentPlayer, then RemoveAllPlayer destroys each
	/// player and removes its id from NextPlayers while the offline flag still holds its old value.
	/// The counters and flags are then forced back to defaults regardless of what the removals
	/// changed.
	/// </summary>
	public virtual void Reset(string aMyManager = "GameManager")
	{
		m_MyManager = aMyManager;
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInfo " + m_MyManager + "::Reset");
		}
		m_OfflinePlayerIdCounter = 0;
		if (GameState != null)
		{
			GameState.Reset();
		}
		ResetGameOptions();
		RemoveAllPlayer();
		RejoinGameData = null;
		IsOnline = false;
		IsPrivate = false;
		IsRanked = false;
		WillBeMyTurn = false;
		MyTurn = false;
		PlayTurnAfterLastEvent = false;
		m_IsTuto = false;
		m_CurrentPlayer = null;
		m_OfflinePlayerIdCounter = 0;
		m_HackForAISwapOngoing = false;
		m_HackForAISwapPlayerId = -1;
		if (PlayersBySlotIndex == null)
		{
			PlayersBySlotIndex = new Dictionary<int, AsmodeePlayer>();
		}
		else
		{
			PlayersBySlotIndex.Clear();
		}
	}

	protected virtual void ResetGameOptions()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInfo " + m_MyManager + "::ResetGameOptions");
		}
		CurrentPlayer = null;
	}

	/// <summary>
	/// Fills the roster only when it is empty, adding aPlayerCount human players with default ids.
	/// A second notice for a lobby that already has players adds nothing.
	/// </summary>
	private void OnLobbyJoined(int aPlayerCount)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + " GameInfo " + m_MyManager + "::OnLobbyJoined");
		}
		if (PlayerCount <= 0)
		{
			for (int i = 0; i < aPlayerCount; i++)
			{
				AddPlayer(ECreatePlayerType.Human, string.Empty);
			}
		}
	}

	private void OnPlayerJoinedLobby(Player aPlayer)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("DEBUG JORDAN_ADDPLAYER GameInfo " + m_MyManager + "::OnPlayerJoinedLobby");
		}
		AddOnlinePlayer(aPlayer);
	}

	/// <summary>
	/// The player's DOW link is cleared before RemovePlayer destroys it and renumbers the higher
	/// slots.
	/// </summary>
	private void OnPlayerLeftLobby(int aWWWPlayerId)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + " GameInfo " + m_MyManager + "::OnOnlinePlayerJoin");
		}
		AsmodeePlayer playerWithWWWId = GetPlayerWithWWWId(aWWWPlayerId);
		if (playerWithWWWId != null)
		{
			int playerIndex = GetPlayerIndex(playerWithWWWId);
			if (PlayersBySlotIndex.ContainsKey(playerIndex))
			{
				PlayersBySlotIndex[playerIndex].SetDOWPlayer(null);
				RemovePlayer(playerIndex);
			}
		}
	}

	private void OnLobbyCreated()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("ONLINE JORDAN_ADDPLAYER GameInfo " + m_MyManager + "::OnLobbyCreated");
		}
		if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
		{
			AddNewPlayer(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer);
		}
		else
		{
			Debug.LogError("GameInfo::OnLobbyCreated ConnectedPlayer is null");
		}
	}

	/// <summary>
	/// Searches the current lobby, then the friend list, then the ignore list, returning the first
	/// match's DOWPlayer. When there is no lobby, the null-conditional yields null and the search
	/// moves on to friends.
	/// </summary>
	public Player GetDowPlayerByWWWId(int aWWWId)
	{
		AsmodeePlayer asmodeePlayer = MonoSingleton<AsmodeeManager2>.Instance.OnlineLobbyWorkflow.Lobby?.Players.Find((AsmodeePlayer x) => x.WWWPlayerID == aWWWId);
		if (asmodeePlayer != null)
		{
			return asmodeePlayer.DOWPlayer;
		}
		AsmodeePlayer asmodeePlayer2 = MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.Friends.Find((AsmodeePlayer x) => x.WWWPlayerID == aWWWId);
		if (asmodeePlayer2 != null)
		{
			return asmodeePlayer2.DOWPlayer;
		}
		AsmodeePlayer asmodeePlayer3 = MonoSingleton<AsmodeeManager2>.Instance.OnlineFriendDirectory.Ignores.Find((AsmodeePlayer x) => x.WWWPlayerID == aWWWId);
		if (asmodeePlayer3 != null)
		{
			return asmodeePlayer3.DOWPlayer;
		}
		return null;
	}

	/// <summary>
	/// Reuses the player already bound to this WWW id, or else the first player with local id -1,
	/// and attaches the online player to it. Only when neither exists is a new player created
	/// through AddNewPlayer. In that branch the return value is null, not the created player.
	/// </summary>
	protected virtual AsmodeePlayer AddOnlinePlayer(Player aPlayer)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("ONLINE JORDAN_ADDPLAYER GameInfo " + m_MyManager + "::AddOnlinePlayer");
		}
		IsOnline = true;
		AsmodeePlayer asmodeePlayer = GetPlayerWithWWWId(aPlayer.w_w_w_id);
		if (asmodeePlayer == null)
		{
			asmodeePlayer = GetNextUnsetPlayer();
		}
		if (asmodeePlayer != null)
		{
			asmodeePlayer.SetDOWPlayer(aPlayer);
			if (!GameState.NextPlayers.Contains(asmodeePlayer.LocalPlayerID))
			{
				GameState.NextPlayers.Add(asmodeePlayer.LocalPlayerID);
			}
		}
		else
		{
			AddNewPlayer(aPlayer);
		}
		return asmodeePlayer;
	}

	/// <summary>
	/// Returns null without adding when the given local id is already taken. Offline calls without
	/// a local id draw it from the counter and reuse it as the WWW id when none is given; with the
	/// counter at 2, the player gets local 2 and WWW 2 and the counter becomes 3. Online calls
	/// without an id keep -1, which marks the player as unset for GetNextUnsetPlayer.
	/// </summary>
	public AsmodeePlayer AddPlayer(ECreatePlayerType aPlayerType, string aName, int aLocalPlayerId = -1, int aWWWPlayerId = -1, int aPlayerSlotIndex = -1)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ONLINE JORDAN_ADDPLAYER GameInfo " + m_MyManager + "::AddPlayer FULL localId:" + aLocalPlayerId + " slotIndex:" + aPlayerSlotIndex);
		}
		if (aLocalPlayerId != -1 && GetPlayerByLocalId(aLocalPlayerId) != null)
		{
			return null;
		}
		if (!IsOnline && aLocalPlayerId == -1)
		{
			aLocalPlayerId = m_OfflinePlayerIdCounter;
			if (aWWWPlayerId == -1)
			{
				aWWWPlayerId = m_OfflinePlayerIdCounter;
			}
			m_OfflinePlayerIdCounter++;
		}
		AsmodeePlayer asmodeePlayer = CreatePlayer(aPlayerType, aLocalPlayerId, aWWWPlayerId, aName);
		// ECreatePlayerType values outside these cases leave the agent as CreatePlayer built it.
		switch (aPlayerType)
		{
		case ECreatePlayerType.Human:
			asmodeePlayer.Agent = CreateHumanAgent();
			break;
		case ECreatePlayerType.AIEasy:
			asmodeePlayer.Agent = CreateAIAgent(EAILevel.Easy);
			break;
		case ECreatePlayerType.AIMedium:
			asmodeePlayer.Agent = CreateAIAgent(EAILevel.Medium);
			break;
		case ECreatePlayerType.AIHard:
			asmodeePlayer.Agent = CreateAIAgent(EAILevel.Hard);
			break;
		case ECreatePlayerType.AIExpert:
			asmodeePlayer.Agent = CreateAIAgent(EAILevel.Expert);
			break;
		case ECreatePlayerType.Tutorial:
			asmodeePlayer.Agent = CreateTutorialAgent();
			break;
		}
		AddPlayer(asmodeePlayer, aPlayerSlotIndex);
		return asmodeePlayer;
	}

	/// <summary>
	/// The local id joins the NextPlayers queue before a slot is chosen, and -1 ids are never
	/// queued. Online, a player whose WWW id already sits in a slot takes that same slot; otherwise
	/// the lowest free slot is used. Returns null when all six slots are taken. An explicit slot
	/// index overwrites whatever occupies it without removing the old player.
	/// </summary>
	public virtual AsmodeePlayer AddPlayer(AsmodeePlayer aNewPlayer, int aPlayerSlotIndex = -1)
	{
		if (ApplicationManager.useDebugLog && aNewPlayer != null && aNewPlayer.DOWPlayer != null)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " ONLINE JORDAN_ADDPLAYER GameInfo " + m_MyManager + "::AddPlayer SHORT " + aNewPlayer.DOWPlayer.name + " localId:" + aNewPlayer.LocalPlayerID + " slotIndex:" + aPlayerSlotIndex);
		}
		if (aNewPlayer.LocalPlayerID != -1 && !GameState.NextPlayers.Contains(aNewPlayer.LocalPlayerID))
		{
			GameState.NextPlayers.Add(aNewPlayer.LocalPlayerID);
		}
		if (aPlayerSlotIndex == -1)
		{
			if (IsOnline)
			{
				if (aNewPlayer.WWWPlayerID != -1)
				{
					aPlayerSlotIndex = GetPlayerIndexByWWWId(aNewPlayer.WWWPlayerID);
				}
				if (aPlayerSlotIndex == -1)
				{
					aPlayerSlotIndex = GetNextAvailablePlayerSlotIndex();
				}
			}
			else
			{
				aPlayerSlotIndex = GetNextAvailablePlayerSlotIndex();
			}
			if (aPlayerSlotIndex == -1)
			{
				Debug.LogError("GameInfo " + m_MyManager + "::Trying to add a player, but no slot is free");
				return null;
			}
		}
		PlayersBySlotIndex[aPlayerSlotIndex] = aNewPlayer;
		return aNewPlayer;
	}

	/// <summary>
	/// Wraps an online player in a new human-controlled player and places it through AddPlayer.
	/// </summary>
	public AsmodeePlayer AddNewPlayer(Player aDOWPlayer, int aPlayerSlotIndex = -1)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("ONLINE JORDAN_ADDPLAYER GameInfo " + m_MyManager + "::AddNewPlayer slotIndex:" + aPlayerSlotIndex);
		}
		AsmodeePlayer asmodeePlayer = CreatePlayer(aDOWPlayer);
		asmodeePlayer.Agent = CreateHumanAgent();
		AddPlayer(asmodeePlayer, aPlayerSlotIndex);
		return asmodeePlayer;
	}

	public void RemoveAllPlayer()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInfo " + m_MyManager + "::RemoveAllPlayer");
		}
		// The keys are copied first because RemovePlayer changes the dictionary, which would break
		// a live enumeration.
		List<int> list = PlayersBySlotIndex.Keys.ToList();
		for (int i = 0; i < list.Count; i++)
		{
			if (ApplicationManager.useDebugLog)
			{
				Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInfo " + m_MyManager + "::RemoveAllPlayer " + list[i]);
			}
			RemovePlayer(list[i]);
		}
	}

	public void RemovePlayerWithLocalId(int aLocalPlayerId)
	{
		foreach (KeyValuePair<int, AsmodeePlayer> item in PlayersBySlotIndex)
		{
			if (item.Value.LocalPlayerID == aLocalPlayerId)
			{
				RemovePlayer(item.Key);
				// Leaving the loop right after the removal avoids continuing an enumeration over a
				// dictionary that has just changed. The same holds in RemovePlayerWithWWWId.
				break;
			}
		}
	}

	public void RemovePlayerWithWWWId(int aWWWPlayerId)
	{
		foreach (KeyValuePair<int, AsmodeePlayer> item in PlayersBySlotIndex)
		{
			if (item.Value.WWWPlayerID == aWWWPlayerId)
			{
				RemovePlayer(item.Key);
				break;
			}
		}
	}

	/// <summary>
	/// Unknown slots are ignored. Example offline with slots 0, 1 and 2 holding local ids 0, 1 and
	/// 2: removing slot 1 drops id 1 from NextPlayers, the player in slot 2 becomes local id 1 with
	/// its queue entry lowered to match, and the counter goes from 3 to 2.
	/// </summary>
	public virtual void RemovePlayer(int aIndex)
	{
		if (!PlayersBySlotIndex.ContainsKey(aIndex))
		{
			return;
		}
		GameState.NextPlayers.Remove(PlayersBySlotIndex[aIndex].LocalPlayerID);
		PlayersBySlotIndex[aIndex].Destroy();
		PlayersBySlotIndex.Remove(aIndex);
		DecrementAllLocalIdAbove(aIndex);
		if (!IsOnline)
		{
			m_OfflinePlayerIdCounter--;
			m_OfflinePlayerIdCounter = Mathf.Max(0, m_OfflinePlayerIdCounter);
		}
	}

	/// <summary>
	/// Rotates the turn queue by moving its front to the back; [2, 0, 1] becomes [0, 1, 2]. An
	/// empty queue makes First throw.
	/// </summary>
	public void CycleNextPlayer()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("DEBUG JORDAN_PRIVATE_START GameInfo " + m_MyManager + "::CycleNextPlayer");
		}
		int item = GameState.NextPlayers.First();
		GameState.NextPlayers.RemoveAt(0);
		GameState.NextPlayers.Add(item);
	}

	/// <summary>
	/// Returns the lowest empty slot from 0 to 5, or -1 when all are filled.
	/// </summary>
	public int GetNextAvailablePlayerSlotIndex()
	{
		for (int i = 0; i < 6; i++)
		{
			if (!PlayersBySlotIndex.ContainsKey(i))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The front of the queue is the player due next; an empty queue throws.
	/// </summary>
	public int GetNextPlayerLocalId()
	{
		return GameState.NextPlayers.First();
	}

	/// <summary>
	/// Local id -1 marks a player created without an id, such as the online placeholders from
	/// OnLobbyJoined, that AddOnlinePlayer can bind to an online player.
	/// </summary>
	public AsmodeePlayer GetNextUnsetPlayer()
	{
		foreach (AsmodeePlayer value in PlayersBySlotIndex.Values)
		{
			if (value.LocalPlayerID == -1)
			{
				return value;
			}
		}
		return null;
	}

	public bool IsNextPlayerInGame()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("DEBUG JORDAN_PRIVATE_START GameInfo " + m_MyManager + "::IsNextPlayerInGame playerId:" + GameState.NextPlayers.First());
		}
		return IsPlayerInGame(GameState.NextPlayers.First());
	}

	public bool IsNextPlayerHuman()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("DEBUG JORDAN_PRIVATE_START GameInfo " + m_MyManager + "::IsNextPlayerHuman playerId:" + GameState.NextPlayers.First());
		}
		return IsPlayerHuman(GameState.NextPlayers.First());
	}

	public bool IsPlayerInGame(int aPlayerLocalId)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log("DEBUG JORDAN_PRIVATE_START GameInfo " + m_MyManager + "::IsPlayerInGame playerId:" + aPlayerLocalId);
		}
		AsmodeePlayer playerByLocalId = GetPlayerByLocalId(aPlayerLocalId);
		if (playerByLocalId == null)
		{
			return false;
		}
		return playerByLocalId.Presence == EPlayerPresence.InGame;
	}

	/// <summary>
	/// Expects a player with this id to exist; with no match, reading Agent throws.
	/// </summary>
	public bool IsPlayerHuman(int aPlayerLocalId)
	{
		AsmodeePlayer playerByLocalId = GetPlayerByLocalId(aPlayerLocalId);
		return playerByLocalId.Agent.PlayerType == EPlayerType.Human;
	}

	/// <summary>
	/// Only offline games are reordered, through the Shuffle extension on NextPlayers. Online it
	/// just warns and leaves the order alone.
	/// </summary>
	public void ShufflePlayerOrder()
	{
		if (IsOnline)
		{
			Debug.LogWarning(" GameInfo " + m_MyManager + "::ShufflePlayerOrder not implemented");
		}
		else if (!IsOnline)
		{
			GameState.NextPlayers.Shuffle();
		}
		Debug.Log(" GameInfo " + m_MyManager + "::ShufflePlayerOrderer");
	}

	/// <summary>
	/// Switching to AI installs a medium AI and cancels any pending human switch for this player.
	/// Switching to human is deferred to the end of the turn when the player is the current one,
	/// and applied at once otherwise. The tutorial type installs an easy AI. The player must exist,
	/// since a missing one makes the assignment throw.
	/// </summary>
	public void ChangePlayerAgent(int aPlayerLocalId, EPlayerType aNewAgentType)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "ONLINE GameInfo " + m_MyManager + "::ChangePlayerAgent " + aPlayerLocalId + " " + aNewAgentType);
		}
		AsmodeePlayer playerByLocalId = GetPlayerByLocalId(aPlayerLocalId);
		switch (aNewAgentType)
		{
		case EPlayerType.AI:
			if (m_HackForAISwapOngoing && aPlayerLocalId == m_HackForAISwapPlayerId)
			{
				m_HackForAISwapOngoing = false;
				m_HackForAISwapPlayerId = -1;
			}
			playerByLocalId.Agent = CreateAIAgent(EAILevel.Medium);
			break;
		case EPlayerType.Human:
			if (CurrentPlayer != null && CurrentPlayer.LocalPlayerID == aPlayerLocalId)
			{
				if (ApplicationManager.useDebugLog)
				{
					Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "ONLINE GameInfo " + m_MyManager + "::ChangePlayerAgent hack for AI swap");
				}
				m_HackForAISwapOngoing = true;
				m_HackForAISwapPlayerId = aPlayerLocalId;
				MonoSingleton<GameManager>.Instance.StartCoroutine(WaitForEndOfTurnForAgentSwap(playerByLocalId));
			}
			else
			{
				playerByLocalId.Agent = CreateHumanAgent();
			}
			break;
		case EPlayerType.Tutorial:
			playerByLocalId.Agent = CreateAIAgent(EAILevel.Easy);
			break;
		}
	}

	/// <summary>
	/// Polls every frame until the current player changes or the swap flag is cleared. If the flag
	/// is still set, the turn ended normally, so it waits one more frame and then installs the
	/// human agent. If an AI change cleared the flag, no agent is installed. In both cases the
	/// pending player id is reset.
	/// </summary>
	private IEnumerator WaitForEndOfTurnForAgentSwap(AsmodeePlayer player)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "ONLINE GameInfo " + m_MyManager + "::WaitForEndOfTurnForAgentSwap hack for AI swap");
		}
		while (m_HackForAISwapOngoing && CurrentPlayer.LocalPlayerID == player.LocalPlayerID)
		{
			yield return null;
		}
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "ONLINE GameInfo " + m_MyManager + "::WaitForEndOfTurnForAgentSwap hack end of AI swap Interruption: " + !m_HackForAISwapOngoing);
		}
		if (m_HackForAISwapOngoing)
		{
			m_HackForAISwapOngoing = false;
			yield return null;
			player.Agent = CreateHumanAgent();
		}
		m_HackForAISwapPlayerId = -1;
	}

	public bool IsMyPlayer(Player aPlayer)
	{
		AsmodeePlayer myOnlinePlayer = GetMyOnlinePlayer();
		if (myOnlinePlayer == null)
		{
			return false;
		}
		return aPlayer.w_w_w_id == myOnlinePlayer.WWWPlayerID;
	}

	/// <summary>
	/// Offline, or with no account, there is no own player. Otherwise it is the roster entry whose
	/// WWW id equals the connected account's.
	/// </summary>
	public AsmodeePlayer GetMyOnlinePlayer()
	{
		if (!IsOnline || MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount == null)
		{
			return null;
		}
		return PlayersBySlotIndex.Values.FirstOrDefault((AsmodeePlayer x) => x.WWWPlayerID == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id);
	}

	/// <summary>
	/// A false MyTurn ends the check at once. Online with an own player, the turn is ours when its
	/// local id matches the current player's. Otherwise, including every offline game, any current
	/// player not driven by AI counts as ours, which treats all local humans as this device's.
	/// </summary>
	public bool IsMyPlayerTurn()
	{
		if (!MyTurn)
		{
			return false;
		}
		if (IsOnline && GetMyOnlinePlayer() != null)
		{
			return GetMyOnlinePlayer().LocalPlayerID == CurrentPlayer.LocalPlayerID;
		}
		return CurrentPlayer.Agent.PlayerType != EPlayerType.AI;
	}

	/// <summary>
	/// Online this gives our own player's id even when someone else is playing; offline it is the
	/// current player's id.
	/// </summary>
	public int GetPlayingPlayerLocalId()
	{
		if (IsOnline && GetMyOnlinePlayer() != null)
		{
			return GetMyOnlinePlayer().LocalPlayerID;
		}
		return CurrentPlayer.LocalPlayerID;
	}

	/// <summary>
	/// Offline every device is treated as next. Online it compares our local id with the front of
	/// the base state's queue, and is false when we have no player in the roster.
	/// </summary>
	public bool AmINextPlayer()
	{
		if (IsOnline)
		{
			if (ApplicationManager.useDebugLog)
			{
				if (GetMyOnlinePlayer() != null)
				{
					Debug.Log("JORDAN JORDAN_PRIVATE_START GameInfo " + m_MyManager + "::AmINextPlayer LocalId:" + GetMyOnlinePlayer().LocalPlayerID + " NextId" + GameState.GetBaseState().NextPlayers.First());
				}
				else
				{
					Debug.Log("JORDAN JORDAN_PRIVATE_START GameInfo " + m_MyManager + "::AmINextPlayer LocalId:null NextId" + GameState.GetBaseState().NextPlayers.First());
				}
			}
			return GetMyOnlinePlayer() != null && GetMyOnlinePlayer().LocalPlayerID == GameState.GetBaseState().NextPlayers.First();
		}
		return true;
	}

	public List<int> GetLocalPlayerIdList()
	{
		List<int> list = new List<int>();
		foreach (AsmodeePlayer value in PlayersBySlotIndex.Values)
		{
			list.Add(value.LocalPlayerID);
		}
		return list;
	}

	public List<int> GetWWWPlayerIdList()
	{
		List<int> list = new List<int>();
		foreach (AsmodeePlayer value in PlayersBySlotIndex.Values)
		{
			list.Add(value.WWWPlayerID);
		}
		return list;
	}

	/// <summary>
	/// Lists the WWW ids of everyone in the roster except the connected account, removing at most
	/// one matching entry.
	/// </summary>
	public List<int> GetInvitePlayerList()
	{
		List<int> wWWPlayerIdList = GetWWWPlayerIdList();
		if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null && wWWPlayerIdList.Contains(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id))
		{
			wWWPlayerIdList.Remove(MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id);
		}
		return wWWPlayerIdList;
	}

	/// <summary>
	/// Applied in order absent, present, in-game. Present ids that are also in game are skipped at
	/// the second step, and the in-game pass runs last, so it wins over any overlap. Example:
	/// present [1, 2] and in-game [2] leave 1 Present and 2 InGame.
	/// </summary>
	public void UpdatePlayerPresence(List<int> aAbsentPlayerList, List<int> aPresentPlayerList, List<int> aInGamePlayerList)
	{
		UpdatePlayerPresence(aAbsentPlayerList, EPlayerPresence.Absent);
		UpdatePlayerPresence(aPresentPlayerList.Except(aInGamePlayerList).ToList(), EPlayerPresence.Present);
		UpdatePlayerPresence(aInGamePlayerList, EPlayerPresence.InGame);
	}

	private void UpdatePlayerPresence(List<int> aPlayerList, EPlayerPresence aPresence)
	{
		for (int i = 0; i < aPlayerList.Count; i++)
		{
			// The list holds local ids; ids with no roster entry are logged and skipped rather
			// than stopping the update.
			AsmodeePlayer playerByLocalId = GetPlayerByLocalId(aPlayerList[i]);
			if (playerByLocalId == null)
			{
				Debug.LogWarning(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInfo " + m_MyManager + "::UpdatePlayerPresence player is null");
				continue;
			}
			if (ApplicationManager.useDebugLog)
			{
				Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInfo " + m_MyManager + "::UpdatePlayerPresence " + playerByLocalId.DOWPlayer + ":" + aPresence);
			}
			playerByLocalId.Presence = aPresence;
		}
	}

	public void UpdatePlayerPresence(AsmodeePlayer aPlayer, EPlayerPresence aPresence)
	{
		if (aPlayer != null)
		{
			aPlayer.Presence = aPresence;
			return;
		}
		Debug.LogError(Time.frameCount + " GameInfo " + m_MyManager + "::UpdatePlayerPresence player is null");
	}

	/// <summary>
	/// Walks slots in order and skips empty ones, so list positions are not slot numbers. Slots 0
	/// and 2 filled give a two-entry list, with slot 2 at position 1. GetPlayerNameList follows the
	/// same rule.
	/// </summary>
	public List<int> GetPlayerTypeList()
	{
		List<int> list = new List<int>();
		for (int i = 0; i < 6; i++)
		{
			if (PlayersBySlotIndex.ContainsKey(i))
			{
				list.Add((int)PlayersBySlotIndex[i].CreatedPlayerType);
			}
		}
		return list;
	}

	public List<string> GetPlayerNameList()
	{
		List<string> list = new List<string>();
		for (int i = 0; i < 6; i++)
		{
			if (PlayersBySlotIndex.ContainsKey(i))
			{
				list.Add(PlayersBySlotIndex[i].Name);
			}
		}
		return list;
	}

	public AsmodeePlayer GetPlayerByLocalId(int aLocalPlayerId)
	{
		return PlayersBySlotIndex.Values.FirstOrDefault((AsmodeePlayer x) => x.LocalPlayerID == aLocalPlayerId);
	}

	public AsmodeePlayer GetPlayerAtIndex(int aPlayerIndex)
	{
		if (!PlayersBySlotIndex.ContainsKey(aPlayerIndex))
		{
			return null;
		}
		return PlayersBySlotIndex[aPlayerIndex];
	}

	/// <summary>
	/// Returns the player's position in the Values enumeration, not its slot key; with slots 0 and
	/// 3 filled, the second player yields 1. The list is rebuilt on every pass of the loop.
	/// </summary>
	public int GetIndexByPlayer(int localPlayerId)
	{
		for (int i = 0; i < PlayersBySlotIndex.Count; i++)
		{
			if (PlayersBySlotIndex.Values.ToList()[i].LocalPlayerID == localPlayerId)
			{
				return i;
			}
		}
		return -1;
	}

	public AsmodeePlayer GetPlayerWithWWWId(int aWWWPlayerId)
	{
		foreach (AsmodeePlayer value in PlayersBySlotIndex.Values)
		{
			if (value.WWWPlayerID == aWWWPlayerId)
			{
				return value;
			}
		}
		return null;
	}

	/// <summary>
	/// When the state accepts the text, the UpdateData hook runs so subclasses can refresh from it;
	/// a rejected fill skips the hook and returns false.
	/// </summary>
	public bool FillGameStateFromData(string aData)
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameInfo " + m_MyManager + "::FillGameStateFromData " + aData);
		}
		if (!GameState.FillFromData(aData))
		{
			return false;
		}
		UpdateData();
		return true;
	}

	/// <summary>
	/// Needs rejoin data from a status report. A failed binary fill still counts as success when
	/// the configuration is private, so UpdateData runs on whatever state is present.
	/// </summary>
	public bool CheckFillGameStateFromBinary()
	{
		if (ApplicationManager.useDebugLog)
		{
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameInfo " + m_MyManager + "::CheckFillGameStateFromBinary");
		}
		if (RejoinGameData == null)
		{
			return false;
		}
		if (!GameState.FillFromBinary(RejoinGameData.data) && !RejoinGameData.configuration.@private)
		{
			return false;
		}
		UpdateData();
		return true;
	}

	/// <summary>
	/// Only ticks online, for a current player whose clock is still running and who is this
	/// device's own player. The popup appears once, because after the clock runs out the first
	/// guard returns early on later calls.
	/// </summary>
	public void DecreaseClock()
	{
		if (!IsOnline || m_CurrentPlayer == null || m_CurrentPlayer.ClockIsFinished() || !m_CurrentPlayer.IsMeReally())
		{
			return;
		}
		m_CurrentPlayer.DecreaseClock();
		if (m_CurrentPlayer.ClockIsFinished())
		{
			Debug.Log(" GameInfo " + m_MyManager + "::ClockIsFinished");
			// Confirming the time-up popup logs the match stop, removes the HUD, leaves the room
			// or game and returns to the main menu, in that order.
			GenericPopup.Show("CARC_UI_INGAME_TIMESUP", ELocalizationSection.UI_HUD, GenericPopup.EPopupButtons.Ok, delegate
			{
				MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.time_up);
				MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.HUDScreen);
				MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
				MonoSingleton<GameManager>.Instance.QuitGame(EScreen.MainMenuScreen);
			});
		}
	}

	/// <summary>
	/// Ignores reports unless a game has started and the report's game id matches the current game
	/// details. Each clock entry is matched to a player through its player_id used as a local id.
	/// The current player is also updated when its DOW player id equals that entry's player_id.
	/// </summary>
	private void UpdatePlayersClocks(ClocksStatusRequest aClocksStatus)
	{
		if (!(MonoSingleton<GameManager>.Instance.Game == null) && MonoSingleton<GameManager>.Instance.Game.GameStarted && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id == aClocksStatus.game_id)
		{
			for (int i = 0; i < aClocksStatus.clock.Count; i++)
			{
				AsmodeePlayer playerByLocalId = GetPlayerByLocalId(aClocksStatus.clock[i].player_id);
				if (playerByLocalId != null)
				{
					playerByLocalId.Clock = aClocksStatus.clock[i].clock;
					if (m_CurrentPlayer.DOWPlayer.id == aClocksStatus.clock[i].player_id)
					{
						m_CurrentPlayer.Clock = aClocksStatus.clock[i].clock;
					}
				}
			}
		}
	}

	private void OnReceiveCustomMessage(RentaBex.PlayReal.Allalor.Domain.Message.Message message)
	{
		if (GameState != null)
		{
			GameState.ReceiveMessage(message);
		}
	}

	private int GetPlayerIndexByWWWId(int aWWWId)
	{
		foreach (KeyValuePair<int, AsmodeePlayer> item in PlayersBySlotIndex)
		{
			if (item.Value.WWWPlayerID == aWWWId)
			{
				return item.Key;
			}
		}
		return -1;
	}

	private int GetPlayerIndex(AsmodeePlayer aPlayer)
	{
		foreach (KeyValuePair<int, AsmodeePlayer> item in PlayersBySlotIndex)
		{
			if (item.Value == aPlayer)
			{
				return item.Key;
			}
		}
		return -1;
	}

	/// <summary>
	/// Starts at the removed slot, which is already empty and so skipped, and lowers the local id
	/// of every player in a higher slot. Only the first matching queue entry is lowered, before the
	/// player's own id changes. This keeps queue and roster ids equal when ids rise with slot
	/// order.
	/// </summary>
	private void DecrementAllLocalIdAbove(int aIndex)
	{
		for (int i = aIndex; i < MAX_PLAYER_COUNT; i++)
		{
			if (!PlayersBySlotIndex.ContainsKey(i))
			{
				continue;
			}
			for (int j = 0; j < GameState.GetBaseState().NextPlayers.Count; j++)
			{
				if (GameState.GetBaseState().NextPlayers[j] == PlayersBySlotIndex[i].LocalPlayerID)
				{
					GameState.GetBaseState().NextPlayers[j]--;
					break;
				}
			}
			PlayersBySlotIndex[i].LocalPlayerID--;
		}
	}

	public bool IsTutorial()
	{
		return m_IsTuto;
	}

	public void SetIsTutorial(bool IsTuto)
	{
		m_IsTuto = IsTuto;
	}

	/// <summary>
	/// Hook run after a successful state fill; the base class does nothing.
	/// </summary>
	public virtual void UpdateData()
	{
	}

	/// <summary>
	/// Offline this is always true. Online it picks, among the current game's players that
	/// GameManager's GameInfo reports as in game, the one with the lowest id. The &lt;= comparison
	/// lets a later player with an equal id win the tie. The result is true only when that player's
	/// WWW id is the connected account's, and false when no listed player is in game.
	/// </summary>
	public bool IsFirstPresentPlayer()
	{
		if (!IsOnline)
		{
			return true;
		}
		if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount == null)
		{
			return false;
		}
		if (MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails == null)
		{
			return false;
		}
		Player player = null;
		int num = int.MaxValue;
		for (int i = 0; i < MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.players.Count; i++)
		{
			Player player2 = MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.players[i];
			if (player2.id <= num && MonoSingleton<GameManager>.Instance.GameInfo.IsPlayerInGame(player2.id))
			{
				num = player2.id;
				player = MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.players[i];
			}
		}
		if (!(player != null))
		{
			return false;
		}
		return player.w_w_w_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id;
	}
}
