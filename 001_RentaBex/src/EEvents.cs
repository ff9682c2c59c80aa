/*
 * Global event identifiers and byte-sized dispatch identifiers. EGlobalEvent members are numbered
 * by position from OnGameStarted at 0 and grouped by game flow, lobby and server messages,
 * connection state, achievements, leaderboards and game data, purchases and test-only entries.
 * EDispatchId is a separate byte-backed set.
 */
using UnityEngine;

/// <summary>
/// Positions are implicit: inserting a member shifts the number of every member after it, including
/// the test entries at the end.
/// </summary>
public enum EGlobalEvent
{
    OnGameStarted,

    OnExitPlaceTile,
    GameFlowStepDone,
    OnGamePaused,
    OnNewUIHudTile,

    /// <summary>
    /// Completion events exist only for roads and castles in this list.
    /// </summary>
    OnRoadCompleted,
    OnCastleCompleted,

    OnRegionShared,

    OnMeeplePlacedConfirmed,

    OnMatchMakingLobbyFull,


    OnLobbyChatMessage,
    OnGameChatMessage,
    OnLobbyJoined,
    OnLobbyCreated,
    OnPlayerJoinedLobby,
    OnPlayerJoinLobbyDenied,
    OnPlayerLeftLobby,
    OnPlayerTurn,
    OnLoadGameNow,
    OnDeclineInvite,
    OnFriendChanged,
    OnIgnoreChanged,
    OnUpdateMainLobbyPlayerList,
    OnMainLobbyEntered,
    OnMainLobbyExited,
    OnGetPlayersClocks,
    OnReceiveUserGameList,
    OnReceiveLobbyGameList,
    OnClocksStatus,
    OnGameAborted,
    OnReceiveServerStatistics,
    OnNotYourTurn,

    OnUnknowPlayer,
    OnUnknowGame,
    OnMaintenanceMode,
    OnTooManyOffers,
    OnUnknowDeviceToken,
    OnYouForfeited,
    OnYouRanOutOfTime,
    OnYouLeft,
    OnPlayerAlreadyInLobby,
    OnReceiveInvitation,
    OnNotYourInvitation,
    OnCurrentPlayerIsBot,
    OnInvitationDenied,
    OnBadRequest,
    OnDuplicateSession,
    OnPlayerNotInLobby,
    OnWrongState,
    OnRestAPIConnected,
    OnRestAPINoResponse,
    OnConnectedToRestAPI,
    OnCantReconnectToServerEvent,
    OnDisconnectedGracefullyFromServerEvent,
    OnConnectivityLostEvent,
    OnConnectivityRestoredEvent,
    OnConnectionToServerFailedEvent,
    OnConnectionToServerLostEvent,
    OnAsyncConnectedEvent,
    OnAsyncConnectedErrorEvent,
    OnStartUserConnection,
    OnUserIsConnected,
    OnStartCreationUserAccount,
    OnNordadexError,
    OnPlayerPresenceChangedInGame,
    OnPlayerPresenceChangedPresent,
    OnPlayerPresenceChangedAbsent,
    OnDOWPlayerChanged,
    OnInternetError,
    OnReconnectedToServer,

    OnBirdViewClick,

    OnAchievementRemovedSuccess,
    OnAchievementUnlockSuccess,
    OnAchievementUnlockFail,
    OnAchievementUnlockedList,
    OnAchievementErrorUnlockedList,
    OnAchievementGetListFail,

    OnFieldViewerClick,
    OnTutorialRotateTile,
    OnTutorialEndGame,

    /// <summary>
    /// Each request in this group has a success event followed by its failure event.
    /// </summary>
    OnPutScoreOnLeaderboardSuccess,
    OnPutScoreOnLeaderboardFail,
    OnGetScoreOnLeaderboardSuccess,
    OnGetScoreOnLeaderboardFail,
    OnGameRanksSuccess,
    OnGameRanksFail,
    OnUserRankSuccess,
    OnUserRankFail,
    OnGetGameDataSuccess,
    OnGetGameDataFail,
    OnPostGameDataSuccess,
    OnPostGameDataFail,
    OnGetUserGameDataSuccess,
    OnGetUserGameDataFail,
    OnGetAvatarUrlSucess,
    OnGetAvatarUrlFailed,

    OnStartPurchaseMobile,
    OnStartPurchaseSteam,
    OnBuyNewContentSucess,
    OnBuyNewContentFail,
    OnAvatarSpriteLoaded,

    OnPauseClicked,
    OnReceiveCustomMessage,


    //  [FOR TESTING PURPOSE ONLY]
    OnTestDispatch,
    OnTestDispatch2,
    OnTestDispatch3,
    OnTestDispatch4,
    OnTestDispatch5,
    OnTestDispatch6,
    //  [/FOR TESTING PURPOSE ONLY]
}


/// <summary>
/// Backed by a byte, with None at 0 as the default; the other seven run 1 to 7, each request name
/// followed by its result names, e.g. AddUserExperience 6 then UserExperienceAdded 7.
/// </summary>
public enum EDispatchId : byte
{
    None,

    ScreenRequested,
    ScreenClosing,
    ScreenClosed,

    ConnectToUbisoftClub,
    ConnectedToUbisoftClub,

    AddUserExperience,
    UserExperienceAdded,
}
