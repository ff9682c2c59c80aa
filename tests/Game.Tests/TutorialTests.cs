/*
 * Drives the game through text commands sent to a GameHost ("call", "tap", "show", "wait") and
 * checks the tutorial popup's reply against localized strings after each action. Each test reaches
 * a tutorial either through the first-time popup or through options and the rules-and-tutorials
 * list, then advances it step by step until the main menu returns. StartFromRulesAndTutorials is
 * the shared entry path and leaves the tutorial's first popup showing. Text builds the exact reply
 * that "show TutorialPopup" must give.
 */
using LorvaTor.TutorialModule;
using Xunit;

public class TutorialTests
{
    /// <summary>
    /// Run echoes the command before the content, so the prefix lets asserts compare the whole
    /// reply string with a localized step text.
    /// </summary>
    private static string Text(string aKey)
    {
        return "show TutorialPopup: " + LocalizationUtil.LocalizeString(ELocalizationSection.Tutorial, aKey);
    }

    /// <summary>
    /// Options, rules and tutorials, then the tutorial button of the row titled aTitleKey.
    /// </summary>
    internal static void StartFromRulesAndTutorials(GameHost aGame, string aTitleKey)
    {
        aGame.Run("call MainMenuScreen.OnOptionClick");
        aGame.Run("call OptionScreen.OnRulesAndTutorialsClick");
        // The list shows localized titles, so the key is localized the same way before it is
        // searched for.
        string vTitle = LocalizationUtil.LocalizeString(ELocalizationSections.ESections.UI_HUD, aTitleKey);
        // The reply has the form "show RulesNTutorialsScreen: A | B | ...". Splitting once on ": "
        // drops the echo, and splitting on " | " gives the titles in row order. For example, the
        // reply "...: Base | Inns" with the title "Inns" gives row 1, which becomes the child
        // index in the next path.
        int vRow = System.Array.IndexOf(aGame.Run("show RulesNTutorialsScreen").Split(": ", 2)[1].Split(" | "), vTitle);
        aGame.Run("call RulesNTutorialsScreen/m_RulesNTutorialsElementParent/" + vRow + ".OnTutorialClick");
        // Confirming starts the tutorial, and the wait gives the host time to open the game and
        // its first popup before callers inspect it.
        aGame.Run("call GenericPopup.OnConfirmClick");
        aGame.Run("wait 3");
    }

    [Fact]
    public void TheFirstTimePopupOffersTheTutorial()
    {
        // On a first start the generic popup carries the first-time message. Confirming it opens
        // the intro tutorial over the HUD and sets the m_FTUE setting.
        using (GameHost vGame = GameHost.Start(null, true))
        {
            Assert.Contains(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_FTUE_POPUP_MESSAGE"), vGame.Run("show GenericPopup"));
            vGame.Run("call GenericPopup.OnConfirmClick");
            vGame.Run("wait 3");
            Assert.Equal("screens: TutorialPopup, HUDScreen", vGame.Screens());
            Assert.Equal(Text("CARC_TUTO_INTRO"), vGame.Run("show TutorialPopup"));
            Assert.True(IglooSaveGameManager.Instance.DataSettings.m_FTUE);
        }
    }

    [Fact]
    public void TheBaseTutorialRunsThroughEachStepToTheMenu()
    {
        using (GameHost vGame = GameHost.Start())
        {
            StartFromRulesAndTutorials(vGame, "CARC_UI_GENERIC_EXPANSIONS_BASE_GAME_NAME");
            // Each assert checks that the action just before it moved the popup to the next
            // expected step.
            Assert.Equal(Text("CARC_TUTO_INTRO"), vGame.Run("show TutorialPopup"));
            vGame.Run("call TutorialPopup.OnToolTipClicked");
            Assert.Equal(Text("CARC_TUTO_PLACETILE"), vGame.Run("show TutorialPopup"));
            vGame.Run("tap Spot 0,1");
            Assert.Equal(Text("CARC_TUTO_ROTATETILE"), vGame.Run("show TutorialPopup"));
            vGame.Run("call HUDScreen.OnCancelClick");
            vGame.Run("tap m_RotateTileObj");
            Assert.Equal(Text("CARC_TUTO_CONFIRMTILE"), vGame.Run("show TutorialPopup"));
            vGame.Run("call HUDScreen.OnConfirmClick");
            Assert.Equal(Text("CARC_TUTO_PLACEMEEPLE"), vGame.Run("show TutorialPopup"));
            vGame.Run("tap Meeple 0,1 Castle 1,3");
            Assert.Equal(Text("CARC_TUTO_CONFIRMMEEPLE"), vGame.Run("show TutorialPopup"));
            vGame.Run("call HUDScreen.OnConfirmClick");
            vGame.Run("wait 2");
            Assert.Equal(Text("CARC_TUTO_SCORING"), vGame.Run("show TutorialPopup"));
            // The game instance is kept so the end-game flag can be checked after the last
            // placement.
            GameInstance vInstance = MonoSingleton<GameManager>.Instance.Game;
            // After the meeple is confirmed, the scoring step expects the local player's total to
            // be 4.
            Assert.Equal(4, vInstance.ScoreSystem.GetMyTotalScore());
            vGame.Run("call TutorialPopup.OnToolTipClicked");
            Assert.Equal(Text("CARC_TUTO_PLACEMEEPLE2"), vGame.Run("show TutorialPopup"));
            vGame.Run("tap Spot 0,-1");
            vGame.Run("call HUDScreen.OnConfirmClick");
            vGame.Run("wait 2");
            Assert.Equal(Text("CARC_TUTO_FREEPLAY"), vGame.Run("show TutorialPopup"));
            vGame.Run("tap Spot 1,0");
            vGame.Run("call HUDScreen.OnConfirmClick");
            vGame.Run("wait 2");
            // The third placement ends the game, so the end sequence has started and the end popup
            // shows. Dismissing it returns to the main menu.
            Assert.True(vInstance.EndGameSequenceStarted);
            Assert.Equal(Text("CARC_TUTO_END"), vGame.Run("show TutorialPopup"));
            vGame.Run("call TutorialPopup.OnToolTipClicked");
            vGame.Run("wait 3");
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());
        }
    }

