// Stand-in for the account service's REST API: OAuth tokens, users, avatars, awards, ranks, cloud game data,
// the cross-promotion showcase and the connectivity check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Server
{
    public static class RestApi
    {
        public static void Map(WebApplication aApp, ServerSettings aSettings)
        {
            byte[] vAvatar = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "avatar.png"));
            aApp.MapGet("/generate_204", () => Results.StatusCode(204));
            aApp.MapGet("/avatars/{name}", (string name) => Results.File(vAvatar, "image/png"));

            aApp.MapPost("/main/v2/oauth/token", async (HttpRequest aRequest) => Token(await aRequest.ReadFormAsync(), aSettings));

            aApp.MapPost("/main/v1/user", async (HttpRequest aRequest) =>
            {
                if (Caller(aRequest) < 0)
                {
                    return Unauthorized();
                }
                JsonNode vBody = await ReadJson(aRequest);
                string vLogin = (string)vBody?["login_name"];
                string vEmail = (string)vBody?["email"];
                if (string.IsNullOrEmpty(vLogin))
                {
                    return Error(400, "API003", "invalid_request", "Login must be set");
                }
                if (Accounts.FindByLogin(vLogin) != null)
                {
                    return Error(409, "API013", "conflict", "Login already exists");
                }
                if (Accounts.IsEmailTaken(vEmail))
                {
                    return Error(409, "API011", "conflict", "Email already exists");
                }
                Account vAccount = Accounts.Create(vLogin, (string)vBody["password"], vEmail);
                if (vAccount == null)
                {
                    return Error(409, "API013", "conflict", "Login already exists");
                }
                return Data(new Dictionary<string, object> { { "user_id", vAccount.Id }, { "login_name", vAccount.Login } });
            });

            aApp.MapGet("/main/v1/users", (HttpRequest aRequest) =>
            {
                if (Caller(aRequest) < 0)
                {
                    return Unauthorized();
                }
                string vLogin = aRequest.Query["login"];
                bool vPrefix = vLogin != null && vLogin.EndsWith("%");
                vLogin = vPrefix ? vLogin.TrimEnd('%') : vLogin;
                string vEmail = aRequest.Query["email"];
                List<object> vUsers = Accounts.All()
                    .Where(a => vLogin != null ? (vPrefix ? a.Login.StartsWith(vLogin, StringComparison.OrdinalIgnoreCase) : string.Equals(a.Login, vLogin, StringComparison.OrdinalIgnoreCase))
                                               : string.Equals(a.Email, vEmail, StringComparison.OrdinalIgnoreCase))
                    .Select(a => (object)new Dictionary<string, object> { { "user_id", a.Id }, { "login_name", a.Login } }).ToList();
                return Data(new Dictionary<string, object> { { "users", vUsers } });
            });

            aApp.MapGet("/main/v1/user/{id:int}", (HttpRequest aRequest, int id) => WithUser(aRequest, id, a => Data(new Dictionary<string, object>
            {
                { "user", new Dictionary<string, object> { { "user_id", a.Id }, { "login_name", a.Login }, { "avatar", string.Format(aSettings.AvatarUrlFormat, a.Id) } } }
            })));

            aApp.MapPost("/main/v1/user/me/awards", async (HttpRequest aRequest) => await ChangeAwards(aRequest, true));
            aApp.MapDelete("/main/v1/user/me/awards", async (HttpRequest aRequest) => await ChangeAwards(aRequest, false));
            aApp.MapGet("/main/v1/user/{id:int}/awards", (HttpRequest aRequest, int id) => WithUser(aRequest, id, a =>
            {
                List<object> vAwards = new List<object>();
                lock (a)
                {
                    foreach (KeyValuePair<string, DateTime> vAward in a.Awards)
                    {
                        vAwards.Add(new Dictionary<string, object>
                        {
                            { "id", vAwards.Count + 1 }, { "awarded_cet", vAward.Value.ToString("s") }, { "awarded_ts", new DateTimeOffset(vAward.Value).ToUnixTimeSeconds() },
                            { "table_id", null }, { "info_id", null }, { "tag", vAward.Key }
                        });
                    }
                }
                return Data(new Dictionary<string, object> { { "awards", vAwards } });
            }));

            aApp.MapGet("/main/v1/user/{id:int}/rank/{game}", (HttpRequest aRequest, int id) => WithUser(aRequest, id, a => Data(Rank(a, aSettings))));
            aApp.MapGet("/main/v1/game/{game}/rank/{type}", (HttpRequest aRequest, string type) =>
            {
                if (Caller(aRequest) < 0)
                {
                    return Unauthorized();
                }
                List<object> vRanks = Accounts.All().Select(a => Rank(a, aSettings)).Where(r => (string)r["ranking"] == type)
                    .OrderBy(r => (int)r["rank"]).Select(r => (object)r).ToList();
                return Data(new Dictionary<string, object> { { "ranks", vRanks } });
            });

            aApp.MapGet("/main/v1/user/{who}/data/{game}", (HttpRequest aRequest, string who, string game) =>
            {
                int vCaller = Caller(aRequest);
                int vId;
                Account vAccount = who == "me" ? Accounts.Find(vCaller) : (int.TryParse(who, out vId) && vCaller >= 0 ? Accounts.Find(vId) : null);
                if (vAccount == null)
                {
                    return vCaller < 0 || who == "me" ? Unauthorized() : NotFound();
                }
                Dictionary<string, object> vData = new Dictionary<string, object>();
                lock (vAccount)
                {
                    JsonObject vGameData;
                    if (vAccount.GameData.TryGetValue(game, out vGameData))
                    {
                        vData[game] = vGameData.DeepClone();
                    }
                }
                return Data(vData);
            });
            aApp.MapPost("/main/v1/user/me/data/{game}", async (HttpRequest aRequest, string game) =>
            {
                Account vAccount = Accounts.Find(Caller(aRequest));
                JsonObject vPosted = (await ReadJson(aRequest)) as JsonObject;
                if (vAccount == null)
                {
                    return Unauthorized();
                }
                if (vPosted == null)
                {
                    return Error(400, "API002", "invalid_request", "Invalid JSON");
                }
                lock (vAccount)
                {
                    JsonObject vGameData;
                    if (!vAccount.GameData.TryGetValue(game, out vGameData))
                    {
                        vGameData = vAccount.GameData[game] = new JsonObject();
                    }
                    foreach (KeyValuePair<string, JsonNode> vEntry in vPosted.ToList())
                    {
                        vGameData[vEntry.Key] = vEntry.Value?.DeepClone();
                    }
                }
                return Data(new Dictionary<string, object>());
            });

            aApp.MapGet("/main/v2/showcase/{kind}/{store}/{lang}", (HttpRequest aRequest, string kind) =>
            {
                if (Caller(aRequest) < 0)
                {
                    return Unauthorized();
                }
                return kind == "banner"
                    ? Data(new Dictionary<string, object> { { "product", aSettings.Showcase.FirstOrDefault() } })
                    : Data(new Dictionary<string, object> { { "products", aSettings.Showcase } });
            });
        }

        private static IResult Token(IFormCollection aForm, ServerSettings aSettings)
        {
            if (aForm["client_id"] != aSettings.ClientId || aForm["client_secret"] != aSettings.ClientSecret)
            {
                return Error(401, "API027", "invalid_client", "Invalid client credentials");
            }
            int vUserId;
            switch ((string)aForm["grant_type"])
            {
                case "client_credentials":
                    vUserId = 0;
                    break;
                case "password":
                    Account vAccount = Accounts.CheckPassword(aForm["username"], aForm["password"]);
                    if (vAccount == null)
                    {
                        return Error(400, "API027", "invalid_grant", "Invalid username and password combination");
                    }
                    vUserId = vAccount.Id;
                    break;
                case "refresh_token":
                    vUserId = Accounts.UserOfRefreshToken(aForm["refresh_token"]);
                    if (vUserId <= 0)
                    {
                        return Error(400, "API027", "invalid_grant", "Invalid refresh token");
                    }
                    break;
                default:
                    return Error(400, "API027", "unsupported_grant_type", "Unsupported grant type");
            }
            Dictionary<string, object> vTokens = new Dictionary<string, object>
            {
                { "access_token", Accounts.IssueAccessToken(vUserId) }, { "expires_in", aSettings.TokenLifetime },
                { "token_type", "bearer" }, { "scope", vUserId > 0 ? "private" : "public" }
            };
            if (vUserId > 0)
            {
                vTokens["refresh_token"] = Accounts.IssueRefreshToken(vUserId);
            }
            return Json(vTokens, 200);
        }

        private static async Task<IResult> ChangeAwards(HttpRequest aRequest, bool aUnlock)
        {
            Account vAccount = Accounts.Find(Caller(aRequest));
            JsonNode vBody = await ReadJson(aRequest);
            if (vAccount == null)
            {
                return Unauthorized();
            }
            JsonArray vList = vBody?["achievements"] as JsonArray;
            if (vList == null)
            {
                return Error(400, "API003", "invalid_request", "Missing property 'achievements'");
            }
            lock (vAccount)
            {
                foreach (JsonNode vItem in vList)
                {
                    string vTag = (string)vItem?["achievement"];
                    if (aUnlock && vTag != null)
                    {
                        vAccount.Awards.TryAdd(vTag, DateTime.UtcNow);
                    }
                    else if (vTag != null)
                    {
                        vAccount.Awards.Remove(vTag);
                    }
                }
            }
            return Data(new Dictionary<string, object>());
        }

        /// <summary>A player's place among those of the same ranking, provisional until enough games are played.</summary>
        private static Dictionary<string, object> Rank(Account aAccount, ServerSettings aSettings)
        {
            string vRanking = aAccount.NbGames < aSettings.ProvisionalGames ? "provisional" : "established";
            int vRank = 1 + Accounts.All().Count(a => a != aAccount && (a.NbGames < aSettings.ProvisionalGames ? "provisional" : "established") == vRanking
                                                      && (a.Score > aAccount.Score || (a.Score == aAccount.Score && a.Id < aAccount.Id)));
            return new Dictionary<string, object>
            {
                { "user_id", aAccount.Id }, { "login_name", aAccount.Login }, { "rank", vRank }, { "score", aAccount.Score },
                { "nb_games", aAccount.NbGames }, { "ranking", vRanking }
            };
        }

        /// <summary>The caller's user id from its bearer token: 0 for the public token, -1 without a valid token.</summary>
        private static int Caller(HttpRequest aRequest)
        {
            string vHeader = aRequest.Headers.Authorization;
            return vHeader != null && vHeader.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? Accounts.UserOfAccessToken(vHeader.Substring(7).Trim()) : -1;
        }

        private static IResult WithUser(HttpRequest aRequest, int aId, Func<Account, IResult> aAnswer)
        {
            if (Caller(aRequest) < 0)
            {
                return Unauthorized();
            }
            Account vAccount = Accounts.Find(aId);
            return vAccount != null ? aAnswer(vAccount) : NotFound();
        }

        private static async Task<JsonNode> ReadJson(HttpRequest aRequest)
        {
            try
            {
                using (StreamReader vReader = new StreamReader(aRequest.Body, Encoding.UTF8))
                {
                    return JsonNode.Parse(await vReader.ReadToEndAsync());
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static IResult Data(object aData)
        {
            return Json(new Dictionary<string, object> { { "data", aData } }, 200);
        }

        private static IResult Unauthorized()
        {
            return Error(401, "API027", "invalid_token", "A valid access token is required");
        }

        private static IResult NotFound()
        {
            return Error(404, "API004", "not_found", "Not found");
        }

        private static IResult Error(int aStatus, string aCode, string aError, string aDescription)
        {
            return Json(new Dictionary<string, object> { { "error", aError }, { "error_description", aDescription }, { "error_code", aCode }, { "status", aStatus } }, aStatus);
        }

        private static IResult Json(object aValue, int aStatus)
        {
            return Results.Text(JsonSerializer.Serialize(aValue), "application/json", Encoding.UTF8, aStatus);
        }
    }
}
