/*
 * Shared constants for game setup, localization, scenes, screens, meeples, tiles, scoring, store
 * product identifiers and players. Screens and layers are bytes with hand-set values and gaps,
 * scenes step by ten, and the store enums hold fixed external IDs, so those numbers must stay as
 * written. The other enums take their values from position and from the last explicit value before
 * them. Tile edges index 0 to 3, and the edge and direction flag enums derive their bits from
 * those indices.
 */
using UnityEngine;

/// <summary>
/// Unity stores serialized enum fields by their numeric value, so reordering or inserting members
/// would remap any saved option.
/// </summary>
[System.Serializable]
public enum EGameOption
{
    Fields,
    TileRemainingList,
    DeadTile,
    PestsActive,
    PestsRandomTileActive,
    PestsRandomAgileActive,
}

[System.Serializable]
public enum ELanguage
{
    /// <summary>
    /// Each member carries a language code string and the matching Unity SystemLanguage; German
    /// alone uses a region tag, de-DE.
    /// </summary>
    [LanguageAttribute("en", SystemLanguage.English)]
    English,

    [LanguageAttribute("fr", SystemLanguage.French)]
    French,

    [LanguageAttribute("es", SystemLanguage.Spanish)]
    Spanish,

    [LanguageAttribute("de-DE", SystemLanguage.German)]
    German,

    [LanguageAttribute("it", SystemLanguage.Italian)]
    Italian,

    [LanguageAttribute("vi", SystemLanguage.Vietnamese)]
    Vietnamese,
}

[System.Serializable]
public enum EGameVersion
{
    Classic,
    Abbot,
    River,
    InnsAndCathedrals,
    TradersAndBuilders,
    PrincessAndDragon,
    Winter,
    Gingerbread,
    Last,
}

public enum ELocalizationSection
{
    Tutorial,
    UI_HUD,
    Error_msg,
    Rules,
    Legal_Credits

}

/// <summary>
/// Values step by ten from 10, so none is zero and default(EScene) matches no member.
/// </summary>
public enum EScene
{
    InitialScene = 10,
    MenuScene = 20,
    GameScene = 30,
    ResultScene = 40,
    TutoScene = 50,
    BenchmarkScene = 60,
    MeepleSlotViewerScene = 70,
    LHTutoScene = 80
}

/// <summary>
/// Backed by a byte, so values must stay within 0 to 255; the gaps leave room, as HudPopup 35 sits
/// between Hud 30 and Dialog 40.
/// </summary>
public enum EScreenLayer : byte
{
    None = 0x00,
    Background = 10,
    Main = 20,
    Hud = 30,
    HudPopup = 35,
    Dialog = 40,
    Transition = 50,
    Foreground = 60
}

/// <summary>
/// Byte-backed IDs set by hand in hex, with gaps; a new screen needs its own unused value below
/// 0x100.
/// </summary>
public enum EScreen : byte
{
    None = 0x00,
    BackGround = 0x05,
    InitialScreen = 0x0A,
    DefaultTransition = 0x0B,
    MainMenuScreen = 0x14,
    MainMenuScreenOld = 0x15,
    WaitingScreen = 0x16,
    CheatConsole = 0x19,
    NewDLCScreen = 0x1A,
    HUDScreen = 0x1E,
    PauseScreen = 0x1F,
    LoadingScreen = 0x20,
    ResultScreen = 0x21,
    DEPRECATED_CreateLocalGame = 0x22,
    DEPRECATED_CreateOnlineGame = 0x23,
    ChatInMenu = 0x24,
    MatchmakingLobbyScreen = 0x25,
    GameListScreen = 0x26,
    ResumeGameScreen = 0x27,
    InviteFriendScreen = 0x28,
    InvitePopup = 0x29,
    LoginPopup = 0x2A,
    RegisterPopup = 0x2B,
    TooltipPopup = 0x2C,
    GameFilterScreen = 0x2D,
    ProfileScreen = 0x2E,
    VictoryPopup = 0x2F,
    TiePopup = 0x30,
    ScoreboardScreen = 0x31,
    GenericPopup = 0x32,
    AchievementScreen = 0x33,
    AchievementUnlockedPopup = 0x34,
    CreateMatchPopup = 0x35,
    TutrorialScreen = 0x36,
    PlayerSelectionScreen = 0x37,
    ExpansionSelectionScreen = 0x38,
    GameplayOptionsScreen = 0x39,
    OnlineGameplayOptionsScreen = 0x3A,
    GameOverviewScreen = 0x3B,
    RulesScreen = 0x3C,
    CreateGameTypeOfPlayerPopup = 0x41,
    CrossPromoScreen = 0x42,
    OptionScreen = 0x46,
    LegalScreen = 0x47,
    SettingScreen = 0x49,
    LeaderBoard = 0x4A,
    ShopScreen = 0x4B,
    TutorialPopup = 0x4D,
    RulesNTutorialsScreen = 0x4E,
    CountdownPopup = 0x50,
    AchievementUnlockedNotificationPopup = 0x5A,
    Popup_FieldExplanation = 0x64,
    ExpansionInformationPopup = 0x6E,
    RateUsPopup = 0x78,
    ConnectivityDrawer = 0x82,
    CheatTileSelector = 0xC8,
    CheatUnitTest = 0xC9,
    /// <summary>
    /// Screens that callers name but that have no class in this build; attaching one logs an error.
    /// </summary>
    DownloadChoiceScreen = 0xD0,
    Avatar = 0xD1,
    CollectionMobileScreen = 0xD2,
    DealingCardScreen = 0xD3,
    NewsScreen = 0xD4,
    NotificationScreen = 0xD5,
    SkipButtonScreen = 0xD6,
}

