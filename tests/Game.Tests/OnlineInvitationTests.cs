extern alias server;
using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using Xunit;

public class OnlineInvitationTests
{
    /// <summary>A friend invites the player to a private game of two, the way the program's own invitation workflow does.</summary>
    private static void Invite(ServerConnection aFriend, int aInvitedId)
    {
        CarcGameConfigurationData vData = new CarcGameConfigurationData { GameVersions = 1, Events = new List<IEvent>() };
        GameConfiguration vConfiguration = new GameConfiguration { name = "invitation", min_players = 2, max_players = 2, first_player = 1, @private = true, data = ByteConverter.ObjectToByteArray(vData) };
        aFriend.CreateInvitationGame(vConfiguration, new List<int> { aInvitedId });
    }

    [Fact]
    public void AFriendsInvitationIsDeclinedThenTheNextIsAccepted()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vFriend = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            List<string> vAnswers = new List<string>();
            ServerConnection vClient = new ServerConnection(AsmodeeManager2.Instance.NetworkParameters);
            vClient.AsyncConnectedEvent += r => vClient.EnterLobbyRequest();
            vClient.InvitationAnsweredEvent += r => vAnswers.Add(r.accept + "");
            vClient.Connect(() => vClient.AuthenticateUserByToken(vFriend, server::Server.Accounts.IssueAccessToken(ServerHost.Account(vFriend).Id), 0, null), null);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby.Players.Exists(p => p.Name == vFriend); }));

            Invite(vClient, ServerHost.Account(vMe).Id);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGame.Run("screens").StartsWith("screens: InvitePopup"); }));
            vGame.Run("call InvitePopup.OnCancelClick");
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vAnswers.Count == 1; }));
            Assert.Equal("False", vAnswers[0]);
            Assert.Equal("screens: GameListScreen, BackGround", vGame.Run("screens"));

            Invite(vClient, ServerHost.Account(vMe).Id);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGame.Run("screens").StartsWith("screens: InvitePopup"); }));
            vGame.Run("call InvitePopup.OnOkClick");
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vAnswers.Count == 2 && AsmodeeManager2.Instance.IsInPrivateRoom; }));
            Assert.Equal("True", vAnswers[1]);
            vClient.Disconnect(true);
        }
    }
}
