/*
 * Debug cheats under the "Achievements" group that clear all achievement progress or write chosen
 * progress values. Both work through IglooSaveGameManager for stored and cloud data and through
 * AchievementManager for the in-game state, and both finish with UpdateAchievement. In
 * SetAchievementsData, each parameter is matched by position to one entry of the attribute's
 * default array, and a value of -1 leaves that achievement untouched.
 */
using Allalor.Igloo.CheatManager;
using allalor.screenmanager;
using UnityEngine;

public class Cheats_Achievements
{
    /// <summary>
    /// The confirmation flag defaults to false, so running the cheat with its defaults does
    /// nothing.
    /// </summary>
    [Cheat("Achievements", "Reset All Achievements", false, new object[] { false })]
    public static void RestAllAchievementsData(bool ConfirmationSecurity)
    {
        if (!ConfirmationSecurity)
            return;

        // Resets the saved data first, then writes it locally and to the cloud before the in-game
        // achievements are removed.
        MonoSingleton<IglooSaveGameManager>.Instance.ResetAchievementData();
        MonoSingleton<IglooSaveGameManager>.Instance.SaveAchievement();
        MonoSingleton<IglooSaveGameManager>.Instance.SaveAchievementCloudData();
        // Casts each integer from 0 through 45 to AchievementList and removes it.
        for (int i = 0; i < 46; ++i)
        {
            MonoSingleton<AchievementManager>.Instance.RemoveAchievement((AchievementList)i);
        }
        MonoSingleton<AchievementManager>.Instance.UpdateAchievement();
    }


