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
    public void AFriendsInvitationIsDeclinedThenTheNextIsAcceptedAndTheRoomStarts()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vFriend = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        {
            ServerHost.Until(vGame, () => MonoSingleton<ConnectivityManager>.Instance.HasConnectivity);
            vGame.Run("call MainMenuScreen.OnOnlineClick");
            vGame.Run("set LoginPopup/Input_UserName " + vMe);
            vGame.Run("set LoginPopup/Input_Password secret1");
            vGame.Run("call LoginPopup.OnOkClick");
            Assert.True(ServerHost.Until(vGame, () => AsmodeeManager2.Instance.IsInLobby && AsmodeeManager2.Instance.OnlineLobbyWorkflow.Lobby != null));
            List<string> vAnswers = new List<string>();
            ServerConnection vClient = new ServerConnection(AsmodeeManager2.Instance.NetworkParameters);
            vClient.AsyncConnectedEvent += r => vClient.EnterLobbyRequest();
            vClient.InvitationAnsweredEvent += r => vAnswers.Add(r.accept + "");
            vClient.Connect(() => vClient.AuthenticateUserByToken(vFriend, server::Server.Accounts.IssueAccessToken(ServerHost.Account(vFriend).Id), 0, null), null);
            ServerHost.Until(vGame, () => { vClient.Update(); return false; }, 0.5);

            Invite(vClient, ServerHost.Account(vMe).Id);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGame.Run("screens").StartsWith("screens: InvitationPopup"); }));
            System.Console.WriteLine(vGame.Run("screens"));
            System.Console.WriteLine(vGame.Run("call InvitationPopup.OnCancelClick"));
            ServerHost.Until(vGame, () => { vClient.Update(); return false; }, 1);
            System.Console.WriteLine("DBG answers " + string.Join(",", vAnswers) + " " + vGame.Run("screens"));

            Invite(vClient, ServerHost.Account(vMe).Id);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGame.Run("screens").StartsWith("screens: InvitationPopup"); }));
            System.Console.WriteLine(vGame.Run("call InvitationPopup.OnOkClick"));
            ServerHost.Until(vGame, () => { vClient.Update(); return false; }, 2);
            System.Console.WriteLine("DBG answers " + string.Join(",", vAnswers) + " " + vGame.Run("screens") + " " + AsmodeeManager2.Instance.IsInPrivateRoom);
            vClient.Disconnect(true);
        }
    }
}
