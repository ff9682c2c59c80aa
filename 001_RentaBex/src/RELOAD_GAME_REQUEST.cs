
/// <summary>
/// Why an online game must be loaded again: nothing asked, the connection timed out, or the
/// local state fell behind the server's.
/// </summary>
public enum RELOAD_GAME_REQUEST
{
    UNDEFINED,
    TIME_OUT,
    GAME_STATE_OUT_OF_DATE,
}
