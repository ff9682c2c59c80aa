namespace RentaBex.PlayReal.Plugin.Domain.GameState
{
    /// <summary>
    /// One entry of a game's event log; the game's own event classes implement it.
    /// </summary>
    public interface IEvent
    {
    }
}
