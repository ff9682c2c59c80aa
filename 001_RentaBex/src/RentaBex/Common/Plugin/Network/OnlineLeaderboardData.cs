/*
 * Turns an already parsed JSON answer (nested dictionaries and lists of objects) into a
 * leaderboard name and its entries. The constructor unwraps an optional "data" level, then reads
 * each entry through OnlineRankData's readers, so a missing or null field becomes -1, an empty
 * string or 0 rather than an error.
 */
using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Network
{
    /// <summary>
    /// A leaderboard of the game as the account service answers it: {"data": {"name": ...,
    /// "entries": [{"user_id", "login_name", "rank", "score"}, ...]}}.
    /// </summary>
    public class OnlineLeaderboardData
    {
        public class Entry
        {
            public int m_wwwID;
            public string m_Name;
            public int m_Rank;
            public double m_Score;
        }

        public string m_Name = string.Empty;
        public List<Entry> m_Entries = new List<Entry>();

        public OnlineLeaderboardData(Dictionary<string, object> json)
        {
            // Without a "data" key the dictionary itself is the payload; a null input or a "data"
            // value that is not a dictionary leaves the name empty and no entries.
            Dictionary<string, object> data = json != null && json.ContainsKey("data") ? json["data"] as Dictionary<string, object> : json;
            if (data == null)
            {
                return;
            }

            m_Name = OnlineRankData.ReadString(data, "name");
            List<object> entries = data.ContainsKey("entries") ? data["entries"] as List<object> : null;
            if (entries == null)
            {
                return;
            }
            foreach (object item in entries)
            {
                // Items that are not objects are skipped, so m_Entries may hold fewer items than
                // the list.
                Dictionary<string, object> entry = item as Dictionary<string, object>;
                if (entry == null)
                {
                    continue;
                }
                m_Entries.Add(new Entry
                {
                    m_wwwID = OnlineRankData.ReadInt(entry, "user_id", -1),
                    m_Name = OnlineRankData.ReadString(entry, "login_name"),
                    m_Rank = OnlineRankData.ReadInt(entry, "rank", -1),
                    m_Score = OnlineRankData.ReadDouble(entry, "score"),
                });
            }
        }
    }
}
