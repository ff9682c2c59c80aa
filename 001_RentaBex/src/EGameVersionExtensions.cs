/// <summary>
/// EGameVersion.None: no expansion, the value of the base game. It is not a member of the enum, so
/// a loop over the versions meets the base game once.
/// </summary>
public static class EGameVersionExtensions
{
    extension(EGameVersion)
    {
        /// <summary> No expansion to own: the base game, which comes with the game itself. </summary>
        public static EGameVersion None
        {
            get { return EGameVersion.Classic; }
        }
    }
}
