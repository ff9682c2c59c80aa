/*
 * Boots the program through GameHost and checks the main menu, the options hub and the screens
 * behind it, settings that persist across a restart, the legal and rules texts, the quit
 * confirmation and the fallback of missing localization keys. Each test reads the state from the
 * "screens:" listing or from a "show" answer, whose texts are joined with " | ".
 */
using allalor.screenmanager;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootEndsOnTheMainMenuAndTheLoadingScreenShowsATip()
    {
        using (GameHost vGame = GameHost.Start())
        {
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());

            // The loading screen is attached directly, and a wait of 0.1 lets the frames run that
            // fill in its tip.
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen);
            vGame.Run("wait 0.1");
            string vTip = vGame.Run("show LoadingScreen");
            // The tip must start with a capital letter and end with a period, so a raw key such as
            // "CARC_NO_SUCH_KEY", which has no period, fails the match.
            Assert.Matches("^show LoadingScreen: [A-Z].+\\.$", vTip);
        }
    }

    [Fact]
    public void TheOptionsHubLeadsToSettingsLegalRulesAndBack()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("call MainMenuScreen.OnOptionClick");
            Assert.Equal("screens: OptionScreen, BackGround", vGame.Screens());
            vGame.Run("call OptionScreen.OnSettingsClick");
            Assert.Equal("screens: SettingScreen, BackGround", vGame.Screens());
            // Back from settings returns to the options hub, so the next call reaches
            // OptionScreen.
            vGame.Run("call SettingScreen.OnBackClick");
            vGame.Run("call OptionScreen.OnLegalClick");
            Assert.Equal("screens: LegalScreen, BackGround", vGame.Screens());
            vGame.Run("call LegalScreen.OnBackClick");
            vGame.Run("call OptionScreen.OnRulesAndTutorialsClick");
            Assert.Equal("screens: RulesNTutorialsScreen, BackGround", vGame.Screens());
            vGame.Run("call RulesNTutorialsScreen.OnBackClick");
            vGame.Run("call OptionScreen.OnBackClick");
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());
        }
    }

    [Fact]
    public void AChangedSettingIsKeptAfterARestart()
    {
        // Not in a using block, because Restart below replaces vGame and the using there disposes
        // the restarted host.
        GameHost vGame = GameHost.Start();
        vGame.Run("call MainMenuScreen.OnOptionClick");
        vGame.Run("call OptionScreen.OnSettingsClick");
        // Back with nothing changed saves the quality the settings show.
        vGame.Run("call SettingScreen.OnBackClick");
        Assert.Equal(UnityEngine.QualitySettings.GetQualityLevel(), MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_Quality);
        vGame.Run("call OptionScreen.OnSettingsClick");
        float vBefore = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_MusicVolume;
        // One step down lowers the music volume, and one quality click sets the level the button
        // then shows as Low.
        vGame.Run("call SettingScreen.OnMusicVolumeMinusClick");
        vGame.Run("call SettingScreen.OnQualityClick");
        vGame.Run("wait 1");
        Assert.Equal("show SettingScreen/m_QualityTextBtn: Low", vGame.Run("show SettingScreen/m_QualityTextBtn"));
        vGame.Run("call SettingScreen.OnBackClick");

        // The restarted program reads the same saved settings, so the lower volume and level 0,
        // which the button shows as Low, must come back.
        using (vGame = vGame.Restart())
        {
            float vAfter = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_MusicVolume;
            // The failure message shows both volumes.
            Assert.True(vAfter < vBefore, vBefore + " -> " + vAfter);
            Assert.Equal(0, UnityEngine.QualitySettings.GetQualityLevel());
            vGame.Run("call MainMenuScreen.OnOptionClick");
            vGame.Run("call OptionScreen.OnSettingsClick");
            Assert.Equal("show SettingScreen/m_QualityTextBtn: Low", vGame.Run("show SettingScreen/m_QualityTextBtn"));
        }
        // The level is kept with the player's data, not in the running program: another data folder starts on High.
        using (GameHost vOther = GameHost.Start())
        {
            Assert.Equal(2, UnityEngine.QualitySettings.GetQualityLevel());
        }
    }

    [Fact]
    public void LegalShowsTheCreditsAndTheRulesScreenChangesTabs()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("call MainMenuScreen.OnOptionClick");
            vGame.Run("call OptionScreen.OnLegalClick");
            // The legal screen's texts, joined in order: the credits title, then its first
            // section.
            Assert.Equal("show LegalScreen: Credits | Development | The game team", vGame.Run("show LegalScreen"));
            vGame.Run("call LegalScreen.OnBackClick");

            vGame.Run("call OptionScreen.OnRulesAndTutorialsClick");
            // Element 0 of the rules list is the base game, and its rules open on the "Your turn"
            // page.
            vGame.Run("call RulesNTutorialsScreen/m_RulesNTutorialsElementParent/0.OnRulesClick");
            Assert.StartsWith("show RulesScreen: Base game | Base game | Your turn", vGame.Run("show RulesScreen"));
            // Next moves to the following tab, the Abbot's rules.
            vGame.Run("call RulesScreen.OnNextClick");
            Assert.StartsWith("show RulesScreen: The Abbot | The abbot goes", vGame.Run("show RulesScreen"));
            // Back from the rules screen returns to the rules and tutorials list, not to the
            // options hub.
            vGame.Run("call RulesScreen.OnBackButtonTriggered");
            Assert.Equal("screens: RulesNTutorialsScreen, BackGround", vGame.Screens());
        }
    }

    [Fact]
    public void QuitAsksFirstAndEndsTheProgramOnYes()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("call MainMenuScreen.OnQuitClick");
            Assert.Equal("show GenericPopup: Quit | Do you really want to quit the game?", vGame.Run("show GenericPopup"));
            // Cancel closes the popup without quitting, so the main menu is still shown.
            vGame.Run("click GenericPopup/Btn_Cancel");
            Assert.False(vGame.HasQuit);
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());

            vGame.Run("call MainMenuScreen.OnQuitClick");
            vGame.Run("click GenericPopup/Btn_Confirm");
            Assert.True(vGame.HasQuit);
        }
    }

    [Fact]
    public void AKeyWithNoTextShowsTheKey()
    {
        using (GameHost vGame = GameHost.Start())
        {
            Assert.Equal("Quit", LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_MAIN_MENU_POPUP_QUIT_TITLE"));
            // A key with no text comes back unchanged, so a missing translation shows as its key
            // rather than as an empty string.
            Assert.Equal("CARC_NO_SUCH_KEY", LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_NO_SUCH_KEY"));
        }
    }
}