public enum ECreditType
{
    Title,
    SubTitle,
    Name,

}

/// <summary>
/// Explicit values reset the counter: Barn 10 makes Shepherd 11, Marker 12, Robber 13 and Messenger
/// 14, Fairy 6 makes Dragon 7 and Ginger 8, and Mage 16 makes Witch 17, Count 18 and Last 19.
/// Values 0 to 17 are each used once, so a new member needs an explicit unused value or it may
/// collide with one.
/// </summary>
[System.Serializable]
public enum EMeepleType
{
    None,
    Follower,
    BigFollower,
    Abbot,
    Mayor=15,
    Wagon=9,
    Builder=5,
    Pig=4,
    Barn=10,
    Shepherd,
    Marker,
    Robber,
    Messenger,
    Fairy=6,
    Dragon,
    Ginger,
    Mage=16,
    Witch,
    Count,
    Last,
}

public enum ETileSpecialType
{
    None = 0,
    Volcano = 1,
    Dragon = 2,
    Portal = 3,
    Ginger = 4,
}

public enum ETileAttribute
{
    None,
    Cathedral,
    Inn,
}

/// <summary>
/// None is 0, the six products take 1 to 6, and Count is 7.
/// </summary>
public enum EIAP_IOS_Mobile
{
    None = 0,
    com_rentabex_carcassonne_abbot, 
    com_rentabex_carcassonne_river, 
    com_rentabex_carcassonne_innsandcathedrals, 
    com_rentabex_carcassonne_tradersandbuilders, 
    com_rentabex_carcassonne_princessanddragon,
	com_rentabex_winterandgingerbreadman,
	Count
}

public enum EIAP_Android_Mobile
{
    None = 0,
    com_rentabex_carcassonne_abbot, 
    com_rentabex_carcassonne_river, 
    com_rentabex_carcassonne_innsandcathedrals, 
    com_rentabex_carcassonne_tradersandbuilders, 
    com_rentabex_carcassonne_theprincessandthedragon, 
    com_rentabex_winterandgingerbreadman, 
    Count,
}

public enum EIAP_Unified_Mobile
{
    None = 0,
    Package_Abbot,
    Package_River,
    Package_InnsNCath,
    Package_TradersNBuilders,
    Package_PrincessNDragon,
    Package_Winter,


    Count,
}

public enum EIAP_EpicPackageID
{
    None = 0,

    Abbot,
    River,
    InnsNCath,
    TradersNBuilders,
    PrincessNDragon,
    WinterNGingerbread,

    Count,
}

/// <summary>
/// Values are fixed external store IDs, not positions; Count has no ID of its own and takes 984201,
/// one past WinterNGingerbread.
/// </summary>
public enum EIAP_SteamAppID
{
    None = 0,

