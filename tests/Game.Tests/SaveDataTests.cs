/*
 * Two tests run the program through GameHost and check what its save manager keeps on disk. The
 * first stores profile, game option, expansion, achievement and store values, restarts, and reads
 * each one back. The second saves, disposes the host, cuts every data file but the save-game file
 * to half its length, then starts a new host on the same data path and expects the main menu with
 * default values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class SaveDataTests
{
    [Fact]
    public void ProfilePrefsAchievementsAndStoreAreKeptAcrossARestart()
    {
        GameHost vGame = GameHost.Start();
        IglooSaveGameManager vSave = MonoSingleton<IglooSaveGameManager>.Instance;
        vSave.DataProfile.lastSyncUserName = "ann";
        vSave.SaveFavoriteColor(3);
        vSave.SaveOfflinePlayerName("Ann, {1|2}");
        // The checks after the restart read the first argument back as m_DeadTileActivated and the
        // second as m_FieldsActivated; the third is never checked.
        vSave.SaveGameOptionPrefs(false, true, false);
        vSave.SaveGameExpansionPrefs(new List<int> { 2, 5 });
        vSave.SetAchievementData(AchievementList.FarmerFrenzy, 4);
        vSave.DataIAPStore.m_USD_CurrencyRate = 1.25;
        vSave.SaveIAPStore();

        // vGame now holds the restarted host, so the using block disposes that one.
        using (vGame = vGame.Restart())
        {
            vSave = MonoSingleton<IglooSaveGameManager>.Instance;
            Assert.Equal(3, vSave.DataProfile.m_FavoriteColor);
            Assert.Equal("Ann, {1|2}", vSave.DataProfile.m_OfflinePlayerName);
            Assert.Equal("ann", vSave.DataProfile.lastSyncUserName);
            Assert.False(vSave.DataGamePrefs.m_DeadTileActivated);
            Assert.True(vSave.DataGamePrefs.m_FieldsActivated);
            Assert.Equal(new List<int> { 2, 5 }, vSave.DataGamePrefs.m_ExpansionsSelected);
            Assert.Equal(4, vSave.DataAchievements.GetAchievementGoal(AchievementList.FarmerFrenzy));
            Assert.Equal(1.25, vSave.DataIAPStore.m_USD_CurrencyRate);
        }
    }

    /// <summary> Each data file cut short: the program starts on the main menu with that file reset to its defaults. </summary>
    [Fact]
    public void DamagedDataFilesAreResetAndTheProgramStillStarts()
    {
        GameHost vGame = GameHost.Start();
        MonoSingleton<IglooSaveGameManager>.Instance.SaveFavoriteColor(3);
        MonoSingleton<IglooSaveGameManager>.Instance.SetAchievementData(AchievementList.FarmerFrenzy, 4);
        vGame.Dispose();
        // The save-game file is left out, so exactly six other data files must match.
        string[] vFiles = Directory.GetFiles(Path.Combine(vGame.DataPath, "GoG"), "carcassonne*.data").Where(f => !f.EndsWith("SaveGameFile.data")).ToArray();
        Assert.Equal(6, vFiles.Length);
        foreach (string vFile in vFiles)
        {
            byte[] vBytes = File.ReadAllBytes(vFile);
            // Only the first half is kept, rounded down: a 101-byte file keeps 50 bytes.
            File.WriteAllBytes(vFile, vBytes.Take(vBytes.Length / 2).ToArray());
        }

        using (vGame = GameHost.Start(vGame.DataPath))
        {
            // The settings are new again, so the tutorial is offered as on a first start.
            Assert.Equal("screens: GenericPopup, MainMenuScreen, BackGround", vGame.Screens());
            IglooSaveGameManager vSave = MonoSingleton<IglooSaveGameManager>.Instance;
            // After the reset, the favourite color is RED again, not the saved 3.
            Assert.Equal((int)NeutralsDTO.Color.RED, vSave.DataProfile.m_FavoriteColor);
            Assert.Equal(0, vSave.DataAchievements.GetAchievementGoal(AchievementList.FarmerFrenzy));
        }
    }
}
