/*
 * Turns each options-menu button into a move to another screen. Every handler runs inside
 * OnSecureClick, logs the move from OptionScreen to its target through AmplitudeManager, then
 * shows the target and closes this screen.
 */
using allalor.screenmanager;

/// <summary>
/// The options hub of the main menu: settings, legal and credits, rules and tutorials, back to the
/// menu.
/// </summary>
public class OptionScreen : BaseScreen
{
    public void OnSettingsClick()
    {
        OnSecureClick(() =>
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.OptionScreen, EScreen.SettingScreen, AmplitudeNavAction.settings);
            ShowScreenAndCloseCurrent(EScreen.SettingScreen, true);
        });
    }

    public void OnLegalClick()
    {
        OnSecureClick(() =>
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.OptionScreen, EScreen.LegalScreen, AmplitudeNavAction.legal);
            ShowScreenAndCloseCurrent(EScreen.LegalScreen, true);
        });
    }

    public void OnRulesAndTutorialsClick()
    {
        OnSecureClick(() =>
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.OptionScreen, EScreen.RulesNTutorialsScreen, AmplitudeNavAction.how_to_play);
            ShowScreenAndCloseCurrent(EScreen.RulesNTutorialsScreen, true);
        });
    }

    public void OnBackClick()
    {
        OnSecureClick(() =>
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.OptionScreen, EScreen.MainMenuScreen, AmplitudeNavAction.back);
            // Unlike the other three handlers, this call passes no second argument, so that
            // parameter's default applies when going back to the main menu.
            ShowScreenAndCloseCurrent(EScreen.MainMenuScreen);
        });
    }
}
