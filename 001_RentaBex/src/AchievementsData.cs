/*
 * Holds one integer counter for each of 45 achievements and saves them to, and loads them from, a
 * versioned binary stream. ReadBinary always reads a base group of 25 counters, then reads three
 * later groups only when the stored version number is high enough. WriteBinary always writes all
 * 45 counters in the same order. Game code reaches a counter by its AchievementList value through
 * three parallel switches: one reads it, one adds one to it and one overwrites it. All three
 * return -1 for a value that has no case.
 */
using System.IO;
using Allalor.Igloo.SaveGame.Serialization;

public class AchievementsData : ISerializable<AchievementsData>
{
    // In your class you define your datas
    // You can use any C# type that derive either from ISerializable either basic C# type
    public int m_WelcomeWagon;
    public int m_TheVillageMeeple;
    public int m_LoyalSubject;
    public int m_WellMet;
    public int m_HearYeHearYe;
    public int m_KnightInShiningArmor;
    public int m_NobleOfTheCourt;
    public int m_TileProdigy;
    public int m_FarmerFrenzy;
    public int m_UnderConstruction;
    public int m_MakingConnections;
    public int m_AHigherCalling;
    public int m_RoyalRumble;
    public int m_TheLongandWindingRoad;
    public int m_Metropolis;
    public int m_SmellTheRoses;
    public int m_YouAreAWhizArd;
    public int m_HostileTakeover;
    public int m_HatchingAPlot;
    public int m_JustAroundTheRiverBend;
    public int m_Pious;
    public int m_BedAndBreakfast;
    /// <summary>
    /// The AchievementList member for this counter is ChurchSnD, which differs from the field name;
    /// all three switches map that member here.
    /// </summary>
    public int m_ChurchSndState;
    public int m_SizeMatters;
    public int m_ShieldsUp;
    /// <summary>
    /// The six counters from here to m_UltimateTrader make up the version 1 group; ReadBinary reads
    /// them only when aVersion is above 0.
    /// </summary>
    public int m_PigHerder;
    public int m_Builder;
    public int m_WineTrader;
    public int m_ClothTrader;
    public int m_WheatTrader;
    public int m_UltimateTrader;
    /// <summary>
    /// The nine counters from here to m_RoyalAcquisition make up the version 2 group, read only
    /// when aVersion is above 1.
    /// </summary>
    public int m_DragonFood;
    public int m_Sacrifice;
    public int m_FairyWings;
    public int m_MagicalBodyguard;
    public int m_CityGodmother;
    public int m_MagicalPortal;
    public int m_Banishment;
    public int m_FallBack;
    public int m_RoyalAcquisition;
    /// <summary>
    /// The five counters from here to m_ATastyTreat make up the version 3 group, read only when
    /// aVersion is above 2.
    /// </summary>
    public int m_GingerbreadHouse;
    public int m_HolidayRun;
    public int m_PickingUpTheCrumbs;
    public int m_CrumbTastic;
    public int m_ATastyTreat;

    // For each new version of your data, increment this method result by one
    public int CurVersion
    {
        // This must equal the number of the newest guarded block in ReadBinary, because
        // WriteBinary writes every group. If a counter is added, this value goes to 4, the value
        // is written at the end of WriteBinary, and the read goes inside a new "aVersion > 3"
        // block. Otherwise, files saved under an older version would be read past their end or
        // shifted.
        get { return 3; }
    }

