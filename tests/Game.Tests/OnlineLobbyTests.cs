using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using Xunit;

public class OnlineLobbyTests
{
    [Fact]
    public void LogInListsBothPlayersInTheLobbyAndChatGoesBothWays()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        {
            List<string> vOtherChat = new List<string>();
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));

            ServerConnection vClient = ServerHost.Connect(vOther, c => c.ClientChatEvent += r => vOtherChat.Add(r.sender.name + ": " + r.text));
            OnlineLobby vLobby = AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby;
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vLobby.Players.Exists(p => p.Name == vOther) && vLobby.Players.Exists(p => p.Name == vMe); }));

            vClient.MultiCastChatRequest("hello from " + vOther);
            vLobby.SendChatMessage("hello from " + vMe);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vLobby.Chat.Messages.Exists(m => m.text == "hello from " + vOther) && vOtherChat.Contains(vMe + ": hello from " + vMe); }));
            vClient.Disconnect(true);
        }
    }
}
