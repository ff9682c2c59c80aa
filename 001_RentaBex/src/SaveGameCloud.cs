/*
 * Keeps the local profile counters and achievement counters in step with a per-user game-data
 * record on a REST service. Outgoing payloads are built by hand as JSON objects: the keys are
 * SaveGameCloudKey names and the values are quoted strings. A payload holds one key, the profile
 * set, the achievement set or both. GetCloudData fetches the remote record. On success,
 * OnGetGameDataSuccess either uploads everything when the server has nothing, or runs
 * SynchronizeData, which merges each field through DataCheck, saves adopted values and posts back
 * what the server lacks. One shared callback field reports the outcome of a post.
 */
using System.Collections.Generic;

public class SaveGameCloud
{
    /// <summary>
    /// Merge rule for one field in DataCheck: INCREMENTAL keeps the larger of local and remote and
    /// uploads the local value when it is larger. NO_CHECK takes the remote value whenever the two
    /// differ and uploads the local value only when the key is missing remotely.
    /// </summary>
    public enum DATACHECK
    {
        NO_CHECK,
        INCREMENTAL
    };
    /// <summary>
    /// Built up by DataCheck during one SynchronizeData pass as comma-terminated "KEY": "value",
    /// fragments. SynchronizeData empties it first and wraps it in braces before posting.
    /// </summary>
    private string m_ToSend = string.Empty;
    /// <summary>
    /// Set when any remote value was adopted, so SynchronizeData writes profile and achievements to
    /// local storage once at the end rather than once per field.
    /// </summary>
    private bool m_ToSave = false;
    /// <summary>
    /// Remembered from GetCloudData until a fetch succeeds for a signed-in user; then
    /// OnGetGameDataSuccess clears it and triggers the achievement update after the merge.
    /// </summary>
    private bool m_UpdateAchievement = false;
    /// <summary>
    /// Only one callback is held. Each Post method overwrites it, and PostData called from
    /// SynchronizeData sets it to null. The success or error handler of a request in flight calls
    /// whatever is stored when that request completes.
    /// </summary>
    private System.Action<bool> m_PostCallback = null;

    /// <summary>
    /// Member names become JSON keys through ToString, both when posting and when looking up
    /// fetched data, so renaming a member changes the key on the wire; the numeric enum values are
    /// never sent.
    /// </summary>
    public enum SaveGameCloudKey
    {
        PROFILE_GAME_PLAYED,
        PROFILE_GAME_WON,
        PROFILE_LIFE_TIME_PTS,
        PROFILE_TOTAL_ROADS,
        PROFILE_TOTAL_CASTLES,
        PROFILE_TOTAL_ABBEYS,
        PROFILE_FAVORIT_COLOR,
        A_WELCOME_WAGON,
        A_THE_VILLAGE_MEEPLE,
        A_LOYAL_SUBJECT,
        A_WELL_MET,
        A_HEAR_YE_HEAR_YE,
        A_KNIGHT_IN_SHINING_ARMOR,
        A_NOBLE_OF_THE_COURT,
        A_TILE_PRODIGY,
        A_FARMER_FRENZY,
        A_UNDER_CONSTRUCTION,
        A_MAKING_CONNECTIONS,
        A_A_HIGHER_CALLING,
        A_ROYAL_RUMBLE,
        A_THE_LONG_AND_WINDING_ROAD,
        A_METROPOLIS,
        A_SMELL_THE_ROSES,
        A_YOU_ARE_A_WHIZ_ARD,
        A_HOSTILE_TAKEOVER,
        A_HATCHING_A_PLOT,
        A_JUST_AROUND_THE_RIVER_BEND,
        A_PIOUS,
        A_BED_AND_BREAKFAST,
        A_CHURCH_AND_STATE,
        A_SIZE_MATTERS,
        A_SHIELDS_UP,
        A_PIG_HERDER,
        A_BUILDER,
        A_WINE_TRADER,
        A_CLOTH_TRADER,
        A_WHEAT_TRADER,
        A_ULTIMATE_TRADER,
        A_DRAGON_FOOD,
        A_SACRIFICE,
        A_FAIRY_WINGS,
        A_MAGICAL_BODYGUARD,
        A_CITY_GODMOTHER,
        A_MAGIC_PORTAL,
        A_BANISHMENT,
        A_FALL_BACK,
        A_ROYAL_ACQUISITION,
        A_GINGERBREAD_HOUSE,
        A_HOLIDAY_RUN,
        A_PICKING_UP_THE_CRUMBS,
        A_CRUMB_TASTIC,
        A_A_TASTY_TREAT,
        LAST
    };

