namespace RentaBex.CrossPromo.Plugin.Domain
{
    /// <summary>One game shown by the cross-promotion showcase.</summary>
    [System.Serializable]
    public class Product
    {
        public int id;
        public string name;
        public string description;
        public string image_url;
        public string url;
    }
}
