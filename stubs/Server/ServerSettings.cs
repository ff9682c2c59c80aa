// Stand-in for the account service and the game server: where they listen and what they serve (server.json).
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public class ServerSettings
    {
        public string Host { get; set; }
        public int RestPort { get; set; }
        public int HttpPort { get; set; }
        public int GamePort { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public int TokenLifetime { get; set; }
        public int ProvisionalGames { get; set; }
        public JsonArray Showcase { get; set; }

        /// <summary>The address of a user's avatar image, {0} the user id.</summary>
        public string AvatarUrlFormat
        {
            get { return "http://" + Host + ":" + HttpPort + "/avatars/{0}.png"; }
        }

        /// <summary>server.json beside the program, or the file named by the first argument.</summary>
        public static ServerSettings Load(string[] aArgs)
        {
            string vPath = aArgs != null && aArgs.Length > 0 ? aArgs[0] : Path.Combine(AppContext.BaseDirectory, "server.json");
            return JsonSerializer.Deserialize<ServerSettings>(File.ReadAllText(vPath));
        }
    }
}
