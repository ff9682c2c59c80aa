/*
 * Builds a ranking from an already parsed JSON answer: the list of ranked players and the user's
 * own entry. The constructor unwraps an optional "data" level and reads "ranks" into m_Players. It
 * takes m_User from "user", from the payload itself when there is no "ranks" list, or else makes
 * an empty unranked entry. The static readers are shared with OnlineLeaderboardData and turn a
 * missing key or a null value into a fallback.
 */
using System;
using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Network
{
    /// <summary>
    /// A ranking of the game as the account service answers it: {"data": {"user": {...},
    /// "ranks": [{...}, ...]}}, each entry with user_id, login_name, rank, score, nb_games and
    /// ranking ("provisional" or "established"). The user's own entry may also come alone as
    /// {"data": {...}}.
    /// </summary>
    public class OnlineRankData
    {
        /// <summary>One player's place in the ranking; a rank of -1 means unranked.</summary>
        public class PlayerRank
        {
            public int m_wwwID = -1;
            public string m_Name = string.Empty;
            public int m_Rank = -1;
            public float m_Score;
            public int m_NbGames;
            public string m_Ranking = string.Empty;

            public PlayerRank()
            {
            }

            public PlayerRank(Dictionary<string, object> json)
            {
                m_wwwID = ReadInt(json, "user_id", -1);
                m_Name = ReadString(json, "login_name");
                m_Rank = ReadInt(json, "rank", -1);
                // Score is read as a double and narrowed to float, so large or very precise scores
                // lose digits.
                m_Score = (float)ReadDouble(json, "score");
                m_NbGames = ReadInt(json, "nb_games", 0);
                m_Ranking = ReadString(json, "ranking");
            }
        }

        public List<PlayerRank> m_Players = new List<PlayerRank>();
        public PlayerRank m_User;

        public OnlineRankData(Dictionary<string, object> json)
        {
            Dictionary<string, object> data = json != null && json.ContainsKey("data") ? json["data"] as Dictionary<string, object> : json;
            if (data == null)
            {
                // A null input or a "data" value that is not a dictionary still leaves m_User
                // non-null, as an entry with rank -1.
                m_User = new PlayerRank();
                return;
            }

            List<object> ranks = data.ContainsKey("ranks") ? data["ranks"] as List<object> : null;
            if (ranks != null)
            {
                foreach (object entry in ranks)
                {
                    Dictionary<string, object> player = entry as Dictionary<string, object>;
                    if (player != null)
                    {
                        m_Players.Add(new PlayerRank(player));
                    }
                }
            }

            Dictionary<string, object> user = data.ContainsKey("user") ? data["user"] as Dictionary<string, object> : null;
            // Example: {"data": {"user_id": 5, "rank": 3}} has no "ranks", so the payload is read
            // as the user's own entry with rank 3; {"data": {"ranks": [...]}} without "user" gives
            // an empty unranked entry.
            m_User = user != null ? new PlayerRank(user) : (ranks == null ? new PlayerRank(data) : new PlayerRank());
        }

        internal static int ReadInt(Dictionary<string, object> json, string key, int fallback)
        {
            object value;
            if (json == null || !json.TryGetValue(key, out value) || value == null)
            {
                return fallback;
            }
            // Convert accepts the boxed numeric types a JSON parser yields and numeric strings; a
            // value that cannot be converted, or a number beyond int range, throws rather than
            // falling back.
            return Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static double ReadDouble(Dictionary<string, object> json, string key)
        {
            object value;
            if (json == null || !json.TryGetValue(key, out value) || value == null)
            {
                return 0d;
            }
            return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static string ReadString(Dictionary<string, object> json, string key)
        {
            object value;
            if (json == null || !json.TryGetValue(key, out value) || value == null)
            {
                return string.Empty;
            }
            return value.ToString();
        }
    }
}
