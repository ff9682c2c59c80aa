namespace RentaBex.PlayReal.Plugin.Domain.GameConfiguration
{
    /// <summary>Whether a game is played on this device only or through the game server.</summary>
    public enum GameType
    {
        Local,
        Online,
    }
}
