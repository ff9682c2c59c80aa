namespace RentaBex.PlayReal.Plugin.Network
{
    /// <summary>
    /// Steps of the link to the game server, in order: callers compare them with &lt; and &gt;=.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        READY = 3,
        Authenticated = 4,
    }
}
