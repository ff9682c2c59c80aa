/*
 * Checks achievements against a server run by ServerHost. Awards and progress stored on the server
 * account are taken on when the game logs in, and the achievement screen lists each entry with its
 * state. A local game between AI players unlocks an achievement, shows its notice and sends the
 * award back to the server. LoggedIn is the shared start: it launches the game, runs an optional
 * step, logs in, and waits until the achievement data is ready and the profile screen shows.
 */
using System;
using RentaBex.Common.Plugin.Network;
using Xunit;

public class AchievementTests
{
    private const string PASSWORD = "Secret123!x";

    private static GameHost LoggedIn(string aLogin, Action aBeforeLogIn = null)
    {
        GameHost vGame = GameHost.Start();
        // Runs after GameHost.Start and before log-in, so server data it sets is in place when the
        // log-in reads it.
        aBeforeLogIn?.Invoke();
        ServerHost.LogIn(vGame, aLogin, PASSWORD);
        Assert.True(ServerHost.Until(vGame, () => MonoSingleton<AchievementManager>.Instance.mIsAchievementReady && vGame.Screens().StartsWith("screens: ProfileScreen")));
        return vGame;
    }

    [Fact]
    public void TheAchievementsScreenListsEachAchievementWithItsState()
    {
        ServerHost.Start();
        string vLogin = ServerHost.NewAccount(PASSWORD);
        // UNDER_CONSTRUCTION is awarded on the server; the test later finds it shown as done, at
        // 1/1.
        ServerHost.Account(vLogin).Awards[AchievementList.UNDER_CONSTRUCTION.ToString()] = DateTime.Now;
        // Progress the account made on another device (which unlocked these there) is taken on at log-in, the holiday achievements' too.
        ServerHost.Account(vLogin).Awards[AchievementList.ROYAL_ACQUISITION.ToString()] = DateTime.Now;
        ServerHost.Account(vLogin).Awards[AchievementList.GINGERBREAD_HOUSE.ToString()] = DateTime.Now;
        // Built as a lambda so that RestAPIManager.RestAPI.GameId is read only when LoggedIn runs
        // it, after the game has started. The counters are sent as the strings 2 and 3 and are
        // checked as ints below.
        Action vProgressElsewhere = () => ServerHost.Account(vLogin).GameData[RestAPIManager.RestAPI.GameId] =
            new System.Text.Json.Nodes.JsonObject { ["A_ROYAL_ACQUISITION"] = "2", ["A_GINGERBREAD_HOUSE"] = "3" };
        using (GameHost vGame = LoggedIn(vLogin, vProgressElsewhere))
        {
            Assert.Equal(new[] { 2, 3 }, new[] { MonoSingleton<IglooSaveGameManager>.Instance.DataAchievements.m_RoyalAcquisition,
                MonoSingleton<IglooSaveGameManager>.Instance.DataAchievements.m_GingerbreadHouse });
            vGame.Run("call ProfileScreen.OnAchievementClick");
            Assert.StartsWith("screens: AchievementScreen", vGame.Screens());
            // The content text is the listed names joined by |, so splitting gives one piece per
            // entry; for example, four names give four pieces, as in the last assertion. Here that
            // means 21 entries in the default category.
            Assert.Equal(21, vGame.Run("show AchievementScreen/m_AchievementContent").Split('|').Length);
            // The info panel starts on the first entry, which is not awarded, at 0 of 1.
            Assert.Equal("show AchievementScreen/m_Info: Welcome wagon | 0/1", vGame.Run("show AchievementScreen/m_Info"));

            // Searches every live AchievementElement, skipping those without Data.
            AchievementElement vDone = Array.Find(UnityEngine.Object.FindObjectsOfType<AchievementElement>(), e => e.Data != null && e.Data.m_Type == AchievementList.UNDER_CONSTRUCTION);
            Assert.True(vDone.m_DoneMark.activeSelf);
            vDone.OnClick();
            Assert.EndsWith("Under construction | 1/1", vGame.Run("show AchievementScreen/m_Info"));

            // The category is passed as the enum's integer value inside the command text.
            vGame.Run("call AchievementScreen.OnCategoryClick " + (int)EGameVersion.InnsAndCathedrals);
            Assert.Equal("show AchievementScreen/m_AchievementContent: Bed and breakfast | Church and state | Pious | Size matters",
                vGame.Run("show AchievementScreen/m_AchievementContent"));
        }
    }

    [Fact]
    public void ALocalGameCountsProgressShowsTheNoticeAndSendsTheAward()
    {
        ServerHost.Start();
        string vLogin = ServerHost.NewAccount(PASSWORD);
        using (GameHost vGame = LoggedIn(vLogin))
        {
            vGame.Run("call ProfileScreen.OnBackClick");
            vGame.Run("call MainMenuScreen.OnLocalClick");
            // The first two slots are set to easy AI, so the game plays on with no human input.
            for (int i = 0; i < 2; i++)
            {
                vGame.Run("call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/" + i + ".OnChangePlayerClick");
                vGame.Run("call CreateGameTypeOfPlayerPopup.OnAIEasyClick");
            }
            vGame.Run("call PlayerSelectionScreen.OnNextClick");
            vGame.Run("call ExpansionSelectionScreen.OnNextClick");
            vGame.Run("call GameplayOptionsScreen.OnNextClick");
            vGame.Run("call GameOverviewScreen.OnGoClick");
            // Waits for the unlock popup for up to 300 commands of wait 0.5; the loop has no
            // assertion of its own.
            for (int i = 0; i < 300 && !vGame.Screens().StartsWith("screens: AchievementUnlockedNotificationPopup"); i++)
            {
                vGame.Run("wait 0.5");
            }

            // Checks whichever achievement the popup shows; the test does not name one in advance.
            AchievementData vShown = UnityEngine.Object.FindObjectOfType<AchievementUnlockedNotification>().m_AchievementData;
            Assert.Equal("show AchievementUnlockedNotificationPopup: " + LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, vShown.m_NameId), vGame.Run("show AchievementUnlockedNotificationPopup"));
            Assert.True(vShown.IsDone);
            // The saved progress for that achievement has reached its goal.
            Assert.Equal(vShown.m_Goal, MonoSingleton<IglooSaveGameManager>.Instance.DataAchievements.GetAchievementGoal(vShown.m_Type));
            // The award reaches the server account under the enum's name.
            Assert.True(ServerHost.Until(vGame, () => ServerHost.Account(vLogin).Awards.ContainsKey(vShown.m_Type.ToString())));
        }
    }
}
