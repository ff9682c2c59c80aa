namespace RentaBex.Common.Plugin.Domain
{
    /// <summary>The "data" of an account service answer; each call fills the fields it concerns.</summary>
    [System.Serializable]
    public class ApiResponse
    {
        public int user_id;
        public string login_name;
        public ApiResponseUser[] users;
        public RentaBex.CrossPromo.Plugin.Domain.Product product;
        public RentaBex.CrossPromo.Plugin.Domain.Product[] products;
    }
}
