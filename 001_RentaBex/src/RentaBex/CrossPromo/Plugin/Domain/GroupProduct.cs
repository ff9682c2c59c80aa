namespace RentaBex.CrossPromo.Plugin.Domain
{
    /// <summary>A page of showcase games, with the filter it was asked for.</summary>
    [System.Serializable]
    public class GroupProduct
    {
        public MoreGamesFilters Filters;
        public Product[] products = new Product[0];
    }
}
