using System.Linq;
using Xunit;

public class CheatTests
{
    internal const string CONSOLE = "CarcCheatManager/m_ScreenInstantiate";

    [Fact]
    public void TheCheatScreenOpensByItsHotKeysListsTheCheatsAndTheConsoleKeyClosesIt()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("key C");
            Assert.Equal("gui:", vGame.Run("gui"));

            vGame.Run("key LeftShift+A+C");
            string vScreen = vGame.Run("gui");
            Assert.StartsWith("gui: Close | Achievements | Reset All Achievements | False | OK", vScreen);
            Assert.Contains("| Cheat | Console | LeftShift + A + O | Igloo | Cheats | LeftShift + A + C |", vScreen);
            Assert.Contains("| Unit Test | Display Unit Test Window | OK |", vScreen);

            vGame.Run("key LeftShift+A+O");
            Assert.Equal("gui:", vGame.Run("gui"));
            vGame.Run("key LeftShift+A+O");
            Assert.Equal(vScreen, vGame.Run("gui"));
            Assert.Equal("error: no button at Console", vGame.Run("gui Console"));
        }
    }

    [Fact]
    public void ACheatRunsWithTheValuesGivenForItsParameters()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("key LeftShift+A+C");
            vGame.Run("gui Start AI Functional Test=E");
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());

            Assert.Equal("pressed Start AI Functional Test=N,E,N,M", vGame.Run("gui Start AI Functional Test=N,E,N,M"));
            Assert.Equal("gui:", vGame.Run("gui"));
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
            Assert.Equal("show " + CONSOLE + "/m_Output: 10", Console(vGame, "MathUtil.Combinaison(5,2)"));
            Assert.Equal("show " + CONSOLE + "/m_Output: Class Nothing does not exist", Console(vGame, "Nothing.Here()"));
            Assert.Equal("show " + CONSOLE + "/m_Output: Method Here of class MathUtil does not exist", Console(vGame, "MathUtil.Here(1)"));
        }
    }

    internal static string Console(GameHost aGame, string aCommand)
    {
        aGame.Run("set " + CONSOLE + "/m_Input " + aCommand);
        aGame.Run("call " + CONSOLE + ".Execute");
        return aGame.Run("show " + CONSOLE + "/m_Output");
    }
}
