using System;

namespace RentaBex.Common.Plugin.Network
{
    /// <summary>
    /// OAuth tokens of the account service, with the moment they lapse (expires_in seconds after
    /// InitExpiration).
    /// </summary>
    [Serializable]
    public class AuthenticationTokens
    {
        public string access_token;
        public string refresh_token;
        public int expires_in;
        public string scope;
        /// <summary>UTC ticks at which the tokens lapse; 0 until InitExpiration.</summary>
        public long expiration_ticks;

        public AuthenticationTokens()
        {
        }

        public AuthenticationTokens(AuthenticationTokens other)
        {
            access_token = other.access_token;
            refresh_token = other.refresh_token;
            expires_in = other.expires_in;
            scope = other.scope;
            expiration_ticks = other.expiration_ticks;
        }

        public void InitExpiration()
        {
            expiration_ticks = DateTime.UtcNow.AddSeconds(expires_in).Ticks;
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasExpired
        {
            get { return expiration_ticks != 0 && DateTime.UtcNow.Ticks >= expiration_ticks; }
        }
    }
}
