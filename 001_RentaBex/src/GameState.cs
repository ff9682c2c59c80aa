using System;
using System.Collections.Generic;
using RentaBex.PlayReal.Allalor.Domain.Message;
using RentaBex.PlayReal.Plugin.Domain.GameState;

/// <summary>
/// The event log of a game and the order of the players to come. Events are run in order: an
/// event recorded by the local game has already taken effect when it is added, an event that
/// comes from a save or from another player is pending until it is run.
/// </summary>
public class GameState
{
    protected GameStateBase m_BaseState = new GameStateBase();

    /// <summary> Index of the next event to run; the events before it have taken effect. </summary>
    protected int m_NextEventIndex;

    /// <summary> Events received while the log was busy, run once it is free. </summary>
    protected List<IEvent> m_TempEvents = new List<IEvent>();

    /// <summary> While true the river's events wait (the river's end tile is placed first). </summary>
    public bool m_IsEventQueueBlockedForRiver;

    /// <summary> True while events of a save or of other players are replayed. </summary>
    public bool IsLoading { get; set; }

    public GameStateBase GetBaseState()
    {
        return m_BaseState;
    }

    /// <summary> Local ids of the players in turn order, the next player first. </summary>
    public List<int> NextPlayers
    {
        get { return m_BaseState.NextPlayers; }
        set { m_BaseState.NextPlayers = value != null ? value : new List<int>(); }
    }

    public List<IEvent> Events
    {
        get { return m_BaseState.Events; }
        set
        {
            m_BaseState.Events = value != null ? value : new List<IEvent>();
            m_NextEventIndex = 0;
        }
    }

    /// <summary> True when every event of the log has taken effect. </summary>
    public bool AllGameEventDone
    {
        get { return m_NextEventIndex >= Events.Count; }
    }

    public bool HasGameEventTemp
    {
        get { return m_TempEvents.Count > 0; }
    }

    /// <summary> True when the event running (or the next one to run) is the last of the log. </summary>
    public bool IsLastEvent()
    {
        return m_NextEventIndex >= Events.Count - 1;
    }

    public IEvent GetLastEvent()
    {
        return Events.Count > 0 ? Events[Events.Count - 1] : null;
    }

    public virtual void Reset()
    {
        m_BaseState = new GameStateBase();
        m_NextEventIndex = 0;
        m_TempEvents.Clear();
        m_IsEventQueueBlockedForRiver = false;
        IsLoading = false;
    }

    /// <summary> Records an event; unless aPending, it has already taken effect. </summary>
    protected void AddEvent(IEvent aEvent, bool aPending)
    {
        bool lWasUpToDate = AllGameEventDone;
        Events.Add(aEvent);
        if (!aPending && lWasUpToDate)
        {
            m_NextEventIndex = Events.Count;
        }
    }

    /// <summary> Runs the events of the log in turn until one can't run yet or none is left. </summary>
    public void ExecutePendingEvents()
    {
        while (ExecuteNextEvent())
        {
        }
    }

    /// <summary> Runs the next pending event; false when there is none. </summary>
    public virtual bool ExecuteNextEvent()
    {
        if (AllGameEventDone)
        {
            return false;
        }
        IEvent lEvent = Events[m_NextEventIndex];
        m_NextEventIndex++;
        ExecuteEvent(lEvent, m_NextEventIndex >= Events.Count);
        return true;
    }

    /// <summary> Makes aEvent take effect; aIsLast tells that no event follows it in the log. </summary>
    protected virtual void ExecuteEvent(IEvent aEvent, bool aIsLast)
    {
    }

    /// <summary> Fills the log from a saved game's text; a log without event types of its own reads none. </summary>
    public virtual bool FillFromData(string aData)
    {
        return false;
    }

    /// <summary> Fills the log from the game state kept by the game server (the connection's game data); false when it keeps none. </summary>
    public virtual bool FillFromBinary(byte[] aData)
    {
        if (aData == null || aData.Length == 0)
        {
            return false;
        }
        GameStateBase lState;
        using (System.IO.MemoryStream lStream = new System.IO.MemoryStream(aData))
        {
            lState = (GameStateBase)MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager._ServerConnection.GameDataModel.Deserialize(lStream, null, typeof(GameStateBase));
        }
        lState.CheckGameState();
        Events = lState.Events;
        NextPlayers = lState.NextPlayers;
        return true;
    }

    /// <summary>
    /// Takes the state another player sent: the events this log lacks are appended and run, and
    /// the turn order is taken over.
    /// </summary>
    public virtual void ReceiveMessage(Message aMessage)
    {
        if (aMessage == null || aMessage.State == null)
        {
            return;
        }
        aMessage.State.CheckGameState();
        if (!IsSharingSameHistory(m_BaseState, aMessage.State))
        {
            UnityEngine.Debug.LogError("GameState::ReceiveMessage the received state does not share this game's history");
            return;
        }
        for (int i = Events.Count; i < aMessage.State.Events.Count; ++i)
        {
            Events.Add(aMessage.State.Events[i]);
        }
        NextPlayers.Clear();
        NextPlayers.AddRange(aMessage.State.NextPlayers);
        ExecutePendingEvents();
    }

    /// <summary> Sends aMessage to the players aPlayerLocalIds of the current online game; a local game has no one to send to. </summary>
    public virtual void SendMessage(List<int> aPlayerLocalIds, Message aMessage)
    {
        if (!MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            return;
        }
        MonoSingleton<AsmodeeManager2>.Instance.SendMessage(aMessage, aPlayerLocalIds, MonoSingleton<AsmodeeManager2>.Instance.CurrentGameDetails.game_id);
    }

    /// <summary> True when one log is the beginning of the other (same events in the same order). </summary>
    public static bool IsSharingSameHistory(GameStateBase aStateA, GameStateBase aStateB)
    {
        if (aStateA == null || aStateB == null || aStateA.Events == null || aStateB.Events == null)
        {
            return false;
        }
        int lCount = Math.Min(aStateA.Events.Count, aStateB.Events.Count);
        for (int i = 0; i < lCount; ++i)
        {
            IEvent lEventA = aStateA.Events[i];
            IEvent lEventB = aStateB.Events[i];
            if (lEventA == null || lEventB == null || lEventA.GetType() != lEventB.GetType())
            {
                return false;
            }
        }
        return true;
    }
}