    /// <summary>
    /// Returns the seven profile counters as JSON members. The favorite color goes last, without a
    /// trailing comma, so the object closes cleanly. With aDataOnly true the braces are left off so
    /// MakeAllCloudData can splice the members into a larger object.
    /// </summary>
    private string MakeProfileCloudData(bool aDataOnly = false)
    {
        var profileData = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile;
        string data = string.Empty;

        if (!aDataOnly)
        {
            data = "{";
        }
       

        data += MakeCloudData(SaveGameCloudKey.PROFILE_GAME_PLAYED, profileData.m_GamePlayed);
        data += MakeCloudData(SaveGameCloudKey.PROFILE_GAME_WON, profileData.m_GameWon);
        data += MakeCloudData(SaveGameCloudKey.PROFILE_LIFE_TIME_PTS, profileData.m_LifeTimePts);
        data += MakeCloudData(SaveGameCloudKey.PROFILE_TOTAL_ROADS, profileData.m_TotalRoads);
        data += MakeCloudData(SaveGameCloudKey.PROFILE_TOTAL_CASTLES, profileData.m_TotalCastles);
        data += MakeCloudData(SaveGameCloudKey.PROFILE_TOTAL_ABBEYS, profileData.m_TotalAbbeys);
        data += MakeCloudData(SaveGameCloudKey.PROFILE_FAVORIT_COLOR, (int)profileData.m_FavoriteColor, true);

        if (!aDataOnly)
        {
            data += "}";
        }
        return data;
    }

