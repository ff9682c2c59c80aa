using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using RentaBex.PlayReal.Allalor.Domain.GameState.Events;
using RentaBex.PlayReal.Plugin.Domain.GameState;

/// <summary>
/// The event log of a game of tiles: setup, colours, tiles and meeples placed, turns. The local
/// game records its moves after making them; in a local game the NextPlayerEvent that ends a turn
/// starts the next one (SetCurrentPlayer).
/// </summary>
public class CarcGameState : GameState
{
    /// <summary> Version of the events written by this code (see MakeEventVersion). </summary>
    public const int CURRENT_EVENT_VERSION = 1;

    private bool m_IsStarted;

    /// <summary> A replayed tile waits for its meeple moves; the NextPlayerEvent that follows ends its turn. </summary>
    private bool m_HasReplayedTile;

    /// <summary> A replayed tile is on its way to the board (the camera goes to it first): the events after it wait until it is down. </summary>
    private bool m_IsDroppingTile;

    /// <summary> The gingerbread man's move-out scoring has run for the current event. </summary>
    public bool m_HasCompleteGingerMoveOutEvent;

    /// <summary> Number of turns handed over so far. </summary>
    public int CurrentTurnPlayed
    {
        get
        {
            int lCount = 0;
            for (int i = 0; i < Events.Count; ++i)
            {
                if (Events[i] is NextPlayerEvent)
                {
                    lCount++;
                }
            }
            return lCount;
        }
    }

    public override void Reset()
    {
        base.Reset();
        m_IsStarted = false;
        m_HasReplayedTile = false;
        m_IsDroppingTile = false;
        m_HasCompleteGingerMoveOutEvent = false;
    }

    private static CarcGameInfo GameInfo
    {
        get { return MonoSingleton<GameManager>.Instance.GameInfo; }
    }

    #region Start

    /// <summary> Marks the events as written by this version of the game. </summary>
    public void MakeEventVersion()
    {
        GameInfo.VersionEvent = CURRENT_EVENT_VERSION;
    }

    public StartGameEvent GetStartGameEvent()
    {
        for (int i = 0; i < Events.Count; ++i)
        {
            StartGameEvent lEvent = Events[i] as StartGameEvent;
            if (lEvent != null)
            {
                return lEvent;
            }
        }
        return null;
    }

    /// <summary>
    /// Starts the new game set up in GameInfo (see CarcGameInfo.StartGame) with a new draw order:
    /// the tiles of its expansions shuffled. A local game's turns go in seat order.
    /// </summary>
    public void SendStartGame(bool aSendLoadGame = true)
    {
        GameInfo.TileOrder = TileManager.MakeDrawOrder(GameInfo.GameVersions);
        if (!GameInfo.IsOnline || NextPlayers.Count == 0)
        {
            NextPlayers = GameInfo.GetLocalPlayerIdList();
        }
        GameInfo.StartGame(aSendLoadGame);
    }

    /// <summary> The board is ready: the pending events run, the last one starts the turn. </summary>
    public void StartGame()
    {
        m_IsStarted = true;
        IsLoading = Events.Count - m_NextEventIndex > 1;
        ExecutePendingEvents();
        IsLoading = false;
    }

    /// <summary> No event runs before the board is ready: those received earlier wait for StartGame. </summary>
    public override bool ExecuteNextEvent()
    {
        return m_IsStarted && !m_IsDroppingTile && base.ExecuteNextEvent();
    }

