/*
 * Wraps one game participant: its identity (local id, WWW id, name, optional server player
 * record), its presence, its agent and its game clock. Identity comes from the first constructor
 * or from SetDOWPlayer, which also raises a global change event and updates the online account
 * when the record is the connected user's. Presence and agent changes reach listeners through
 * events. The clock helpers read the GameClock set through the write-only Clock property and treat
 * its values as milliseconds.
 */
using UnityEngine;
using System;
using com.zenmerix;
using com.zenmerix.async;

public class AsmodeePlayer
{
	private GameClock 				m_Clock 							= null;

	private ECreatePlayerType 		m_CreatedPlayerType;
	private EPlayerPresence 		m_Presence 							= EPlayerPresence.InGame;
	private Agent					m_Agent;
	private com.zenmerix.Player	m_DOWPlayer;

	public event Action<int>		OnPlayerPresenceChangedInGame;
	public event Action<int>		OnPlayerPresenceChangedPresent;
	public event Action<int>		OnPlayerPresenceChangedAbsent;

#region Game player interface

	public AsmodeePlayer(ECreatePlayerType aCreatePlayerType, int aLocalPlayerId, int aWWWPlayerId, string aName )
	{
		if( ApplicationManager.useDebugLog )
			Debug.Log( Time.frameCount + "" + GameManager.Instance.GetGameID() + " DEBUG AsmodeePlayer::AsmodeePlayer Type:" + aCreatePlayerType + " player:" + aName );

		// The ids are assigned before Presence below because the Presence setter passes
		// LocalPlayerID to its events.
		LocalPlayerID 						= aLocalPlayerId;
		WWWPlayerID 						= aWWWPlayerId;

		// An empty name leaves Name unassigned, so it keeps its default.
		if( aName != string.Empty )
			Name 							= aName;

		// Set default presence
		if( GameManager.Instance.GameInfo.IsOnline && GameManager.Instance.GameInfo.GetMyOnlinePlayer() != null && GameManager.Instance.GameInfo.GetMyOnlinePlayer() != this )
			Presence 						= EPlayerPresence.Absent;
		else
			Presence 						= EPlayerPresence.InGame;

		m_CreatedPlayerType					= aCreatePlayerType;
	}

	/// <summary>
	/// All state comes from SetDOWPlayer; for a non-null player Presence is not assigned, so it
	/// keeps the field default InGame and no presence event fires.
	/// </summary>
	public AsmodeePlayer( com.zenmerix.Player aPlayer )
	{
		SetDOWPlayer( aPlayer );
	}

	public event Action<EPlayerType> OnAgentChanged;

	public int LocalPlayerID
	{
		get;
		set;
	}
	public int WWWPlayerID
	{
		get;
		set;
	}

	public GameClock Clock
	{
		set { m_Clock = value; }
	}

	public EPlayerPresence Presence
	{
		get
		{
			return m_Presence;
		}
		set
		{
			// An event fires on every assignment, even an unchanged value; only the event matching
			// the new value is raised, carrying LocalPlayerID.
			m_Presence = value;
			switch( m_Presence )
			{
			case EPlayerPresence.InGame:
				if( OnPlayerPresenceChangedInGame != null )
					OnPlayerPresenceChangedInGame( LocalPlayerID );
				break;
			case EPlayerPresence.Present:
				if( OnPlayerPresenceChangedPresent != null )
					OnPlayerPresenceChangedPresent( LocalPlayerID );
				break;
			case EPlayerPresence.Absent:
				if( OnPlayerPresenceChangedAbsent != null )
					OnPlayerPresenceChangedAbsent( LocalPlayerID );
				break;
			}
		}
	}

	public virtual Agent Agent
	{
		get { return m_Agent; }
		set 
		{
			m_Agent = value;
			if ( OnAgentChanged != null )
				OnAgentChanged( m_Agent.PlayerType );
		}
	}

	/// <summary>
	/// Clears m_Agent directly instead of through the Agent setter, so OnAgentChanged is not
	/// raised; a CarcAgent is cleaned before the reference is dropped.
	/// </summary>
	public void Destroy()
	{
		if ( m_Agent != null )
		{
			if ( m_Agent is CarcAgent )
			{
				(m_Agent as CarcAgent).Clean();
			}
			m_Agent = null;
		}
	}

	public ECreatePlayerType CreatedPlayerType
	{
		get { return m_CreatedPlayerType; }
	}

	public string Name
	{
		get;
		set;
	}

	// sometime local player_id is the same of server player
	// example is 1 player online our
	public com.zenmerix.Player DOWPlayer
	{
		get { return m_DOWPlayer; }
	}

