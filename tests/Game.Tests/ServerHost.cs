extern alias server;
using System;
using System.Diagnostics;
using Microsoft.AspNetCore.Builder;

/// <summary>
/// The stand-in server, started in this process on its configured ports and kept for the whole test run.
/// </summary>
public static class ServerHost
{
    private static WebApplication s_Web;
    private static bool s_GameStarted;
    private static int s_Accounts;

    public static void Start()
    {
        server::Server.ServerSettings vSettings = server::Server.ServerSettings.Load(null);
        if (s_Web == null)
        {
            s_Web = server::Server.Program.StartWeb(vSettings);
        }
        if (!s_GameStarted)
        {
            server::Server.Game.GameServer.Start(vSettings.GamePort, vSettings.AvatarUrlFormat);
            s_GameStarted = true;
        }
    }

    /// <summary>The REST half (and the connectivity check) goes down; Start brings it back.</summary>
    public static void StopWeb()
    {
        if (s_Web != null)
        {
            s_Web.StopAsync().Wait();
            ((IDisposable)s_Web).Dispose();
            s_Web = null;
        }
    }

    /// <summary>An account created on the server, with a login of its own in this run.</summary>
    public static string NewAccount(string aPassword)
    {
        string vLogin = "player" + Process.GetCurrentProcess().Id % 1000 + "x" + (++s_Accounts);
        server::Server.Accounts.Create(vLogin, aPassword, vLogin + "@example.org");
        return vLogin;
    }

    public static server::Server.Account Account(string aLogin)
    {
        return server::Server.Accounts.FindByLogin(aLogin);
    }

    /// <summary>
    /// Another player, through the program's own client: aEvents subscribes to what it hears, then
    /// it logs in with a token of the account and enters the lobby.
    /// </summary>
    public static RentaBex.PlayReal.Plugin.Network.ServerConnection Connect(string aLogin, Action<RentaBex.PlayReal.Plugin.Network.ServerConnection> aEvents = null)
    {
        RentaBex.PlayReal.Plugin.Network.ServerConnection vClient = new RentaBex.PlayReal.Plugin.Network.ServerConnection(AsmodeeManager2.Instance.NetworkParameters);
        vClient.AsyncConnectedEvent += r => vClient.EnterLobbyRequest();
        aEvents?.Invoke(vClient);
        vClient.Connect(() => vClient.AuthenticateUserByToken(aLogin, server::Server.Accounts.IssueAccessToken(Account(aLogin).Id), 0, null), null);
        return vClient;
    }

    /// <summary>Runs the program until the condition holds or the real time is up; false if it never held.</summary>
    public static bool Until(GameHost aGame, Func<bool> aCondition, double aSeconds = 30)
    {
        Stopwatch vClock = Stopwatch.StartNew();
        while (!aCondition())
        {
            if (vClock.Elapsed.TotalSeconds > aSeconds)
            {
                return false;
            }
            aGame.Run("wait 0.1");
            System.Threading.Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>Logs in from the main menu's online button, which opens the public game list, and waits until the lobby is entered and the list shows.</summary>
    public static bool EnterLobby(GameHost aGame, string aLogin, string aPassword)
    {
        Until(aGame, () => MonoSingleton<ConnectivityManager>.Instance.HasConnectivity);
        aGame.Run("call MainMenuScreen.OnOnlineClick");
        aGame.Run("set LoginPopup/Input_UserName " + aLogin);
        aGame.Run("set LoginPopup/Input_Password " + aPassword);
        aGame.Run("call LoginPopup.OnOkClick");
        return Until(aGame, () => AsmodeeManager2.Instance.IsInLobby && AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby != null && aGame.Screens().Contains("GameListScreen"));
    }

    /// <summary>Logs in from the main menu's profile button with the login popup.</summary>
    public static void LogIn(GameHost aGame, string aLogin, string aPassword)
    {
        Until(aGame, () => MonoSingleton<ConnectivityManager>.Instance.HasConnectivity);
        aGame.Run("call MainMenuScreen.OnProfileClick");
        aGame.Run("set LoginPopup/Input_UserName " + aLogin);
        aGame.Run("set LoginPopup/Input_Password " + aPassword);
        aGame.Run("call LoginPopup.OnOkClick");
    }
}
