namespace RentaBex.PlayReal.Plugin.Logic
{
    using RentaBex.PlayReal.Plugin.Manager.Persistence;
    using RentaBex.PlayReal.Plugin.Network;

    /// <summary>A piece of game logic working over the server connection and the saved session state.</summary>
    public interface ILogic
    {
        Persistence Persistence { get; set; }
        ServerConnection ServerConnection { get; set; }
        bool LogEnabled { get; set; }
        bool LogWithTime { get; set; }
        string LogName { get; set; }
    }
}
