/*
 * Tests that local saves outlive a program restart. Two easy AI players start a game, the host is
 * restarted, and the save is then resumed or deleted from the resume list. RunFramesUntil steps
 * the engine frame by frame until a condition holds, with a bound. State reads the game state from
 * the GameManager singleton, so it always reflects the current program. Describe turns the board,
 * scores, meeples, tiles left and next player into one string, so the game before and after
 * resuming can be compared as text.
 */
using System.IO;
using System.Linq;
using allalor.screenmanager;
using RentaBex.PlayReal.Allalor.Domain.GameState.Events;
using UnityEngine;
using Xunit;

public class ResumeTests
{
    /// <summary>
    /// Two AI players play a local game; the program restarts at the end of a turn, the game is
    /// resumed from the list and is on the same board, scores, meeples, tiles left and player to
    /// play, then goes on.
    /// </summary>
    [Fact]
    public void ALocalGameResumedAfterARestartGoesOnWhereItStopped()
    {
        // Not in a using: Restart returns a new host, and the using below disposes that one.
        GameHost vGame = GameHost.Start();
        StartTwoAIGame(vGame);
        // Stops at a finished turn from the twelfth onward with all events done, the point where
        // Describe reads the last event as a NextPlayerEvent.
        RunFramesUntil(() => State().Events.Count > 1 && State().CurrentTurnPlayed >= 12 && State().IsAtEndAndFinishedLastEvent());
        string vBefore = Describe();

        using (vGame = vGame.Restart())
        {
            Assert.Null(MonoSingleton<GameManager>.Instance.Game);
            OpenLocalSaves(vGame)[0].OnResumeLocalGameClick();
            // Waits until the resumed game exists and has done all its events before comparing.
            RunFramesUntil(() => MonoSingleton<GameManager>.Instance.Game != null && State().Events.Count > 0 && State().AllGameEventDone);
            Assert.Equal(vBefore, Describe());

            int vTurns = State().CurrentTurnPlayed;
            // The resumed game must go on to at least one more turn.
            RunFramesUntil(() => State().CurrentTurnPlayed > vTurns);
        }
    }

    [Fact]
    public void ASaveDeletedFromTheResumeListIsGoneAfterARestart()
    {
        GameHost vGame = GameHost.Start();
        StartTwoAIGame(vGame);

        vGame = vGame.Restart();
        Assert.Single(OpenLocalSaves(vGame));
        // Deletes row 0, the single save.
        vGame.Run("call ResumeGameScreen/m_HudResumeGame/m_GameListObj/0.OnDeleteClick");
        vGame.Run("click GenericPopup/Btn_Confirm");
        Assert.Empty(OpenLocalSaves(vGame));

        using (vGame = vGame.Restart())
        {
            Assert.Empty(MonoSingleton<IglooSaveGameManager>.Instance.SaveGameList);
            // The save file must also be gone from the data folder, not only from the list.
            Assert.Empty(Directory.GetFiles(Path.Combine(vGame.DataPath, "GoG", "SaveGame")));
            Assert.Empty(OpenLocalSaves(vGame));
        }
    }

    private static void StartTwoAIGame(GameHost aGame)
    {
        aGame.Run("call MainMenuScreen.OnLocalClick");
        // Changes seat 0 to an easy AI, where StartPersonAgainstAI changes seat 1.
        aGame.Run("call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/0.OnChangePlayerClick");
        aGame.Run("call CreateGameTypeOfPlayerPopup.OnAIEasyClick");
        aGame.Run("call PlayerSelectionScreen.OnNextClick");
        aGame.Run("call ExpansionSelectionScreen.OnNextClick");
        aGame.Run("call GameplayOptionsScreen.OnNextClick");
        aGame.Run("call GameOverviewScreen.OnGoClick");
    }

    /// <summary> The rows of the resume list's local tab, opened from the main menu. </summary>
    private static ResumeListGame[] OpenLocalSaves(GameHost aGame)
    {
        // Opens the resume screen from the main menu only if it doesn't exist yet, then switches
        // to the local tab every time.
        if (!MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.ResumeGameScreen))
        {
            aGame.Run("call MainMenuScreen.OnResumeClick");
        }
        aGame.Run("call ResumeGameScreen/m_HudResumeGame.OnOfflineGameClick");
        return ((ResumeGameScreen)MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.ResumeGameScreen)).GetComponentsInChildren<ResumeListGame>();
    }

    private static CarcGameState State()
    {
        return MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState;
    }

    private static void RunFramesUntil(System.Func<bool> aCondition)
    {
        // Stops at the first true result or after 20000 frames. The condition is then asserted, so
        // a timeout fails the test.
        for (int i = 0; i < 20000 && !aCondition(); i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(aCondition());
    }

    private static string Describe()
    {
        GameInstance vGame = MonoSingleton<GameManager>.Instance.Game;
        // Sorted so the order the tiles were placed in doesn't change the text.
        string vTiles = string.Join(" ", vGame.Board.PlayedTiles.Select(t => t.m_Key + "@" + t.Position.x + "," + t.Position.y + "/" + t.Rotation).OrderBy(s => s));
        string vPlayers = string.Join(" ", MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.Cast<CarcPlayer>()
            .Select(p => p.LocalPlayerID + ":" + vGame.ScoreSystem.GetPlayerTotalScore(p) + "/" + p.MeepleCountLeft));
        // The cast throws if the last event isn't a NextPlayerEvent.
        return vTiles + " | " + vPlayers + " | " + vGame.Board.TileLeftCount + " | " + ((NextPlayerEvent)State().GetLastEvent()).NextPlayerLocalId;
    }
}