    /// <summary>
    /// Same shape as MakeProfileCloudData, for the achievement counters. A_A_TASTY_TREAT is written
    /// last with aIsLast so no comma comes before the closing brace. Any new entry must go before
    /// it or take over that flag.
    /// </summary>
    private string MakeAchievementCloudData(bool aDataOnly = false)
    {
        var achData = MonoSingleton<IglooSaveGameManager>.Instance.DataAchievements;
        string data = string.Empty;

        if (!aDataOnly)
        {
            data = "{";
        }

        data += MakeCloudData(SaveGameCloudKey.A_A_HIGHER_CALLING, achData.m_AHigherCalling);
        data += MakeCloudData(SaveGameCloudKey.A_BED_AND_BREAKFAST, achData.m_BedAndBreakfast);
        data += MakeCloudData(SaveGameCloudKey.A_CHURCH_AND_STATE, achData.m_ChurchSndState);
        data += MakeCloudData(SaveGameCloudKey.A_FARMER_FRENZY, achData.m_FarmerFrenzy);
        data += MakeCloudData(SaveGameCloudKey.A_HATCHING_A_PLOT, achData.m_HatchingAPlot);
        data += MakeCloudData(SaveGameCloudKey.A_HEAR_YE_HEAR_YE, achData.m_HearYeHearYe);
        data += MakeCloudData(SaveGameCloudKey.A_HOSTILE_TAKEOVER, achData.m_HostileTakeover);
        data += MakeCloudData(SaveGameCloudKey.A_JUST_AROUND_THE_RIVER_BEND, achData.m_JustAroundTheRiverBend);
        data += MakeCloudData(SaveGameCloudKey.A_KNIGHT_IN_SHINING_ARMOR, achData.m_KnightInShiningArmor);
        data += MakeCloudData(SaveGameCloudKey.A_LOYAL_SUBJECT, achData.m_LoyalSubject);
        data += MakeCloudData(SaveGameCloudKey.A_MAKING_CONNECTIONS, achData.m_MakingConnections);
        data += MakeCloudData(SaveGameCloudKey.A_METROPOLIS, achData.m_Metropolis);
        data += MakeCloudData(SaveGameCloudKey.A_NOBLE_OF_THE_COURT, achData.m_NobleOfTheCourt);
        data += MakeCloudData(SaveGameCloudKey.A_PIOUS, achData.m_Pious);
        data += MakeCloudData(SaveGameCloudKey.A_ROYAL_RUMBLE, achData.m_RoyalRumble);
        data += MakeCloudData(SaveGameCloudKey.A_SHIELDS_UP, achData.m_ShieldsUp);
        data += MakeCloudData(SaveGameCloudKey.A_SIZE_MATTERS, achData.m_SizeMatters);
        data += MakeCloudData(SaveGameCloudKey.A_SMELL_THE_ROSES, achData.m_SmellTheRoses);
        data += MakeCloudData(SaveGameCloudKey.A_THE_LONG_AND_WINDING_ROAD, achData.m_TheLongandWindingRoad);
        data += MakeCloudData(SaveGameCloudKey.A_THE_VILLAGE_MEEPLE, achData.m_TheVillageMeeple);
        data += MakeCloudData(SaveGameCloudKey.A_TILE_PRODIGY, achData.m_TileProdigy);
        data += MakeCloudData(SaveGameCloudKey.A_UNDER_CONSTRUCTION, achData.m_UnderConstruction);
        data += MakeCloudData(SaveGameCloudKey.A_WELCOME_WAGON, achData.m_WelcomeWagon);
        data += MakeCloudData(SaveGameCloudKey.A_WELL_MET, achData.m_WellMet);
        data += MakeCloudData(SaveGameCloudKey.A_YOU_ARE_A_WHIZ_ARD, achData.m_YouAreAWhizArd);
        data += MakeCloudData(SaveGameCloudKey.A_PIG_HERDER, achData.m_PigHerder);
        data += MakeCloudData(SaveGameCloudKey.A_BUILDER, achData.m_Builder);
        data += MakeCloudData(SaveGameCloudKey.A_WINE_TRADER, achData.m_WineTrader);
        data += MakeCloudData(SaveGameCloudKey.A_CLOTH_TRADER, achData.m_ClothTrader);
        data += MakeCloudData(SaveGameCloudKey.A_WHEAT_TRADER, achData.m_WheatTrader);
        data += MakeCloudData(SaveGameCloudKey.A_ULTIMATE_TRADER, achData.m_UltimateTrader);
        data += MakeCloudData(SaveGameCloudKey.A_DRAGON_FOOD, achData.m_DragonFood);
        data += MakeCloudData(SaveGameCloudKey.A_SACRIFICE, achData.m_Sacrifice);
        data += MakeCloudData(SaveGameCloudKey.A_FAIRY_WINGS, achData.m_FairyWings);
        data += MakeCloudData(SaveGameCloudKey.A_MAGICAL_BODYGUARD, achData.m_MagicalBodyguard);
        data += MakeCloudData(SaveGameCloudKey.A_CITY_GODMOTHER, achData.m_CityGodmother);
        data += MakeCloudData(SaveGameCloudKey.A_MAGIC_PORTAL, achData.m_MagicalPortal);
        data += MakeCloudData(SaveGameCloudKey.A_BANISHMENT, achData.m_Banishment);
        data += MakeCloudData(SaveGameCloudKey.A_FALL_BACK, achData.m_FallBack);
        data += MakeCloudData(SaveGameCloudKey.A_ROYAL_ACQUISITION, achData.m_RoyalAcquisition);
        data += MakeCloudData(SaveGameCloudKey.A_GINGERBREAD_HOUSE, achData.m_GingerbreadHouse);
        data += MakeCloudData(SaveGameCloudKey.A_HOLIDAY_RUN, achData.m_HolidayRun);
        data += MakeCloudData(SaveGameCloudKey.A_PICKING_UP_THE_CRUMBS, achData.m_PickingUpTheCrumbs);
        data += MakeCloudData(SaveGameCloudKey.A_CRUMB_TASTIC, achData.m_CrumbTastic);
        data += MakeCloudData(SaveGameCloudKey.A_A_TASTY_TREAT, achData.m_ATastyTreat, true);

        if (!aDataOnly)
        {
            data += "}";
        }

        return data;
    }

