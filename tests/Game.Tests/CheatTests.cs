/*
 * Drives the cheat menu and console through GameHost commands. Hotkeys open and close the cheat
 * screen, its buttons run cheats with typed parameters, and the console runs "Class.Method(args)"
 * strings. Each test starts its own host, runs commands, then reads the GameManager singleton to
 * see what those commands changed. The Console helper is also used by DevToolTests, and callers
 * must open the console with its hotkey before using it.
 */
using System.Linq;
using Xunit;

public class CheatTests
{
    /// <summary>
    /// Path of the console object; the helper appends "/m_Input" and "/m_Output" to reach its input
    /// and output fields.
    /// </summary>
    internal const string CONSOLE = "CarcCheatManager/m_ScreenInstantiate";

    [Fact]
    public void TheCheatScreenOpensByItsHotKeysListsTheCheatsAndTheConsoleKeyClosesIt()
    {
        using (GameHost vGame = GameHost.Start())
        {
            // A plain C without the modifiers opens nothing, so the empty "gui:" answer is the
            // baseline for the hotkey checks below.
            vGame.Run("key C");
            Assert.Equal("gui:", vGame.Run("gui"));

            vGame.Run("key LeftShift+A+C");
            string vScreen = vGame.Run("gui");
            // Only fragments of the gui listing are checked, so other cheats can be added or
            // reordered without breaking the test.
            Assert.StartsWith("gui: Close | Achievements | Reset All Achievements | False | OK", vScreen);
            Assert.Contains("| Cheat | Console | LeftShift + A + O | Igloo | Cheats | LeftShift + A + C |", vScreen);
            Assert.Contains("| Unit Test | Display Unit Test Window | OK |", vScreen);

            // The console hotkey first hides the cheat screen; pressing it again brings back a
            // listing identical to vScreen.
            vGame.Run("key LeftShift+A+O");
            Assert.Equal("gui:", vGame.Run("gui"));
            vGame.Run("key LeftShift+A+O");
            Assert.Equal(vScreen, vGame.Run("gui"));
            // Console is a label in a cheat row, not a button, so gui reports an error instead of
            // pressing anything.
            Assert.Equal("error: no button at Console", vGame.Run("gui Console"));
        }
    }