    // Implement this method to read your datas
    public AchievementsData ReadBinary(BinaryReader aBinReader, int aVersion)
    {
        // There must be one statement for each property in your class
        SerializerValue<int>.Read(aBinReader, out m_WelcomeWagon);
        SerializerValue<int>.Read(aBinReader, out m_TheVillageMeeple);
        SerializerValue<int>.Read(aBinReader, out m_LoyalSubject);
        SerializerValue<int>.Read(aBinReader, out m_WellMet);
        SerializerValue<int>.Read(aBinReader, out m_HearYeHearYe);
        SerializerValue<int>.Read(aBinReader, out m_KnightInShiningArmor);
        SerializerValue<int>.Read(aBinReader, out m_NobleOfTheCourt);
        SerializerValue<int>.Read(aBinReader, out m_TileProdigy);
        SerializerValue<int>.Read(aBinReader, out m_FarmerFrenzy);
        SerializerValue<int>.Read(aBinReader, out m_UnderConstruction);
        SerializerValue<int>.Read(aBinReader, out m_MakingConnections);
        SerializerValue<int>.Read(aBinReader, out m_AHigherCalling);
        SerializerValue<int>.Read(aBinReader, out m_RoyalRumble);
        SerializerValue<int>.Read(aBinReader, out m_TheLongandWindingRoad);
        SerializerValue<int>.Read(aBinReader, out m_Metropolis);
        SerializerValue<int>.Read(aBinReader, out m_SmellTheRoses);
        SerializerValue<int>.Read(aBinReader, out m_YouAreAWhizArd);
        SerializerValue<int>.Read(aBinReader, out m_HostileTakeover);
        SerializerValue<int>.Read(aBinReader, out m_HatchingAPlot);
        SerializerValue<int>.Read(aBinReader, out m_JustAroundTheRiverBend);
        SerializerValue<int>.Read(aBinReader, out m_Pious);
        SerializerValue<int>.Read(aBinReader, out m_BedAndBreakfast);
        SerializerValue<int>.Read(aBinReader, out m_ChurchSndState);
        SerializerValue<int>.Read(aBinReader, out m_SizeMatters);
        SerializerValue<int>.Read(aBinReader, out m_ShieldsUp);

        // The comparisons use strict greater-than, so version 1 opens this block and version 0
        // skips it. A version 0 stream holds only 25 ints. The fields in the skipped groups are
        // not assigned and keep whatever value the object held before the call: 0 on a freshly
        // constructed instance.
        if (aVersion > 0) // start at v1
        {
            SerializerValue<int>.Read(aBinReader, out m_PigHerder);
            SerializerValue<int>.Read(aBinReader, out m_Builder);
            SerializerValue<int>.Read(aBinReader, out m_WineTrader);
            SerializerValue<int>.Read(aBinReader, out m_ClothTrader);
            SerializerValue<int>.Read(aBinReader, out m_WheatTrader);
            SerializerValue<int>.Read(aBinReader, out m_UltimateTrader);
        }

        // Worked count: with aVersion 2, the reads are 25 + 6 + 9 = 40 ints and the last block is
        // skipped, leaving the five version 3 counters untouched.
        if (aVersion > 1) // start at v2
        {
            SerializerValue<int>.Read(aBinReader, out m_DragonFood);
            SerializerValue<int>.Read(aBinReader, out m_Sacrifice);
            SerializerValue<int>.Read(aBinReader, out m_FairyWings);
            SerializerValue<int>.Read(aBinReader, out m_MagicalBodyguard);
            SerializerValue<int>.Read(aBinReader, out m_CityGodmother);
            SerializerValue<int>.Read(aBinReader, out m_MagicalPortal);
            SerializerValue<int>.Read(aBinReader, out m_Banishment);
            SerializerValue<int>.Read(aBinReader, out m_FallBack);
            SerializerValue<int>.Read(aBinReader, out m_RoyalAcquisition);
        }

        // With aVersion 3 or higher, all 45 ints are read. A stream with a higher version than 3
        // is read with the same layout, because no block checks for more.
        if (aVersion > 2) // start at v3
        {
            SerializerValue<int>.Read(aBinReader, out m_GingerbreadHouse);
            SerializerValue<int>.Read(aBinReader, out m_HolidayRun);
            SerializerValue<int>.Read(aBinReader, out m_PickingUpTheCrumbs);
            SerializerValue<int>.Read(aBinReader, out m_CrumbTastic);
            SerializerValue<int>.Read(aBinReader, out m_ATastyTreat);
        }

        // Return your objet
        return this;
    }

