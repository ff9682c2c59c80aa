using Xunit;

public class EndScreenTests
{
    /// <summary>
    /// A short game (the cheat ends it after the start tile and two turns): the result screen,
    /// then victory or tie until a tap, the scoreboard, and its button back to the menu.
    /// </summary>
    [Fact]
    public void TheEndScreensLeadBackToTheMenu()
    {
        using (GameHost vGame = GameHost.Start())
        {
            GameInstance vInstance = PersonTurnTests.StartPersonAgainstAI(vGame);
            CarcCheatManager vCheats = (CarcCheatManager)MonoSingleton<Allalor.Igloo.CheatManager.CheatManager>.Instance;
            vCheats.IsShortGame = true;
            vCheats.ShortGame = 2;
            vGame.Run("tap " + PersonTurnTests.FirstActive<SelectionSquare>());
            vGame.Run("call HUDScreen.OnConfirmClick");
            for (int i = 0; i < 10 && !vGame.Screens().Contains("ResultScreen"); i++)
            {
                vGame.Run("wait 1");
            }
            Assert.StartsWith("screens: ResultScreen", vGame.Screens());
            vGame.Run("wait 4");
            string vWinner = vInstance.ScoreSystem.GetWinners().Count == 1 ? "VictoryPopup" : "TiePopup";
            Assert.StartsWith("screens: " + vWinner, vGame.Screens());
            vGame.Run("tap " + vWinner);
            Assert.StartsWith("screens: ScoreboardScreen", vGame.Screens());
            vGame.Run("call ScoreboardScreen.OnMainMenuButtonPressed");
            vGame.Run("wait 2");
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());
        }
    }
}
