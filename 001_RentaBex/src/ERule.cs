/*
 * Rule text entry kinds (title, text, image) and rules identifiers. ERulesType holds two ranges:
 * rules sets from MainRules 0 to WinterRules 6, then Count 7, then the rulebook tab entries.
 */
using UnityEngine;

public enum ETextEntryType
{
    Title,
    Text,
    Image
};

public enum ERulesType
{
    MainRules,
    AbbotRules,
    RiverRules,
    InnsCathRules,
    TradersBuildersRules,
    PrincessAndDragonRules,
    WinterRules,

    Count,

    /// <summary>
    /// Rulebook tabs of the tabbed rules layout (RulesScreen.cs); they follow Count so the rules
    /// sets above keep their values.
    /// </summary>
    Base,
    Prelude_Carcassonne,
    Bazaar,
    Besiegers,
    Bridges_Castles_Bazaars,
    Castle_Points_Discs,
    Count_Kings_And_Robbers,
    Cultist,
    Estates,
    The_First_Parks,
    GQ11,
    Messages_And_Messengers,
    Metropolis,
    Mills_Markets_Discs,
    Orientalis_Expeditions,
    Princess_Dragons,
    Robbers_And_Bazaar,
    Builders_And_Big_People,
    Romantic_Period_GQ11,
    Sacred_Springs,
    Swammerdam,
    Toulouse,
    Traders_And_Builders,
    Tourists,
    Tunnels_And_Trolls,
    Tin_Knights,
    Water_Dragon_Princess,
    Year_Of_The_Dragon,
    Great_Playset,
    Cathedral_And_Robbers,
    Fishermen_Brook,
    Little_Buildings,
    Abbot_And_Messages,
    Bollardi_Town_Wall_Gatehouses,
    Hills_And_Sheep,
    Seaside,
    Annals,
    Siege_Quarter_Crop_Circles,
    Merchants_Monasteries_Painters,
    Native_Americans_Bollardi,
    /// <summary>
    /// The tab range ends here at 48, Base being 8; a tab appended after this gets 49, while a new
    /// rules set added before Count would shift every tab up by one.
    /// </summary>
    Base_2021,
}
