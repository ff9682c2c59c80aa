using System;
using System.Collections.Generic;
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
        while (ExecuteNextEvent())
        {
        }
        IsLoading = false;
    }

    /// <summary> Loads at once the game this log describes (online rejoin). </summary>
    public void LoadGameNow()
    {
        throw new NotImplementedException();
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
        AddEvent(lEvent, false);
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
            while (ExecuteNextEvent())
            {
            }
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
            if (aIsLast && !GameInfo.IsOnline)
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
    /// has ended. Online, the game server announces the turn (EGlobalEvent.OnPlayerTurn).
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
        throw new NotImplementedException();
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

    /// <summary> The text of a saved game. </summary>
    public string GetSaveGameData()
    {
        throw new NotImplementedException();
    }

    /// <summary> Reads the expansions and options of a saved game's text. </summary>
    public void GetData(string aGameData, ref int aExpansion, ref int aOptions)
    {
        throw new NotImplementedException();
    }

    #endregion
}
