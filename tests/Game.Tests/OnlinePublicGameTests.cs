using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using Xunit;

public class OnlinePublicGameTests
{
    internal static void CreatePublicGame(GameHost aGame)
    {
        foreach (string vCommand in new[] { "call GameListScreen.OnCreateGameClick", "call CreateGamePopup.OnPublicClick", "call PlayerSelectionScreen.OnNextClick", "call ExpansionSelectionScreen.OnNextClick", "call GameplayOptionsScreen.OnNextClick", "call GameOverviewScreen.OnGoClick" })
        {
            aGame.Run(vCommand);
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
            List<GameDetails> vGames = null;
            ServerConnection vClient = ServerHost.Connect(vOther, c => c.LobbyGameListEvent += l => vGames = l.games);

            vGame.Run("call GameListScreen.OnFilterClick");
            vGame.Run("call GameFilterScreen.OnMaxPlayerClick");
            vGame.Run("call GameFilterScreen.OnDoneClick");
            CreatePublicGame(vGame);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGames != null && vGames.Count == 1 && AsmodeeManager2.Instance.IsInPublicRoom; }));

            vGame.Run("call MatchmakingLobbyScreen.OnBackClick");
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGames.Count == 0 && !AsmodeeManager2.Instance.IsInPublicRoom; }));
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Run("screens"));

            vGame.Run("call MainMenuScreen.OnOnlineClick");
            CreatePublicGame(vGame);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGames.Count == 1; }));
            vClient.LobbyJoinGameRequest(vGames[0].game_id, null, null);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vGame.Run("screens") == "screens: HUDScreen" && MonoSingleton<GameManager>.Instance.Game != null && MonoSingleton<GameManager>.Instance.Game.GameStarted; }));
            vClient.Disconnect(true);
        }
    }
}
