/*
 * Seats four AI players of rising level and starts the base game from the menu. It then waits up
 * to 600 one-second steps for the end sequence. At the end it checks that all 72 tiles were played
 * and that the first winner holds the top score.
 */
using System.Linq;
using Xunit;

public class LocalGameTests
{
    /// <summary>
    /// Seats one player of each AI level (the owner's seat too), starts the base game from the
    /// menu and lets the AI players play every tile.
    /// </summary>
    [Fact]
    public void FourAIPlayersPlayTheBaseGameToItsEnd()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("call MainMenuScreen.OnLocalClick");
            string[] vLevels = { "OnAIEasyClick", "OnAIMediumClick", "OnAIHardClick", "OnAIExpertClick" };
            for (int i = 0; i < vLevels.Length; i++)
            {
                // Seat i receives the level at vLevels[i], so seat 0, the owner's seat, becomes
                // the easy AI.
                vGame.Run("call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/" + i + ".OnChangePlayerClick");
                vGame.Run("call CreateGameTypeOfPlayerPopup." + vLevels[i]);
            }
            vGame.Run("call PlayerSelectionScreen.OnNextClick");
            vGame.Run("call ExpansionSelectionScreen.OnNextClick");
            vGame.Run("call GameplayOptionsScreen.OnNextClick");
            vGame.Run("call GameOverviewScreen.OnGoClick");
            GameInstance vInstance = MonoSingleton<GameManager>.Instance.Game;
            for (int i = 0; i < 600 && !vInstance.EndGameSequenceStarted; i++)
            {
                vGame.Run("wait 1");
            }

            Assert.True(vInstance.EndGameSequenceStarted);
            Assert.Equal(72, vInstance.Board.TotalGameTiles);
            Assert.Equal(0, vInstance.Board.TileLeftCount);
            // One total per player known to the score system; the count of 4 confirms every seat
            // was scored.
            var vScores = vInstance.ScoreSystem.GetAllPlayerScore().Keys.Select(p => vInstance.ScoreSystem.GetPlayerTotalScore(p)).ToList();
            Assert.Equal(4, vScores.Count);
            // A sum above 50 shows that points were actually scored during play.
            Assert.True(vScores.Sum() > 50);
            Assert.Equal(vScores.Max(), vInstance.ScoreSystem.GetPlayerTotalScore(vInstance.ScoreSystem.GetWinners()[0]));
        }
    }
}
