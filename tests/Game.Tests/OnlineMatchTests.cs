using System.Collections.Generic;
using System.Linq;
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
        OnlinePublicGameTests.CreatePublicGame(aGame.Run);
        Assert.True(ServerHost.Until(aGame, () => { vClient.Update(); return vGames != null && vGames.Count == 1; }));
        vClient.LobbyJoinGameRequest(vGames[0].game_id, null, null);
        return vClient;
    }

    /// <summary> From the game list, my games: the first online game listed is joined. </summary>
    private static void JoinFromMyGames(GameHost aGame)
    {
        aGame.Run("call GameListScreen.OnBackClick");
        aGame.Run("call MainMenuScreen.OnResumeClick");
        aGame.Run("call ResumeGameScreen/m_HudResumeGame.OnOnlineGameClick");
        Assert.True(ServerHost.Until(aGame, () => UnityEngine.Object.FindObjectOfType<ResumeListGame>() != null));
        UnityEngine.Object.FindObjectOfType<ResumeListGame>().OnJoinClick();
    }

    /// <summary>
    /// The program creates a public match from its game list, the second program joins it from its
    /// own; both show the board, and the turn is the program's.
    /// </summary>
    private static void StartWithSecondProgram(GameHost aGame, SecondProgram aSecond, string aMe, string aOther)
    {
        Assert.True(ServerHost.EnterLobby(aGame, aMe, "secret1"));
        Assert.True(aSecond.LogIn(aGame, aOther, "secret2"));
        OnlinePublicGameTests.CreatePublicGame(aGame.Run);
        Assert.True(ServerHost.Until(aGame, () => aSecond.Run("call GameListScreen/m_GameList/0.OnJoinClick").StartsWith("called")));
        Assert.True(ServerHost.Until(aGame, () => { aSecond.Run("wait 0.1"); return aGame.Screens().StartsWith("screens: HUDScreen") && aSecond.Screens.StartsWith("screens: HUDScreen"); }));
        CarcGameInfo vInfo = MonoSingleton<GameManager>.Instance.GameInfo;
        Assert.True(ServerHost.Until(aGame, () => { aSecond.Run("wait 0.1"); return vInfo.MyTurn && MonoSingleton<GameManager>.Instance.Game.GameFlow.GetGameState() == GAMEFLOW_STATE.PLACETILE; }));
    }

    /// <summary>
    /// The second program's turn: its tile (the one the program's board shows next) on the first
    /// free spot, no meeple; returns the spot.
    /// </summary>
    internal static BoardPosition SecondPlaysATurn(GameHost aGame, SecondProgram aSecond)
    {
        BoardPosition vSpot = MonoSingleton<GameManager>.Instance.Game.Board.GetNextTileAvailableConnections()[0].m_Pos;
        Assert.True(ServerHost.Until(aGame, () => aSecond.Run("tap Spot " + vSpot.x + "," + vSpot.y).StartsWith("tapped")));
        aSecond.Run("call HUDScreen.OnConfirmClick");
        aSecond.Run("call HUDScreen.OnConfirmClick");
        return vSpot;
    }

    /// <summary> The person's turn: a tile on the first free spot, no meeple. </summary>
    internal static void PlayTurn(GameHost aGame)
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
            JoinFromMyGames(vGame);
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
    /// alternate, each program showing the other's tile when its own turn comes. The program quits
    /// on its own turn; started again, it resumes the match from my games and that turn starts.
    /// </summary>
    [Fact]
    public void TwoProgramsTakeTheirTurnsInTurnAndOneResumesTheMatchOnItsOwnTurn()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (SecondProgram vSecond = new SecondProgram())
        {
            GameHost vGame = GameHost.Start();
            StartWithSecondProgram(vGame, vSecond, vMe, vOther);
            CarcGameInfo vInfo = MonoSingleton<GameManager>.Instance.GameInfo;
            PlayTurn(vGame);
            Assert.True(ServerHost.Until(vGame, () => !vInfo.MyTurn && vInfo.CurrentPlayer.Name == vOther));
            Board vBoard = MonoSingleton<GameManager>.Instance.Game.Board;
            BoardPosition vSpot = SecondPlaysATurn(vGame, vSecond);
            Assert.True(ServerHost.Until(vGame, () => { vSecond.Run("wait 0.1"); return vInfo.MyTurn && vBoard.TileGrid.ContainsKey(vSpot); }));
            Assert.Equal(3, vBoard.PlayedTiles.Count);
            Assert.Equal(vMe, vInfo.CurrentPlayer.Name);

            using (vGame = vGame.Restart())
            {
                Assert.True(ServerHost.EnterLobby(vGame, vMe, "secret1"));
                JoinFromMyGames(vGame);
                Assert.True(ServerHost.Until(vGame, () => MonoSingleton<GameManager>.Instance.Game != null && MonoSingleton<GameManager>.Instance.GameInfo.MyTurn && MonoSingleton<GameManager>.Instance.Game.GameFlow.GetGameState() == GAMEFLOW_STATE.PLACETILE));
                Assert.Equal(3, MonoSingleton<GameManager>.Instance.Game.Board.PlayedTiles.Count);
                Assert.StartsWith("tapped", vGame.Run("tap " + PersonTurnTests.FirstActive<SelectionSquare>()));
            }
        }
    }

    /// <summary>
    /// The second program forfeits from its pause menu while the program is on its turn: the
    /// program's match is called off and it goes back to the main menu.
    /// </summary>
    [Fact]
    public void WhenTheOtherProgramForfeitsTheMatchEnds()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        using (SecondProgram vSecond = new SecondProgram())
        {
            StartWithSecondProgram(vGame, vSecond, vMe, vOther);
            vSecond.Run("call HUDScreen.GameMenu");
            vSecond.Run("call PauseScreen.OnForfeitBtnPressed");
            vSecond.Run("click GenericPopup/Btn_Confirm");
            Assert.True(ServerHost.Until(vGame, () => vGame.Screens().StartsWith("screens: MainMenuScreen")));
            Assert.False(AsmodeeManager2.Instance.IsInOnlineGame);
        }
    }

    /// <summary> The free spots a `taps` answer lists, in name order. </summary>
    private static List<string> Spots(string aTaps)
    {
        return aTaps.Split(new[] { "taps: ", " | " }, System.StringSplitOptions.RemoveEmptyEntries).Where(t => t.StartsWith("Spot ")).OrderBy(t => t).ToList();
    }

    /// <summary>
    /// Three turns each, the second program on the first spot its own board offers: once its turn
    /// has begun it offers just the spots the program's board has for its tile (none on a tile played
    /// already), and its tile lands on the program's board where it was played.
    /// </summary>
    [Fact]
    public void AfterAlternatingTurnsBothProgramsBoardsHoldTheSameTiles()
    {
        ServerHost.Start();
        string vMe = ServerHost.NewAccount("secret1"), vOther = ServerHost.NewAccount("secret2");
        using (GameHost vGame = GameHost.Start())
        using (SecondProgram vSecond = new SecondProgram())
        {
            StartWithSecondProgram(vGame, vSecond, vMe, vOther);
            CarcGameInfo vInfo = MonoSingleton<GameManager>.Instance.GameInfo;
            Board vBoard = MonoSingleton<GameManager>.Instance.Game.Board;
            for (int vTurn = 1; vTurn <= 3; vTurn++)
            {
                PlayTurn(vGame);
                List<string> vSpots = null;
                Assert.True(ServerHost.Until(vGame, () => (vSpots = Spots(vSecond.Run("taps"))).Count > 0));
                Assert.Equal(vBoard.GetNextTileAvailableConnections().Select(c => "Spot " + c.m_Pos.x + "," + c.m_Pos.y).Distinct().OrderBy(t => t), vSpots);
                Assert.Equal("tapped " + vSpots[0], vSecond.Run("tap " + vSpots[0]));
                vSecond.Run("call HUDScreen.OnConfirmClick");
                vSecond.Run("call HUDScreen.OnConfirmClick");
                Assert.True(ServerHost.Until(vGame, () => { vSecond.Run("wait 0.1"); return vInfo.MyTurn && vBoard.PlayedTiles.Count == 1 + 2 * vTurn; }));
                Assert.Equal(vSpots[0], "Spot " + vBoard.PlayedTiles[2 * vTurn].Position.x + "," + vBoard.PlayedTiles[2 * vTurn].Position.y);
            }
        }
    }
}
