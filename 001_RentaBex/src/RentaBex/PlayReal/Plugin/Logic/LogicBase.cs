/*
 * Abstract base for logic classes that holds the server connection and the persistence store they
 * share, plus logging switches.
 */
namespace RentaBex.PlayReal.Plugin.Logic {
    using RentaBex.PlayReal.Plugin.Manager.Persistence;
    using RentaBex.PlayReal.Plugin.Network;

    public abstract class LogicBase : ILogic {
        /// <summary>
        /// Logging starts enabled without timestamps; LogName stays null until a caller sets it.
        /// </summary>
        public LogicBase(ServerConnection serverConnection, Persistence persistence) {
            ServerConnection = serverConnection;
            Persistence = persistence;
            LogEnabled = true;
            LogWithTime = false;
        }

        public Persistence Persistence { get; set; }
        public ServerConnection ServerConnection { get; set; }
        public bool LogEnabled { get; set; }
        public bool LogWithTime { get; set; }
        public string LogName { get; set; }
    }
}
