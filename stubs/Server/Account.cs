// Stand-in for the account service: one user account, as the service keeps it.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Server
{
    public class Account
    {
        public int Id;
        public string Login;
        public string Password;
        public string Email;
        public float Score;
        public int NbGames;
        /// <summary>Award tag -> when it was unlocked (UTC).</summary>
        public Dictionary<string, DateTime> Awards = new Dictionary<string, DateTime>();
        /// <summary>Cloud game data by game id; a post merges its keys in.</summary>
        public Dictionary<string, JsonObject> GameData = new Dictionary<string, JsonObject>();
    }
}
