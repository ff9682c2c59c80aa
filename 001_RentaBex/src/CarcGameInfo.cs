/*
 * Holds match-level state: expansion and option bit masks, a lookup from local player id to
 * CarcPlayer, and the tile order. StartGame turns these into the start-game event stored in
 * CarcGameState. GetGameData and ExtractGameData write and read the same settings through
 * CarcGameConfigurationData. When a game is resumed, UpdateData and ResetWithGameDetails rebuild
 * players and masks from stored events or a server status report, and players who left or timed
 * out become AI. AddExpansion and RemoveExpansion call each other to keep expansion dependencies
 * consistent.
 */
using System;
using System.Collections.Generic;
using RentaBex.PlayReal.Allalor.Domain.GameState.Events;
using RentaBex.PlayReal.Allalor.Domain.Message;
using com.zenmerix;
using com.zenmerix.@async;
using LorvaTor.TutorialModule;
using UnityEngine;

public class CarcGameInfo : GameInfo
{
    /// <summary>
    /// These are bit masks over EGameVersion and EGameOption values. GameVersionsUnlocked only ever
    /// gets the versions listed as available in the application's expansion configuration.
    /// </summary>
    public MaskFlag GameVersions;
    public MaskFlag GameVersionsUnlocked;
    private MaskFlag GameOptions;

    public bool IsAIFunctionalTest = false;

    public bool IsAiWaitDebug = false;
    public bool WaitAI = false;
    private int m_VersionEvent = 0;

    /// <summary>
    /// UpdateData sets this when the local WillBeMyTurn was already true but the server reports a
    /// different active player.
    /// </summary>
    public bool PotentialProblemFound;

    /// <summary>
    /// AddExpansion and RemoveExpansion raise these after each flag they actually change, including
    /// flags changed by their recursive calls.
    /// </summary>
    public Action<EGameVersion> OnGameVersionAdded;
    public Action<EGameVersion> OnGameVersionRemoved;

    public CarcGameInfo(string aMyManager) : base(aMyManager)
    {
        GameVersionsUnlocked = new MaskFlag();
        GameVersions = new MaskFlag();
        GameOptions = new MaskFlag();
        foreach (EGameVersion item in Enum.GetValues(typeof(EGameVersion)))
        {
            if (MonoSingleton<ApplicationManager>.Instance.Configuration.GameExpansionConfig.AvaibleInGame.Contains(item))
            {
                GameVersionsUnlocked.AddFlag((int)item);
            }
        }
        // Reset runs only after all three masks have been created.
        Reset(aMyManager);

    }

    public List<int> TileOrder { get; set; }
    public Dictionary<int, CarcPlayer> CarcPlayerByLocalPlayerId { get; set; }

    public CarcGameState CarcGameState
    { 
        get { return (CarcGameState)GameState; }
    }

    public int VersionEvent
    {
        get { return m_VersionEvent; }
        set { m_VersionEvent = value; }
    }

    public override void Reset(string aMyManager = "GameManager")
    {
        if(ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + $" CarcGameInfo {m_MyManager}::Reset");
        // This clears the first-player event of the current state before base.Reset runs. On the
        // first call there may be no game state yet, hence the null check.
        if (CarcGameState != null)
        {
            CarcGameState.ResetFirstPlayerEvent();
        }
        base.Reset(aMyManager);

        IsAIFunctionalTest = false;

        // The dictionary is created once, with capacity 6, and is only cleared on later resets, so
        // the same instance is kept.
        if (CarcPlayerByLocalPlayerId == null)
        {
            CarcPlayerByLocalPlayerId = new Dictionary<int, CarcPlayer>(6);
        }
        else
        {
            CarcPlayerByLocalPlayerId.Clear();
        }
    }

    protected override void RegisterEvents()
    {
        base.RegisterEvents();

        // This listener is paired with the removal in UnregisterEvents, so OnPlayerTurn is only
        // called while events are registered.
        MonoSingleton<GenericEventManager>.Instance.AddListener<bool>(EGlobalEvent.OnPlayerTurn, OnPlayerTurn);

    }

