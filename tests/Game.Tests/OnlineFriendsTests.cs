/*
 * Logs one account into the lobby of the test server while two other accounts connect as plain
 * clients. The matchmaking screen is then used to add one as a friend, ignore the other and search
 * by name. The test also checks that the friend's presence changes when it disconnects. The Until
 * lambdas call Update on the extra clients so they handle their traffic while the game waits.
 */
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Network;
using Xunit;

public class OnlineFriendsTests
{
    /// <summary>The rows of the lobby tab of the matchmaking screen.</summary>
    private static List<PlayerInfoElement> Rows()
    {
        // Reads the private m_LobbyPlayers field by reflection from the MatchmakingLobbyScreen
        // found in the scene.
        return (List<PlayerInfoElement>)typeof(MatchmakingLobbyScreen).GetField("m_LobbyPlayers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<MatchmakingLobbyScreen>());
    }

    [Fact]
    public void AddAFriendIgnoreAUserSeeThePresenceAndSearchAUser()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vFriend = ServerHost.NewAccount("secret2"), vPest = ServerHost.NewAccount("secret3");
        using (GameHost vGame = GameHost.Start())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            vGame.Run("call GameListScreen.OnChatClick");
            ServerConnection vFriendClient = ServerHost.Connect(vFriend), vPestClient = ServerHost.Connect(vPest);
            // Both extra clients must appear as lobby rows before their rows can be clicked.
            Assert.True(ServerHost.Until(vGame, () => { vFriendClient.Update(); vPestClient.Update(); return Rows().Exists(r => r.Player.Name == vFriend) && Rows().Exists(r => r.Player.Name == vPest); }));

            vGame.Run("call MatchmakingLobbyScreen.OnAllPlayerListClick");
            // Rows is read again before each click, so the index matches the current list.
            vGame.Run("call MatchmakingLobbyScreen/m_LobbyPlayers/" + Rows().FindIndex(r => r.Player.Name == vFriend) + ".OnPlayerInfoClick");
            vGame.Run("call MatchmakingLobbyScreen/m_PlayerDetailInfoScript.OnFriendClick");
            vGame.Run("call MatchmakingLobbyScreen/m_LobbyPlayers/" + Rows().FindIndex(r => r.Player.Name == vPest) + ".OnPlayerInfoClick");
            vGame.Run("call MatchmakingLobbyScreen/m_PlayerDetailInfoScript.OnIgnoreClick");
            OnlineFriendDirectory vDirectory = AsmodeeManager2.Instance.OnlineFriendDirectory;
            // The null-conditional keeps the check false until the friend entry exists, then waits
            // for the Present state.
            Assert.True(ServerHost.Until(vGame, () => vDirectory.Ignores.Exists(p => p.Name == vPest) && vDirectory.GetFriend(ServerHost.Account(vFriend).Id)?.Presence == EPlayerPresence.Present));

            vGame.Run("set MatchmakingLobbyScreen/m_FriendSearchInput " + vPest);
            vGame.Run("call MatchmakingLobbyScreen.OnSearchPlayerClick");
            // The search hides rows that do not match rather than removing them, so both rows can
            // still be found.
            Assert.True(Rows().Find(r => r.Player.Name == vPest).gameObject.activeSelf);
            Assert.False(Rows().Find(r => r.Player.Name == vFriend).gameObject.activeSelf);
            // A name matching no one shows the no-result element.
            vGame.Run("set MatchmakingLobbyScreen/m_FriendSearchInput nobody" + vPest);
            vGame.Run("call MatchmakingLobbyScreen.OnSearchPlayerClick");
            Assert.True(UnityEngine.Object.FindObjectOfType<MatchmakingLobbyScreen>().transform.Find("m_NoResultSearch").gameObject.activeSelf);

            // After the friend disconnects, its presence must become Absent before the second
            // client is disconnected too.
            vFriendClient.Disconnect(true);
            Assert.True(ServerHost.Until(vGame, () => vDirectory.GetFriend(ServerHost.Account(vFriend).Id).Presence == EPlayerPresence.Absent));
            vPestClient.Disconnect(true);
        }
    }
}
