using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Domain.Data
{
    /// <summary>
    /// Where and how to reach the account service and the game server: host names, port, client
    /// credentials, pinned public keys and timeouts (seconds).
    /// </summary>
    public class NetworkParameters : UnityEngine.ScriptableObject
    {
        public string RestAPIHostName;
        public string ClientId;
        public string ClientSecret;
        public List<string> RestAPIPinPublicKeys = new List<string>();
        public float ReachServerTimeout = 10f;
        public float RespondTimeout = 30f;
        public string GameServerHostName;
        public int GameServerPort;
    }
}