    /// <summary>
    /// Joins the two data-only fragments into one object. The explicit comma is needed because the
    /// profile fragment ends at PROFILE_FAVORIT_COLOR without one, and the achievement fragment
    /// starts directly with its first member.
    /// </summary>
    private string MakeAllCloudData()
    {
        string data = string.Empty;
        
        data = "{";

        data += MakeProfileCloudData(true);
        data += ",";
        data += MakeAchievementCloudData(true);
        data += "}";

        return data;
    }

    /// <summary>
    /// Bool values pass through string.Format and appear as "True" or "False" inside the quotes.
    /// </summary>
    private string MakeCloudData(SaveGameCloudKey aKey, bool aData, bool aIsLast = false)
    {
        string data = string.Format("\"{0}\": \"{1}\"", aKey.ToString(), aData);

        if (!aIsLast)
        {
            data += ",";
        }
        return data;
    }

    /// <summary>
    /// Example: PROFILE_GAME_WON with 3 gives "PROFILE_GAME_WON": "3", and the trailing comma is
    /// dropped only when aIsLast is true.
    /// </summary>
    private string MakeCloudData(SaveGameCloudKey aKey, int aData, bool aIsLast = false)
    {
        string data = string.Format("\"{0}\": \"{1}\"", aKey.ToString(), aData);

        if (!aIsLast)
        {
            data += ",";
        }
        return data;
    }

    public void PostSingleData(SaveGameCloudKey aKey, int aData, System.Action<bool> aPostCallback = null)
    {
        m_PostCallback = aPostCallback;
        // aIsLast true keeps a trailing comma out of the single-member object.
        var str = "{" + MakeCloudData(aKey, aData, true) + "}";
        PostCloudData(str);
    }

    /// <summary>
    /// Each Post method stores its callback before sending, because the PostCloudData handlers read
    /// the field only when the request finishes.
    /// </summary>
    public void PostProfileData(System.Action<bool> aPostCallback = null)
    {
        m_PostCallback = aPostCallback;
        var str = MakeProfileCloudData();
        PostCloudData(str);
    }

    public void PostAchievementData(System.Action<bool> aPostCallback = null)
    {
        m_PostCallback = aPostCallback;
        var str = MakeAchievementCloudData();
        PostCloudData(str);
    }

    public void PostAllData(System.Action<bool> aPostCallback = null)
    {
        m_PostCallback = aPostCallback;
        var str = MakeAllCloudData();
        PostCloudData(str);
    }

    /// <summary>
    /// Sends an already built JSON string as is. SynchronizeData calls it with no callback, which
    /// clears any callback stored by an earlier post.
    /// </summary>
    public void PostData(string aData, System.Action<bool> aPostCallback = null)
    {
        m_PostCallback = aPostCallback;
        PostCloudData(aData);
    }