    [Fact]
    public void ACheatRunsWithTheValuesGivenForItsParameters()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("key LeftShift+A+C");
            // With a single value the cheat starts no game, as the screens check shows: the main
            // menu is still shown.
            vGame.Run("gui Start AI Functional Test=E");
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());

            // With four values a game starts; its two players are checked below by name and type.
            Assert.Equal("pressed Start AI Functional Test=N,E,N,M", vGame.Run("gui Start AI Functional Test=N,E,N,M"));
            Assert.Equal("gui:", vGame.Run("gui"));
            // The expected arrays are in slot order because PlayersBySlotIndex values are read in
            // that order.
            var vPlayers = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.ToList();
            Assert.Equal(new[] { "AI 1 (Easy)", "AI 2 (Medium)" }, vPlayers.Select(p => p.Name));
            Assert.Equal(new[] { ECreatePlayerType.AIEasy, ECreatePlayerType.AIMedium }, vPlayers.Select(p => p.CreatedPlayerType));
        }
    }

    [Fact]
    public void TheConsoleRunsAClassMethodWithItsArguments()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("key LeftShift+A+O");
            // The console prints a method's return value as text (here 10 for arguments 5 and 2).
            // For an unknown class or method it prints a message naming it instead.
            Assert.Equal("show " + CONSOLE + "/m_Output: 10", Console(vGame, "MathUtil.Combinaison(5,2)"));
            Assert.Equal("show " + CONSOLE + "/m_Output: Class Nothing does not exist", Console(vGame, "Nothing.Here()"));
            Assert.Equal("show " + CONSOLE + "/m_Output: Method Here of class MathUtil does not exist", Console(vGame, "MathUtil.Here(1)"));
        }
    }

    /// <summary>
    /// The unit-test screen opened during an expansion's tutorial, with the expansions ticked and
    /// two AI seats: its game leaves out the unbought expansions.
    /// </summary>
    [Fact]
    public void TheUnitTestScreenStartedInATutorialLeavesOutUnboughtExpansions()
    {
        using (GameHost vGame = GameHost.Start())
        {
            // Starts the tutorial from the store item's title key, then checks the tutorial
            // manager exists before the cheats are used.
            TutorialTests.StartFromRulesAndTutorials(vGame, CarcaStoreDataManager.Instance.GetStoreItem(EGameVersion.InnsAndCathedrals).TitleKey);
            Assert.NotNull(LorvaTor.TutorialModule.LHTutorialManager.Instance);
            vGame.Run("key LeftShift+A+C");
            vGame.Run("gui Display Unit Test Window");
            // Ticks the three expansions and clicks two player seats; OnValideClick then starts
            // the game, and "wait 2" lets it set up before GameInfo is read.
            vGame.Run("call CheatUnitTest.OnExpansionAbbotClick true");
            vGame.Run("call CheatUnitTest.OnExpansionRiverClick true");
            vGame.Run("call CheatUnitTest.OnExpansionInnsNCathClick true");
            vGame.Run("call CheatUnitTest.OnPlayer_01Click");
            vGame.Run("call CheatUnitTest.OnPlayer_02Click");
            vGame.Run("call CheatUnitTest.OnValideClick");
            vGame.Run("wait 2");

            // Although three expansions were ticked, only Classic remains, and the deck has 72
            // tiles, the base game count that LocalGameTests also expects.
            MaskFlag vVersions = MonoSingleton<GameManager>.Instance.GameInfo.GameVersions;
            Assert.True(vVersions.HasFlag(EGameVersion.Classic));
            Assert.False(vVersions.HasFlag(EGameVersion.Abbot) || vVersions.HasFlag(EGameVersion.River) || vVersions.HasFlag(EGameVersion.InnsAndCathedrals));
            Assert.Equal(72, MonoSingleton<GameManager>.Instance.GameInfo.TileOrder.Count);
        }
    }

    /// <summary>
    /// A save cheat's game (the first commit's deck, keys 1000-1071) resumes from the list, the AI
    /// plays its turn, and the person's turn plays on.
    /// </summary>
    [Fact]
    public void ASaveCheatsGameResumesAndPlaysOn()
    {
        using (GameHost vGame = GameHost.Start())
        {
            // The cheat writes a saved game; the second hotkey press closes the cheat screen so
            // the main menu's resume button can be called.
            vGame.Run("key LeftShift+A+C");
            vGame.Run("gui Create SaveGame finished with PlaceMeeple");
            vGame.Run("key LeftShift+A+C");
            vGame.Run("call MainMenuScreen.OnResumeClick");
            vGame.Run("call ResumeGameScreen/m_HudResumeGame.OnOfflineGameClick");
            // "/0" selects the first entry of the local game list.
            vGame.Run("call ResumeGameScreen/m_HudResumeGame/m_GameListObj/0.OnResumeLocalGameClick");
            vGame.Run("wait 3");

            Board vBoard = MonoSingleton<GameManager>.Instance.Game.Board;
            // The resumed board holds three tiles, one of them key 1005 at (0,-1).
            Assert.Equal(3, vBoard.PlayedTiles.Count);
            Assert.Contains(vBoard.PlayedTiles, t => t.m_Key == 1005 && t.Position.x == 0 && t.Position.y == -1);
            Assert.Equal(GAMEFLOW_STATE.PLACETILE, MonoSingleton<GameManager>.Instance.Game.GameFlow.GetGameState());
            // The spot tapped is the first available connection for the next tile. As in
            // OnlineMatchTests, two confirms end the turn without a meeple.
            BoardPosition vSpot = vBoard.GetNextTileAvailableConnections()[0].m_Pos;
            vGame.Run("tap Spot " + vSpot.x + "," + vSpot.y);
            vGame.Run("call HUDScreen.OnConfirmClick");
            vGame.Run("call HUDScreen.OnConfirmClick");
            vGame.Run("wait 3");
            // 3 resumed tiles + the person's 1 + the AI's 1 = 5 played; 67 remain in the deck.
            Assert.Equal(5, vBoard.PlayedTiles.Count);
            Assert.Equal(67, vBoard.TileLeftCount);
        }
    }

    /// <summary>
    /// Types aCommand into the console input, calls Execute, and returns the output, prefixed with
    /// "show &lt;path&gt;/m_Output: ". The console must already be open.
    /// </summary>
    internal static string Console(GameHost aGame, string aCommand)
    {
        aGame.Run("set " + CONSOLE + "/m_Input " + aCommand);
        aGame.Run("call " + CONSOLE + ".Execute");
        return aGame.Run("show " + CONSOLE + "/m_Output");
    }
}
