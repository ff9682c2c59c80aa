/*
 * Runs the game host against ServerHost, which starts or stops the web service, creates accounts
 * with a shared password, logs a host in, exposes stored account data and polls a condition with
 * Until while the game runs. The tests cover the profile avatar and favourite colour, leaderboard
 * ranks, the cross-promotion list, and behaviour with the web service stopped. CloudValue reads
 * one key from an account's stored game data, so tests can watch the server side change.
 */
using System.Linq;
using allalor.screenmanager;
using Xunit;

public class WebTests
{
    private const string PASSWORD = "Secret123";

    [Fact]
    public void ProfileShowsTheAvatarAndTheColourGoesToTheCloudCopyAndBack()
    {
        // The web service is started at the top of the test because the connectivity test stops
        // it.
        ServerHost.Start();
        string vLogin = ServerHost.NewAccount(PASSWORD);
        using (GameHost vGame = GameHost.Start())
        {
            ServerHost.LogIn(vGame, vLogin, PASSWORD);
            Assert.True(ServerHost.Until(vGame, () => vGame.Screens().StartsWith("screens: ProfileScreen")));
            ProfileScreen vProfile = (ProfileScreen)ScreenManager.Instance.GetScreen(EScreen.ProfileScreen);
            // The avatar loads asynchronously, so the test polls until a sprite exists and is 32
            // wide.
            Assert.True(ServerHost.Until(vGame, () => vProfile.m_PlayerAvatarImage.sprite != null && vProfile.m_PlayerAvatarImage.sprite.rect.width == 32));
            Assert.Equal("show ProfileScreen/m_PlayerNameText: " + vLogin, vGame.Run("show ProfileScreen/m_PlayerNameText"));

            // The colour starts as "0" on the server. Selecting 4 and leaving the profile must
            // store "4" there.
            Assert.True(ServerHost.Until(vGame, () => CloudValue(vLogin, "PROFILE_FAVORIT_COLOR") == "0"));
            vGame.Run("call ProfileScreen.OnSelectColor 4");
            vGame.Run("call ProfileScreen.OnBackClick");
            Assert.True(ServerHost.Until(vGame, () => CloudValue(vLogin, "PROFILE_FAVORIT_COLOR") == "4"));
        }
        // A fresh host that logs in again must load 4 back into the local profile, which proves
        // the round trip from the server.
        using (GameHost vGame = GameHost.Start())
        {
            ServerHost.LogIn(vGame, vLogin, PASSWORD);
            Assert.True(ServerHost.Until(vGame, () => MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_FavoriteColor == 4));
        }
    }

    [Fact]
    public void LeaderboardShowsThePlayersRankAndTheOthers()
    {
        ServerHost.Start();
        string vOther = ServerHost.NewAccount(PASSWORD);
        string vLogin = ServerHost.NewAccount(PASSWORD);
        // The other account gets a very high score so it ranks first, and the new login therefore
        // cannot be rank 1.
        ServerHost.Account(vOther).Score = 1e6f;
        using (GameHost vGame = GameHost.Start())
        {
            ServerHost.LogIn(vGame, vLogin, PASSWORD);
            Assert.True(ServerHost.Until(vGame, () => vGame.Screens().StartsWith("screens: ProfileScreen")));
            LeaderboardScreen vBoard = (LeaderboardScreen)ScreenManager.Instance.AttachScreen(EScreen.LeaderBoard);
            Assert.True(ServerHost.Until(vGame, () => vBoard.m_MyInfo.gameObject.activeSelf));
            Assert.Equal(vLogin, vBoard.m_MyInfo.m_PlayerNameText.text);
            Assert.NotEqual("1", vBoard.m_MyInfo.m_RankPosText.text);
            // Single fails unless exactly one listed row carries the other account's name.
            LeaderboardPlayerInfo vFirst = vBoard.m_PlayerInfoList.Single(p => p.m_PlayerNameText.text == vOther);
            Assert.Equal("1", vFirst.m_RankPosText.text);
        }
    }

    [Fact]
    public void MoreGamesListsTheServersShowcase()
    {
        ServerHost.Start();
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("call MainMenuScreen.OnDOWClick");
            // The test polls until the reply has content past the echo, then compares the full
            // list of title and description pairs.
            Assert.True(ServerHost.Until(vGame, () => vGame.Run("show CrossPromoScreen") != "show CrossPromoScreen: "));
            Assert.Equal("show CrossPromoScreen: River Crossing | A river-building card game. | Tower Keep | Build the highest keep.", vGame.Run("show CrossPromoScreen"));
            vGame.Run("click CrossPromoScreen/m_CrossPromoView/m_CloseButton");
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());
        }
    }

    [Fact]
    public void ConnectivityPassesWithTheServerAndTheProgramStaysUsableWithout()
    {
        // The finally block restarts the service even if an assert fails, so later tests find it
        // running.
        ServerHost.StopWeb();
        try
        {
            using (GameHost vGame = GameHost.Start())
            {
                vGame.Run("wait 1");
                vGame.Run("call MainMenuScreen.OnProfileClick");
                // Without the service, opening the profile shows the no-connection popup, while
                // local play still reaches player selection.
                Assert.Equal("show GenericPopup/m_ContentText: No connection. Check your network and try again.", vGame.Run("show GenericPopup/m_ContentText"));
                vGame.Run("click GenericPopup/Btn_Confirm");
                vGame.Run("call MainMenuScreen.OnLocalClick");
                Assert.StartsWith("screens: PlayerSelection", vGame.Screens());

                ServerHost.Start();
                // After a mid-run restart, the test polls until the connectivity manager reports a
                // connection.
                Assert.True(ServerHost.Until(vGame, () => MonoSingleton<ConnectivityManager>.Instance.HasConnectivity));
            }
        }
        finally
        {
            ServerHost.Start();
        }
    }

    private static string CloudValue(string aLogin, string aKey)
    {
        System.Text.Json.Nodes.JsonObject vData;
        // The result is null when the account has no game data entry or the key is missing.
        // Otherwise it is the node's string value.
        return ServerHost.Account(aLogin).GameData.TryGetValue("Carcassonne", out vData) && vData[aKey] != null ? (string)vData[aKey] : null;
    }
}
