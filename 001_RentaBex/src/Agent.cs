/*
 * Holds a player type fixed at construction and exposes it read-only.
 */
using UnityEngine;

public class Agent
{
	private EPlayerType m_PlayerType;

	public Agent( EPlayerType aPlayerType )
	{
		m_PlayerType  = aPlayerType;
	}

	public EPlayerType PlayerType
	{
		get { return m_PlayerType; }
	}
}
