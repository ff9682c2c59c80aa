/// <summary>
/// Where an analytics event happens. Member names are logged as they are.
/// </summary>
public enum AmplitudeContext
{
    menu,
    game,
}

/// <summary>
/// Why a match ended, as logged by AmplitudeManager.MatchStop.
/// </summary>
public enum AmplitudeEndGameReason
{
    not_applicable = 0,
    victory,
    defeat,
    forfeit,
    quit,
    time_up,
}

/// <summary>
/// What the player did to a friend, as logged by AmplitudeManager.FriendManagement.
/// </summary>
public enum AmplitudeFriendAction
{
    add,
    remove,
    ignore,
    invite,
}