    /// <summary>
    /// Starts the asynchronous fetch. Only the success path continues into OnGetGameDataSuccess; on
    /// error the failure is logged and nothing is merged or updated.
    /// </summary>
    public void GetCloudData(bool aUpdateAchievement = false)
    {
        if (ApplicationManager.useDebugLog)
        {
            UnityEngine.Debug.Log("SaveGameCloud::GetCloudData and update achievement:" + aUpdateAchievement);
        }
        m_UpdateAchievement = aUpdateAchievement;

        var restManager = RestAPIManager.GameDataRestAPIModule;
        restManager.GetGameData((gameData) =>
        {
            OnGetGameDataSuccess(gameData);
        }, (error) => {
            UnityEngine.Debug.LogError(error.response != null ? error.response.error_description : null);
        });
    }

    /// <summary>
    /// Posts under profileData.lastSyncUserName rather than the current authenticated name, so that
    /// name must already be set, as SynchronizeData does before it posts. The stored callback
    /// receives true on success, or false after the error is logged.
    /// </summary>
    public void PostCloudData(string aGameData)
    {
        var profileData = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile;
        var restManager = RestAPIManager.GameDataRestAPIModule;
        restManager.PostGameData(profileData.lastSyncUserName, aGameData, () =>
        {
            if (m_PostCallback != null)
            {
                m_PostCallback(true);
            }
        }, (error) => {
            UnityEngine.Debug.LogError(error.response != null ? error.response.error_description : null);
            if (m_PostCallback != null)
            {
                m_PostCallback(false);
            }
        });
    }

