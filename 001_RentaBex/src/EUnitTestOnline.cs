/// <summary>
/// Which online games a test run looks at; the values follow the options of the unit test
/// screen's filter dropdown.
/// </summary>
public enum EUnitTestOnlineFilter
{
    None,
    Public,
    Private,
    Friends,
}

/// <summary>
/// What a test run does in matchmaking; the values follow the options of the unit test screen's
/// matchmaking dropdown.
/// </summary>
public enum EUnitTestOnlineActionMatchMaking
{
    None,
    CreateGame,
    JoinGame,
    CreateOrJoinGame,
}
