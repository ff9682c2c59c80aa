/*
 * Plays one AI game per expansion, each in a fresh host. The expansion's product is marked owned,
 * the expansion is ticked in the selection screen, and the game is waited on until every tile is
 * played. The finally block unmarks the products after each game, even when an assertion fails, so
 * the next game starts with the store unchanged.
 */
using System.Linq;
using Galaxy.Api;
using UnityEngine;
using Xunit;

public class ExpansionGameTests
{
    /// <summary>
    /// For each expansion in turn: the store reports its product installed, the game grants it on
    /// focus, it is switched on in the expansion selection, and two AI players play every tile of
    /// the game to its end and a winner (winter replaces the base game; the dragon moves in its
    /// phases; the gingerbread man moves between castles).
    /// </summary>
    [Fact]
    public void OwnedExpansionsPlayAnAIGameToItsEnd()
    {
        (EGameVersion[], int)[] vGames =
        {
            (new[] { EGameVersion.River }, 83),
            (new[] { EGameVersion.Abbot }, 80),
            (new[] { EGameVersion.InnsAndCathedrals }, 90),
            (new[] { EGameVersion.TradersAndBuilders }, 96),
            (new[] { EGameVersion.PrincessAndDragon }, 102),
            (new[] { EGameVersion.Winter }, 72),
            (new[] { EGameVersion.Gingerbread }, 78),
        };
        // Each entry pairs the expansions to switch on with the total tile count the finished game
        // must report.
        foreach ((EGameVersion[] vVersions, int vTiles) in vGames)
        {
            // Stays empty until MarkOwned returns, so finally unmarks nothing if the host fails
            // first.
            ulong[] vProducts = new ulong[0];
            try
            {
                using (GameHost vGame = GameHost.Start())
                {
                    vProducts = vGame.MarkOwned(vVersions);
                    vGame.Run("call MainMenuScreen.OnLocalClick");
                    // Seat 0 is changed to an easy AI player before moving on.
                    vGame.Run("call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/0.OnChangePlayerClick");
                    vGame.Run("call CreateGameTypeOfPlayerPopup.OnAIEasyClick");
                    vGame.Run("call PlayerSelectionScreen.OnNextClick");
                    CarcGameInfo vInfo = MonoSingleton<GameManager>.Instance.GameInfo;
                    foreach (EGameVersion vVersion in vVersions)
                    {
                        // Winter and later versions sit under the winter parent, indexed from
                        // Winter (Winter itself is entry 0). Earlier ones sit under the classic
                        // parent at their enum value minus one.
                        string vList = vVersion >= EGameVersion.Winter ? "m_WinterExpansionParent/" + (vVersion - EGameVersion.Winter) : "m_ClassicExpansionParent/" + ((int)vVersion - 1);
                        vGame.Run("call ExpansionSelectionScreen/" + vList + ".SetSelectClick true");
                        // The tick must set the version's flag in GameInfo immediately; the
                        // version's name is the failure message.
                        Assert.True(vInfo.GameVersions.HasFlag((int)vVersion), vVersion.ToString());
                    }
                    vGame.Run("call ExpansionSelectionScreen.OnNextClick");
                    vGame.Run("call GameplayOptionsScreen.OnNextClick");
                    vGame.Run("call GameOverviewScreen.OnGoClick");
                    GameInstance vInstance = MonoSingleton<GameManager>.Instance.Game;
                    // Waits up to 2000 one-second steps for the end sequence to start.
                    for (int i = 0; i < 2000 && !vInstance.EndGameSequenceStarted; i++)
                    {
                        vGame.Run("wait 1");
                    }

                    Assert.True(vInstance.EndGameSequenceStarted);
                    // The deck must match the expected total with none left, and at least one
                    // played tile must come from each switched-on expansion.
                    Assert.Equal(vTiles, vInstance.Board.TotalGameTiles);
                    Assert.Equal(0, vInstance.Board.TileLeftCount);
                    foreach (EGameVersion vVersion in vVersions)
                    {
                        Assert.Contains(vInstance.Board.PlayedTiles, t => t.GameVersion == vVersion);
                    }
                    ScoreSystem vScores = vInstance.ScoreSystem;
                    // The first winner's total must equal the highest total, so ties still pass.
                    int vBest = vScores.GetAllPlayerScore().Keys.Max(p => vScores.GetPlayerTotalScore(p));
                    Assert.Equal(vBest, vScores.GetPlayerTotalScore(vScores.GetWinners()[0]));
                }
            }
            finally
            {
                foreach (ulong vProduct in vProducts)
                {
                    // Runs for each product that was marked, even after a failure.
                    GalaxyInstance.Apps().SetDlcInstalledForTest(vProduct, false);
                }
            }
        }
    }
}
