using UnityEngine;

public enum ETextEntryType
{
    Title,
    Text,
    Image
};

public enum ERulesType
{
    /// <summary>
    /// One entry per rules set; Count gives their number.
    /// </summary>
    MainRules,
    AbbotRules,
    RiverRules,
    InnsCathRules,
    TradersBuildersRules,
    PrincessAndDragonRules,
    WinterRules,

    Count
}