    /// <summary>
    /// Forty-five defaults of -1, one for each parameter, so an untouched slot leaves its
    /// achievement unchanged.
    /// </summary>
    [Cheat("Achievements", "Set Specific Achievement", false, new object[] {
        -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
        -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
        -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
        -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
        -1, -1, -1, -1, -1 })]
    public static void SetAchievementsData(
        int A_HIGHER_CALLING,
        int BED_AND_BREAKFAST,
        int CHURCH_AND_STATE,
        int FARMER_FRENZY,
        int HATCHING_A_PLOT,
        int HEAR_YE_HEAR_YE,
        int HOSTILE_TAKEOVER,
        int JUST_AROUND_THE_RIVER_BEND,
        int KNIGHT_IN_SHINING_ARMOR,
        int LOYAL_SUBJECT,
        int MAKING_CONNECTIONS,
        int METROPOLIS,
        int NOBLE_OF_THE_COURT,
        int PIOUS,
        int ROYAL_RUMBLE,
        int SHIELDS_UP,
        int SIZE_MATTERS,
        int SMELL_THE_ROSES,
        int THE_LONG_AND_WINDING_ROAD,
        int THE_VILLAGE_MEEPLE,
        int TILE_PRODIGY,
        int UNDER_CONSTRUCTION,
        int WELCOME_WAGON,
        int WELL_MET,
        int YOU_ARE_A_WHIZ_ARD,
        int PIG_HERDER,
        int BUILDER,
        int WINE_TRADER,
        int CLOTH_TRADER,
        int WHEAT_TRADER,
        int ULTIMATE_TRADER,
        int DRAGON_FOOD,
        int SACRIFICE,
        int FAIRY_WINGS,
        int MAGICAL_BODYGUARD,
        int CITY_GODMOTHER,
        int MAGIC_PORTAL,
        int BANISHMENT,
        int FALL_BACK,
        int ROYAL_ACQUISITION,
        int GINGERBREAD_HOUSE,
        int HOLIDAY_RUN,
        int PICKING_UP_THE_CRUMBS,
        int CRUMB_TASTIC,
        int A_TASTY_TREAT
        )
    {
        //These needs to have the SAME ORDER !
        SetAward(AchievementList.A_HIGHER_CALLING, A_HIGHER_CALLING);
        SetAward(AchievementList.BED_AND_BREAKFAST, BED_AND_BREAKFAST);
        SetAward(AchievementList.CHURCH_AND_STATE, CHURCH_AND_STATE);
        SetAward(AchievementList.FARMER_FRENZY, FARMER_FRENZY);
        SetAward(AchievementList.HATCHING_A_PLOT, HATCHING_A_PLOT);
        SetAward(AchievementList.HEAR_YE_HEAR_YE, HEAR_YE_HEAR_YE);
        SetAward(AchievementList.HOSTILE_TAKEOVER, HOSTILE_TAKEOVER);
        SetAward(AchievementList.JUST_AROUND_THE_RIVER_BEND, JUST_AROUND_THE_RIVER_BEND);
        SetAward(AchievementList.KNIGHT_IN_SHINING_ARMOR, KNIGHT_IN_SHINING_ARMOR);
        SetAward(AchievementList.LOYAL_SUBJECT, LOYAL_SUBJECT);
        SetAward(AchievementList.MAKING_CONNECTIONS, MAKING_CONNECTIONS);
        SetAward(AchievementList.METROPOLIS, METROPOLIS);
        SetAward(AchievementList.NOBLE_OF_THE_COURT, NOBLE_OF_THE_COURT);
        SetAward(AchievementList.PIOUS, PIOUS);
        SetAward(AchievementList.ROYAL_RUMBLE, ROYAL_RUMBLE);
        SetAward(AchievementList.SHIELDS_UP, SHIELDS_UP);
        SetAward(AchievementList.SIZE_MATTERS, SIZE_MATTERS);
        SetAward(AchievementList.SMELL_THE_ROSES, SMELL_THE_ROSES);
        SetAward(AchievementList.THE_LONG_AND_WINDING_ROAD, THE_LONG_AND_WINDING_ROAD);
        SetAward(AchievementList.THE_VILLAGE_MEEPLE, THE_VILLAGE_MEEPLE);
        SetAward(AchievementList.TILE_PRODIGY, TILE_PRODIGY);
        SetAward(AchievementList.UNDER_CONSTRUCTION, UNDER_CONSTRUCTION);
        SetAward(AchievementList.WELCOME_WAGON, WELCOME_WAGON);
        SetAward(AchievementList.WELL_MET, WELL_MET);
        SetAward(AchievementList.YOU_ARE_A_WHIZ_ARD, YOU_ARE_A_WHIZ_ARD);



        SetAward(AchievementList.PIG_HERDER, PIG_HERDER);
        SetAward(AchievementList.BUILDER, BUILDER);
        SetAward(AchievementList.WINE_TRADER, WINE_TRADER);
        SetAward(AchievementList.CLOTH_TRADER, CLOTH_TRADER);
        SetAward(AchievementList.WHEAT_TRADER, WHEAT_TRADER);
        SetAward(AchievementList.ULTIMATE_TRADER, ULTIMATE_TRADER);
        SetAward(AchievementList.DRAGON_FOOD, DRAGON_FOOD);
        SetAward(AchievementList.SACRIFICE, SACRIFICE);
        SetAward(AchievementList.FAIRY_WINGS, FAIRY_WINGS);
        SetAward(AchievementList.MAGICAL_BODYGUARD, MAGICAL_BODYGUARD);
        SetAward(AchievementList.CITY_GODMOTHER, CITY_GODMOTHER);
        SetAward(AchievementList.MAGIC_PORTAL, MAGIC_PORTAL);
        SetAward(AchievementList.BANISHMENT, BANISHMENT);
        SetAward(AchievementList.FALL_BACK, FALL_BACK);
        SetAward(AchievementList.ROYAL_ACQUISITION, ROYAL_ACQUISITION);


        SetAward(AchievementList.GINGERBREAD_HOUSE, GINGERBREAD_HOUSE);
        SetAward(AchievementList.HOLIDAY_RUN, HOLIDAY_RUN);
        SetAward(AchievementList.PICKING_UP_THE_CRUMBS, PICKING_UP_THE_CRUMBS);
        SetAward(AchievementList.CRUMB_TASTIC, CRUMB_TASTIC);
        SetAward(AchievementList.A_TASTY_TREAT, A_TASTY_TREAT);
        // Refreshes the achievement state once, after every value has been written.
        MonoSingleton<AchievementManager>.Instance.UpdateAchievement();
    }

    private static void SetAward(AchievementList aAward,int aValue)
    {

        // A negative value means the achievement is skipped.
        if (aValue < 0)
            return;

        AchievementData lData = MonoSingleton<AchievementManager>.Instance.GetData(aAward);
        // Clamps the value to the achievement's goal; for example a goal of 10 with an input of 25
        // stores 10.
        if (aValue > lData.m_Goal)
        {
            aValue = lData.m_Goal;
        }
        MonoSingleton<IglooSaveGameManager>.Instance.SetAchievementData(aAward, aValue);
        // Cloud data is saved after each single award, so one SetAchievementsData run saves once
        // for every non-negative value.
        MonoSingleton<IglooSaveGameManager>.Instance.SaveAchievementCloudData();
    }
}
