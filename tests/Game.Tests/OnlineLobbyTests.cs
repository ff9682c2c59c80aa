extern alias server;
using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using Xunit;

public class OnlineLobbyTests
{
    /// <summary>A second player, through the program's own client.</summary>
    private static ServerConnection Connect(string aLogin, List<string> aChat)
    {
        server::Server.Account vAccount = ServerHost.Account(aLogin);
        ServerConnection vClient = new ServerConnection(AsmodeeManager2.Instance.NetworkParameters);
        vClient.AsyncConnectedEvent += r => vClient.EnterLobbyRequest();
        vClient.ClientChatEvent += r => aChat.Add(r.sender.name + ": " + r.text);
        vClient.Connect(() => vClient.AuthenticateUserByToken(aLogin, server::Server.Accounts.IssueAccessToken(vAccount.Id), 0, null), null);
        return vClient;
    }

    [Fact]
    public void LogInListsBothPlayersInTheLobbyAndChatGoesBothWays()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        {
            List<string> vOtherChat = new List<string>();
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));

            ServerConnection vClient = Connect(vOther, vOtherChat);
            OnlineLobby vLobby = AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby;
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vLobby.Players.Exists(p => p.Name == vOther) && vLobby.Players.Exists(p => p.Name == vMe); }));

            vClient.MultiCastChatRequest("hello from " + vOther);
            vLobby.SendChatMessage("hello from " + vMe);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vLobby.Chat.Messages.Exists(m => m.text == "hello from " + vOther) && vOtherChat.Contains(vMe + ": hello from " + vMe); }));
            vClient.Disconnect(true);
        }
    }
}