    /// <summary>
    /// Merges a fetched record into local data field by field. It persists adopted values before
    /// uploading what the server lacks, so local storage already holds the merged state when the
    /// post goes out.
    /// </summary>
    private void SynchronizeData(Dictionary<string, object> aGameData)
    {
        // Reset so fragments or a save flag left over from an earlier pass are not carried into
        // this one.
        m_ToSend = string.Empty;
        m_ToSave = false;
        var profileData = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile;
        var achData = MonoSingleton<IglooSaveGameManager>.Instance.DataAchievements;

        // Profile counters use INCREMENTAL, while the favorite color uses NO_CHECK, so a differing
        // remote color overwrites the local one.
        DataCheck(ref profileData.m_GamePlayed, SaveGameCloudKey.PROFILE_GAME_PLAYED, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref profileData.m_GameWon, SaveGameCloudKey.PROFILE_GAME_WON, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref profileData.m_LifeTimePts, SaveGameCloudKey.PROFILE_LIFE_TIME_PTS, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref profileData.m_TotalCastles, SaveGameCloudKey.PROFILE_TOTAL_CASTLES, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref profileData.m_TotalAbbeys, SaveGameCloudKey.PROFILE_TOTAL_ABBEYS, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref profileData.m_TotalRoads, SaveGameCloudKey.PROFILE_TOTAL_ROADS, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref profileData.m_FavoriteColor, SaveGameCloudKey.PROFILE_FAVORIT_COLOR, aGameData, DATACHECK.NO_CHECK);

        DataCheck(ref achData.m_AHigherCalling, SaveGameCloudKey.A_A_HIGHER_CALLING, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_BedAndBreakfast, SaveGameCloudKey.A_BED_AND_BREAKFAST, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_ChurchSndState, SaveGameCloudKey.A_CHURCH_AND_STATE, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_FarmerFrenzy, SaveGameCloudKey.A_FARMER_FRENZY, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_HatchingAPlot, SaveGameCloudKey.A_HATCHING_A_PLOT, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_HearYeHearYe, SaveGameCloudKey.A_HEAR_YE_HEAR_YE, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_HostileTakeover, SaveGameCloudKey.A_HOSTILE_TAKEOVER, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_JustAroundTheRiverBend, SaveGameCloudKey.A_JUST_AROUND_THE_RIVER_BEND, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_KnightInShiningArmor, SaveGameCloudKey.A_KNIGHT_IN_SHINING_ARMOR, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_LoyalSubject, SaveGameCloudKey.A_LOYAL_SUBJECT, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_MakingConnections, SaveGameCloudKey.A_MAKING_CONNECTIONS, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_Metropolis, SaveGameCloudKey.A_METROPOLIS, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_NobleOfTheCourt, SaveGameCloudKey.A_NOBLE_OF_THE_COURT, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_Pious, SaveGameCloudKey.A_PIOUS, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_RoyalRumble, SaveGameCloudKey.A_ROYAL_RUMBLE, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_ShieldsUp, SaveGameCloudKey.A_SHIELDS_UP, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_SizeMatters, SaveGameCloudKey.A_SIZE_MATTERS, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_SmellTheRoses, SaveGameCloudKey.A_SMELL_THE_ROSES, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_TheLongandWindingRoad, SaveGameCloudKey.A_THE_LONG_AND_WINDING_ROAD, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_TheVillageMeeple, SaveGameCloudKey.A_THE_VILLAGE_MEEPLE, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_TileProdigy, SaveGameCloudKey.A_TILE_PRODIGY, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_UnderConstruction, SaveGameCloudKey.A_UNDER_CONSTRUCTION, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_WelcomeWagon, SaveGameCloudKey.A_WELCOME_WAGON, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_WellMet, SaveGameCloudKey.A_WELL_MET, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_YouAreAWhizArd, SaveGameCloudKey.A_YOU_ARE_A_WHIZ_ARD, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_PigHerder, SaveGameCloudKey.A_PIG_HERDER, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_Builder, SaveGameCloudKey.A_BUILDER, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_WineTrader, SaveGameCloudKey.A_WINE_TRADER, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_ClothTrader, SaveGameCloudKey.A_CLOTH_TRADER, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_WheatTrader, SaveGameCloudKey.A_WHEAT_TRADER, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_UltimateTrader, SaveGameCloudKey.A_ULTIMATE_TRADER, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_DragonFood, SaveGameCloudKey.A_DRAGON_FOOD, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_Sacrifice, SaveGameCloudKey.A_SACRIFICE, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_FairyWings, SaveGameCloudKey.A_FAIRY_WINGS, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_MagicalBodyguard, SaveGameCloudKey.A_MAGICAL_BODYGUARD, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_CityGodmother, SaveGameCloudKey.A_CITY_GODMOTHER, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_MagicalPortal, SaveGameCloudKey.A_MAGIC_PORTAL, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_Banishment, SaveGameCloudKey.A_BANISHMENT, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_FallBack, SaveGameCloudKey.A_FALL_BACK, aGameData, DATACHECK.INCREMENTAL);
        // Every achievement sent by MakeAchievementCloudData is merged here, so server values are
        // adopted locally and missing keys are queued for upload on sync.
        DataCheck(ref achData.m_RoyalAcquisition, SaveGameCloudKey.A_ROYAL_ACQUISITION, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_GingerbreadHouse, SaveGameCloudKey.A_GINGERBREAD_HOUSE, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_HolidayRun, SaveGameCloudKey.A_HOLIDAY_RUN, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_PickingUpTheCrumbs, SaveGameCloudKey.A_PICKING_UP_THE_CRUMBS, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_CrumbTastic, SaveGameCloudKey.A_CRUMB_TASTIC, aGameData, DATACHECK.INCREMENTAL);
        DataCheck(ref achData.m_ATastyTreat, SaveGameCloudKey.A_A_TASTY_TREAT, aGameData, DATACHECK.INCREMENTAL);

        // Set before PostData below, because PostCloudData sends under lastSyncUserName.
        profileData.lastSyncUserName = RestAPIManager.RestAPI.AuthenticatedUserName;

        if (m_ToSave)
        {
            m_ToSave = false;
            // Both stores are saved together because m_ToSave does not record which of them
            // changed.
            MonoSingleton<IglooSaveGameManager>.Instance.SaveProfile();
            MonoSingleton<IglooSaveGameManager>.Instance.SaveAchievement();
        }

        // Nothing is posted when every key was present remotely and no local value was ahead.
        if (!string.IsNullOrEmpty(m_ToSend))
        {
            // Drops the trailing comma of the last fragment: "A": "1","B": "2", becomes {"A":
            // "1","B": "2"} after the wrapping below.
            m_ToSend = m_ToSend.Remove(m_ToSend.Length - 1, 1);

            m_ToSend = "{" + m_ToSend + "}";

            PostData(m_ToSend);
        }
    }

