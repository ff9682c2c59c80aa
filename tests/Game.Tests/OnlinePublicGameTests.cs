/*
 * Tests public online matches by driving the game program with screen commands while another
 * account watches or joins. CreatePublicGame walks the creation screens in order, because each
 * command targets the screen the previous one opened. In the first test a separate client connects
 * as the other account, and its lobby game list event replaces the shared vGames list. Each Until
 * poll pumps that client so the list stays current. In the second test a SecondProgram creates the
 * match and the first program joins it through Quick Play.
 */
using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using Xunit;

public class OnlinePublicGameTests
{
    /// <summary> From the game list, a public base-game match of two; aRun runs a command in the program that creates it. </summary>
    internal static void CreatePublicGame(System.Func<string, string> aRun)
    {
        // The sequence ends with the overview's Go. Skipping or reordering a step would target a
        // screen that isn't open.
        foreach (string vCommand in new[] { "call GameListScreen.OnCreateGameClick", "call CreateGamePopup.OnPublicClick", "call PlayerSelectionScreen.OnNextClick", "call ExpansionSelectionScreen.OnNextClick", "call GameplayOptionsScreen.OnNextClick", "call GameOverviewScreen.OnGoClick" })
        {
            aRun(vCommand);
        }
    }

    [Fact]
    public void FilterTheListCreateAPublicGameLeaveItCreateAnotherTheOtherJoinsAndTheMatchStarts()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            // Stays null until the first lobby game list event arrives. The first wait checks it
            // for null, and the later waits rely on it having arrived by then.
            List<GameDetails> vGames = null;
            ServerConnection vClient = ServerHost.Connect(vOther, c => c.LobbyGameListEvent += l => vGames = l.games);

            vGame.Run("call GameListScreen.OnFilterClick");
            vGame.Run("call GameFilterScreen.OnMaxPlayerClick");
            vGame.Run("call GameFilterScreen.OnDoneClick");
            CreatePublicGame(vGame.Run);
            // Each poll calls vClient.Update so pending lobby events reach the handler that
            // replaces vGames.
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGames != null && vGames.Count == 1 && AsmodeeManager2.Instance.IsInPublicRoom; }));

            vGame.Run("call MatchmakingLobbyScreen.OnBackClick");
            // Leaving the matchmaking lobby must both empty the other account's list and take the
            // program out of the public room.
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGames.Count == 0 && !AsmodeeManager2.Instance.IsInPublicRoom; }));
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Run("screens"));

            vGame.Run("call MainMenuScreen.OnOnlineClick");
            CreatePublicGame(vGame.Run);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGames.Count == 1; }));
            // The other account takes the second seat of the only listed game, which lets the
            // two-player match start.
            vClient.LobbyJoinGameRequest(vGames[0].game_id, null, null);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGame.Run("screens") == "screens: HUDScreen" && MonoSingleton<GameManager>.Instance.Game != null && MonoSingleton<GameManager>.Instance.Game.GameStarted; }));
            vClient.Disconnect(true);
        }
    }

    /// <summary>
    /// The second program creates a public match of the base game: the program's game list shows
    /// it, Quick Play turns on and joins it, and the match starts in both programs.
    /// </summary>
    [Fact]
    public void ABaseGameMatchIsListedAndQuickPlayJoinsIt()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        using (SecondProgram vSecond = new SecondProgram())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            Assert.True(vSecond.LogIn(vGame, vOther, "secret2"));
            CreatePublicGame(vSecond.Run);
            // Looked up once. The Until condition then rereads the button's interactable state on
            // each poll.
            GameListScreen vList = UnityEngine.Object.FindObjectOfType<GameListScreen>();
            Assert.True(ServerHost.Until(vGame, () => vList.m_QuickPlayButton.interactable));
            // The creator holds one of the two seats.
            Assert.Contains("1/2", vGame.Run("show GameListScreen"));

            vGame.Run("call GameListScreen.OnQuickMatchClick");
            // Each poll also has the second program run a 0.1 wait, so its side can progress. Both
            // programs must reach the HUD.
            Assert.True(ServerHost.Until(vGame, () => { vSecond.Run("wait 0.1"); return vGame.Screens().StartsWith("screens: HUDScreen") && vSecond.Screens.StartsWith("screens: HUDScreen"); }));
        }
    }
}
