namespace RentaBex.PlayReal.Plugin.Domain.Players
{
    /// <summary>One seat of a game, as kept in the saved session state.</summary>
    public interface IPlayerSeat
    {
    }
}