    // Implement this method to write your datas
    public void WriteBinary(BinaryWriter aBinWriter)
    {
        // There must be one statement to write each propery in your class
        SerializerValue<int>.Write(aBinWriter, m_WelcomeWagon);
        // Each Write must line up one-to-one with the Read sequence above. Swapping two lines
        // here, or there, would silently load each value into the other's field, because every
        // item is the same int type.
        SerializerValue<int>.Write(aBinWriter, m_TheVillageMeeple);
        SerializerValue<int>.Write(aBinWriter, m_LoyalSubject);
        SerializerValue<int>.Write(aBinWriter, m_WellMet);
        SerializerValue<int>.Write(aBinWriter, m_HearYeHearYe);
        SerializerValue<int>.Write(aBinWriter, m_KnightInShiningArmor);
        SerializerValue<int>.Write(aBinWriter, m_NobleOfTheCourt);
        SerializerValue<int>.Write(aBinWriter, m_TileProdigy);
        SerializerValue<int>.Write(aBinWriter, m_FarmerFrenzy);
        SerializerValue<int>.Write(aBinWriter, m_UnderConstruction);
        SerializerValue<int>.Write(aBinWriter, m_MakingConnections);
        SerializerValue<int>.Write(aBinWriter, m_AHigherCalling);
        SerializerValue<int>.Write(aBinWriter, m_RoyalRumble);
        SerializerValue<int>.Write(aBinWriter, m_TheLongandWindingRoad);
        SerializerValue<int>.Write(aBinWriter, m_Metropolis);
        SerializerValue<int>.Write(aBinWriter, m_SmellTheRoses);
        SerializerValue<int>.Write(aBinWriter, m_YouAreAWhizArd);
        SerializerValue<int>.Write(aBinWriter, m_HostileTakeover);
        SerializerValue<int>.Write(aBinWriter, m_HatchingAPlot);
        SerializerValue<int>.Write(aBinWriter, m_JustAroundTheRiverBend);
        SerializerValue<int>.Write(aBinWriter, m_Pious);
        SerializerValue<int>.Write(aBinWriter, m_BedAndBreakfast);
        SerializerValue<int>.Write(aBinWriter, m_ChurchSndState);
        SerializerValue<int>.Write(aBinWriter, m_SizeMatters);
        SerializerValue<int>.Write(aBinWriter, m_ShieldsUp);
        // The version 1, 2 and 3 groups are written with no version check. The output therefore
        // always has the full 45-int layout that ReadBinary expects when aVersion is 3 or more.
        SerializerValue<int>.Write(aBinWriter, m_PigHerder);
        SerializerValue<int>.Write(aBinWriter, m_Builder);
        SerializerValue<int>.Write(aBinWriter, m_WineTrader);
        SerializerValue<int>.Write(aBinWriter, m_ClothTrader);
        SerializerValue<int>.Write(aBinWriter, m_WheatTrader);
        SerializerValue<int>.Write(aBinWriter, m_UltimateTrader);
        SerializerValue<int>.Write(aBinWriter, m_DragonFood);
        SerializerValue<int>.Write(aBinWriter, m_Sacrifice);
        SerializerValue<int>.Write(aBinWriter, m_FairyWings);
        SerializerValue<int>.Write(aBinWriter, m_MagicalBodyguard);
        SerializerValue<int>.Write(aBinWriter, m_CityGodmother);
        SerializerValue<int>.Write(aBinWriter, m_MagicalPortal);
        SerializerValue<int>.Write(aBinWriter, m_Banishment);
        SerializerValue<int>.Write(aBinWriter, m_FallBack);
        SerializerValue<int>.Write(aBinWriter, m_RoyalAcquisition);
        SerializerValue<int>.Write(aBinWriter, m_GingerbreadHouse);
        SerializerValue<int>.Write(aBinWriter, m_HolidayRun);
        SerializerValue<int>.Write(aBinWriter, m_PickingUpTheCrumbs);
        SerializerValue<int>.Write(aBinWriter, m_CrumbTastic);
        SerializerValue<int>.Write(aBinWriter, m_ATastyTreat);
    }

