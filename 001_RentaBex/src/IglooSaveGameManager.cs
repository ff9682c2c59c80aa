/*
 * Keeps six kinds of persisted player data (settings, login, profile, achievements, store
 * purchases and game preferences) in memory, and binds each one to a StorageFile that calls back
 * into this class to read, write or reset it. Init creates the data objects first, then the
 * storage files with their callbacks, applies the shared encryption settings and loads each file.
 * A file that is absent or fails to load is reset to defaults instead. Public setters change
 * fields on the in-memory data and then call Save on the matching file, which serializes the whole
 * object through its saving callback. Profile counters and some other changes are also posted to
 * the cloud store when the user is logged in, and local save-game slots are passed on to a
 * separate SaveGameDataManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Allalor.Igloo.SaveGame;
using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Singleton whose Init wires up every field. Before Init has run, the data, storage and cloud
/// fields are null, so the public members below depend on it.
/// </summary>
public class IglooSaveGameManager : MonoSingleton<IglooSaveGameManager>
{
    /// <summary>
    /// Static, so it must be set before Init runs; Init copies it into all six storage files.
    /// </summary>
    public static bool m_IsEncrypted;

    /// <summary>
    /// Copied with m_IsEncrypted into every storage file during Init.
    /// </summary>
    public static string m_Passkey;

    /// <summary>
    /// Used only while loading a file whose stored encryption flag differs from the configured one;
    /// see LoadStorageFile.
    /// </summary>
    public static bool m_OldEpicIsEncrypted = true;

    /// <summary>
    /// Passkey applied together with the flag above for that mismatched-file load only; afterwards
    /// the file's passkey is cleared.
    /// </summary>
    public static string m_OldEpicPasskey = "OLD_SAVE_PASSKEY_PLACEHOLDER";

    // Directory path used to save sub-path (normaly where data are saved)
    private const string SUB_PATH = "GoG";

    // Filename
    private const string SAVE_LOGIN_FILENAME = "carcassonneLogin.data";
    private const string SAVE_PROFILE_FILENAME = "carcassonneProfile.data";
    private const string SAVE_SETTINGS_FILENAME = "carcassonneSettings.data";
    private const string SAVE_ACHIEVEMENT_FILENAME = "carcassonneAchievements.data";
    private const string SAVE_IAPSTORE_FILENAME = "carcassonneStore.data";
    private const string SAVE_GAME_PREFS_FILENAME = "carcassonneGamePrefs.data";

    /// <summary>
    /// Holds the local save-game slots; everything in the Local SaveGame API region below forwards
    /// to it.
    /// </summary>
    private SaveGameDataManager m_SaveGameDataManager;

    /// <summary>
    /// Each StorageFile is created in MakeStorageFile with loading, saving and resetting callbacks
    /// that work on the matching data field below.
    /// </summary>
    private StorageFile m_LoginStorageFile;
    private StorageFile m_SettingsStorageFile;
    private StorageFile m_ProfileStorageFile;
    private StorageFile m_AchievementsStorageFile;
    private StorageFile m_IAPStoreStorageFile;
    private StorageFile m_GamePrefsStorageFile;

    /// <summary>
    /// Allocated in Init before MakeStorageFile, which reads each one's CurVersion; a load replaces
    /// the field with the object ReadBinary returns.
    /// </summary>
    private SettingsData m_SettingData;
    private LoginData m_LoginData;
    private ProfileData m_ProfileData;
    private AchievementsData m_AchievementsData;
    private IAPStoreData m_IAPStoreData;
    private GamePrefsData m_GamePrefsData;

    /// <summary>
    /// Cloud endpoint for profile and achievement values; the code below uses it only behind a
    /// login or access-token check, except on the login path.
    /// </summary>
    private SaveGameCloud m_SaveGameCloud;

    // ================ Game Prefs Data ========================

    public void GamePrefsDataLoading(StorageFile storageFile, BinaryReader binReader, int version)
    {
        // The field is reassigned with what ReadBinary returns rather than relying on in-place
        // changes, and the version read from the file is handed on so older layouts can be parsed.
        m_GamePrefsData = m_GamePrefsData.ReadBinary(binReader, version);
    }

    public void GamePrefsDataSaving(StorageFile storageFile, BinaryWriter binWriter)
    {
        // Saving callback: serializes the current in-memory prefs as a whole, so every Save call
        // writes all fields, not only the changed ones.
        m_GamePrefsData.WriteBinary(binWriter);
    }

    /// <summary>
    /// Resetting callback: restores defaults in memory and writes them straight away, so after a
    /// reset the file and the field agree. For example, it sets one local human with a single AI at
    /// level 2, two online humans and an online duration of 1500.
    /// </summary>
    public void GamePrefsDataReseting(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_GamePrefsData.m_DeadTileActivated = true;
        m_GamePrefsData.m_FieldsActivated = true;
        m_GamePrefsData.m_RemainingTileListActivated = true;
        m_GamePrefsData.m_ExpansionsSelected = new List<int>();
        m_GamePrefsData.m_NbLocalHumanPlayers = 1;
        m_GamePrefsData.m_NbOnlineHumanPlayers = 2;
        m_GamePrefsData.m_AILevel = new List<int> { 2 };
        m_GamePrefsData.m_2DCameraActivated = false;
        m_GamePrefsData.m_OnlineAutoPlayActivated = false;
        m_GamePrefsData.m_OnlineGameDuration = 1500;
        m_GamePrefsData.m_OnlineKarmaLevel = 0;
        m_GamePrefsData.m_OnlineRankLevel = 1;
        m_GamePrefsData.m_HasSeenPlayWithFieldPopupOnce = false;
        m_GamePrefsData.m_FieldViewActivated = false;

        m_GamePrefsData.WriteBinary(binWriter);
    }

    /// <summary>
    /// Stores the list reference it is given, not a copy, so later changes the caller makes to
    /// aAILevels also show in the in-memory prefs and are written by the next Save.
    /// </summary>
    public void SaveLocalGamePlayerPrefs(int aNbHumanPlayers, List<int> aAILevels)
    {
        m_GamePrefsData.m_NbLocalHumanPlayers = aNbHumanPlayers;
        m_GamePrefsData.m_AILevel = aAILevels;
        m_GamePrefsStorageFile.Save();
    }

    public void SaveOnlineGamePlayerPrefs(int aNbHumanPlayers)
    {
        m_GamePrefsData.m_NbOnlineHumanPlayers = aNbHumanPlayers;
        m_GamePrefsStorageFile.Save();
    }

    /// <summary>
    /// As with the AI levels, the caller's list itself becomes the stored selection.
    /// </summary>
    public void SaveGameExpansionPrefs(List<int> aExpansions)
    {
        m_GamePrefsData.m_ExpansionsSelected = aExpansions;
        m_GamePrefsStorageFile.Save();
    }

    /// <summary>
    /// Updates the three local game rules together and persists them in one write.
    /// </summary>
    public void SaveGameOptionPrefs(bool aIsDeadTileActivated, bool aAreFieldsActivated, bool aIsTileListActivated)
    {
        m_GamePrefsData.m_DeadTileActivated = aIsDeadTileActivated;
        m_GamePrefsData.m_FieldsActivated = aAreFieldsActivated;
        m_GamePrefsData.m_RemainingTileListActivated = aIsTileListActivated;
        m_GamePrefsStorageFile.Save();
    }

    /// <summary>
    /// The four online options are always written together; callers must pass current values for
    /// the ones they do not mean to change.
    /// </summary>
    public void SaveOnlineGameOptionPrefs(bool aIsAutoPlayActivated, int aGameDuration, int aKarmaLevel, int aRankLevel)
    {
        m_GamePrefsData.m_OnlineAutoPlayActivated = aIsAutoPlayActivated;
        m_GamePrefsData.m_OnlineGameDuration = aGameDuration;
        m_GamePrefsData.m_OnlineKarmaLevel = aKarmaLevel;
        m_GamePrefsData.m_OnlineRankLevel = aRankLevel;
        m_GamePrefsStorageFile.Save();
    }

    public void SaveCameraSetting(bool aIs2DCameraActivated)
    {
        m_GamePrefsData.m_2DCameraActivated = aIs2DCameraActivated;
        m_GamePrefsStorageFile.Save();
    }

    public void SaveFieldViewSetting(bool aIsFieldViewActivated)
    {
        m_GamePrefsData.m_FieldViewActivated = aIsFieldViewActivated;
        m_GamePrefsStorageFile.Save();
    }

    /// <summary>
    /// Writes the current in-memory prefs without changing any field.
    /// </summary>
    public void SaveGamePrefs()
    {
        m_GamePrefsStorageFile.Save();
    }

    #region Game Prefs Data Accessor

    public GamePrefsData DataGamePrefs
    {
        get { return m_GamePrefsData; }
    }

    #endregion

    #region Settings Data 

    private void SettingsDataLoading(StorageFile storageFile, BinaryReader binReader, int version)
    {
        // Same load pattern as the other data kinds: the returned object replaces the field, and
        // version is the stored one.
        m_SettingData = m_SettingData.ReadBinary(binReader, version);
    }

    private void SettingsDataSaving(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_SettingData.WriteBinary(binWriter);
    }

    /// <summary>
    /// Resetting callback for settings: both volumes go to 1.0, quality to 0 with no manual
    /// override, and the tutorial flag is cleared before everything is written.
    /// </summary>
    private void SettingsDataReseting(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_SettingData.m_MusicVolume = 1.0f;
        m_SettingData.m_SFXVolume = 1.0f;
        m_SettingData.m_AnimationSpeed = (int)SettingScreen.EAnimationSpeed.NORMAL;
        m_SettingData.m_MeepleBounce = true;
        m_SettingData.m_Notification = true;
        m_SettingData.m_Quality = 0;
        m_SettingData.m_HasManualChangedQuality = false;
        m_SettingData.m_FTUE = false;
        m_SettingData.m_InGameAutoZoom = true;
        m_SettingData.m_MeepleOutline = (int)SettingScreen.EMeepleOutline.DISABLED;
        m_SettingData.m_AnimationSpeed = (int)SettingScreen.EAnimationSpeed.NORMAL;

        // The -1 never survives, because every branch of the switch assigns a language. Any system
        // language other than the four listed falls through to English; for example, Japanese
        // gives ENGLISH.
        int defaultLanguage = -1;
        switch (Application.systemLanguage)
        {
            case SystemLanguage.French:
                defaultLanguage = (int)TextManager.ELanguage.FRENCH;
                break;
            case SystemLanguage.Italian:
                defaultLanguage = (int)TextManager.ELanguage.ITALIAN;
                break;
            case SystemLanguage.German:
                defaultLanguage = (int)TextManager.ELanguage.GERMAN;
                break;

            case SystemLanguage.Spanish:
                defaultLanguage = (int)TextManager.ELanguage.SPANISH;
                break;
            case SystemLanguage.English:
            default:
                defaultLanguage = (int)TextManager.ELanguage.ENGLISH;
                break;
        }

        m_SettingData.m_Language = defaultLanguage;

        m_SettingData.WriteBinary(binWriter);
    }

    /// <summary>
    /// Short overload: changes only the two volumes and leaves all other settings as loaded.
    /// </summary>
    public void SaveSettings(float aMusicVolume, float aSFXVolume)
    {
        m_SettingData.m_MusicVolume = aMusicVolume;
        m_SettingData.m_SFXVolume = aSFXVolume;
        m_SettingsStorageFile.Save();
    }

    /// <summary>
    /// Full overload: overwrites every user-facing setting at once, but leaves the tutorial flag
    /// and the manual-quality flag alone.
    /// </summary>
    public void SaveSettings(float aMusicVolume, float aSFXVolume, int aAnimationSpeed, bool aNotification, int aLanguage, int aQuality, bool aMeepleBounce, bool aInGameAutoZoom, int aMeepleOutline)
    {
        m_SettingData.m_MusicVolume = aMusicVolume;
        m_SettingData.m_SFXVolume = aSFXVolume;
        m_SettingData.m_AnimationSpeed = aAnimationSpeed;
        m_SettingData.m_Notification = aNotification;
        m_SettingData.m_Language = aLanguage;
        m_SettingData.m_Quality = aQuality;
        m_SettingData.m_MeepleBounce = aMeepleBounce;
        m_SettingData.m_InGameAutoZoom = aInGameAutoZoom;
        m_SettingData.m_MeepleOutline = aMeepleOutline;
        m_SettingsStorageFile.Save();
    }

    public void SaveFTUE(bool aFTUE)
    {
        m_SettingData.m_FTUE = aFTUE;
        m_SettingsStorageFile.Save();
    }

    /// <summary>
    /// The manual flag is stored with the level, so callers can tell a user's choice from an
    /// automatically chosen quality.
    /// </summary>
    public void SaveQuality(int aQuality, bool aHasManualChangedQuality)
    {
        m_SettingData.m_HasManualChangedQuality = aHasManualChangedQuality;
        m_SettingData.m_Quality = aQuality;
        m_SettingsStorageFile.Save();
    }

    public void SaveSettings()
    {
        m_SettingsStorageFile.Save();
    }

    #region Setting Data Accessor

    public SettingsData DataSettings
    {
        get { return m_SettingData; }
    }

    #endregion

    #endregion

    #region Login Data 

    private void LoginDataLoading(StorageFile storageFile, BinaryReader binReader, int version)
    {
        m_LoginData = m_LoginData.ReadBinary(binReader, version);
    }

    private void LoginDataSaving(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_LoginData.WriteBinary(binWriter);
    }

    /// <summary>
    /// Resetting callback for login: an id of 0 is the value the code below reads as "no account
    /// saved".
    /// </summary>
    private void LoginDataReseting(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_LoginData.m_Login = string.Empty;
        m_LoginData.m_ObfuscatedPassword = string.Empty;
        m_LoginData.m_WWW_Id = 0;

        m_LoginData.WriteBinary(binWriter);
    }

    /// <summary>
    /// Saves the login and password data. Updates the profile data if connected to a new account.
    /// </summary>
    public void SaveLoginAndUpdateProfile(string aLogin, string aPassword)
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("IglooSaveGameManager::SaveLoginPassword for:" + aLogin);
        }

        // If the login is empty, just clear all profile data.
        var isLoginEmpty = string.IsNullOrEmpty(aLogin);
        var isPasswordEmpty = string.IsNullOrEmpty(aPassword);

        // If login is empty, log out completely and reset all
        // profile data
        if (isLoginEmpty)
        {
            m_ProfileStorageFile.Reset();
            m_AchievementsStorageFile.Reset();
            m_LoginData.m_Login = string.Empty;
            m_LoginData.m_ObfuscatedPassword = string.IsNullOrEmpty(aPassword) ? string.Empty : ObfuscationUtils.ObfuscateString(aPassword);
            m_LoginData.m_WWW_Id = 0;
            m_LoginStorageFile.Save();
        }
        // If password is empty, just clear password but do not reset profile data.
        else if (isPasswordEmpty)
        {
            m_LoginData.m_ObfuscatedPassword = string.Empty;
            // Only the password is cleared; login name, account id, profile and achievements stay
            // as they were.
            m_LoginStorageFile.Save();
        }
        // Both are filled out. Log into new account. Reset data only if log into new account.
        else if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            // A stored id of 0 means no account was saved before, matching what the reset and the
            // empty-login branch write.
            var wasLoggedInBefore = m_LoginData.m_WWW_Id != 0;

            // Precondition: OnlineAccount and its ConnectedPlayer must be set here, because both
            // are dereferenced directly.
            var isSameAccount = m_LoginData.m_WWW_Id == MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id;

            // Only reset profile and achievements data if this install was previously logged into
            // an Nordadex account and is now logged in with a different Nordadex account.
            if (wasLoggedInBefore && !isSameAccount)
            {
                // Example: stored id 5 and connected id 7 reset both files; a stored id of 0
                // (first login) or the same id keeps local progress.
                m_ProfileStorageFile.Reset();
                m_AchievementsStorageFile.Reset();
            }

            // Just get cloud data.
            m_SaveGameCloud.GetCloudData(true);

            m_LoginData.m_Login = aLogin;
            m_LoginData.m_ObfuscatedPassword = string.IsNullOrEmpty(aPassword) ? string.Empty : ObfuscationUtils.ObfuscateString(aPassword);
            // Falls back to 0 when no player is connected, which a later login would treat as
            // never having been logged in.
            m_LoginData.m_WWW_Id = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer != null ? MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id : 0;
            m_LoginStorageFile.Save();
        }
        // If this happens, we've got a huge problem! Let's make sure we log into an online account before
        // saving the login information!
        else
        {
            // No data is changed or saved in this branch; the call only logs.
            Debug.LogError("Both loggin and password are saved but user is not logged. This should not be happenning. Please check that SaveLoginAndUpdateProfile is only called after authentication.");
        }
    }


    #region Login Data Accessor

    public LoginData DataLogin
    {
        get { return m_LoginData; }
    }

    #endregion

    #endregion

    #region Profile Data

    private void ProfileDataLoading(StorageFile storageFile, BinaryReader binReader, int version)
    {
        // Profile load follows the same replace-with-returned-object pattern as the other data
        // kinds.
        m_ProfileData = m_ProfileData.ReadBinary(binReader, version);
    }

    private void ProfileDataSaving(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_ProfileData.WriteBinary(binWriter);
    }

    /// <summary>
    /// Resetting callback for profile: zeroes every statistic, sets the favorite color to red and
    /// re-enables the rate popup.
    /// </summary>
    private void ProfileDataReseting(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_ProfileData.lastSyncUserName = string.Empty;
        m_ProfileData.m_GameWon = 0;
        m_ProfileData.m_GamePlayed = 0;
        m_ProfileData.m_LifeTimePts = 0;
        m_ProfileData.m_TotalAbbeys = 0;
        m_ProfileData.m_TotalCastles = 0;
        m_ProfileData.m_TotalRoads = 0;
        m_ProfileData.m_FavoriteColor = (int)NeutralsDTO.Color.RED;
        m_ProfileData.m_OfflinePlayerName = string.Empty;
        m_ProfileData.m_IsLastGameWon = false;
        m_ProfileData.m_ShouldRatePopupBeShown = true;
        m_ProfileData.m_ShouldRatePopupBeShownLater = false;
        m_ProfileData.m_NbGamesPlayedLastTimeRatePopupShown = 0;
        m_ProfileData.m_LastTimeRatePopupDisplayed = 0;

        m_ProfileData.WriteBinary(binWriter);
    }

    #region Profile Data Accessor

    public ProfileData DataProfile
    {
        get { return m_ProfileData; }
    }

    #endregion

    public void AddProfileGamePlayed(bool aIsAWin)
    {
        // Played always grows by one, won only on a win; both are saved locally before any cloud
        // post.
        ++m_ProfileData.m_GamePlayed;
        if (aIsAWin == true)
            ++m_ProfileData.m_GameWon;

        // To avoid inconsistency.
        if (m_ProfileData.m_GamePlayed < m_ProfileData.m_GameWon)
            m_ProfileData.m_GamePlayed = m_ProfileData.m_GameWon;

        m_ProfileData.m_IsLastGameWon = aIsAWin;

        m_ProfileStorageFile.Save();

        // Cloud posts happen only while logged in; a logged-out game is counted only in the local
        // file.
        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            m_SaveGameCloud.PostSingleData(SaveGameCloud.SaveGameCloudKey.PROFILE_GAME_PLAYED, m_ProfileData.m_GamePlayed);
            m_SaveGameCloud.PostSingleData(SaveGameCloud.SaveGameCloudKey.PROFILE_GAME_WON, m_ProfileData.m_GameWon);
        }
    }

    public void AddProfileLifeTimePts(int aLifeTimePts)
    {
        // Adds the value as given, so a negative argument lowers the lifetime total.
        m_ProfileData.m_LifeTimePts += aLifeTimePts;
        m_ProfileStorageFile.Save();

        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            m_SaveGameCloud.PostSingleData(SaveGameCloud.SaveGameCloudKey.PROFILE_LIFE_TIME_PTS, m_ProfileData.m_LifeTimePts);
        }
    }

    public void AddProfileTotalRoads()
    {
        // Each call counts exactly one road; the local save comes before the cloud post.
        ++m_ProfileData.m_TotalRoads;
        m_ProfileStorageFile.Save();

        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            m_SaveGameCloud.PostSingleData(SaveGameCloud.SaveGameCloudKey.PROFILE_TOTAL_ROADS, m_ProfileData.m_TotalRoads);
        }
    }

    public void AddProfileTotalCastles()
    {
        // Same pattern as roads: increment by one, save locally, post if logged in.
        ++m_ProfileData.m_TotalCastles;
        m_ProfileStorageFile.Save();

        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            m_SaveGameCloud.PostSingleData(SaveGameCloud.SaveGameCloudKey.PROFILE_TOTAL_CASTLES, m_ProfileData.m_TotalCastles);
        }
    }

    public void AddProfileAbbeys()
    {
        // Same increment-save-post pattern, posting the abbey total.
        ++m_ProfileData.m_TotalAbbeys;
        m_ProfileStorageFile.Save();

        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            m_SaveGameCloud.PostSingleData(SaveGameCloud.SaveGameCloudKey.PROFILE_TOTAL_ABBEYS, m_ProfileData.m_TotalAbbeys);
        }
    }

    public void SaveFavoriteColor(int aColorsIndex)
    {
        // An unchanged color returns early, which avoids both the file write and the cloud post.
        if (m_ProfileData.m_FavoriteColor == aColorsIndex)
        {
            return;
        }

        m_ProfileData.m_FavoriteColor = aColorsIndex;
        m_ProfileStorageFile.Save();
        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            m_SaveGameCloud.PostSingleData(SaveGameCloud.SaveGameCloudKey.PROFILE_FAVORIT_COLOR, m_ProfileData.m_FavoriteColor);
        }
    }

    /// <summary>
    /// Kept only locally; unlike the counters, it is never posted to the cloud.
    /// </summary>
    public void SaveOfflinePlayerName(string aOfflinePlayerName)
    {
        m_ProfileData.m_OfflinePlayerName = aOfflinePlayerName;
        m_ProfileStorageFile.Save();
    }

    public void SaveProfile()
    {
        m_ProfileStorageFile.Save();
    }

    /// <summary>
    /// Posts the whole profile instead of one key, and does nothing while logged out.
    /// </summary>
    public void SaveProfileCloudData()
    {
        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            m_SaveGameCloud.PostProfileData();
        }
    }

    /// <summary>
    /// Lets other code push any single cloud key, with the same login check the profile counters
    /// use.
    /// </summary>
    public void PostSingleDataToCloud(SaveGameCloud.SaveGameCloudKey aCloudKey, int aData)
    {
        if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            m_SaveGameCloud.PostSingleData(aCloudKey, aData);
        }
    }

    public void SaveRateMyAppPopupResult(bool aShouldWeShowAgain)
    {
        // On "later", records the games-played count and the current time as the long from
        // DateTime.ToBinary, so a later check can measure games and time since this prompt.
        if (aShouldWeShowAgain == true)
        {
            m_ProfileData.m_ShouldRatePopupBeShownLater = true;
            m_ProfileData.m_NbGamesPlayedLastTimeRatePopupShown = m_ProfileData.m_GamePlayed;
            m_ProfileData.m_LastTimeRatePopupDisplayed = System.DateTime.Now.ToBinary();
        }
        else
        {
            // On "never", only the show flag is cleared; the later-related fields keep their
            // earlier values.
            m_ProfileData.m_ShouldRatePopupBeShown = false;
        }

        m_ProfileStorageFile.Save();
    }

    #endregion

    #region Local SaveGame API

    /// <summary>
    /// Read-only pass-through to the save-game manager's count.
    /// </summary>
    public int LocalSaveGameCount
    {
        get { return m_SaveGameDataManager.LocalSaveGameCount; }
    }

    public Dictionary<string, SaveGameDataManager.SaveGameStruct> SaveGameList
    {
        get { return m_SaveGameDataManager.SaveGameList; }
    }

    public void CreateSaveGame(int aPlayerCount, string aGameName)
    {
        m_SaveGameDataManager.CreateSaveGame(aPlayerCount, aGameName);
    }

    /// <summary>
    /// By default this clears CurrentSaveGame after writing; pass false to keep the current
    /// save-game name set.
    /// </summary>
    public void SaveGame(string aFileName, string aData, bool aResetSaveGamePath = true)
    {
        m_SaveGameDataManager.SaveGame(aFileName, aData);
        if (aResetSaveGamePath == true)
            m_SaveGameDataManager.CurrentSaveGame = string.Empty;
    }

    public void DeleteSaveGame(string aFileName)
    {
        m_SaveGameDataManager.DeleteSaveGame(aFileName);
    }


    public string CurrentSaveGame
    {
        get { return m_SaveGameDataManager.CurrentSaveGame; }
        set { m_SaveGameDataManager.CurrentSaveGame = value; }
    }

    /// <summary>
    /// Looks up the slot's stored info by file name through the save-game manager.
    /// </summary>
    public SaveGameDataManager.SaveGameStruct GetSaveGameStructInfo(string aFileName)
    {
        return m_SaveGameDataManager.FindSaveGameInfo(aFileName);
    }
    #endregion

    #region Achievements Data 

    private void AchievementsDataLoading(StorageFile storageFile, BinaryReader binReader, int version)
    {
        // Achievement load follows the same replace-with-returned-object pattern.
        m_AchievementsData = m_AchievementsData.ReadBinary(binReader, version);
    }

    private void AchievementsDataSaving(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_AchievementsData.WriteBinary(binWriter);
    }

    /// <summary>
    /// Resetting callback for achievements: sets every tracked achievement counter to 0 and writes
    /// the result.
    /// </summary>
    private void AchievementsDataReseting(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_AchievementsData.m_WelcomeWagon = 0;
        m_AchievementsData.m_TheVillageMeeple = 0;
        m_AchievementsData.m_LoyalSubject = 0;
        m_AchievementsData.m_WellMet = 0;
        m_AchievementsData.m_HearYeHearYe = 0;
        m_AchievementsData.m_KnightInShiningArmor = 0;
        m_AchievementsData.m_NobleOfTheCourt = 0;
        m_AchievementsData.m_TileProdigy = 0;
        m_AchievementsData.m_FarmerFrenzy = 0;
        m_AchievementsData.m_UnderConstruction = 0;
        m_AchievementsData.m_MakingConnections = 0;
        m_AchievementsData.m_AHigherCalling = 0;
        m_AchievementsData.m_RoyalRumble = 0;
        m_AchievementsData.m_TheLongandWindingRoad = 0;
        m_AchievementsData.m_Metropolis = 0;
        m_AchievementsData.m_SmellTheRoses = 0;
        m_AchievementsData.m_YouAreAWhizArd = 0;
        m_AchievementsData.m_HostileTakeover = 0;
        m_AchievementsData.m_HatchingAPlot = 0;
        m_AchievementsData.m_JustAroundTheRiverBend = 0;
        m_AchievementsData.m_Pious = 0;
        m_AchievementsData.m_BedAndBreakfast = 0;
        m_AchievementsData.m_ChurchSndState = 0;
        m_AchievementsData.m_SizeMatters = 0;
        m_AchievementsData.m_ShieldsUp = 0;
        m_AchievementsData.m_PigHerder = 0;
        m_AchievementsData.m_Builder = 0;
        m_AchievementsData.m_WineTrader = 0;
        m_AchievementsData.m_ClothTrader = 0;
        m_AchievementsData.m_WheatTrader = 0;
        m_AchievementsData.m_UltimateTrader = 0;
        m_AchievementsData.m_DragonFood = 0;
        m_AchievementsData.m_Sacrifice = 0;
        m_AchievementsData.m_FairyWings = 0;
        m_AchievementsData.m_MagicalBodyguard = 0;
        m_AchievementsData.m_CityGodmother = 0;
        m_AchievementsData.m_MagicalPortal = 0;
        m_AchievementsData.m_Banishment = 0;
        m_AchievementsData.m_FallBack = 0;
        m_AchievementsData.m_RoyalAcquisition = 0;
        m_AchievementsData.m_GingerbreadHouse = 0;
        m_AchievementsData.m_HolidayRun = 0;
        m_AchievementsData.m_PickingUpTheCrumbs = 0;
        m_AchievementsData.m_CrumbTastic = 0;
        m_AchievementsData.m_ATastyTreat = 0;

        m_AchievementsData.WriteBinary(binWriter);
    }

    #region Achievements Data Accessor

    public AchievementsData DataAchievements
    {
        get { return m_AchievementsData; }
    }

    #endregion

    public void SaveAchievement()
    {
        m_AchievementsStorageFile.Save();
    }

    /// <summary>
    /// Resets the local achievement file through its registered resetting callback; nothing is
    /// posted to the cloud here.
    /// </summary>
    public void ResetAchievementData()
    {
        m_AchievementsStorageFile.Reset();
    }

    public void SetAchievementData(AchievementList aAward, int aValue)
    {
        // The data object applies the goal value itself; the whole achievement set is then
        // written.
        m_AchievementsData.SetAchievementGoal(aAward, aValue);
        m_AchievementsStorageFile.Save();
    }


    #endregion

    #region IAP Store Data 

    private void IAPStoreDataLoading(StorageFile storageFile, BinaryReader binReader, int version)
    {
        // Store-purchase load follows the same replace-with-returned-object pattern.
        m_IAPStoreData = m_IAPStoreData.ReadBinary(binReader, version);
    }

    private void IAPStoreDataSaving(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_IAPStoreData.WriteBinary(binWriter);
    }

    /// <summary>
    /// Resetting callback for store purchases: clears the purchase flags listed here and writes the
    /// result.
    /// </summary>
    private void IAPStoreDataReseting(StorageFile storageFile, BinaryWriter binWriter)
    {
        m_IAPStoreData.m_Android_Buy_Abbot = false;
        m_IAPStoreData.m_IOS_Buy_Abbot = false;
        m_IAPStoreData.m_Android_Buy_River = false;
        m_IAPStoreData.m_IOS_Buy_River = false;
        m_IAPStoreData.m_Android_Buy_InnsNCath = false;
        m_IAPStoreData.m_IOS_Buy_InnsNCath = false;
        m_IAPStoreData.m_Android_Buy_TradersNBuilders = false;
        m_IAPStoreData.m_IOS_Buy_TradersNBuilders = false;
        m_IAPStoreData.m_Android_Buy_PrincessNDrangon = false;
        m_IAPStoreData.m_IOS_Buy_PrincessNDrangon = false;
        m_IAPStoreData.m_Steam_Buy_Abbot = false;
        m_IAPStoreData.m_Steam_Buy_River = false;
        m_IAPStoreData.m_Steam_Buy_InnsNCath = false;
        m_IAPStoreData.m_IOS_Buy_TradersNBuilders = false;
        m_IAPStoreData.m_Steam_Buy_PrincessNDragon = false;

        m_IAPStoreData.WriteBinary(binWriter);
    }

    #region IAP Store Data Accessor

    public IAPStoreData DataIAPStore
    {
        get { return m_IAPStoreData; }
    }

    #endregion

    /// <summary>
    /// Persists purchase flags that callers set on the object returned by DataIAPStore.
    /// </summary>
    public void SaveIAPStore()
    {
        m_IAPStoreStorageFile.Save();
    }


    #endregion

    #region Cloud Data 
    /// <summary>
    /// Resets local profile and achievements to defaults. Then, only if a private access token
    /// exists, posts all data, now those defaults, to the cloud, with PostCloudDataCallback as the
    /// completion handler.
    /// </summary>
    public void ResetCloudData()
    {
        m_ProfileStorageFile.Reset();
        m_AchievementsStorageFile.Reset();

        if (RestAPIManager.RestAPI.HasPrivateAccessToken)
        {
            m_SaveGameCloud.PostAllData(PostCloudDataCallback);
        }
    }

    public void PostCloudDataCallback(bool aSuccess)
    {
        // A result that arrives after logout is ignored.
        if (!MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            return;
        }

        if (aSuccess == true)
        {
            // Achievements are refreshed only after a successful post; a failed post changes
            // nothing locally.
            MonoSingleton<AchievementManager>.Instance.UpdateAchievement();
        }
    }

    /// <summary>
    /// Does nothing while logged out; otherwise posts the current achievement data.
    /// </summary>
    public void SaveAchievementCloudData()
    {
        if (!MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
        {
            return;
        }

        m_SaveGameCloud.PostAchievementData();
    }

    #endregion

    #region Init 

    /// <summary>
    /// The order matters. The cloud and save-game managers come first, then the data objects, then
    /// the storage files that read each object's CurVersion, then the encryption settings, and
    /// loading comes last.
    /// </summary>
    protected override void Init()
    {
        // Init Save Game Cloud
        m_SaveGameCloud = new SaveGameCloud();

        // Init Savegame Manager
        m_SaveGameDataManager = new SaveGameDataManager();
        m_SaveGameDataManager.Init(SUB_PATH);

        // Init data on register conf structure
        m_SettingData = new SettingsData();
        m_LoginData = new LoginData();
        m_ProfileData = new ProfileData();
        m_AchievementsData = new AchievementsData();
        m_IAPStoreData = new IAPStoreData();
        m_GamePrefsData = new GamePrefsData();

        // Must follow the data allocation above, because each StorageFile is built with its data
        // object's CurVersion.
        MakeStorageFile();

        // The static encryption settings are applied before any load, since LoadStorageFile
        // compares them with each file's stored flag.
        m_SettingsStorageFile.Encrypted = m_IsEncrypted;
        m_SettingsStorageFile.Passkey = m_Passkey;

        m_LoginStorageFile.Encrypted = m_IsEncrypted;
        m_LoginStorageFile.Passkey = m_Passkey;

        m_ProfileStorageFile.Encrypted = m_IsEncrypted;
        m_ProfileStorageFile.Passkey = m_Passkey;

        m_AchievementsStorageFile.Encrypted = m_IsEncrypted;
        m_AchievementsStorageFile.Passkey = m_Passkey;

        m_IAPStoreStorageFile.Encrypted = m_IsEncrypted;
        m_IAPStoreStorageFile.Passkey = m_Passkey;

        m_GamePrefsStorageFile.Encrypted = m_IsEncrypted;
        m_GamePrefsStorageFile.Passkey = m_Passkey;

        // Each file loads independently, so a corrupt or missing file is reset on its own without
        // affecting the others.
        LoadStorageFile(m_SettingsStorageFile);
        LoadStorageFile(m_LoginStorageFile);
        LoadStorageFile(m_ProfileStorageFile);
        LoadStorageFile(m_AchievementsStorageFile);
        LoadStorageFile(m_IAPStoreStorageFile);
        LoadStorageFile(m_GamePrefsStorageFile);

        // Starts the readiness coroutine after all files have been loaded.
        StartCoroutine(WaitAllManagerIsReady());
    }

    protected override IEnumerator WaitAllManagerIsReady()
    {
        // Only waits on the base class readiness; it adds no steps of its own.
        yield return base.WaitAllManagerIsReady();
    }

    /// <summary>
    /// A missing file is reset to defaults. A file whose stored encryption flag equals the
    /// configured one loads normally. Otherwise it is loaded with the old-format encryption
    /// settings, after which the file's encryption is switched off with an empty passkey, so its
    /// next Save writes it unencrypted. Any exception replaces the contents with defaults.
    /// </summary>
    private void LoadStorageFile(StorageFile aStorageFile)
    {
        try
        {
            if (!aStorageFile.Exists())
            {
                aStorageFile.Reset();
                return;
            }

            if (aStorageFile.ReadIsEncrypted() == aStorageFile.Encrypted)
            {
                aStorageFile.Load();
            }
            else
            {
                // Both outcomes of this check apply the same old-format settings before loading
                // and clear encryption afterwards.
                if (aStorageFile.ReadIsEncrypted())
                {
                    aStorageFile.Encrypted = m_OldEpicIsEncrypted;
                    aStorageFile.Passkey = m_OldEpicPasskey;

                    aStorageFile.Load();

                    aStorageFile.Encrypted = false;
                    aStorageFile.Passkey = "";
                }
                else
                {
                    aStorageFile.Encrypted = m_OldEpicIsEncrypted;
                    aStorageFile.Passkey = m_OldEpicPasskey;

                    aStorageFile.Load();

                    aStorageFile.Encrypted = false;
                    aStorageFile.Passkey = "";
                }
            }
        }
        catch (Exception)
        {
            // Logs the file name, then resets; the earlier contents of that file are replaced by
            // defaults.
            Debug.LogError("IglooSaveGameManager - Reseting corrupted file : " + aStorageFile.FileName);
            aStorageFile.Reset();
        }
    }
    /// <summary>
    /// Every file shares the same sub-path and pairs its own file name and current data version
    /// with its loading, saving and resetting callbacks, in that order.
    /// </summary>
    private void MakeStorageFile()
    {
        m_SettingsStorageFile = new StorageFile(SUB_PATH, SAVE_SETTINGS_FILENAME, m_SettingData.CurVersion,
            new System.Action<StorageFile, BinaryReader, int>(SettingsDataLoading),
            new System.Action<StorageFile, BinaryWriter>(SettingsDataSaving),
            new System.Action<StorageFile, BinaryWriter>(SettingsDataReseting));

        m_LoginStorageFile = new StorageFile(SUB_PATH, SAVE_LOGIN_FILENAME, m_LoginData.CurVersion,
            new System.Action<StorageFile, BinaryReader, int>(LoginDataLoading),
            new System.Action<StorageFile, BinaryWriter>(LoginDataSaving),
            new System.Action<StorageFile, BinaryWriter>(LoginDataReseting));

        m_ProfileStorageFile = new StorageFile(SUB_PATH, SAVE_PROFILE_FILENAME, m_ProfileData.CurVersion,
            new System.Action<StorageFile, BinaryReader, int>(ProfileDataLoading),
            new System.Action<StorageFile, BinaryWriter>(ProfileDataSaving),
            new System.Action<StorageFile, BinaryWriter>(ProfileDataReseting));

        m_AchievementsStorageFile = new StorageFile(SUB_PATH, SAVE_ACHIEVEMENT_FILENAME, m_AchievementsData.CurVersion,
            new System.Action<StorageFile, BinaryReader, int>(AchievementsDataLoading),
            new System.Action<StorageFile, BinaryWriter>(AchievementsDataSaving),
            new System.Action<StorageFile, BinaryWriter>(AchievementsDataReseting));

        m_IAPStoreStorageFile = new StorageFile(SUB_PATH, SAVE_IAPSTORE_FILENAME, m_IAPStoreData.CurVersion,
            new System.Action<StorageFile, BinaryReader, int>(IAPStoreDataLoading),
            new System.Action<StorageFile, BinaryWriter>(IAPStoreDataSaving),
            new System.Action<StorageFile, BinaryWriter>(IAPStoreDataReseting));

        m_GamePrefsStorageFile = new StorageFile(SUB_PATH, SAVE_GAME_PREFS_FILENAME, m_GamePrefsData.CurVersion,
            new System.Action<StorageFile, BinaryReader, int>(GamePrefsDataLoading),
            new System.Action<StorageFile, BinaryWriter>(GamePrefsDataSaving),
            new System.Action<StorageFile, BinaryWriter>(GamePrefsDataReseting));
    }
    #endregion
}
