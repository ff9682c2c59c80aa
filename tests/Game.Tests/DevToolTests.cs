/*
 * Opens the development tools behind the cheat hotkeys and checks them against game data. The AI
 * graph editor is compared with the AIHard.json resource, the unit-test runner is checked for
 * looping AI games until stopped, and the tile selector for the base tiles with no game running.
 * Console calls through CheatTests.Console set the short game before the runner opens.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class DevToolTests
{
    [Fact]
    public void TheAIGraphEditorOpensTheGraphOfALevelWithItsSettings()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("key LeftShift+A+C");
            // "=Hard" selects the level, so the editor title reads AIHard.
            vGame.Run("gui Open AI Graph Editor=Hard");
            string vEditor = vGame.Run("gui");

            Assert.Contains("| Node Editor (AIHard) |", vEditor);
            // Every fuzzy node in the resource file must appear in the editor listing; a missing
            // node, or a different peak, rule, weight or type, fails the test.
            JArray vNodes = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "AIHard.json")))["Nodes"];
            foreach (JToken vNode in vNodes.Where(n => (string)n["Type"] == "AIFuzzyNode"))
            {
                Assert.Contains("| LowPeak | " + vNode["LowPeak"] + " | " + vNode["LowRule"] + " |", vEditor);
                Assert.Contains("| weight of that node: | " + vNode["weight"] + " | " + vNode["AIFuzzyNodeType"] + " |", vEditor);
            }
        }
    }

    [Fact]
    public void TheUnitTestScreenRunsItsGameConfigurationInALoopUntilStopped()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("key LeftShift+A+O");
            // The console calls the property setters directly, before the unit-test window opens.
            CheatTests.Console(vGame, "CarcCheatManager.set_IsShortGame(true)");
            CheatTests.Console(vGame, "CarcCheatManager.set_ShortGame(2)");
            vGame.Run("gui Display Unit Test Window");
            Assert.Equal("screens: CheatUnitTest, MainMenuScreen, BackGround", vGame.Screens());
            vGame.Run("call CheatUnitTest.OnPlayer_02Click");
            // Player_04 is clicked twice. The seats this produces are checked below as one AIEasy
            // and one AIMedium player.
            vGame.Run("call CheatUnitTest.OnPlayer_04Click");
            vGame.Run("call CheatUnitTest.OnPlayer_04Click");
            vGame.Run("call CheatUnitTest.OnSkipResultClick true");
            vGame.Run("call CheatUnitTest.OnLoopGameClick true");
            vGame.Run("call CheatUnitTest.OnValideClick");

            UnitTestManager vRun = MonoSingleton<UnitTestManager>.Instance;
            object vFirst = null;
            // Polls at most 40 times at 0.25 s, so about 10 s. The first pass records the first
            // Game; the loop stops once GameManager holds a different instance.
            for (int i = 0; i < 40 && (vFirst == null || ReferenceEquals(vFirst, MonoSingleton<GameManager>.Instance.Game)); i++)
            {
                vGame.Run("wait 0.25");
                vFirst = vFirst ?? (object)MonoSingleton<GameManager>.Instance.Game;
            }
            Assert.True(vRun.GameCount > 0);
            // A different reference shows that the runner started a new game rather than the first
            // game still running.
            Assert.False(ReferenceEquals(vFirst, MonoSingleton<GameManager>.Instance.Game));
            var vPlayers = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.Select(p => p.Name);
            Assert.Equal(new[] { "AI 1 (AIEasy)", "AI 2 (AIMedium)" }, vPlayers);

            vGame.Run("key LeftShift+A+C");
            // Stop Unit Test is on the cheat screen, so the hotkey opens that screen first.
            vGame.Run("gui Stop Unit Test");
            Assert.False(vRun.UnitTestStarted);
        }
    }

    [Fact]
    public void TheTileSelectorListsTheTilesOfTheBaseGameWithoutAGame()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("key LeftShift+A+O");
            CheatTests.Console(vGame, "CheatTileSelectorScreen.ShowLoginPopup()");

            CheatTileSelectorScreen vScreen = (CheatTileSelectorScreen)MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.GetScreen(EScreen.CheatTileSelector);
            Transform vList = vScreen.m_TileSelectorScrollContent.transform;
            // One row per base tile, 72 in all. Row 5's nested child is a clone of the first tile
            // map's sixth tile, so rows follow the map's order.
            Assert.Equal(72, vList.childCount);
            Assert.Equal(vScreen.m_TileMaps[0]._Tiles[5].name + "(Clone)", vList.GetChild(5).GetChild(0).GetChild(0).name);
        }
    }
}