    Abbot = 648720,
    River = 648730,
    InnsNCath = 622030,
    TradersNBuilders = 875600,
    PrincessNDragon = 875440,
    WinterNGingerbread = 984200,

    Count,
}

public enum EIAP_SteamPackageID
{
    None = 0,
    Abbot = 182443,
    River = 182446,
    InnsNCath = 167323,
    TradersNBuilders = 277086,
    PrincessNDragon = 277023,
    WinterNGingerbread = 323962,

    Count,
}

public enum EIAP_GogProductID
{
    None = 0,

    Abbot = 1,
    River = 1902471514,
    InnsNCath = 2012415469,
    TradersNBuilders = 1955642987,
    PrincessNDragon = 1426364362,
    WinterNGingerbread = 2055249872,

    Count = 2055249873,
}

public enum EMeepleSlotType
{
    None,
    Field,
    Road,
    Castle,
    Abbey,
    Garden,
    Dragon,
    NeutralFairy,
    Ginger,
}

public enum EScoreType
{
    Field,
    Road,
    Abbey,
    Castle,
    Garden,
    Resource,
    Fairy,
    Ginger,
    Count,
}

/// <summary>
/// None is -1 so that the four real edges index 0 to 3 and Count is 4.
/// </summary>
public enum ETileEdge
{
    None = -1,
    Top = 0,
    Left,
    Bottom,
    Right,
    Count
}

/// <summary>
/// Each flag is one bit at its edge's index: Top 1, Left 2, Bottom 4, Right 8, so Top|Right is 9.
/// </summary>
public enum ETileEdgeFlag
{
    None = 0,
    Top = 1 << (int)ETileEdge.Top,
    Left = 1 << (int)ETileEdge.Left,
    Bottom = 1 << (int)ETileEdge.Bottom,
    Right = 1 << (int)ETileEdge.Right
}

/// <summary>
/// Sides reuse the edge bits 1 to 8; diagonals shift four further, so TopRight is 16, TopLeft 32,
/// BottomLeft 64 and BottomRight 128.
/// </summary>
public enum EDirectionFlag
{
    None = 0,
    Top = 1 << (int)ETileEdge.Top,
    Left = 1 << (int)ETileEdge.Left,
    Bottom = 1 << (int)ETileEdge.Bottom,
    Right = 1 << (int)ETileEdge.Right,
    TopRight = 1 << (4 + (int)ETileEdge.Top),
    TopLeft = 1 << (4 + (int)ETileEdge.Left),
    BottomLeft = 1 << (4 + (int)ETileEdge.Bottom),
    BottomRight = 1 << (4 + (int)ETileEdge.Right),
}

/// <summary>
/// Starts with None at 0, while ETileSectionType has None at -1 and Field at 0, and the two order
/// River, Abbey and CastleShield differently, so converting needs a mapping, not a cast.
/// </summary>
public enum ETileSection
{
    None = 0,
    Field,
    Road,
    Castle,
    CastleShield,
    River,
    Abbey,
    Count
}

public enum ETileSectionType
{
    None = -1,

    Field,
    Road,
    Castle,
    Abbey,
    River,
    CastleShield,
    Garden,
    Inn, //Auberge
    Cathedral, //Cathedrale
    Bridge,
    CastleWine,
    CastleGrain,
    CastleCloth,
    CastlePrincess,

    Count
}

public enum EPlayerPresence
{
    Absent,
    Present,
    InGame,
}

public enum EPlayerType
{
    None,
    Human,
    AI,
    Tutorial,
    Count,
}

/// <summary>
/// Difficulty lives in the member here, AIEasy 2 through AIExpert 5, while EPlayerType has one AI
/// value and EAILevel numbers levels from Easy 0.
/// </summary>
[System.Serializable]
public enum ECreatePlayerType
{
    None,
    Human,
    AIEasy,
    AIMedium,
    AIHard,
    AIExpert,
    Tutorial,
    Count
}

public enum EAILevel
{
    Easy,
    Medium,
    Hard,
    Expert,
    Count,
}

public enum ECannotJoinReason
{
    None,
    NotConnected,
    NotEnoughKarma,
    NotEnoughRank,
    GameFull,
    NotEnoughGamePlayed,
}

public enum EPlayerClockTimeFormat
{
    None,
    TwoHighestDivisible,
    HighestDivisibleMaxIsDays,
}
