// Stand-in for the account service: the accounts and the OAuth tokens it has issued, in memory, shared with the game server.
using System;
using System.Collections.Generic;

namespace Server
{
    public static class Accounts
    {
        /// <summary>The user id a token was issued to; 0 for the client's own (public) token.</summary>
        private static readonly Dictionary<string, int> s_AccessTokens = new Dictionary<string, int>();
        private static readonly Dictionary<string, int> s_RefreshTokens = new Dictionary<string, int>();
        private static readonly List<Account> s_Accounts = new List<Account>();

        /// <summary>A new account, or null when the login is taken (case ignored).</summary>
        public static Account Create(string aLogin, string aPassword, string aEmail)
        {
            lock (s_Accounts)
            {
                if (FindByLogin(aLogin) != null)
                {
                    return null;
                }
                Account vAccount = new Account { Id = s_Accounts.Count + 1, Login = aLogin, Password = aPassword, Email = aEmail };
                s_Accounts.Add(vAccount);
                return vAccount;
            }
        }

        public static bool IsEmailTaken(string aEmail)
        {
            lock (s_Accounts)
            {
                return s_Accounts.Exists(a => string.Equals(a.Email, aEmail, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static Account Find(int aId)
        {
            lock (s_Accounts)
            {
                return aId > 0 && aId <= s_Accounts.Count ? s_Accounts[aId - 1] : null;
            }
        }

        public static Account FindByLogin(string aLogin)
        {
            lock (s_Accounts)
            {
                return s_Accounts.Find(a => string.Equals(a.Login, aLogin, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static List<Account> All()
        {
            lock (s_Accounts)
            {
                return new List<Account>(s_Accounts);
            }
        }

        /// <summary>The account whose login and password these are, or null.</summary>
        public static Account CheckPassword(string aLogin, string aPassword)
        {
            Account vAccount = FindByLogin(aLogin);
            return vAccount != null && vAccount.Password == aPassword ? vAccount : null;
        }

        public static string IssueAccessToken(int aUserId)
        {
            return Issue(s_AccessTokens, aUserId);
        }

        public static string IssueRefreshToken(int aUserId)
        {
            return Issue(s_RefreshTokens, aUserId);
        }

        /// <summary>The user id of an access token: 0 for the client's public token, -1 for an unknown one.</summary>
        public static int UserOfAccessToken(string aToken)
        {
            return Lookup(s_AccessTokens, aToken);
        }

        public static int UserOfRefreshToken(string aToken)
        {
            return Lookup(s_RefreshTokens, aToken);
        }

        /// <summary>For the game server: the user an access token of a logged-in player belongs to.</summary>
        public static bool TryGetUser(string aAccessToken, out int aUserId, out string aLogin)
        {
            Account vAccount = Find(UserOfAccessToken(aAccessToken));
            aUserId = vAccount != null ? vAccount.Id : 0;
            aLogin = vAccount != null ? vAccount.Login : null;
            return vAccount != null;
        }

        private static string Issue(Dictionary<string, int> aTokens, int aUserId)
        {
            string vToken = Guid.NewGuid().ToString("N");
            lock (aTokens)
            {
                aTokens[vToken] = aUserId;
            }
            return vToken;
        }

        private static int Lookup(Dictionary<string, int> aTokens, string aToken)
        {
            int vUserId;
            lock (aTokens)
            {
                return aToken != null && aTokens.TryGetValue(aToken, out vUserId) ? vUserId : -1;
            }
        }
    }
}
