using System.Collections;
using allalor.screenmanager;

/// <summary>
/// The resume list of the main menu: the saved local games and the online games (HudResumeGame),
/// back to the menu.
/// </summary>
public class ResumeGameScreen : BaseScreen
{
    public HudResumeGame m_HudResumeGame;

    /// <summary> The list opens once HudResumeGame has started (its Start hides it). </summary>
    private IEnumerator Start()
    {
        yield return null;
        m_HudResumeGame.OnShowClick();
    }

    public void OnBackClick()
    {
        OnSecureClick(() =>
        {
            ShowScreenAndCloseCurrent(EScreen.MainMenuScreen);
        });
    }
}