    [Fact]
    public void EachConfiguredExpansionTutorialRunsThroughItsStepsToTheMenu()
    {
        using (GameHost vGame = GameHost.Start())
        {
            // Every version with a tutorial runs in turn on the same host. Each run must end at
            // the main menu so that the next StartFromRulesAndTutorials can begin there. An empty
            // list fails, so the loop cannot pass by doing nothing.
            var vVersions = ApplicationManager.Instance.Configuration.ExpansionTutorialConfig.VersionsWithTutorial;
            Assert.NotEmpty(vVersions);
            foreach (EGameVersion vVersion in vVersions)
            {
                StartFromRulesAndTutorials(vGame, CarcaStoreDataManager.Instance.GetStoreItem(vVersion).TitleKey);

                Tutorial vTutorial = LHTutorialManager.Instance.CurrentTutorial;
                Assert.Equal(vVersion, vTutorial.GameVersion);
                // The running game's version flags must include the tutorial's version, cast to
                // int.
                Assert.True(MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag((int)vVersion));
                for (int i = 0; i < vTutorial.Steps.Count; i++)
                {
                    LHTutorialStep vStep = vTutorial.Steps[i];
                    Assert.Equal(Text(vStep.TextKey), vGame.Run("show TutorialPopup"));
                    // Steps with a button advance by the tooltip click. Other steps tap the step's
                    // TilePosition and confirm, so a position of (2,-1) sends "tap Spot 2,-1",
                    // then wait for the turn to resolve.
                    if (vStep.ShowButton)
                    {
                        vGame.Run("call TutorialPopup.OnToolTipClicked");
                        continue;
                    }
                    vGame.Run("tap Spot " + vStep.TilePosition.x + "," + vStep.TilePosition.y);
                    vGame.Run("call HUDScreen.OnConfirmClick");
                    vGame.Run("wait 2");
                }
                vGame.Run("wait 3");
                Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());
            }
        }
    }

    /// <summary>
    /// Left from the pause menu midway, a tutorial goes back to the menu with its popup, and the
    /// next time it starts again from its first step.
    /// </summary>
    [Fact]
    public void ATutorialLeftMidwayReturnsToTheMenuAndStartsAfreshNextTime()
    {
        using (GameHost vGame = GameHost.Start())
        {
            string vTitleKey = CarcaStoreDataManager.Instance.GetStoreItem(EGameVersion.InnsAndCathedrals).TitleKey;
            StartFromRulesAndTutorials(vGame, vTitleKey);
            // Moving one step past the intro means that seeing the intro again later proves the
            // tutorial restarted rather than resumed.
            vGame.Run("call TutorialPopup.OnToolTipClicked");
            vGame.Run("call HUDScreen.GameMenu");
            vGame.Run("call PauseScreen.OnLeaveGameBtnPressed");
            vGame.Run("call GenericPopup.OnConfirmClick");
            vGame.Run("wait 3");
            Assert.Equal("screens: MainMenuScreen, BackGround", vGame.Screens());
            // A null instance shows that the tutorial manager no longer exists after leaving.
            Assert.Null(LHTutorialManager.Instance);

            StartFromRulesAndTutorials(vGame, vTitleKey);
            Assert.Equal("screens: TutorialPopup, HUDScreen", vGame.Screens());
            Assert.Equal(Text("CARC_TUTO_INNS_INTRO"), vGame.Run("show TutorialPopup"));
        }
    }
}
