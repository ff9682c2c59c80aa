using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EndScreenTests
{
    private const string PASSWORD = "Secret123!x";

    /// <summary>
    /// The person, a second person and an easy AI player, in turn; the person plays the one turn of
    /// a short game (the cheat ends it after that tile, the second person's turn waiting), with a
    /// meeple on a road, city or abbey if aMeeple, else none; then the result screen.
    /// </summary>
    private static GameInstance PlayShortGame(GameHost aGame, bool aMeeple)
    {
        aGame.Run("call MainMenuScreen.OnLocalClick");
        aGame.Run("call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/1.OnChangePlayerClick");
        aGame.Run("call CreateGameTypeOfPlayerPopup.OnHumanClick");
        aGame.Run("call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/2.OnChangePlayerClick");
        aGame.Run("call CreateGameTypeOfPlayerPopup.OnAIEasyClick");
        foreach (string vScreen in new[] { "PlayerSelectionScreen", "ExpansionSelectionScreen", "GameplayOptionsScreen" })
        {
            aGame.Run("call " + vScreen + ".OnNextClick");
        }
        aGame.Run("call GameOverviewScreen.OnGoClick");
        aGame.Run("wait 2");
        aGame.Run("call CarcCheatManager.set_IsShortGame true");
        aGame.Run("call CarcCheatManager.set_ShortGame 0");
        aGame.Run("tap " + PersonTurnTests.FirstActive<SelectionSquare>());
        if (aMeeple)
        {
            aGame.Run("tap " + Object.FindObjectsOfType<MeepleSlotObj>().First(o => o.gameObject.activeInHierarchy && !o.name.Contains(" Field ")).name);
        }
        aGame.Run("call HUDScreen.OnConfirmClick");
        for (int i = 0; i < 10 && !aGame.Screens().Contains("ResultScreen"); i++)
        {
            aGame.Run("wait 1");
        }
        Assert.Contains("ResultScreen", aGame.Screens());
        aGame.Run("wait 4");
        return MonoSingleton<GameManager>.Instance.Game;
    }

    /// <summary>
    /// A short game without points: the result screen, the tie screen with a slot in each of the
    /// three players' colours until a tap, the scoreboard with each player's name, total and rank
    /// and the scores by category, and its button back to the menu.
    /// </summary>
    [Fact]
    public void TheEndScreensLeadBackToTheMenu()
    {
        using (GameHost vGame = GameHost.Start())
        {
            PlayShortGame(vGame, false);
            List<CarcPlayer> vPlayers = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.Cast<CarcPlayer>().ToList();
            Assert.StartsWith("screens: TiePopup", vGame.Screens());
            Image[] vFlags = Object.FindObjectOfType<TieScreen>().FlagImages.Where(f => f.gameObject.activeInHierarchy).ToArray();
            Assert.Equal(vPlayers.Select(p => p.PlayerColor), vFlags.Select(f => f.color));

            vGame.Run("tap TiePopup");
            Assert.StartsWith("screens: ScoreboardScreen", vGame.Screens());
            vGame.Run("wait 5");
            for (int i = 0; i < vPlayers.Count; i++)
            {
                Assert.Equal("show PlayerSlot" + i + ": " + vPlayers[i].Name + " | 0 | 1", vGame.Run("show PlayerSlot" + i));
            }
            Assert.Equal("show ScoreboardScreen/m_ScrollContent: Roads | 0 | 0 | 0 | Monasteries | 0 | 0 | 0 | Cities | 0 | 0 | 0",
                vGame.Run("show ScoreboardScreen/m_ScrollContent"));

            vGame.Run("call ScoreboardScreen.OnMainMenuButtonPressed");
            vGame.Run("wait 2");
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());
        }
    }

    /// <summary>
    /// Logged in, the person scores in a short game and beats the easy AI player: the victory screen
    /// names the person, then the achievement earned shows on its end screen, its award is sent,
    /// and the scoreboard ranks the person first with the points scored, the others second.
    /// </summary>
    [Fact]
    public void AWinShowsTheWinnerAndTheAchievementEarned()
    {
        ServerHost.Start();
        string vLogin = ServerHost.NewAccount(PASSWORD);
        using (GameHost vGame = GameHost.Start())
        {
            ServerHost.LogIn(vGame, vLogin, PASSWORD);
            Assert.True(ServerHost.Until(vGame, () => MonoSingleton<AchievementManager>.Instance.mIsAchievementReady && vGame.Screens().StartsWith("screens: ProfileScreen")));
            vGame.Run("call ProfileScreen.OnBackClick");
            GameInstance vInstance = PlayShortGame(vGame, true);
            CarcPlayer vPerson = vInstance.ScoreSystem.GetWinners().Single();
            Assert.True(vPerson.IsMe());
            Assert.Equal("show VictoryPopup: " + vPerson.Name, vGame.Run("show VictoryPopup"));

            vGame.Run("tap VictoryPopup");
            Assert.Contains("AchievementUnlockedPopup", vGame.Screens());
            Assert.Equal("show AchievementUnlockedPopup: Welcome wagon", vGame.Run("show AchievementUnlockedPopup"));
            vGame.Run("tap AchievementUnlockedPopup");
            Assert.True(ServerHost.Until(vGame, () => ServerHost.Account(vLogin).Awards.ContainsKey(AchievementList.WELCOME_WAGON.ToString())));
            Assert.Contains("ScoreboardScreen", vGame.Screens());
            vGame.Run("wait 5");
            Assert.Equal("show PlayerSlot0: " + vPerson.Name + " | " + vInstance.ScoreSystem.GetPlayerTotalScore(vPerson) + " | 1", vGame.Run("show PlayerSlot0"));
            Assert.EndsWith(" | 0 | 2", vGame.Run("show PlayerSlot1"));
        }
    }
}
