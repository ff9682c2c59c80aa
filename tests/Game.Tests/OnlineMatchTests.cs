using System.Collections.Generic;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Network;
using Xunit;

public class OnlineMatchTests
{
    /// <summary>
    /// The other player, through the program's own client: it joins the public match the program
    /// creates, and hears when the turn is its own.
    /// </summary>
    private static ServerConnection JoinMatch(GameHost aGame, string aOther, List<ActionRequiredRequest> aTurns)
    {
        List<GameDetails> vGames = null;
        ServerConnection vClient = ServerHost.Connect(aOther, c => { c.LobbyGameListEvent += l => vGames = l.games; c.ActionRequiredEvent += aTurns.Add; });
        OnlinePublicGameTests.CreatePublicGame(aGame);
        Assert.True(ServerHost.Until(aGame, () => { vClient.Update(); return vGames != null && vGames.Count == 1; }));
        vClient.LobbyJoinGameRequest(vGames[0].game_id, null, null);
        return vClient;
    }

    /// <summary> The person's turn: a tile on the first free spot, no meeple. </summary>
    private static void PlayTurn(GameHost aGame)
    {
        aGame.Run("tap " + PersonTurnTests.FirstActive<SelectionSquare>());
        aGame.Run("call HUDScreen.OnConfirmClick");
        aGame.Run("call HUDScreen.OnConfirmClick");
    }

    /// <summary>
    /// A public match of two starts on its creator's turn; the turn played is committed, answered
    /// with the next turn index, and handed to the other player, whose clock then runs. The
    /// creator's forfeit from the pause menu ends the match, and the server tells the other player.
    /// </summary>
    [Fact]
    public void TheTurnIsCommittedAnsweredAndHandedOnAndAForfeitEndsTheMatch()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            List<ActionRequiredRequest> vOtherTurns = new List<ActionRequiredRequest>();
            ServerConnection vClient = JoinMatch(vGame, vOther, vOtherTurns);

            CarcGameInfo vInfo = MonoSingleton<GameManager>.Instance.GameInfo;
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vInfo.MyTurn && MonoSingleton<GameManager>.Instance.Game.GameFlow.GetGameState() == GAMEFLOW_STATE.PLACETILE; }));
            Assert.Equal(vMe, vInfo.CurrentPlayer.Name);
            Assert.Equal(2, vInfo.PlayersBySlotIndex.Count);
            PlayTurn(vGame);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vOtherTurns.Count == 1; }));
            Assert.Equal(2, vOtherTurns[0].turn_index);
            Assert.False(vInfo.MyTurn);
            Assert.Equal(vOther, vInfo.CurrentPlayer.Name);
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vInfo.CurrentPlayer.ClockArmed(); }));

            List<GameForfeitedRequest> vForfeits = new List<GameForfeitedRequest>();
            vClient.GameForfeitedEvent += vForfeits.Add;
            vGame.Run("call HUDScreen.GameMenu");
            vGame.Run("call PauseScreen.OnForfeitBtnPressed");
            vGame.Run("click GenericPopup/Btn_Confirm");
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vForfeits.Count == 1; }));
            Assert.Equal(vOtherTurns[0].game_id, vForfeits[0].game_id);
            Assert.Equal(1, vForfeits[0].player_id);
            Assert.True(ServerHost.Until(vGame, () => vGame.Screens().StartsWith("screens: MainMenuScreen")));
            vClient.Disconnect(true);
        }
    }

    /// <summary>
    /// After a turn of the match the program restarts; my games lists the match, and resuming it
    /// shows the board as the server keeps it, on the other player's turn.
    /// </summary>
    [Fact]
    public void MyGamesListsTheMatchAndResumesItAfterARestart()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        GameHost vGame = GameHost.Start();
        Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
        List<ActionRequiredRequest> vOtherTurns = new List<ActionRequiredRequest>();
        ServerConnection vClient = JoinMatch(vGame, vOther, vOtherTurns);
        Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return MonoSingleton<GameManager>.Instance.GameInfo.MyTurn; }));
        PlayTurn(vGame);
        Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return vOtherTurns.Count == 1; }));
        List<int> vPlayed = MonoSingleton<GameManager>.Instance.Game.Board.PlayedTiles.ConvertAll(t => t.m_Key);

        using (vGame = vGame.Restart())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            vGame.Run("call GameListScreen.OnBackClick");
            vGame.Run("call MainMenuScreen.OnResumeClick");
            vGame.Run("call ResumeGameScreen/m_HudResumeGame.OnOnlineGameClick");
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); return UnityEngine.Object.FindObjectOfType<ResumeListGame>() != null; }));
            UnityEngine.Object.FindObjectOfType<ResumeListGame>().OnJoinClick();
            GameInstance vInstance = null;
            Assert.True(ServerHost.Until(vGame, () => { vClient.Update(); vInstance = MonoSingleton<GameManager>.Instance.Game; return vInstance != null && vInstance.GameStarted && MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer != null; }));
            Assert.Equal(vPlayed, vInstance.Board.PlayedTiles.ConvertAll(t => t.m_Key));
            Assert.Equal(vOther, MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Name);
            Assert.False(MonoSingleton<GameManager>.Instance.GameInfo.MyTurn);
            vClient.Disconnect(true);
        }
    }

    /// <summary>
    /// Two programs play a public match: the second joins it from its game list, and their turns
    /// alternate, each program showing the other's tile when its own turn comes.
    /// </summary>
    [Fact]
    public void TwoProgramsTakeTheirTurnsInTurn()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        using (SecondProgram vSecond = new SecondProgram())
        {
            Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
            Assert.True(vSecond.LogIn(vGame, vOther, "secret2"));
            OnlinePublicGameTests.CreatePublicGame(vGame);
            Assert.True(ServerHost.Until(vGame, () => vSecond.Run("call GameListScreen/m_GameList/0.OnJoinClick").StartsWith("called")));
            Assert.True(ServerHost.Until(vGame, () => { vSecond.Run("wait 0.1"); return vGame.Screens().StartsWith("screens: HUDScreen") && vSecond.Screens.StartsWith("screens: HUDScreen"); }));

            CarcGameInfo vInfo = MonoSingleton<GameManager>.Instance.GameInfo;
            Assert.True(ServerHost.Until(vGame, () => { vSecond.Run("wait 0.1"); return vInfo.MyTurn && MonoSingleton<GameManager>.Instance.Game.GameFlow.GetGameState() == GAMEFLOW_STATE.PLACETILE; }));
            PlayTurn(vGame);
            Assert.True(ServerHost.Until(vGame, () => !vInfo.MyTurn && vInfo.CurrentPlayer.Name == vOther));
            Board vBoard = MonoSingleton<GameManager>.Instance.Game.Board;
            BoardPosition vSpot = vBoard.GetNextTileAvailableConnections()[0].m_Pos;
            Assert.True(ServerHost.Until(vGame, () => vSecond.Run("tap Spot " + vSpot.x + "," + vSpot.y).StartsWith("tapped")));
            vSecond.Run("call HUDScreen.OnConfirmClick");
            vSecond.Run("call HUDScreen.OnConfirmClick");
            Assert.True(ServerHost.Until(vGame, () => { vSecond.Run("wait 0.1"); return vInfo.MyTurn && vBoard.TileGrid.ContainsKey(vSpot); }));
            Assert.Equal(3, vBoard.PlayedTiles.Count);
            Assert.Equal(vMe, vInfo.CurrentPlayer.Name);
        }
    }
}