    protected override void UnregisterEvents()
    {
        base.UnregisterEvents();

        MonoSingleton<GenericEventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnPlayerTurn, OnPlayerTurn);

    }

    protected override void ResetGameOptions()
    {
        // The defaults are the Classic expansion alone plus the three pest options. The masks are
        // only touched when they exist.
        if (GameVersions != null)
        {
            GameVersions.ClearAllFlags();
            GameVersions.AddFlag((int)EGameVersion.Classic);
        }

        if (GameOptions != null)
        {
            GameOptions.ClearAllFlags();
            GameOptions.AddFlag((int)EGameOption.PestsActive);
            GameOptions.AddFlag((int)EGameOption.PestsRandomTileActive);
            GameOptions.AddFlag((int)EGameOption.PestsRandomAgileActive);
        }

        base.ResetGameOptions();
    }

    protected override GameState CreateGameState()
    {
        return new CarcGameState();
    }

    protected override AsmodeePlayer CreatePlayer(ECreatePlayerType aCreatePlayerType, int aLocalPlayerId, int aWWWPlayerId, string aName)
    {
        return new CarcPlayer(aCreatePlayerType, aLocalPlayerId, aWWWPlayerId, aName);
    }

    protected override AsmodeePlayer CreatePlayer(com.zenmerix.Player aPlayer)
    {
        return new CarcPlayer(aPlayer);
    }

    protected override Agent CreateHumanAgent()
    {
        return new HumanAgent();
    }

    protected override Agent CreateAIAgent(EAILevel aAILevel)
    {
        return new AIAgent(aAILevel);
    }
    
    protected override Agent CreateTutorialAgent()
    {
        return new TutorialAgent();
    }

    /// <summary>
    /// Only the flag values and the event list are packed here, so PrivateGameCreator keeps its
    /// default of 0.
    /// </summary>
    public override GameConfigurationData GetGameData()
    {
        return new CarcGameConfigurationData()
        {
            GameVersions = GameVersions.FlagValue,
            GameOptions = GameOptions.FlagValue,
            Events = CarcGameState.Events
        };
    }

    /// <summary>
    /// Returns null when deserialisation throws. The exception is logged and not rethrown.
    /// </summary>
    public override GameConfigurationData ExtractGameData(com.zenmerix.@async.GameConfiguration aConfig)
    {
        GameConfigurationData lData = null;
        try
        {
            lData = ByteConverter.ByteArrayToObject<CarcGameConfigurationData>(aConfig.data);
        }
        catch (Exception lException)
        {
            Debug.LogError(lException.ToString());
        }

        return lData;
    }

    /// <summary>
    /// Starts from every index into GameManager's color array, then removes each color picked in a
    /// PickedColorEvent. For example, 5 colors with picks 1 and 3 leave [0, 2, 4]. With no event
    /// list, every color is returned.
    /// </summary>
    public List<int> GetAvailablePlayerColor()
    {
        List<int> availableColor = new List<int>();

        for (int i = 0; i < MonoSingleton<GameManager>.Instance.m_PlayerColor.Length; i++)
        {
            availableColor.Add(i);
        }

        if (CarcGameState.Events == null)
            return availableColor;

        for (int index = 0; index < CarcGameState.Events.Count; ++index)
        {
            if (CarcGameState.Events[index] is PickedColorEvent)
            {
                PickedColorEvent lEvent = (PickedColorEvent)CarcGameState.Events[index];
                availableColor.Remove(lEvent.Color);
            }
        }
        return availableColor;
    }

    public void StartGame(bool aSendLoadGame = true)
    {
        if (ApplicationManager.useDebugLog) Debug.Log("DEBUG  CarcGameInfo " + m_MyManager + "::StartGame");

        // The first player is read here, before the start-game event is built, and the same id is
        // reused for the offline next-player event.
        int lFirstPlayerLocalId = GetNextPlayerLocalId();

        int lExp = GameVersions.FlagValue;
        int lOpt = GameOptions.FlagValue;
        List<int> lPlayerLocalId = new List<int>();
        List<int> lPlayerWWWId = new List<int>();
        List<int> lPlayerType = new List<int>();
        List<String> lPlayerName = new List<string>();

        // The turn order is copied from the current NextPlayers, so the event holds its own list.
        List<int> lPlayerOrder = new List<int>();
        lPlayerOrder.AddRange(MonoSingleton<GameManager>.Instance.GameInfo.GameState.NextPlayers);

        // All four lists are filled in one pass, so index i in each list describes the same
        // player, in PlayersBySlotIndex order.
        foreach (AsmodeePlayer player in PlayersBySlotIndex.Values)
        {
            lPlayerLocalId.Add(player.LocalPlayerID);
            lPlayerWWWId.Add(player.WWWPlayerID);
            lPlayerType.Add((int)player.CreatedPlayerType);
            lPlayerName.Add(player.Name);
        }

        // This debug cap keeps only the first Cheat_NbMaxTileInGame tiles; a value of 10 keeps
        // TileOrder[0] to TileOrder[9]. TileOrder must hold at least that many entries.
        if (MonoSingleton<GameManager>.Instance.Cheat_NbMaxTileInGame > 0)
        {
            List<int> lNewOrder = new List<int>();
            for (int i = 0; i < MonoSingleton<GameManager>.Instance.Cheat_NbMaxTileInGame; i++)
            {
                lNewOrder.Add(TileOrder[i]);
            }
            TileOrder = lNewOrder;
        }

        CarcGameState.AddStartGameEvent(lFirstPlayerLocalId, lExp, lOpt, TileOrder, lPlayerLocalId, lPlayerWWWId, lPlayerType, lPlayerName, lPlayerOrder);

        // Online, the whole state goes to the server, but only when aSendLoadGame is set. Offline,
        // the first turn is started locally by adding a next-player event.
        if (IsOnline)
        {
            if (aSendLoadGame)
            {
                MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.SendStateToServer(GameState);
            }
        }
        else
        {
            CarcGameState.AddNextPlayerEvent(lFirstPlayerLocalId, -1, false);
        }

        if (aSendLoadGame)
        {
            // The LoadGame message carries the base state and is sent to every local player id.
            Message mess = new Message(GameState.GetBaseState(), MessageType.LoadGame);
            GameState.SendMessage(GetLocalPlayerIdList(), mess);
        }
    }

    private void EditorUseCustomOrder()
    {
    }

    protected override AsmodeePlayer AddOnlinePlayer(com.zenmerix.Player aPlayer)
    {
        if (ApplicationManager.useDebugLog) Debug.Log($"DEBUG JORDAN_ADDPLAYER  CarcGameInfo {m_MyManager}::AddOnlinePlayer id:{ aPlayer.id}");
        // Any player returned as a CarcPlayer is also stored in CarcPlayerByLocalPlayerId under
        // its local id, replacing an earlier entry with that id.
        AsmodeePlayer lPlayer = base.AddOnlinePlayer(aPlayer);

        if (lPlayer != null && lPlayer is CarcPlayer)
        {
            CarcPlayerByLocalPlayerId[lPlayer.LocalPlayerID] = (CarcPlayer)lPlayer;
        }

        return lPlayer;
    }

    public override AsmodeePlayer AddPlayer(AsmodeePlayer aNewPlayer, int aPlayerSlotIndex)
    {
        if (ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + $" ONLINE JORDAN_ADDPLAYER  CarcGameInfo {m_MyManager}::AddPlayer localId:{ aNewPlayer.LocalPlayerID} slotIndex:{aPlayerSlotIndex}");
        // This does the same bookkeeping as AddOnlinePlayer, so both ways of adding a player keep
        // the typed lookup in step with the base list.
        AsmodeePlayer lPlayer = base.AddPlayer(aNewPlayer, aPlayerSlotIndex);

        if (lPlayer != null && lPlayer is CarcPlayer)
        {
            CarcPlayerByLocalPlayerId[lPlayer.LocalPlayerID] = (CarcPlayer)lPlayer;
        }

        return lPlayer;
    }

    public override void UpdateData()
    {
        if (ApplicationManager.useDebugLog) Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + $" DEBUG  CarcGameInfo {m_MyManager}::UpdateData" );

        // When no events are loaded yet, they are read from the rejoin configuration bytes.
        if (CarcGameState.Events.Count == 0 && RejoinGameData.configuration.data != null)
        {
            CarcGameConfigurationData lOnlData = ByteConverter.ByteArrayToObject<CarcGameConfigurationData>(RejoinGameData.configuration.data);
            CarcGameState.Events = lOnlData.Events;
            StartGameEvent lStartGame = CarcGameState.GetStartGameEvent();

        }

        StartGameEvent lOllConfig = CarcGameState.GetStartGameEvent();
        // Without a start-game event there is nothing to rebuild, so the method returns before
        // touching options or players.
        if (lOllConfig == null)
        {
            return;
        }

        // The masks are first reset to their defaults, then overwritten with the values stored in
        // the start-game event.
        ResetGameOptions();

        GameVersions.FlagValue = lOllConfig.Expansion;
        GameOptions.FlagValue = lOllConfig.Option;

        // Players are re-added in the event's order. A remote player listed as a forfeiter, as
        // having left, or with a clock at or below zero becomes AIEasy, and that player's entry in
        // the event's PlayerType list is overwritten.
        for (int i = 0; i < lOllConfig.PlayerLocalId.Count; i++)
        {
            if (RejoinGameData != null)
            {
                bool lTimeout = false;
                for (int timeOutIndex = 0; timeOutIndex < RejoinGameData.clock.Count; timeOutIndex++)
                {
                    if (RejoinGameData.clock[timeOutIndex].player_id == lOllConfig.PlayerLocalId[i] && RejoinGameData.clock[timeOutIndex].clock.remaining <= 0)
                    {
                        lTimeout = true;
                        break;
                    }
                }

                // When loading an online game while logged out, the method logs an error and stops
                // before any further players are added.
                if (MonoSingleton<GameManager>.Instance.IsLoadingOnlineGame)
                {
                    if ((MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn == false && MonoSingleton<GameManager>.Instance.IsLoadingOnlineGame) || lOllConfig == null)
                    {
                        Debug.LogError("ConnectedPlayer is null");
                        return;
                    }
                }

                if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.id != lOllConfig.PlayerLocalId[i])
                {
                    if (RejoinGameData.forfeiters.Contains(lOllConfig.PlayerLocalId[i]) ||
                        RejoinGameData.left_players.Contains(lOllConfig.PlayerLocalId[i]) ||
                        lTimeout)
                    {
                        lOllConfig.PlayerType[i] = (int)ECreatePlayerType.AIEasy;
                    }
                }
            }

            AddPlayer((ECreatePlayerType)lOllConfig.PlayerType[i], lOllConfig.PlayerName[i], lOllConfig.PlayerLocalId[i], lOllConfig.PlayerWWWId[i], lOllConfig.PlayerLocalId[i]);
        }

        // The turn order is replaced with the order saved in the event.
        CarcGameState.NextPlayers.Clear();
        CarcGameState.NextPlayers.AddRange(lOllConfig.PlayerOrder);

        CarcGameState.UpdatePlayerColors();

        // WillBeMyTurn is matched against the server. If there is no local online player, it is
        // cleared. If it is already true but disagrees with the server, it stays true and
        // PotentialProblemFound is set. Otherwise it follows the server's active_player.
        if (RejoinGameData != null)
        {
            if (GetMyOnlinePlayer() == null)
            {
                WillBeMyTurn = false;
            }
            else if (WillBeMyTurn && RejoinGameData.active_player != GetMyOnlinePlayer().LocalPlayerID)
            {
                PotentialProblemFound = true;
            }
            else
            {
                WillBeMyTurn = RejoinGameData.active_player == GetMyOnlinePlayer().LocalPlayerID;
            }

            // CycleNextPlayer is called until the next player matches the server's first
            // next_player_ids entry. The loop gives up with an error log after 10 calls, so an id
            // that never appears cannot loop forever.
            int lMaxSafetyLoopFind = 10;
            while (MonoSingleton<GameManager>.Instance.GameInfo.GetNextPlayerLocalId() != RejoinGameData.next_player_ids[0])
            {
                CycleNextPlayer();
                lMaxSafetyLoopFind--;
                if (lMaxSafetyLoopFind <= 0)
                {
                    Debug.LogError(" CarcGameInfo " + m_MyManager + " :: UpdateData WARNING : Preventing infinite loop! Trying to find RejoinGameData.next_player_ids[0] = " + RejoinGameData.next_player_ids[0] + " but there is no next player with that local id.");
                    break;
                }
            }
        }

        // TileOrder is taken from the event's tile list through a cast to List<int>.
        TileOrder = (List<int>)lOllConfig.TileList;
    }

    protected void OnPlayerTurn(bool mIsForPlayerTimeOut)
    {
        if (ApplicationManager.useDebugLog) Debug.Log("DEBUG  CarcGameInfo " + m_MyManager + "::OnPlayerTurn");

        // With no local online player, the match is reported as an error. Otherwise, if no
        // start-game event exists yet, the local player is recorded as first player.
        AsmodeePlayer lPlayer = GetMyOnlinePlayer();

        if (lPlayer == null)
        {
            MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
            return;
        }

        if (CarcGameState.GetStartGameEvent() == null)
        {
            CarcGameState.AddFirstPlayerEvent(lPlayer.LocalPlayerID);
        }
    }

    /// <summary>
    /// Returns null for an unknown local id.
    /// </summary>
    public CarcPlayer GetCarcPlayer(int aLocalPlayerId)
    {
        CarcPlayer lPlayer = null;
        CarcPlayerByLocalPlayerId.TryGetValue(aLocalPlayerId, out lPlayer);
        return lPlayer;
    }

    public override void RemovePlayer(int aIndex)
    {
        // Unknown slot indices are ignored. The typed entry is removed before base.RemovePlayer,
        // while PlayersBySlotIndex still holds the player to look up its local id.
        if (PlayersBySlotIndex.ContainsKey(aIndex) == false) return;

        if (CarcPlayerByLocalPlayerId.ContainsKey(PlayersBySlotIndex[aIndex].LocalPlayerID))
        {
            CarcPlayerByLocalPlayerId.Remove(PlayersBySlotIndex[aIndex].LocalPlayerID);
        }
        base.RemovePlayer(aIndex);
    }


    /// <summary>
    /// A non-Classic expansion is only added when its store item is bought, or when a tutorial
    /// manager exists. An expansion that is already set returns early outside the tutorial. After
    /// the flag is added, dependencies follow: Classic and Winter exclude each other, Gingerbread
    /// adds Winter, and the other listed expansions add Classic. For example, adding River sets
    /// River, then AddExpansion(Classic) sets Classic and calls RemoveExpansion(Winter).
    /// </summary>
    public void AddExpansion(EGameVersion aExpansion)
    {
        if (aExpansion != EGameVersion.Classic)
        {
            StoreItem lStore = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(aExpansion);

            if (!MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(lStore.Item) && LHTutorialManager.Instance == null)
                return;
        }
        if (GameVersions.HasFlag((int)aExpansion) && LHTutorialManager.Instance == null)
            return;

        GameVersions.AddFlag((int)aExpansion);
        OnGameVersionAdded?.SafeInvoke(aExpansion);
        switch (aExpansion)
        {
            case EGameVersion.Classic:
                RemoveExpansion(EGameVersion.Winter);
                break;
            case EGameVersion.Winter:
                RemoveExpansion(EGameVersion.Classic);
                break;
            case EGameVersion.Abbot:
                AddExpansion(EGameVersion.Classic);
                break;
            case EGameVersion.River:
                AddExpansion(EGameVersion.Classic);
                break;
            case EGameVersion.Gingerbread:
                AddExpansion(EGameVersion.Winter);
                break;
            case EGameVersion.InnsAndCathedrals:
                AddExpansion(EGameVersion.Classic);
                break;
            case EGameVersion.TradersAndBuilders:
                AddExpansion(EGameVersion.Classic);
                break;
            case EGameVersion.PrincessAndDragon:
                AddExpansion(EGameVersion.Classic);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Does nothing when the flag is not set or a tutorial manager exists. Removing Classic tries
    /// to add Winter and drops Abbot, River, InnsAndCathedrals, TradersAndBuilders and
    /// PrincessAndDragon. Removing Winter tries to add Classic and drops Gingerbread. The flag is
    /// cleared before these calls, so each recursion returns at the HasFlag check for an expansion
    /// that was already removed.
    /// </summary>
    public void RemoveExpansion(EGameVersion aExpansion)
    {
        if (!GameVersions.HasFlag((int)aExpansion) || LHTutorialManager.Instance != null)
            return;

        GameVersions.RemoveFlag((int)aExpansion);
        OnGameVersionRemoved?.SafeInvoke(aExpansion);
        switch (aExpansion)
        {
            case EGameVersion.Classic:
                AddExpansion(EGameVersion.Winter);
                RemoveExpansion(EGameVersion.Abbot);
                RemoveExpansion(EGameVersion.River);
                RemoveExpansion(EGameVersion.InnsAndCathedrals);
                RemoveExpansion(EGameVersion.TradersAndBuilders);
                RemoveExpansion(EGameVersion.PrincessAndDragon);
                break;
            case EGameVersion.Winter:
                AddExpansion(EGameVersion.Classic);
                RemoveExpansion(EGameVersion.Gingerbread);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Overwrites the whole mask with no dependency checks and no OnGameVersionAdded or
    /// OnGameVersionRemoved events. SetOption and SetupOptionFromFlagValue do the same for options.
    /// </summary>
    public void SetExpansion(int aExpansion)
    {
        GameVersions.FlagValue = aExpansion;
    }

    /// <summary>
    /// Classic is re-added through AddExpansion, so OnGameVersionAdded fires for it.
    /// </summary>
    public void ResetExpansions()
    {
        GameVersions.ClearAllFlags();
        AddExpansion(EGameVersion.Classic);
    }

    public void SetOption(int aOption)
    {
        GameOptions.FlagValue = aOption;
    }

    public void AddOption(EGameOption aOption)
    {
        GameOptions.AddFlag((int)aOption);

    }

    public void RemoveOption(EGameOption aOption)
    {
        GameOptions.RemoveFlag((int)aOption);
    }

    public bool IsOptionEnabled(EGameOption aOption)
    {
        return GameOptions.HasFlag((int)aOption);
    }

    public void SetupOptionFromFlagValue(int aFlagValue)
    {
        GameOptions.FlagValue = aFlagValue;
    }

    /// <summary>
    /// True only offline with at least two Human entries in the player type list. For example,
    /// Human, Human, AI counts 2 and returns true.
    /// </summary>
    public bool IsPassAndPlayGame()
    {
        if (IsOnline == false)
        {
            int lHumanCount = 0;
            List<int> lPlayerType = GetPlayerTypeList();
            for (int i = 0; i < lPlayerType.Count; i++)
            {
                if (lPlayerType[i] == (int)ECreatePlayerType.Human)
                {
                    lHumanCount++;
                }
            }

            if (lHumanCount >= 2)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// This only applies to private games with an online account and current game details. It
    /// compares PrivateGameCreator from the game's stored configuration with the connected player's
    /// w_w_w_id; every other case returns false.
    /// </summary>
    public bool AmIOwnerOfCurrentPrivateGame()
    {
        if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != 
            null 
            && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null
            && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.configuration.@private)
        {
            CarcGameConfigurationData lConfigData = (CarcGameConfigurationData)MonoSingleton<GameManager>.Instance.GameInfo.ExtractGameData(MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.configuration);
            return lConfigData.PrivateGameCreator == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds this object from a server status report. Settings and events come from the
    /// configuration. For finished or gone games, players are added through AddNewPlayer and the
    /// ranked flag is set. Otherwise each CarcPlayer is built here with its agent chosen.
    /// RejoinGameData is assigned last, after all players are added.
    /// </summary>
    public void ResetWithGameDetails(StatusReport gameDetails)
    {
        Reset(m_MyManager);
        IsOnline = true;
        IsPrivate = gameDetails.configuration.@private;
        CarcGameConfigurationData lData = (CarcGameConfigurationData)ExtractGameData(gameDetails.configuration);
        SetExpansion(lData.GameVersions);
        SetOption(lData.GameOptions);
        CarcGameState.Events = lData.Events;

        bool lFinish = gameDetails.status == GameStatus.Gone || gameDetails.status == GameStatus.Finished;

        if (lFinish)
        {
            IsRanked = gameDetails.configuration.rated;
            for (int index = 0; index < gameDetails.players.Count; index++)
            {
                AddNewPlayer(gameDetails.players[index], gameDetails.players[index].id);
            }
        }
        else
        {
            for (int index = 0; index < gameDetails.players.Count; index++)
            {
                Player lPlayerToAdd = gameDetails.players[index];
                CarcPlayer lPlayer = new CarcPlayer(lPlayerToAdd);

                // Find returns null when the player has no clock entry, and that counts as no
                // timeout.
                StatusReport.PlayerClock lClock =  gameDetails.clock.Find(x => x.player_id == lPlayerToAdd.id);
                bool lTimeout = lClock != null && lClock.clock.remaining <= 0;
                bool lPlayerLeft = gameDetails.forfeiters.Contains(lPlayerToAdd.id) || gameDetails.left_players.Contains(lPlayerToAdd.id) || lTimeout;
                // Only other players who forfeited, left or ran out of time get a Medium AI agent.
                // The connected player always keeps a human agent.
                if ( lPlayerLeft  && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.id != lPlayerToAdd.id)
                {
                    lPlayer.Agent = new AIAgent(EAILevel.Medium);
                    ((AIAgent)lPlayer.Agent).InitAiCanvas();
                }
                else
                {
                    lPlayer.Agent = CreateHumanAgent();
                }

                AddPlayer(lPlayer, lPlayer.LocalPlayerID);
            }
        }

        RejoinGameData = gameDetails;
    }
}
