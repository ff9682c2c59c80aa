/*
 * Command codes numbered by position from ReceiveMainLobbyChatMessage at 0 to Placeholder at 11.
 */
using UnityEngine;

public enum EDowCommand
{
	ReceiveMainLobbyChatMessage = 0,
	ReceiveInGameChatMessage,
	LobbyJoined,
	PlayerJoinLobby,
	PlayerLeaveLobby,
	LobbyCreated,
	PlayerTurn,
	SendChatMessage,
	AchievementUnlockSuccess,
    AchievementUnlockFail,
    AchievementUnlockedList,
	Placeholder
}