    /// <summary> Loads at once the game this log describes (online rejoin); a player still in the room goes into the game. </summary>
    public void LoadGameNow()
    {
        if (!MonoSingleton<AsmodeeManager2>.Instance.IsInOnlineGame && MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails != null)
        {
            MonoSingleton<AsmodeeManager2>.Instance.SwitchToInGame(MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails);
        }
        // The room's screen counts down before it loads; without it (an accepted invitation) the game loads at once.
        if (MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.ScreenExist(EScreen.MatchmakingLobbyScreen))
        {
            MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnLoadGameNow);
        }
        else
        {
            MonoSingleton<GameManager>.Instance.LoadGame();
        }
    }

    /// <summary> The first state that brings the start of the game (a player who joined) brings its setup too. </summary>
    public override void ReceiveMessage(RentaBex.PlayReal.Allalor.Domain.Message.Message aMessage)
    {
        bool lHadStart = GetStartGameEvent() != null;
        base.ReceiveMessage(aMessage);
        if (!lHadStart && GetStartGameEvent() != null)
        {
            GameInfo.UpdateData();
        }
    }

    #endregion

    #region Events

    public void AddStartGameEvent(int aFirstPlayer, int aExpansion, int aOption, List<int> aTileList, List<int> aPlayerLocalId, List<int> aPlayerWWWId, List<int> aPlayerType, List<string> aPlayerName, List<int> aPlayerOrder)
    {
        StartGameEvent lEvent = new StartGameEvent();
        ((GameEvent)lEvent).PlayerLocalId = aFirstPlayer;
        lEvent.FirstPlayer = aFirstPlayer;
        lEvent.Expansion = aExpansion;
        lEvent.Option = aOption;
        lEvent.TileList = aTileList != null ? new List<int>(aTileList) : new List<int>();
        lEvent.PlayerLocalId = aPlayerLocalId != null ? new List<int>(aPlayerLocalId) : new List<int>();
        lEvent.PlayerWWWId = aPlayerWWWId != null ? new List<int>(aPlayerWWWId) : new List<int>();
        lEvent.PlayerType = aPlayerType != null ? new List<int>(aPlayerType) : new List<int>();
        lEvent.PlayerName = aPlayerName != null ? new List<string>(aPlayerName) : new List<string>();
        lEvent.PlayerOrder = aPlayerOrder != null ? new List<int>(aPlayerOrder) : new List<int>();
        // Online it runs when the board is ready and starts the first turn (see ExecuteEvent).
        AddEvent(lEvent, GameInfo.IsOnline);
    }

    public void AddFirstPlayerEvent(int aPlayerLocalId)
    {
        for (int i = 0; i < Events.Count; ++i)
        {
            if (Events[i] is FirstPlayerEvent)
            {
                return;
            }
        }
        FirstPlayerEvent lEvent = new FirstPlayerEvent();
        ((GameEvent)lEvent).PlayerLocalId = aPlayerLocalId;
        AddEvent(lEvent, false);
    }

    public void ResetFirstPlayerEvent()
    {
        for (int i = Events.Count - 1; i >= 0; --i)
        {
            if (Events[i] is FirstPlayerEvent)
            {
                Events.RemoveAt(i);
                if (i < m_NextEventIndex)
                {
                    m_NextEventIndex--;
                }
            }
        }
    }

    /// <summary> The player plays with the colour aColor (an index of GameManager.m_PlayerColor). </summary>
    public void AddPickColorEvent(int aPlayerLocalId, int aColor)
    {
        PickedColorEvent lEvent = new PickedColorEvent();
        ((GameEvent)lEvent).PlayerLocalId = aPlayerLocalId;
        lEvent.Color = aColor;
        AddEvent(lEvent, false);
        UpdatePlayerColors();
    }

    /// <summary> Gives each player without a colour one: a human's favourite colour when it is free, else the first free one. </summary>
    public void StartColorAssignment()
    {
        HashSet<int> lPlayersWithColor = new HashSet<int>();
        for (int i = 0; i < Events.Count; ++i)
        {
            PickedColorEvent lPicked = Events[i] as PickedColorEvent;
            if (lPicked != null)
            {
                lPlayersWithColor.Add(((GameEvent)lPicked).PlayerLocalId);
            }
        }

        int lFavoriteColor = -1;
        if (MonoSingleton<IglooSaveGameManager>.IsInstantiated)
        {
            lFavoriteColor = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_FavoriteColor;
        }

        foreach (AsmodeePlayer lPlayer in GameInfo.PlayersBySlotIndex.Values)
        {
            if (lPlayer == null || lPlayersWithColor.Contains(lPlayer.LocalPlayerID))
            {
                continue;
            }
            List<int> lAvailable = GameInfo.GetAvailablePlayerColor();
            if (lAvailable.Count == 0)
            {
                break;
            }
            int lColor = lAvailable[0];
            if (lPlayer.CreatedPlayerType == ECreatePlayerType.Human && lAvailable.Contains(lFavoriteColor))
            {
                lColor = lFavoriteColor;
            }
            AddPickColorEvent(lPlayer.LocalPlayerID, lColor);
            lPlayersWithColor.Add(lPlayer.LocalPlayerID);
        }
    }

    /// <summary> Gives the players the colours picked in the log. </summary>
    public void UpdatePlayerColors()
    {
        UnityEngine.Color[] lColors = MonoSingleton<GameManager>.Instance.m_PlayerColor;
        for (int i = 0; i < Events.Count; ++i)
        {
            PickedColorEvent lPicked = Events[i] as PickedColorEvent;
            if (lPicked == null || lColors == null || lPicked.Color < 0 || lPicked.Color >= lColors.Length)
            {
                continue;
            }
            CarcPlayer lPlayer = GameInfo.GetPlayerByLocalId(((GameEvent)lPicked).PlayerLocalId) as CarcPlayer;
            if (lPlayer != null)
            {
                lPlayer.PlayerColor = lColors[lPicked.Color];
            }
        }
    }

    /// <summary>
    /// The turn goes to aNextPlayer. With aStartTurn, once the game has started, the event runs at
    /// once and starts that player's turn; otherwise it waits for StartGame.
    /// </summary>
    public void AddNextPlayerEvent(int aNextPlayer, int aPlayingPlayer, bool aStartTurn = true)
    {
        NextPlayerEvent lEvent = new NextPlayerEvent();
        lEvent.PlayerLocalId = aPlayingPlayer;
        lEvent.PlayingPlayerLocalId = aPlayingPlayer;
        lEvent.NextPlayerLocalId = aNextPlayer;
        if (m_IsStarted && !aStartTurn)
        {
            AddEvent(lEvent, false);
            return;
        }
        AddEvent(lEvent, true);
        if (m_IsStarted && !IsLoading)
        {
            ExecutePendingEvents();
        }
    }

    /// <summary> With aPending the tile is placed when the event runs (replay); otherwise it is already on the board. </summary>
    public void AddPlaceTileEvent(int aPlayerLocalId, int aPlayingPlayerLocalId, BoardPosition aPosition, ETileEdge aRotation, bool aPending = false)
    {
        PlaceTileEvent lEvent = new PlaceTileEvent();
        lEvent.PlayerLocalId = aPlayerLocalId;
        lEvent.PlayingPlayerLocalId = aPlayingPlayerLocalId;
        lEvent.X = aPosition.x;
        lEvent.Y = aPosition.y;
        lEvent.Rotation = aRotation;
        AddEvent(lEvent, aPending);
    }

    public void AddPlaceMeepleEvent(int aPlayerLocalId, int aPlayingPlayerLocalId, float aSlotX, float aSlotY, EMeepleType aMeepleType, bool aPending, int aTileKey)
    {
        PlaceMeepleEvent lEvent = new PlaceMeepleEvent();
        lEvent.PlayerLocalId = aPlayerLocalId;
        lEvent.PlayingPlayerLocalId = aPlayingPlayerLocalId;
        lEvent.SlotX = aSlotX;
        lEvent.SlotY = aSlotY;
        lEvent.MeepleType = aMeepleType;
        lEvent.TileKey = aTileKey;
        AddEvent(lEvent, aPending);
    }

    public void AddTakeBackMeepleEvent(int aPlayerLocalId, int aPlayingPlayerLocalId, int aTileKey, EMeepleType aMeepleType, float aSlotX, float aSlotY, bool aPending = false)
    {
        TakeBackMeepleEvent lEvent = new TakeBackMeepleEvent();
        lEvent.PlayerLocalId = aPlayerLocalId;
        lEvent.PlayingPlayerLocalId = aPlayingPlayerLocalId;
        lEvent.TileKey = aTileKey;
        lEvent.MeepleType = aMeepleType;
        lEvent.SlotX = aSlotX;
        lEvent.SlotY = aSlotY;
        AddEvent(lEvent, aPending);
    }

    #endregion

    #region Running events

    /// <summary> True when every event has run and the last one hands the turn over. </summary>
    public bool IsAtEndAndFinishedLastEvent()
    {
        return AllGameEventDone && !HasGameEventTemp && GetLastEvent() is NextPlayerEvent;
    }

    protected override void ExecuteEvent(IEvent aEvent, bool aIsLast)
    {
        m_HasCompleteGingerMoveOutEvent = false;

        if (aEvent is StartGameEvent || aEvent is FirstPlayerEvent)
        {
            // Online no turn is recorded before the first commit: the game starts on its first player.
            StartGameEvent lStart = aEvent as StartGameEvent;
            if (lStart != null && GameInfo.IsOnline && aIsLast)
            {
                SetCurrentPlayer(new NextPlayerEvent { NextPlayerLocalId = lStart.FirstPlayer }, false);
            }
            else if (lStart != null && GameInfo.IsOnline)
            {
                GameInfo.CurrentPlayer = GameInfo.GetPlayerByLocalId(lStart.FirstPlayer);
            }
            return;
        }
        if (aEvent is PickedColorEvent)
        {
            UpdatePlayerColors();
            return;
        }
        NextPlayerEvent lNextPlayer = aEvent as NextPlayerEvent;
        if (lNextPlayer != null)
        {
            if (m_HasReplayedTile)
            {
                FinishReplayedTurn();
            }
            if (IsLoading)
            {
                for (int i = 0; i < NextPlayers.Count && NextPlayers[0] != lNextPlayer.NextPlayerLocalId; ++i)
                {
                    GameInfo.CycleNextPlayer();
                }
            }
            if (aIsLast && (!GameInfo.IsOnline || (IsLoading && GameInfo.WillBeMyTurn)))
            {
                MonoSingleton<GameManager>.Instance.StartCoroutine(SetCurrentPlayerNextFrame(lNextPlayer));
            }
            else
            {
                GameInfo.CurrentPlayer = GameInfo.GetPlayerByLocalId(lNextPlayer.NextPlayerLocalId);
            }
            return;
        }
        if (aEvent is PlaceTileEvent || aEvent is PlaceMeepleEvent || aEvent is TakeBackMeepleEvent)
        {
            ReplayMoveEvent((GameEvent)aEvent, aIsLast);
        }
    }

    /// <summary>
    /// Starts the turn of a local game on the next frame, once the turn that recorded the event
    /// has ended. Online, the game server announces the turn (EGlobalEvent.OnPlayerTurn); a match
    /// resumed on one's own turn had it announced before its board was loaded, so it starts here.
    /// </summary>
    private System.Collections.IEnumerator SetCurrentPlayerNextFrame(NextPlayerEvent aEvent)
    {
        yield return null;
        if (IsAtEndAndFinishedLastEvent() && GetLastEvent() == aEvent)
        {
            SetCurrentPlayer(aEvent, false);
        }
    }

    /// <summary> Plays again on the board a move recorded in the log (a save or another player's turn). </summary>
    private void ReplayMoveEvent(GameEvent aEvent, bool aIsLast)
    {
        Board lBoard = MonoSingleton<GameManager>.Instance.Game.Board;
        PlaceTileEvent lTile = aEvent as PlaceTileEvent;
        if (lTile != null)
        {
            // Another player's tile shows once the camera is on it; its turn ends (and the next
            // tile's spots count it) once it is down.
            bool lAtOnce = m_IsDroppingTile = true;
            lBoard.SetCurrentTilePos(new BoardPosition(lTile.X, lTile.Y), lTile.Rotation, () => OnReplayedTileDown(lAtOnce), true);
            lAtOnce = false;
            m_HasReplayedTile = true;
            return;
        }

        CarcPlayer lPlayer = GameInfo.GetPlayerByLocalId(aEvent.PlayerLocalId) as CarcPlayer;
        CarcAgent lAgent = lPlayer != null ? lPlayer.Agent as CarcAgent : null;
        PlaceMeepleEvent lPlace = aEvent as PlaceMeepleEvent;
        TakeBackMeepleEvent lTakeBack = aEvent as TakeBackMeepleEvent;
        int lTileKey = lPlace != null ? lPlace.TileKey : lTakeBack.TileKey;
        Tile lTileObject = lTileKey >= 0 ? MonoSingleton<TileManager>.Instance.GetTileInstance(lTileKey) : lBoard.CurrentTile;
        MeepleSlot lSlot = lTileObject != null ? lTileObject.GetMeepleSlotByCoords(lPlace != null ? lPlace.SlotX : lTakeBack.SlotX, lPlace != null ? lPlace.SlotY : lTakeBack.SlotY) : null;
        if (lAgent == null || lSlot == null)
        {
            UnityEngine.Debug.LogError("CarcGameState::ReplayMoveEvent no player or meeple slot for " + aEvent);
            return;
        }
        if (lPlace != null)
        {
            lAgent.PlaceMeeple(lSlot, lPlace.MeepleType);
            if (lPlace.MeepleType == EMeepleType.Abbot)
            {
                lAgent.MeepleSlotWithAbbot = lSlot;
            }
        }
        else
        {
            lAgent.TakeBackMeeple(lBoard, lTakeBack.MeepleType, lSlot);
        }
    }

    /// <summary>
    /// The replayed tile is down; unless it came down at once, the events after it run now, and the
    /// turn the server awaits from this player starts (the game flow let its announcement pass while
    /// events were pending).
    /// </summary>
    private void OnReplayedTileDown(bool aAtOnce)
    {
        m_IsDroppingTile = false;
        if (aAtOnce)
        {
            return;
        }
        ExecutePendingEvents();
        if (GameInfo.IsOnline && IsAtEndAndFinishedLastEvent() && MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.RequiredActionTurnIndex >= 0)
        {
            SetCurrentPlayer((NextPlayerEvent)GetLastEvent(), false);
        }
    }

    /// <summary> Ends a replayed turn as the game flow does: the tile is confirmed, closed regions score and free their meeples, the next tile shows. </summary>
    private void FinishReplayedTurn()
    {
        m_HasReplayedTile = false;
        GameInstance lGame = MonoSingleton<GameManager>.Instance.Game;
        ((CarcAgent)GameInfo.CurrentPlayer.Agent).ConfirmTilePlacement();
        lGame.GameFlow.GivePoints(false);
        lGame.StartAnimPointsCloseRegionWhenLoading();
        lGame.ClearRegionToAnimClose();
        lGame.Board.TryShowNextTile();
    }

    /// <summary> Gives the turn of aEvent to its player and lets the game flow play it. </summary>
    public void SetCurrentPlayer(NextPlayerEvent aEvent, bool aIsForPlayerTimeOut)
    {
        if (aEvent == null)
        {
            return;
        }
        AsmodeePlayer lPlayer = GameInfo.GetPlayerByLocalId(aEvent.NextPlayerLocalId);
        if (lPlayer == null)
        {
            UnityEngine.Debug.LogError("CarcGameState::SetCurrentPlayer no player has the local id " + aEvent.NextPlayerLocalId);
            return;
        }
        GameInfo.CurrentPlayer = lPlayer;
        if (!GameInfo.IsOnline || lPlayer.IsMe())
        {
            MonoSingleton<GameManager>.Instance.Game.GameFlow.PlayTurn();
        }
    }

    #endregion

    #region Saves

    /// <summary> The text of a saved game: "Version(n)" then one line an event, "Name(arg,...)", lists as "{a|b}". </summary>
    public string GetSaveGameData()
    {
        StringBuilder lData = new StringBuilder();
        lData.Append("Version(").Append(GameInfo.VersionEvent).Append(")\n");
        for (int i = 0; i < Events.Count; ++i)
        {
            string lLine = EventToText(Events[i]);
            if (lLine != null)
            {
                lData.Append(lLine).Append('\n');
            }
        }
        return lData.ToString();
    }

    /// <summary> Reads the expansions and options of a saved game's text. </summary>
    public void GetData(string aGameData, ref int aExpansion, ref int aOptions)
    {
        foreach (string lLine in (aGameData ?? string.Empty).Split('\n'))
        {
            List<string> lArgs;
            if (ParseLine(lLine, out lArgs) == "StartGame")
            {
                aExpansion = IntArg(lArgs, 1);
                aOptions = IntArg(lArgs, 2);
                return;
            }
        }
    }

    /// <summary>
    /// Fills the log from a saved game's text (see GetSaveGameData); moves after the last turn
    /// handed over are left out, that turn is played again. With the "Load round" cheat on
    /// (GameManager.Cheat_LoadRound, rounds counted from 0 in Cheat_IndexRound) the log stops at
    /// the start of that round. False when the text has no valid start.
    /// </summary>
    public override bool FillFromData(string aData)
    {
        List<IEvent> lEvents = new List<IEvent>();
        GameManager lManager = MonoSingleton<GameManager>.Instance;
        lManager.Cheat_IndexRound = 0;
        try
        {
            foreach (string lLine in (aData ?? string.Empty).Split('\n'))
            {
                List<string> lArgs;
                string lName = ParseLine(lLine, out lArgs);
                if (lName == "Version")
                {
                    GameInfo.VersionEvent = IntArg(lArgs, 0);
                }
                else if (lName != null)
                {
                    IEvent lEvent = TextToEvent(lName, lArgs);
                    if (lEvent != null)
                    {
                        lEvents.Add(lEvent);
                    }
                    if (lEvent is NextPlayerEvent && lManager.Cheat_LoadRound > -1 && lManager.Cheat_IndexRound++ >= lManager.Cheat_LoadRound)
                    {
                        break;
                    }
                }
            }
        }
        catch (FormatException lException)
        {
            UnityEngine.Debug.LogError("CarcGameState::FillFromData unreadable save: " + lException.Message);
            return false;
        }
        int lLastTurn = lEvents.FindLastIndex(e => e is NextPlayerEvent);
        if (lLastTurn >= 0)
        {
            lEvents.RemoveRange(lLastTurn + 1, lEvents.Count - lLastTurn - 1);
        }
        Events = lEvents;
        return GetStartGameEvent() != null;
    }

    private static string EventToText(IEvent aEvent)
    {
        StartGameEvent lStart = aEvent as StartGameEvent;
        if (lStart != null)
        {
            return Line("StartGame", lStart.FirstPlayer, lStart.Expansion, lStart.Option, ListArg(lStart.TileList), ListArg(lStart.PlayerLocalId),
                ListArg(lStart.PlayerWWWId), ListArg(lStart.PlayerType), ListArg(lStart.PlayerOrder), ListArg(lStart.PlayerName.ConvertAll(Uri.EscapeDataString)));
        }
        GameEvent lEvent = aEvent as GameEvent;
        if (lEvent is PickedColorEvent)
        {
            return Line("PickColor", lEvent.PlayerLocalId, ((PickedColorEvent)lEvent).Color);
        }
        if (lEvent is FirstPlayerEvent)
        {
            return Line("FirstPlayer", lEvent.PlayerLocalId);
        }
        if (lEvent is NextPlayerEvent)
        {
            return Line("NextPlayer", ((NextPlayerEvent)lEvent).NextPlayerLocalId, lEvent.PlayingPlayerLocalId);
        }
        PlaceTileEvent lTile = aEvent as PlaceTileEvent;
        if (lTile != null)
        {
            return Line("PlaceTile", lTile.PlayerLocalId, lTile.PlayingPlayerLocalId, lTile.X, lTile.Y, (int)lTile.Rotation);
        }
        PlaceMeepleEvent lPlace = aEvent as PlaceMeepleEvent;
        if (lPlace != null)
        {
            return Line("PlaceMeeple", lPlace.PlayerLocalId, lPlace.PlayingPlayerLocalId, lPlace.SlotX, lPlace.SlotY, (int)lPlace.MeepleType, lPlace.TileKey);
        }
        TakeBackMeepleEvent lTakeBack = aEvent as TakeBackMeepleEvent;
        if (lTakeBack != null)
        {
            return Line("TakeBackMeeple", lTakeBack.PlayerLocalId, lTakeBack.PlayingPlayerLocalId, lTakeBack.SlotX, lTakeBack.SlotY, (int)lTakeBack.MeepleType, lTakeBack.TileKey);
        }
        return null;
    }

    private static IEvent TextToEvent(string aName, List<string> aArgs)
    {
        GameEvent lEvent;
        switch (aName)
        {
            case "StartGame":
                StartGameEvent lStart = new StartGameEvent();
                lStart.FirstPlayer = IntArg(aArgs, 0);
                ((GameEvent)lStart).PlayerLocalId = lStart.FirstPlayer;
                lStart.Expansion = IntArg(aArgs, 1);
                lStart.Option = IntArg(aArgs, 2);
                lStart.TileList = IntListArg(aArgs, 3);
                lStart.PlayerLocalId = IntListArg(aArgs, 4);
                lStart.PlayerWWWId = IntListArg(aArgs, 5);
                lStart.PlayerType = IntListArg(aArgs, 6);
                lStart.PlayerOrder = IntListArg(aArgs, 7);
                lStart.PlayerName = ListArg(aArgs, 8).ConvertAll(Uri.UnescapeDataString);
                return lStart;
            case "PickColor":
                lEvent = new PickedColorEvent { Color = IntArg(aArgs, 1) };
                break;
            case "FirstPlayer":
                lEvent = new FirstPlayerEvent();
                break;
            case "NextPlayer":
                lEvent = new NextPlayerEvent { NextPlayerLocalId = IntArg(aArgs, 0), PlayerLocalId = IntArg(aArgs, 1) };
                lEvent.PlayingPlayerLocalId = lEvent.PlayerLocalId;
                return lEvent;
            case "PlaceTile":
                lEvent = new PlaceTileEvent { X = IntArg(aArgs, 2), Y = IntArg(aArgs, 3), Rotation = (ETileEdge)IntArg(aArgs, 4) };
                break;
            case "PlaceMeeple":
                lEvent = new PlaceMeepleEvent { SlotX = FloatArg(aArgs, 2), SlotY = FloatArg(aArgs, 3), MeepleType = (EMeepleType)IntArg(aArgs, 4), TileKey = IntArg(aArgs, 5) };
                break;
            case "TakeBackMeeple":
                lEvent = new TakeBackMeepleEvent { SlotX = FloatArg(aArgs, 2), SlotY = FloatArg(aArgs, 3), MeepleType = (EMeepleType)IntArg(aArgs, 4), TileKey = IntArg(aArgs, 5) };
                break;
            default:
                return null;
        }
        lEvent.PlayerLocalId = IntArg(aArgs, 0);
        if (!(lEvent is PickedColorEvent || lEvent is FirstPlayerEvent))
        {
            lEvent.PlayingPlayerLocalId = IntArg(aArgs, 1);
        }
        return lEvent;
    }

    private static string Line(string aName, params object[] aArgs)
    {
        return aName + "(" + string.Join(",", Array.ConvertAll(aArgs, a => Convert.ToString(a, CultureInfo.InvariantCulture))) + ")";
    }

    private static string ListArg<T>(List<T> aList)
    {
        return "{" + string.Join("|", aList) + "}";
    }

    /// <summary> The name of a line "Name(a,{b|c},...)" and its arguments, split at the commas outside braces; null when it is no event line. </summary>
    private static string ParseLine(string aLine, out List<string> aArgs)
    {
        aArgs = new List<string>();
        string lLine = aLine.Trim();
        int lOpen = lLine.IndexOf('(');
        int lClose = lLine.LastIndexOf(')');
        if (lOpen <= 0 || lClose < lOpen)
        {
            return null;
        }
        int lDepth = 0;
        int lStart = lOpen + 1;
        for (int i = lStart; i <= lClose; ++i)
        {
            if (i == lClose || (lLine[i] == ',' && lDepth == 0))
            {
                aArgs.Add(lLine.Substring(lStart, i - lStart).Trim());
                lStart = i + 1;
            }
            else if (lLine[i] == '{')
            {
                lDepth++;
            }
            else if (lLine[i] == '}')
            {
                lDepth--;
            }
        }
        return lLine.Substring(0, lOpen).Trim();
    }

    private static int IntArg(List<string> aArgs, int aIndex)
    {
        return aIndex < aArgs.Count && aArgs[aIndex].Length > 0 ? int.Parse(aArgs[aIndex], CultureInfo.InvariantCulture) : -1;
    }

    private static float FloatArg(List<string> aArgs, int aIndex)
    {
        return aIndex < aArgs.Count ? float.Parse(aArgs[aIndex], CultureInfo.InvariantCulture) : 0f;
    }

    private static List<string> ListArg(List<string> aArgs, int aIndex)
    {
        string lList = aIndex < aArgs.Count ? aArgs[aIndex].Trim('{', '}') : string.Empty;
        return lList.Length > 0 ? new List<string>(lList.Split('|')) : new List<string>();
    }

    private static List<int> IntListArg(List<string> aArgs, int aIndex)
    {
        return ListArg(aArgs, aIndex).ConvertAll(a => int.Parse(a, CultureInfo.InvariantCulture));
    }

    #endregion
}
