extern alias server;
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Network;
using Xunit;

public class OnlineFriendsTests
{
    private static ServerConnection Connect(string aLogin)
    {
        server::Server.Account vAccount = ServerHost.Account(aLogin);
        ServerConnection vClient = new ServerConnection(AsmodeeManager2.Instance.NetworkParameters);
        vClient.AsyncConnectedEvent += r => vClient.EnterLobbyRequest();
        vClient.Connect(() => vClient.AuthenticateUserByToken(aLogin, server::Server.Accounts.IssueAccessToken(vAccount.Id), 0, null), null);
        return vClient;
    }

    /// <summary>The index of a player's row in the lobby tab of the matchmaking screen.</summary>
    private static int Row(string aName)
    {
        List<PlayerInfoElement> vRows = (List<PlayerInfoElement>)typeof(MatchmakingLobbyScreen).GetField("m_LobbyPlayers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<MatchmakingLobbyScreen>());
        return vRows.FindIndex(r => r.Player.Name == aName);
    }

    [Fact]
    public void AddAFriendIgnoreAUserSeeThePresenceAndSearchAUser()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vFriend = ServerHost.NewAccount("secret2"), vPest = ServerHost.NewAccount("secret3");
        using (GameHost vGame = GameHost.Start())
        {
            ServerHost.Until(vGame, () => MonoSingleton<ConnectivityManager>.Instance.HasConnectivity);
            vGame.Run("call MainMenuScreen.OnOnlineClick");
            vGame.Run("set LoginPopup/Input_UserName " + vMe);
            vGame.Run("set LoginPopup/Input_Password secret1");
            vGame.Run("call LoginPopup.OnOkClick");
            Assert.True(ServerHost.Until(vGame, () => AsmodeeManager2.Instance.IsInLobby && AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby != null));
            ServerConnection vFriendClient = Connect(vFriend), vPestClient = Connect(vPest);
            System.Console.WriteLine(vGame.Run("screens"));
            Assert.True(ServerHost.Until(vGame, () => { vFriendClient.Update(); vPestClient.Update(); return Row(vFriend) >= 0 && Row(vPest) >= 0; }));

            System.Console.WriteLine(vGame.Run("call MatchmakingLobbyScreen/m_LobbyPlayers/" + Row(vFriend) + ".OnPlayerInfoClick"));
            System.Console.WriteLine(vGame.Run("call MatchmakingLobbyScreen/m_PlayerDetailInfoScript.OnFriendClick"));
            System.Console.WriteLine(vGame.Run("call MatchmakingLobbyScreen/m_LobbyPlayers/" + Row(vPest) + ".OnPlayerInfoClick"));
            System.Console.WriteLine(vGame.Run("call MatchmakingLobbyScreen/m_PlayerDetailInfoScript.OnIgnoreClick"));
            OnlineFriendDirectory vDirectory = AsmodeeManager2.Instance.OnlineFriendDirectory;
            ServerHost.Until(vGame, () => false, 2);
            System.Console.WriteLine("DBG " + string.Join(",", vDirectory.Friends.ConvertAll(p => p.Name + "/" + p.WWWPlayerID)) + " | " + string.Join(",", vDirectory.Ignores.ConvertAll(p => p.Name)) + " | " + string.Join(",", AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby.Players.ConvertAll(p => p.Name + "/" + p.WWWPlayerID)));
            Assert.True(ServerHost.Until(vGame, () => vDirectory.Friends.Exists(p => p.Name == vFriend) && vDirectory.Ignores.Exists(p => p.Name == vPest)));
            Assert.True(ServerHost.Until(vGame, () => vDirectory.Friends.Find(p => p.Name == vFriend).Presence == EPlayerPresence.Present));
            vFriendClient.Disconnect(true);
            Assert.True(ServerHost.Until(vGame, () => vDirectory.Friends.Find(p => p.Name == vFriend).Presence == EPlayerPresence.Absent));

            System.Console.WriteLine(vGame.Run("set MatchmakingLobbyScreen/m_FriendSearchInput " + vPest));
            System.Console.WriteLine(vGame.Run("call MatchmakingLobbyScreen.OnSearchPlayerClick"));
            vPestClient.Disconnect(true);
        }
    }
}