    /// <summary>
    /// Compares one local int with the remote value stored under the key name, and updates aLocal
    /// through the reference. Remote values are parsed from their string form, so a non-integer
    /// value makes int.Parse throw and stops the merge of every later field.
    /// </summary>
    private void DataCheck(ref System.Int32 aLocal, SaveGameCloudKey aKey, Dictionary<string, object> aDict, DATACHECK check)
    {
        int remoteData = 0;

        if (aDict.ContainsKey(aKey.ToString()))
        {
            remoteData = int.Parse(aDict[aKey.ToString()].ToString());
        }
        else
        {
            // A key absent on the server is always queued for upload with the local value,
            // whatever the check mode, and the local value is left unchanged.
            m_ToSend += MakeCloudData(aKey, aLocal);
            return;
        }

        // Equal values need neither an upload nor a save.
        if (aLocal == remoteData)
        {
            return;
        }

        switch (check)
        {
            // Example: local 7 and remote 4 queue "KEY": "7", for upload; local 4 and remote 9 set
            // local to 9 and mark a save.
            case DATACHECK.INCREMENTAL:
                {
                    if (aLocal > remoteData)
                    {
                        m_ToSend += MakeCloudData(aKey, aLocal);
                    }

                    if (remoteData > aLocal)
                    {
                        m_ToSave = true;
                        aLocal = remoteData;
                    }
                }
                break;

            // The remote value wins whenever the two differ, but m_ToSave is not set here, so the
            // change is written to storage only if another field set the flag.
            case DATACHECK.NO_CHECK:
            default:
                {
                    aLocal = remoteData;
                }
                break;
        }
    }

    /// <summary>
    /// Handles the fetched record only while a user is still signed in. A null record means the
    /// server has nothing yet, so the full local set is uploaded; otherwise the two sides are
    /// merged.
    /// </summary>
    private void OnGetGameDataSuccess(Dictionary<string, object> gameData)
    {
        if (ApplicationManager.useDebugLog)
        {
            UnityEngine.Debug.Log("SaveGameCloud::OnGetGameDataSuccess");
        }

        // Returning here also leaves m_UpdateAchievement set, since the clear below is skipped.
        if (string.IsNullOrEmpty(RestAPIManager.RestAPI.AuthenticatedUserName))
        {
            if (ApplicationManager.useDebugLog)
            {
                UnityEngine.Debug.Log("SaveGameCloud::OnGetGameDataSuccess but user is no longer connected. Do nothing.");
            }


            return;
        }

        if (gameData == null)
        {
            UnityEngine.Debug.LogError("MakeAllCloudData->PostGameData : " + RestAPIManager.RestAPI.AuthenticatedUserName);
            // This upload calls the REST module directly with two arguments and never touches
            // m_PostCallback.
            RestAPIManager.GameDataRestAPIModule.PostGameData(RestAPIManager.RestAPI.AuthenticatedUserName, MakeAllCloudData());
            // Recorded after posting on this path, because it sends with the authenticated name
            // directly instead of going through PostCloudData.
            MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.lastSyncUserName = RestAPIManager.RestAPI.AuthenticatedUserName;
        }
        else
        {
            SynchronizeData(gameData);
        }

        // Runs after the merge so the achievement update sees the merged counters.
        if (m_UpdateAchievement)
        {
            m_UpdateAchievement = false;
            MonoSingleton<AchievementManager>.Instance.UpdateAchievement();
        }
    }
}
