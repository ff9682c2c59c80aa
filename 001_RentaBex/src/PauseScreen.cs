/*
 * Runs the in-game pause menu. Opening it copies the current volumes into the two sliders, pauses
 * the game and freezes any running tutorial; destroying it ends the pause. Slider changes reach
 * the sound manager at once, but they are saved to settings only on resume. Forfeit and leave each
 * show an OK/Cancel popup, held in m_CurrentPopup. On OK, both tear down the match, quit to the
 * main menu and remove this screen; forfeit discards a local save, while leave writes one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using allalor.screenmanager;
using com.zenmerix;
using LorvaTor.TutorialModule;


public class PauseScreen : BaseScreen
{
    public Text         m_FileName;
    public Slider       SoundSlider;
    public Slider       MusicSlider;

    /// <summary>
    /// Popup opened by the forfeit or leave button. Each popup callback clears this field first, so
    /// OnDestroy closes only a popup the player has not answered.
    /// </summary>
    private GenericPopup m_CurrentPopup;

    #region Unity API

    private void Start()
    {
        SoundSlider.value = MonoSingleton<SoundManager>.Instance.GetSoundVolume();
        MusicSlider.value = MonoSingleton<SoundManager>.Instance.GetMusicVolume();

        MonoSingleton<AmplitudeManager>.Instance.AppBoot("pause_button");

        MonoSingleton<GameManager>.Instance.PauseGame();

        if (LHTutorialManager.Instance != null)
        {
            // The tutorial popup is hidden and the tutorial marked paused so it cannot advance
            // behind the menu. OnResumeBtnPressed reverses both steps.
            LHTutorialManager.Instance.m_Popup.gameObject.SetActive(false);
            LHTutorialManager.Instance.CurrentTutorial.IsPaused = true;
        }

    }

    protected override void OnDestroy()
    {
        // Rules-screen and popup cleanup runs only while the screen manager still exists. The
        // unpause below runs either way, so destroying this screen by any path leaves the game
        // unpaused.
        if (ScreenManager.IsInstantiated)
        {
            if (MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.RulesScreen))
            {
                MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.RulesScreen);
            }

            if (m_CurrentPopup != null)
            {
                m_CurrentPopup.Close();
                m_CurrentPopup = null;
            }
        }

        // The GamePaused check keeps a resume that already unpaused the game from unpausing it
        // again.
        if (MonoSingleton<GameManager>.Instance.GamePaused)
        {
            MonoSingleton<GameManager>.Instance.UnPauseGame();
        }

        base.OnDestroy();
    }

    #endregion

    public void OnResumeBtnPressed()
    {
        // Resume is ignored while a loading screen is present.
        if (!MonoSingleton<ScreenManager>.Instance.ScreenExist(EScreen.LoadingScreen))
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, EScreen.PauseScreen, AmplitudeScreen.InGame, AmplitudeNavAction.resume_game);

            // This is the only place the slider values are saved. Leaving through forfeit or quit
            // keeps the live volumes but does not store them.
            MonoSingleton<IglooSaveGameManager>.Instance.SaveSettings(MusicSlider.value, SoundSlider.value);
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);

            Input.multiTouchEnabled = true;
            MonoSingleton<GameManager>.Instance.UnPauseGame();
            MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnPauseClicked, false);
            if (LHTutorialManager.Instance != null)
            {
                LHTutorialManager.Instance.m_Popup.gameObject.SetActive(true);
                LHTutorialManager.Instance.CurrentTutorial.IsPaused = false;
            }
        }
    }

    public void OnForfeitBtnPressed()
    {
        // The offline confirmation text is the default; an online match swaps in its own message
        // key.
        string messageKey = ELocalizationSections.UI_HUD.CARC_HUD_PAUSE_MENU_CONFIRM_FORFEIT_POPUP.ToString();
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
            messageKey = ELocalizationSections.UI_HUD.CARC_HUD_PAUSE_MENU_CONFIRM_FORFEIT_ONLINE_POPUP.ToString();
        
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, EScreen.PauseScreen, AmplitudeScreen.ForfeitConfirmationPopup, AmplitudeNavAction.forfeit);
        m_CurrentPopup = GenericPopup.Show(
            messageKey,
            ELocalizationSection.UI_HUD,
            ELocalizationSections.UI_HUD.CARC_HUD_PAUSE_MENU_FORFEIT_BUTTON.ToString(),
            ELocalizationSection.UI_HUD,
            GenericPopup.EPopupButtons.OkCancel,
            delegate(GenericPopup.EPopupResult result)
            {
                m_CurrentPopup = null;
                if (result == GenericPopup.EPopupResult.Ok)
                {
                    MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.forfeit);
                    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.ForfeitConfirmationPopup, EScreen.MainMenuScreen, AmplitudeNavAction.ok);
                    // An online match is forfeited through the online workflow. A local match
                    // keeps nothing: its current save file, if any, is deleted and the
                    // current-save name cleared, so there is nothing left to resume.
                    if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
                    {
                        // Request Forfeit
                        MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.Forfeit();
                    }
                    else
                    {
                        // No need to save local game, just reset saved game
                        string loadedSaveGame = MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame;
                        if (!String.IsNullOrEmpty(loadedSaveGame))
                        {
                            MonoSingleton<IglooSaveGameManager>.Instance.DeleteSaveGame(loadedSaveGame);
                            MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = null;
                        }
                    }

                    // From here the OK branch repeats the teardown in OnLeaveGameBtnPressed: stop
                    // a running unit test, quit the tutorial if this is one, leave the room or
                    // game, quit to the main menu, then remove this screen.
                    if (MonoSingleton<UnitTestManager>.Instance.UnitTestStarted)
                    {
                        MonoSingleton<UnitTestManager>.Instance.UnitTest_DirtyStop();
                    }

                    if (MonoSingleton<GameManager>.Instance.GameInfo.IsTutorial() && TutorialManager.Instance != null)
                    {
                        TutorialManager.Instance.Quit();
                    }
                    MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
                    MonoSingleton<GameManager>.Instance.QuitGame(EScreen.MainMenuScreen);
                    MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
                }
                else
                {
                    // Cancel only sends the analytics event; the pause screen and the paused game
                    // stay as they are.
                    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.ForfeitConfirmationPopup, AmplitudeScreen.InGame, AmplitudeNavAction.cancel);
                }
            }
        );
    }

    public void OnLeaveGameBtnPressed()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, EScreen.PauseScreen, AmplitudeScreen.LeaveGameConfirmationPopup, AmplitudeNavAction.return_to_menu);
        m_CurrentPopup = GenericPopup.Show(
            ELocalizationSections.UI_HUD.CARC_UI_MATCHMAKING_LOBBY_CONFIRM_LEAVE_POPUP.ToString(),
            ELocalizationSection.UI_HUD,
            ELocalizationSections.UI_HUD.CARC_UI_MAIN_MENU_POPUP_QUIT_TITLE.ToString(),
            ELocalizationSection.UI_HUD,
            GenericPopup.EPopupButtons.OkCancel,

            delegate(GenericPopup.EPopupResult result)
            {
                m_CurrentPopup = null;
                if (result == GenericPopup.EPopupResult.Ok)
                {

                    // Leaving reports the quit reason and writes the local game state instead of
                    // deleting the save, as forfeit does.
                    MonoSingleton<AmplitudeManager>.Instance.MatchStop(AmplitudeEndGameReason.quit);
                    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.LeaveGameConfirmationPopup, EScreen.MainMenuScreen, AmplitudeNavAction.ok);

                    // Save game state
                    MonoSingleton<GameManager>.Instance.SaveLocalGame(true, false);
                    

                    if (MonoSingleton<UnitTestManager>.Instance.UnitTestStarted)
                    {
                        MonoSingleton<UnitTestManager>.Instance.UnitTest_DirtyStop();
                    }
                    if (MonoSingleton<GameManager>.Instance.GameInfo.IsTutorial() && TutorialManager.Instance != null)
                    {
                        TutorialManager.Instance.Quit();
                    }
                    MonoSingleton<AsmodeeManager2>.Instance.LeaveRoomOrGame();
                    MonoSingleton<GameManager>.Instance.QuitGame(EScreen.MainMenuScreen);
                    MonoSingleton<ScreenManager>.Instance.RemoveScreen(this);
                    // The current-save name is cleared only after the quit and screen removal; the
                    // saved file itself is kept.
                    MonoSingleton<IglooSaveGameManager>.Instance.CurrentSaveGame = null;
                }
                else
                {
                    // Cancelling leaves the pause screen open.
                    MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, AmplitudeScreen.LeaveGameConfirmationPopup, EScreen.PauseScreen, AmplitudeNavAction.cancel);
                }
            }
        );
    }

    public void OnRulesBtnPressed()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.game, EScreen.PauseScreen, EScreen.RulesScreen, AmplitudeNavAction.how_to_play);
        // The rules screen opens as a popup over this screen, showing the main rules and set to
        // close itself when dismissed. Its close callback turns this screen's cameras back on
        // after DisableScreenCameras turns them off below. If the rules screen is still up,
        // OnDestroy removes it.
        RuleScreenInfos infos = new RuleScreenInfos();
        infos.m_ExpansionOpen = ERulesType.MainRules;
        infos.m_JustCloseScreen = true;
        infos.m_CallbackClose = EnableScreenCameras;
        infos.m_PopupMode = true;
        MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.RulesScreen, EScreen.PauseScreen, infos,true);

        DisableScreenCameras();
    }

    public void OnSoundValueModified(float aValueDelta)
    {
        // Steps the slider by a signed delta, and the Slider clamps the result to its range. This
        // method does not call the sound manager itself.
        SoundSlider.value += aValueDelta;
    }

    public void OnMusicValueModified(float aValueDelta)
    {
        MusicSlider.value += aValueDelta;
    }

    public void OnSoundSliderValueUpdated()
    {
        // Applies the volume at once; OnResumeBtnPressed is what saves it.
        MonoSingleton<SoundManager>.Instance.SetSoundVolume(SoundSlider.value);
    }

    public void OnMusicSliderValueUpdated()
    {
        MonoSingleton<SoundManager>.Instance.SetMusicVolume(MusicSlider.value);
    }
}
