/*
 * Registers debug cheat commands under the "Unit Test" group that open a test window, force a
 * local save, stop a running unit test and replay a saved local game from a chosen round. The
 * round cheats share state on GameManager: Cheat_LoadRound is -1 when no round replay is active,
 * and OrigineLocalGameInfo holds the game that was active before the first LoadRound call, so
 * ResetRound can return to it.
 */
using Allalor.Igloo.CheatManager;
using allalor.screenmanager;

public class Cheat_UnitTest
{
    [Cheat("Unit Test", "Display Unit Test Window")]
    public static void DisplayUnitTest()
    {
        MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.CheatUnitTest, EScreen.None, null, true);
        MonoSingleton<CheatManager>.Instance.HideCheats();
    }
    
    [Cheat("Unit Test", "Force Save Local Game")]
    public static void ForceSaveLocalGame()
    {
        // Clears any round override before saving, so the save is not treated as a replay of a
        // chosen round.
        MonoSingleton<GameManager>.Instance.Cheat_LoadRound = -1;

        if (MonoSingleton<GameManager>.Instance.Game != null)
        {
            MonoSingleton<GameManager>.Instance.SaveLocalGame(true);
        }

        MonoSingleton<CheatManager>.Instance.HideCheats();
    }

    [Cheat("Unit Test", "Stop Unit Test")]
    public static void StopUnitTest()
    {
        MonoSingleton<UnitTestManager>.Instance.UnitTest_DirtyStop();
        MonoSingleton<CheatManager>.Instance.HideCheats();
    }

    /// <summary>
    /// The attribute's default argument loads round 1.
    /// </summary>
    [Cheat("Unit Test", "Load round", false, new object[] { 1 })]
    public static void LoadRound(int aRound)
    {
        //Save ORIGINE Game
        if (MonoSingleton<GameManager>.Instance.Cheat_LoadRound == -1)
        {
            // Saves the original game only when no replay is active, so loading rounds one after
            // another keeps the first game as the one to go back to.
            MonoSingleton<GameManager>.Instance.OrigineLocalGameInfo = MonoSingleton<GameManager>.Instance.CurrentLocalGameInfo;
        }


        MonoSingleton<GameManager>.Instance.Cheat_LoadRound = aRound;
        // Each load restarts the round index from zero.
        MonoSingleton<GameManager>.Instance.Cheat_IndexRound = 0;

        if (MonoSingleton<GameManager>.Instance.Game != null)
        {
            if (MonoSingleton<GameManager>.Instance.CurrentLocalGameInfo.m_StorageFile == null)
            {
                //Need else cant reload game, bcs need Game UID
                MonoSingleton<GameManager>.Instance.SaveLocalGame(true);        
            }

            // Resumes the current game, which reloads it with the round override set above.
            MonoSingleton<GameManager>.Instance.ResumeLocalGame(MonoSingleton<GameManager>.Instance.CurrentLocalGameInfo);
        }

        MonoSingleton<CheatManager>.Instance.HideCheats();
    }

    [Cheat("Unit Test", "Reset Load round")]
    public static void ResetRound()
    {
        MonoSingleton<GameManager>.Instance.Cheat_LoadRound = -1;
        MonoSingleton<GameManager>.Instance.Cheat_IndexRound = 0;

        // Restores only when the saved original has a storage file; in that case the cheat menu is
        // also hidden, otherwise it stays open.
        if (MonoSingleton<GameManager>.Instance.OrigineLocalGameInfo.m_StorageFile != null)
        {
            //Need else cant reload game, bcs need Game UID
            MonoSingleton<GameManager>.Instance.ResumeLocalGame(MonoSingleton<GameManager>.Instance.OrigineLocalGameInfo);
            MonoSingleton<CheatManager>.Instance.HideCheats();
        }
    }

}
