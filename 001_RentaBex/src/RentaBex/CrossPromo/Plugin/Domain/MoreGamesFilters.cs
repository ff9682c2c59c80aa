namespace RentaBex.CrossPromo.Plugin.Domain
{
    /// <summary>Showcase tags; the request sends the member name lowercased.</summary>
    public enum MoreGamesFilters
    {
        None,
        All,
    }
}