    /// <summary>
    /// Looks up the stored counter for one AchievementList member. The case order differs from the
    /// field order, which does not matter because each case names its field directly. Every one of
    /// the 45 fields has exactly one case here.
    /// </summary>
    public int GetAchievementGoal(AchievementList aAchievement)
    {
        // The switch tests the enum's underlying integer value. Any int cast to AchievementList
        // that matches no case, including one outside the declared members, falls to default.
        switch ((int)aAchievement)
        {
            case (int)AchievementList.AHigherCalling:
                return m_AHigherCalling;
            case (int)AchievementList.BedAndBreakfast:
                return m_BedAndBreakfast;
            // ChurchSnD reads m_ChurchSndState, the same pairing used by the increment and set
            // switches.
            case (int)AchievementList.ChurchSnD:
                return m_ChurchSndState;
            case (int)AchievementList.FarmerFrenzy:
                return m_FarmerFrenzy;
            case (int)AchievementList.HatchingAPlot:
                return m_HatchingAPlot;
            case (int)AchievementList.HearYeHearYe:
                return m_HearYeHearYe;
            case (int)AchievementList.HostileTakeover:
                return m_HostileTakeover;
            case (int)AchievementList.JustAroundtheRiverBend:
                // The enum member is spelled JustAroundtheRiverBend, with a lowercase "the", while
                // the field uses uppercase; the mapping is by this explicit case.
                return m_JustAroundTheRiverBend;
            case (int)AchievementList.KnightInShiningArmor:
                return m_KnightInShiningArmor;
            case (int)AchievementList.LoyalSubject:
                return m_LoyalSubject;
            case (int)AchievementList.MakingConnections:
                return m_MakingConnections;
            case (int)AchievementList.Metropolis:
                return m_Metropolis;
            case (int)AchievementList.NobleOfTheCourt:
                return m_NobleOfTheCourt;
            case (int)AchievementList.Pious:
                return m_Pious;
            case (int)AchievementList.RoyalRumble:
                return m_RoyalRumble;
            case (int)AchievementList.ShieldsUp:
                return m_ShieldsUp;
            case (int)AchievementList.SizeMatters:
                return m_SizeMatters;
            case (int)AchievementList.SmellTheRoses:
                return m_SmellTheRoses;
            case (int)AchievementList.TheLongandWindingRoad:
                return m_TheLongandWindingRoad;
            case (int)AchievementList.TheVillageMeeple:
                return m_TheVillageMeeple;
            case (int)AchievementList.TileProdigy:
                return m_TileProdigy;
            case (int)AchievementList.UnderConstruction:
                return m_UnderConstruction;
            case (int)AchievementList.WelcomeWagon:
                return m_WelcomeWagon;
            case (int)AchievementList.WellMet:
                return m_WellMet;
            case (int)AchievementList.YouAreaWhizArd:
                // The enum member YouAreaWhizArd maps to the field m_YouAreAWhizArd.
                return m_YouAreAWhizArd;
            case (int)AchievementList.PigHerder:
                return m_PigHerder;
            case (int)AchievementList.Builder:
                return m_Builder;
            case (int)AchievementList.WineTrader:
                return m_WineTrader;
            case (int)AchievementList.ClothTrader:
                return m_ClothTrader;
            case (int)AchievementList.WheatTrader:
                return m_WheatTrader;
            case (int)AchievementList.UltimateTrader:
                return m_UltimateTrader;
            case (int)AchievementList.DragonFood:
                return m_DragonFood;
            case (int)AchievementList.Sacrifice:
                return m_Sacrifice;
            case (int)AchievementList.FairyWings:
                return m_FairyWings;
            case (int)AchievementList.MagicalBodyguard:
                return m_MagicalBodyguard;
            case (int)AchievementList.CityGodmother:
                return m_CityGodmother;
            case (int)AchievementList.MagicalPortal:
                return m_MagicalPortal;
            case (int)AchievementList.Banishment:
                return m_Banishment;
            case (int)AchievementList.FallBack:
                return m_FallBack;
            case (int)AchievementList.RoyalAcquisition:
                return m_RoyalAcquisition;
            case (int)AchievementList.GingerbreadHouse:
                return m_GingerbreadHouse;
            case (int)AchievementList.HolidayRun:
                return m_HolidayRun;
            case (int)AchievementList.PickingUpTheCrumbs:
                return m_PickingUpTheCrumbs;
            case (int)AchievementList.CrumbTastic:
                return m_CrumbTastic;
            case (int)AchievementList.ATastyTreat:
                return m_ATastyTreat;

            // Returns -1 without touching any field. A caller gets the same -1 if a counter itself
            // has been set to -1 through SetAchievementGoal, since nothing here limits the stored
            // range.
            default:
                return -1;
        }
    }
    /// <summary>
    /// Adds one to the chosen counter. Because each case uses postfix ++, it returns the value from
    /// before the increment. Example: if m_Pious is 4, the call returns 4 and leaves m_Pious at 5.
    /// A caller that wants the new count must add one to the result or call GetAchievementGoal
    /// afterwards.
    /// </summary>
    public int IncrementAchievementGoal(AchievementList aAchievement)
    {
        switch ((int)aAchievement)
        {
            case (int)AchievementList.AHigherCalling:
                // In C#'s default unchecked context, incrementing a counter that holds
                // int.MaxValue wraps it to int.MinValue and returns int.MaxValue; no case guards
                // against this.
                return m_AHigherCalling++;
            case (int)AchievementList.BedAndBreakfast:
                return m_BedAndBreakfast++;
            case (int)AchievementList.ChurchSnD:
                return m_ChurchSndState++;
            case (int)AchievementList.FarmerFrenzy:
                return m_FarmerFrenzy++;
            case (int)AchievementList.HatchingAPlot:
                return m_HatchingAPlot++;
            case (int)AchievementList.HearYeHearYe:
                return m_HearYeHearYe++;
            case (int)AchievementList.HostileTakeover:
                return m_HostileTakeover++;
            case (int)AchievementList.JustAroundtheRiverBend:
                return m_JustAroundTheRiverBend++;
            case (int)AchievementList.KnightInShiningArmor:
                return m_KnightInShiningArmor++;
            case (int)AchievementList.LoyalSubject:
                return m_LoyalSubject++;
            case (int)AchievementList.MakingConnections:
                return m_MakingConnections++;
            case (int)AchievementList.Metropolis:
                return m_Metropolis++;
            case (int)AchievementList.Pious:
                return m_Pious++;
            case (int)AchievementList.RoyalRumble:
                return m_RoyalRumble++;
            case (int)AchievementList.ShieldsUp:
                return m_ShieldsUp++;
            case (int)AchievementList.SizeMatters:
                return m_SizeMatters++;
            case (int)AchievementList.SmellTheRoses:
                return m_SmellTheRoses++;
            case (int)AchievementList.TheLongandWindingRoad:
                return m_TheLongandWindingRoad++;
            case (int)AchievementList.TileProdigy:
                return m_TileProdigy++;
            case (int)AchievementList.TheVillageMeeple:
                return m_TheVillageMeeple++;
            case (int)AchievementList.UnderConstruction:
                return m_UnderConstruction++;
            case (int)AchievementList.WelcomeWagon:
                return m_WelcomeWagon++;
            case (int)AchievementList.WellMet:
                return m_WellMet++;
            case (int)AchievementList.YouAreaWhizArd:
                return m_YouAreAWhizArd++;
            case (int)AchievementList.NobleOfTheCourt:
                // NobleOfTheCourt sits near the end of the first 25 cases here, unlike in
                // GetAchievementGoal, but it still updates m_NobleOfTheCourt. Each of the 45
                // fields has exactly one case in this switch.
                return m_NobleOfTheCourt++;
            case (int)AchievementList.PigHerder:
                return m_PigHerder++;
            case (int)AchievementList.Builder:
                return m_Builder++;
            case (int)AchievementList.WineTrader:
                return m_WineTrader++;
            case (int)AchievementList.ClothTrader:
                return m_ClothTrader++;
            case (int)AchievementList.WheatTrader:
                return m_WheatTrader++;
            case (int)AchievementList.UltimateTrader:
                return m_UltimateTrader++;
            case (int)AchievementList.DragonFood:
                return m_DragonFood++;
            case (int)AchievementList.Sacrifice:
                return m_Sacrifice++;
            case (int)AchievementList.FairyWings:
                return m_FairyWings++;
            case (int)AchievementList.MagicalBodyguard:
                return m_MagicalBodyguard++;
            case (int)AchievementList.CityGodmother:
                return m_CityGodmother++;
            case (int)AchievementList.MagicalPortal:
                return m_MagicalPortal++;
            case (int)AchievementList.Banishment:
                return m_Banishment++;
            case (int)AchievementList.FallBack:
                return m_FallBack++;
            case (int)AchievementList.RoyalAcquisition:
                return m_RoyalAcquisition++;
            case (int)AchievementList.GingerbreadHouse:
                return m_GingerbreadHouse++;
            case (int)AchievementList.HolidayRun:
                return m_HolidayRun++;
            case (int)AchievementList.PickingUpTheCrumbs:
                return m_PickingUpTheCrumbs++;
            case (int)AchievementList.CrumbTastic:
                return m_CrumbTastic++;
            case (int)AchievementList.ATastyTreat:
                return m_ATastyTreat++;


            // Returns -1 and changes no counter. A caller cannot tell this apart from a real
            // pre-increment value of -1.
            default:
                return -1;
        }
    }
    /// <summary>
    /// Overwrites the chosen counter with aValue and returns the value of the assignment
    /// expression, which is aValue itself. Example: calling it with Builder and 7 stores 7 in
    /// m_Builder and returns 7. No range check is made, so negative values are stored as given.
    /// </summary>
    public int SetAchievementGoal(AchievementList aAchievement, int aValue)
    {
        switch ((int)aAchievement)
        {
            case (int)AchievementList.AHigherCalling:
                return m_AHigherCalling = aValue;
            case (int)AchievementList.BedAndBreakfast:
                return m_BedAndBreakfast = aValue;
            case (int)AchievementList.ChurchSnD:
                // As in the other switches, ChurchSnD writes to m_ChurchSndState.
                return m_ChurchSndState = aValue;
            case (int)AchievementList.FarmerFrenzy:
                return m_FarmerFrenzy = aValue;
            case (int)AchievementList.HatchingAPlot:
                return m_HatchingAPlot = aValue;
            case (int)AchievementList.HearYeHearYe:
                return m_HearYeHearYe = aValue;
            case (int)AchievementList.HostileTakeover:
                return m_HostileTakeover = aValue;
            case (int)AchievementList.JustAroundtheRiverBend:
                return m_JustAroundTheRiverBend = aValue;
            case (int)AchievementList.KnightInShiningArmor:
                return m_KnightInShiningArmor = aValue;
            case (int)AchievementList.LoyalSubject:
                return m_LoyalSubject = aValue;
            case (int)AchievementList.MakingConnections:
                return m_MakingConnections = aValue;
            case (int)AchievementList.Metropolis:
                return m_Metropolis = aValue;
            case (int)AchievementList.Pious:
                return m_Pious = aValue;
            case (int)AchievementList.RoyalRumble:
                return m_RoyalRumble = aValue;
            case (int)AchievementList.ShieldsUp:
                return m_ShieldsUp = aValue;
            case (int)AchievementList.SizeMatters:
                return m_SizeMatters = aValue;
            case (int)AchievementList.SmellTheRoses:
                return m_SmellTheRoses = aValue;
            case (int)AchievementList.TheLongandWindingRoad:
                return m_TheLongandWindingRoad = aValue;
            case (int)AchievementList.TileProdigy:
                return m_TileProdigy = aValue;
            case (int)AchievementList.TheVillageMeeple:
                return m_TheVillageMeeple = aValue;
            case (int)AchievementList.UnderConstruction:
                return m_UnderConstruction = aValue;
            case (int)AchievementList.WelcomeWagon:
                return m_WelcomeWagon = aValue;
            case (int)AchievementList.WellMet:
                return m_WellMet = aValue;
            case (int)AchievementList.YouAreaWhizArd:
                return m_YouAreAWhizArd = aValue;
            case (int)AchievementList.NobleOfTheCourt:
                return m_NobleOfTheCourt = aValue;
            case (int)AchievementList.PigHerder:
                return m_PigHerder = aValue;
            case (int)AchievementList.Builder:
                return m_Builder = aValue;
            case (int)AchievementList.WineTrader:
                return m_WineTrader = aValue;
            case (int)AchievementList.ClothTrader:
                return m_ClothTrader = aValue;
            case (int)AchievementList.WheatTrader:
                return m_WheatTrader = aValue;
            case (int)AchievementList.UltimateTrader:
                return m_UltimateTrader = aValue;
            case (int)AchievementList.DragonFood:
                return m_DragonFood = aValue;
            case (int)AchievementList.Sacrifice:
                return m_Sacrifice = aValue;
            case (int)AchievementList.FairyWings:
                return m_FairyWings = aValue;
            case (int)AchievementList.MagicalBodyguard:
                return m_MagicalBodyguard = aValue;
            case (int)AchievementList.CityGodmother:
                return m_CityGodmother = aValue;
            case (int)AchievementList.MagicalPortal:
                return m_MagicalPortal = aValue;
            case (int)AchievementList.Banishment:
                return m_Banishment = aValue;
            case (int)AchievementList.FallBack:
                return m_FallBack = aValue;
            case (int)AchievementList.RoyalAcquisition:
                return m_RoyalAcquisition = aValue;
            case (int)AchievementList.GingerbreadHouse:
                return m_GingerbreadHouse = aValue;
            case (int)AchievementList.HolidayRun:
                return m_HolidayRun = aValue;
            case (int)AchievementList.PickingUpTheCrumbs:
                return m_PickingUpTheCrumbs = aValue;
            case (int)AchievementList.CrumbTastic:
                return m_CrumbTastic = aValue;
            case (int)AchievementList.ATastyTreat:
                return m_ATastyTreat = aValue;

            // For a value with no case, nothing is stored and -1 is returned. That result equals a
            // successful call made with aValue -1, so the return value alone does not show whether
            // a field was written.
            default:
                return -1;
        }
    }
}
