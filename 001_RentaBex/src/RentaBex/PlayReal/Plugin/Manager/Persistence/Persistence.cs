/*
 * Serializable container for the current session's shared game data: the connected player,
 * session, game details, game type, seats, accepted invitations and game state.
 */
namespace RentaBex.PlayReal.Plugin.Manager.Persistence {
    using System.Collections.Generic;
    using com.zenmerix.async;
    using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
    using RentaBex.PlayReal.Plugin.Domain.Players;
    using RentaBex.PlayReal.Plugin.Domain.GameState;

    [System.Serializable]
    public class Persistence {
        public com.zenmerix.Player ConnectedPlayer;
        public Session Session;
        public com.zenmerix.IGameDetails CurrentGameDetails;
        public GameType GameType;
        /// <summary>
        /// Neither list is created here, so both stay null until assigned.
        /// </summary>
        public List<IPlayerSeat> PlayerSeats;
        public List<int> InvitationAcceptedByPlayers;
        public GameStateBase GameState;
    }
}
