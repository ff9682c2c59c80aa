/*
 * Checks the pause menu of a local game against an easy AI in one run, reading the same
 * GameManager throughout. The first game is paused, its rules are opened and closed, and it is
 * resumed with a new volume, then left, which must leave at least one save. The second game is
 * forfeited, and the save count recorded after leaving must not change.
 */
using Xunit;

public class PauseTests
{
    /// <summary>
    /// The pause menu of a person's game: it pauses, shows the rules and comes back, resumes, keeps the
    /// sound volume, leaves to the menu with a save to resume, and forfeits a second game without one.
    /// </summary>
    [Fact]
    public void ThePauseMenuResumesSetsTheVolumeLeavesAndForfeits()
    {
        using (GameHost vGame = GameHost.Start())
        {
            PersonTurnTests.StartPersonAgainstAI(vGame);
            GameManager vManager = MonoSingleton<GameManager>.Instance;
            vGame.Run("call HUDScreen.GameMenu");
            Assert.Equal("screens: PauseScreen, HUDScreen", vGame.Screens());
            Assert.True(vManager.GamePaused);
            vGame.Run("call PauseScreen.OnRulesBtnPressed");
            vGame.Run("call RulesScreen.OnBackButtonTriggered");
            Assert.Equal("screens: PauseScreen, HUDScreen", vGame.Screens());
            // The slider is set before its update handler is called, so the handler sees 0.25. The
            // later volume check allows 3 decimal places of difference.
            vGame.Run("set PauseScreen/SoundSlider 0.25");
            vGame.Run("call PauseScreen.OnSoundSliderValueUpdated");
            vGame.Run("call PauseScreen.OnResumeBtnPressed");
            Assert.Equal("screens: HUDScreen", vGame.Screens());
            Assert.False(vManager.GamePaused);
            Assert.Equal(0.25f, MonoSingleton<SoundManager>.Instance.GetSoundVolume(), 3);

            vGame.Run("call HUDScreen.GameMenu");
            vGame.Run("call PauseScreen.OnLeaveGameBtnPressed");
            vGame.Run("click GenericPopup/Btn_Confirm");
            // Gives the leave two seconds to finish and return to the main menu before the screens
            // are read.
            vGame.Run("wait 2");
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());
            // Recorded so the forfeit below can be shown to add no save.
            int vSaves = MonoSingleton<IglooSaveGameManager>.Instance.SaveGameList.Count;
            Assert.True(vSaves > 0);

            PersonTurnTests.StartPersonAgainstAI(vGame);
            vGame.Run("call HUDScreen.GameMenu");
            vGame.Run("call PauseScreen.OnForfeitBtnPressed");
            vGame.Run("click GenericPopup/Btn_Confirm");
            vGame.Run("wait 2");
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());
            Assert.Equal(vSaves, MonoSingleton<IglooSaveGameManager>.Instance.SaveGameList.Count);
        }
    }
}
