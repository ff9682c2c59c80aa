/*
 * Named values for analytics labels: navigation actions, other actions, screens and shop entry
 * points. Members are numbered by position, and the first three enums open with not_applicable at
 * 0, so a default value of those types reads as not_applicable. ToString returns each member name
 * exactly as spelled, so the snake_case names come out unchanged.
 */
using UnityEngine;

/// <summary>
/// Values are implicit, so inserting a member anywhere but the end renumbers every later action;
/// append after download_rulebook if numeric values are stored or compared.
/// </summary>
public enum AmplitudeNavAction
{
    not_applicable = 0,
    back,
    resume,
    local,
    online,
    profile,
    options,
    settings,
    chat,
    shop,
    quit,
    yes,
    no,
    cancel,
    ok,
    more_games,
    achievement,
    logout,
    how_to_play,
    tutorial,
    legal,
    support,
    facebook_icon,
    twitter_icon,
    youtube_icon,
    instagram_icon,
    close,
    delete_icon,
    join,
    delete,
    leaderboard,
    quickplay,
    create_match,
    public_game,
    private_game,
    done,
    skip,
    pause,
    open_chat_ingame,
    close_chat_ingame,
    open_bird_view,
    close_bird_view,
    open_remaining_tile_list,
    close_remaining_tile_list,
    forfeit,
    return_to_menu,
    resume_game,
    play,
    favorites_filter_list,
    ignores_filter_list,
    players_filter_list,
    lobby_tab,
    rule_classic_tab,
    rule_abbot_tab,
    rule_river_tab,
    rule_inns_and_cathedrals_tab,
    rule_traders_and_buidlers_tab,
    legal_credits_tab,
    legal_term_of_use_tab,
    legal_privacy_policy_tab,
    chat_search_player,
    chat_cancel_search_player,
    chat_send_message,
    crosspromo_filter_featured,
    crosspromo_filter_family,
    crosspromo_filter_gamer,
    crosspromo_filter_board,
    resume_game_local_filter,
    resume_game_online_filter,
    resume_game_display_game_info,
    resume_game_hide_game_info,
    create_game_expansion_tab,
    create_game_option_tab,
    create_game_advanced_option_tab,
    create_game_display_expansion_info,
    create_game_option_no_field,
    create_game_option_no_field_info,
    create_game_option_no_dead_tile,
    create_game_option_no_dead_tile_info,
    create_game_option_remaning_tile,
    create_game_option_remaning_tile_info,
    create_game_option_minimum_karma,
    create_game_option_minimum_rank,
    create_game_option_auto_play,
    create_game_option_auto_play_information,
    create_game_option_duration,
    create_game_option_duration_plus,
    create_game_option_duration_minus,
    create_game_expansion_rules,
    create_game_expansion_buy,
    create_game_add_player,
    create_game_remove_player,
    create_game_player_selection,
    create_game_expansion_selection,
    create_game_gameplay_options,
    create_game_online_gameplay_options,
    filter_ranked_game,
    filter_minimum_karma,
    filter_hotbot_swap,
    filter_max_player,
    filter_default,
    leaderboard_friends_filter_tab,
    leaderboard_general_filter_tab,
    leaderboard_info,
    download_rulebook,
}

/// <summary>
/// Only the link-page openings, numbered 1 to 5 after not_applicable.
/// </summary>
public enum AmplitudeOtherAction
{
    not_applicable = 0,
    open_helpshift_link_page,
    open_facebook_link_page,
    open_youtube_link_page,
    open_instagram_link_page,
    open_twitter_link_page,
}

/// <summary>
/// Unlike the other enums here, members use PascalCase, so their names read differently when turned
/// into strings.
/// </summary>
public enum AmplitudeScreen
{
    not_applicable = 0,
    QuitConfirmationPopup,
    LogoutConfirmationPopup,
    TutorialConfirmationPopup,
    DeleteSaveGameConfirmationPopup,
    LoadingLocalResumeGame,
    LoadingOnlineResumeGame,
    LoadingLocalGame,
    InGame,
    ForfeitConfirmationPopup,
    LeaveGameConfirmationPopup,
    ResultScreen,
    VictoryScreen,
    TieScreen,
    AchievementUnlockedScreen,
    ScoreboardScreen,
    BackRulesScreen,
}

/// <summary>
/// No not_applicable member: shop_button is 0, so an unset entry point reads as shop_button.
/// </summary>
public enum AmplitudeShopEntryPoint
{
    shop_button = 0,
    purchasable_item,
}
