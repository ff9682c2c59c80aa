namespace RentaBex.Common.Plugin.Domain
{
    /// <summary>An account of the account service: its id and login name.</summary>
    [System.Serializable]
    public class ApiResponseUser
    {
        public int user_id;
        public string login_name;

        public ApiResponseUser()
        {
        }

        public ApiResponseUser(int user_id, string login_name)
        {
            this.user_id = user_id;
            this.login_name = login_name;
        }
    }
}