	/// <summary>
	/// A null argument resets the ids to -1, empties the name, sets Presence to Absent (firing its
	/// event) and sets the type to None; both paths dispatch OnDOWPlayerChanged with the argument,
	/// null included.
	/// </summary>
	public void SetDOWPlayer( com.zenmerix.Player aPlayer )
	{
		if ( aPlayer != null )
		{
			LocalPlayerID 							= aPlayer.id;
			WWWPlayerID 							= aPlayer.w_w_w_id;
			Name 									= aPlayer.name;
			m_DOWPlayer 							= aPlayer;
			if (m_DOWPlayer != null)
			{
				AvatarSpriteManager.Instance.RequestAvatarByWWWId(m_DOWPlayer.w_w_w_id, false);
			}
			m_CreatedPlayerType						= ECreatePlayerType.Human;

			// Only a record whose WWW id matches the connected account is forwarded to the online
			// account.
			if ( AsmodeeManager2.IsInstantiated && 
				 AsmodeeManager2.Instance.OnlineAccount != null &&
				 AsmodeeManager2.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id == aPlayer.w_w_w_id ) {
				// the AsmodeeManager2 must be the only entity to manage the online player
				AsmodeeManager2.Instance.OnlineAccount.Update(aPlayer);
			}
		}
		else
		{
			LocalPlayerID							= -1;
			WWWPlayerID 							= -1;
			Name 									= string.Empty;
			m_DOWPlayer 							= null;
			Presence 								= EPlayerPresence.Absent;
			m_CreatedPlayerType 					= ECreatePlayerType.None;
		}

		GenericEventManager.Instance.Dispatch( EGlobalEvent.OnDOWPlayerChanged, aPlayer );
	}

	// The returned player by the join game doesn't contain some information like player avatar id
	// We can complete it thanks to this method
	public void SetSmallDOWPlayer( SmallPlayer aSmallPlayerInfo )
	{
		// Ignored when no record is held or the WWW ids differ, so another player's stats are
		// never merged in.
		if ( m_DOWPlayer != null && m_DOWPlayer.w_w_w_id == aSmallPlayerInfo.w_w_w_id )
		{
			m_DOWPlayer.rank_score									= aSmallPlayerInfo.rank_score;
			m_DOWPlayer.rank 										= aSmallPlayerInfo.rank;
			m_DOWPlayer.nb_games 									= aSmallPlayerInfo.nb_games;
			m_DOWPlayer.karma 										= aSmallPlayerInfo.karma;
		}
	}

	/// <summary>
	/// Offline this is true for every local seat; online it is true only when the WWW id matches
	/// the connected account, and false if the manager or account is missing.
	/// </summary>
	public bool IsMe()
	{
		if( GameManager.Instance.GameInfo.IsOnline )
		{
			if ( AsmodeeManager2.IsInstantiated && 
				 AsmodeeManager2.Instance.OnlineAccount != null )
			{
				return AsmodeeManager2.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id == WWWPlayerID;
			}
		}
		else
			return true;

		return false;
	}

	/// <summary>
	/// Unlike IsMe, offline only the seat with LocalPlayerID 0 counts.
	/// </summary>
	public bool IsMeReally()
	{
		if( GameManager.Instance.GameInfo.IsOnline)
		{
			if ( AsmodeeManager2.IsInstantiated && 
				 AsmodeeManager2.Instance.OnlineAccount != null )
			{
				return AsmodeeManager2.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id == WWWPlayerID;
			}
		}
		else
			return LocalPlayerID == 0;

		return false;
	}
#endregion

	public bool ClockArmed()
	{
		if( m_Clock == null)
			return false;

		return m_Clock.armed;
	}

	/// <summary>
	/// Checks only that a clock exists, not armed, whereas GetGameTotalTime returns zero for a
	/// disarmed clock.
	/// </summary>
	public TimeSpan GetRemainingTime()
	{
		if( m_Clock == null )
			return new TimeSpan();

		return TimeSpan.FromMilliseconds( m_Clock.remaining );
	}

	public TimeSpan GetGameTotalTime()
	{
		if( !ClockArmed() )
			return new TimeSpan();

		return TimeSpan.FromMilliseconds( m_Clock.duration );
	}

	// retrieve the current player's remaining time
	public string GetRemainingTimeText( EPlayerClockTimeFormat aFormat = EPlayerClockTimeFormat.None )
	{
		if( m_Clock == null )
			return string.Empty;

		if( aFormat == EPlayerClockTimeFormat.None )
			aFormat = AsmodeeManager2.Instance.defaultPlayerClockFormat;

		return TimeSpanUtil.GetTimeText( TimeSpan.FromMilliseconds( m_Clock.remaining ), aFormat );
	}

	public void DecreaseClock()
	{
		if( m_Clock == null )
			return;

		// The cast truncates: remaining 5000 minus a timer value of 16.7 becomes 5000 - 16 = 4984;
		// the result may drop below zero, which ClockIsFinished reports as finished.
		m_Clock.remaining 						-= (long)( MonoSingleton<GameManager>.Instance.m_CarcaTimer.GetTime() );
	}

	public bool ClockIsFinished()
	{
		if( m_Clock == null )
			return false;

		// A disarmed or missing clock never counts as finished, whatever remaining holds.
		if( m_Clock.armed )
			return m_Clock.remaining <= 0;

		return false;
	}
}
