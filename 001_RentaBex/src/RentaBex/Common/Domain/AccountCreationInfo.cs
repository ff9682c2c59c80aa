namespace RentaBex.Common.Domain
{
    /// <summary>What the register form has gathered for a new account.</summary>
    public struct AccountCreationInfo
    {
        public string username;
        public string password;
        public string mail;
        public bool newsletter;
    }
}
