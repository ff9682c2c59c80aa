using System.Collections.Generic;
namespace com.zenmerix
{
    /// <summary>
    /// What every game description from the server shares: its id, its seats and its configuration.
    /// </summary>
    public interface IGameDetails
    {
        long game_id { get; set; }
        List<Player> players { get; }
        com.zenmerix.async.GameConfiguration configuration { get; set; }
    }
}
