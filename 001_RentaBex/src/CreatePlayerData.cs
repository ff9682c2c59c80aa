/*
 * Serializable pairing of a player type with the sprite shown for it.
 */
using UnityEngine;
using System;

[Serializable]
public class CreatePlayerData
{
    // Data
    public ECreatePlayerType m_PlayerType;
    public Sprite m_PlayerSprite;
}
