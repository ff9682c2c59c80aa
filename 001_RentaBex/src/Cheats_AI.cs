/*
 * Debug cheats under the "AI" group: one turns on the AI wait debug flags, and the other builds an
 * offline game made only of AI players and starts it. Each of the six parameters is one seat,
 * given as a letter for a level or left at DEFAULT to skip the seat. AddPlayer turns these letters
 * into player entries with sequential ids before the game state is started and loaded.
 */
using Allalor.Igloo.CheatManager;
using allalor.screenmanager;
using UnityEngine;

public class Cheats_AI
{
    /// <summary>
    /// Default prompt shown in every seat parameter; AddPlayer treats this exact string like "N",
    /// meaning no player.
    /// </summary>
    private const string DEFAULT = "\"N\"one |\"E\"asy | \"M\"edium | \"H\"ard | \"C\"hampion";
    static private int m_AICount = 0;
    static private bool m_WaitEachTurn = false;

    [Cheat("AI", "Wait AI Mode")]
    public static void TriggerAiWaitDegug()
    {
        MonoSingleton<GameManager>.Instance.GameInfo.IsAiWaitDebug = true;
        MonoSingleton<GameManager>.Instance.GameInfo.WaitAI = true;
    }

    [Cheat("AI", "Start AI Functional Test", false, new object[] { DEFAULT, DEFAULT, DEFAULT, DEFAULT, DEFAULT, DEFAULT })]
    public static void TriggerAIFunctionalTest(string AI1Level,string AI2Level, string AI3Level, string AI4Level, string AI5Level, string AI6Level)
    {
        int lPlayerCount = 0;
        // Resets the shared game info so players from a previous setup are not kept.
        MonoSingleton<GameManager>.Instance.GameInfo.Reset("GameManager");
        MonoSingleton<GameManager>.Instance.GameInfo.IsOnline = false;

        // The running count is both the next player id and the number of players added; for
        // example "E", DEFAULT, "H" gives AI 1 (Easy) with id 0 and AI 2 (Hard) with id 1, for a
        // count of 2.
        lPlayerCount = AddPlayer(lPlayerCount, AI1Level);
        lPlayerCount = AddPlayer(lPlayerCount, AI2Level);
        lPlayerCount = AddPlayer(lPlayerCount, AI3Level);
        lPlayerCount = AddPlayer(lPlayerCount, AI4Level);
        lPlayerCount = AddPlayer(lPlayerCount, AI5Level);
        lPlayerCount = AddPlayer(lPlayerCount, AI6Level);

        // With fewer than two players the cheat returns before starting anything, and the cheat
        // menu stays open.
        if (lPlayerCount < 2) //Need at 2 players
            return;

        MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.MakeEventVersion();
        MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.StartColorAssignment();
        MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.SendStartGame(false);
        MonoSingleton<GameManager>.Instance.LoadGame();
        // Marks the game as an AI functional test only after LoadGame has been called.
        MonoSingleton<GameManager>.Instance.GameInfo.IsAIFunctionalTest = true;

        Debug.Log("TestCheat");
        MonoSingleton<CheatManager>.Instance.HideCheats();
        // Clears the Main, Dialog and Hud screen layers so the loaded game is not covered by
        // menus.
        MonoSingleton<ScreenManager>.Instance.RemoveAllScreenOnLayer("Main");
        MonoSingleton<ScreenManager>.Instance.RemoveAllScreenOnLayer("Dialog");
        MonoSingleton<ScreenManager>.Instance.RemoveAllScreenOnLayer("Hud");
        
    }

    private static int AddPlayer(int aId, string aAILevel)
    {
        int lPlayerID = aId;
        ECreatePlayerType ECreatePlayerType = ECreatePlayerType.None;
        // The displayed number is one more than the zero-based id.
        string lPlayerName = "AI " + (lPlayerID + 1).ToString();

        // Skipping a seat returns the id unchanged, so skipped seats do not use up ids.
        if (aAILevel == DEFAULT || aAILevel == "N" || aAILevel == "n")
            return lPlayerID;

        else if (aAILevel == "E" || aAILevel == "e")
        {
            lPlayerName += " (Easy)";
            ECreatePlayerType = ECreatePlayerType.AIEasy;
        }
        else if (aAILevel == "M" || aAILevel == "m")
        {
            lPlayerName += " (Medium)";

            ECreatePlayerType = ECreatePlayerType.AIMedium;
        }
        else if (aAILevel == "H" || aAILevel == "h")
        {
            lPlayerName += " (Hard)";

            ECreatePlayerType = ECreatePlayerType.AIHard;
        }
        else if (aAILevel == "C" || aAILevel == "c")
        {
            lPlayerName += " (Champion)";

            ECreatePlayerType = ECreatePlayerType.AIExpert;
        }

        // Any letter not matched above still adds a player, with type None and no level in the
        // name; the same value is passed as all three id arguments.
        MonoSingleton<GameManager>.Instance.GameInfo.AddPlayer(ECreatePlayerType, lPlayerName, lPlayerID, lPlayerID, lPlayerID);


        return lPlayerID + 1;
    }

}
