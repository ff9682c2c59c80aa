/*
 * Records analytics events: each public method turns its arguments into key/value pairs and passes
 * them to Log, which builds an AnalyticsEvent, adds it to a list capped at MAX_EVENTS and may
 * print it. Matches, shop visits and gameplay sessions are timed with Time.realtimeSinceStartup; a
 * start time of -1 means no timing is running. MatchStart should come before MatchStop and
 * ShopStart before ShopStop. Without the start call, the stop call logs a duration of 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the analytics events of the game (screens, matches, shop, friends, settings). Each
/// event is kept in Events and written to the log; nothing is sent anywhere.
/// </summary>
public class AmplitudeManager : MonoSingleton<AmplitudeManager>
{
    /// <summary>
    /// One analytics event: its name and its properties.
    /// </summary>
    public class AnalyticsEvent
    {
        public string Name;
        /// <summary>
        /// Keys are unique, so a key given twice to Log keeps only its last value.
        /// </summary>
        public Dictionary<string, object> Properties = new Dictionary<string, object>();

        public override string ToString()
        {
            List<string> vParts = new List<string>();
            foreach (KeyValuePair<string, object> vPair in Properties)
            {
                vParts.Add(vPair.Key + "=" + vPair.Value);
            }
            // For example, "MATCH_STOP {end_reason=victory, match_duration=12.5}"; enum values
            // print by name, and an event with no properties gives "NAME {}".
            return Name + " {" + string.Join(", ", vParts.ToArray()) + "}";
        }
    }

    /// <summary>
    /// Past this count the oldest event is dropped, so Events holds at most 256 entries.
    /// </summary>
    private const int MAX_EVENTS = 256;

    private readonly List<AnalyticsEvent> m_Events = new List<AnalyticsEvent>();

    /// <summary>
    /// -1 marks that no match, gameplay session or shop visit is being timed.
    /// </summary>
    private float m_MatchStartTime = -1f;
    private float m_GamePlaySessionStartTime = -1f;
    /// <summary>
    /// Sum of every closed gameplay span since launch; it is never reset here.
    /// </summary>
    private float m_GamePlaySessionDuration;
    private float m_ShopStartTime = -1f;

    /// <summary>
    /// ShopStart clears these three flags; callers set them during the visit, and ShopStop reports
    /// them.
    /// </summary>
    public bool ShopItemPurchase { get; set; }
    public bool ShopItemPurchaseConfirmedUser { get; set; }
    public bool ShopItemPurchaseConfirmedFirstParty { get; set; }

    /// <summary>
    /// The latest events, oldest first.
    /// </summary>
    public List<AnalyticsEvent> Events
    {
        get { return m_Events; }
    }

    private AnalyticsEvent Log(string aName, params object[] aKeyValues)
    {
        AnalyticsEvent vEvent = new AnalyticsEvent() { Name = aName };
        // Arguments are read as key, value pairs; with an odd count the last key has no value and
        // is skipped (5 arguments give 2 properties).
        for (int i = 0; i + 1 < aKeyValues.Length; i += 2)
        {
            vEvent.Properties[aKeyValues[i].ToString()] = aKeyValues[i + 1];
        }
        m_Events.Add(vEvent);
        // Only the front entry is removed, which is enough because one event is added per call.
        if (m_Events.Count > MAX_EVENTS)
        {
            m_Events.RemoveAt(0);
        }
        if (ApplicationManager.useDebugLog)
            Debug.Log("AmplitudeManager " + vEvent);
        return vEvent;
    }

    /// <summary>
    /// A move from one screen to another. Screens are EScreen or AmplitudeScreen values.
    /// </summary>
    public void ScreenDisplay(AmplitudeContext aContext, Enum aFrom, Enum aTo, AmplitudeNavAction aNavAction, AmplitudeOtherAction aOtherAction = AmplitudeOtherAction.not_applicable)
    {
        Log("SCREEN_DISPLAY", "context", aContext, "from", aFrom, "to", aTo, "nav_action", aNavAction, "other_action", aOtherAction);
    }

    public void AppBoot(string aFrom)
    {
        Log("APP_BOOT", "from", aFrom);
    }

    public void MatchStart()
    {
        m_MatchStartTime = Time.realtimeSinceStartup;
        Log("MATCH_START");
    }

    public void MatchStop(AmplitudeEndGameReason aReason)
    {
        // The start time is reset to -1, so a second MatchStop without a new MatchStart reports 0.
        float vDuration = m_MatchStartTime < 0f ? 0f : Time.realtimeSinceStartup - m_MatchStartTime;
        m_MatchStartTime = -1f;
        Log("MATCH_STOP", "end_reason", aReason, "match_duration", vDuration);
    }

    public void PlayerScore()
    {
        Log("PLAYER_SCORE");
    }

    /// <summary>
    /// Starts or stops counting the time spent in game in this session.
    /// </summary>
    public void UpdateTimeSessionGamePlay(bool aStart)
    {
        // A second start before a stop discards the earlier start time. A stop with nothing
        // running adds nothing.
        if (aStart)
        {
            m_GamePlaySessionStartTime = Time.realtimeSinceStartup;
        }
        else if (m_GamePlaySessionStartTime >= 0f)
        {
            // Start at 10 s and stop at 25 s adds 15 to the total.
            m_GamePlaySessionDuration += Time.realtimeSinceStartup - m_GamePlaySessionStartTime;
            m_GamePlaySessionStartTime = -1f;
        }
    }

    public float GamePlaySessionDuration
    {
        get { return m_GamePlaySessionDuration; }
    }

    public void FriendManagement(AmplitudeFriendAction aAction)
    {
        Log("FRIEND_MANAGEMENT", "action", aAction);
    }

    public void CrossPromoOpened()
    {
        Log("CROSSPROMO_OPENED");
    }

    public void CreateAsmodeeNetAccount(bool aNewsletter)
    {
        Log("CREATE_ACCOUNT", "newsletter", aNewsletter);
    }

    public void AchievementUnlock(AchievementList aAchievement)
    {
        Log("ACHIEVEMENT_UNLOCK", "achievement", aAchievement);
    }

    public void SettingChange(float aMusicVolume, float aSFXVolume, int aAnimationSpeed, bool aNotification, int aLanguage, int aQuality, bool aMeepleBounce, bool aInGameAutoZoom, int aMeepleOutline)
    {
        Log("SETTING_CHANGE", "music_volume", aMusicVolume, "sfx_volume", aSFXVolume, "animation_speed", aAnimationSpeed, "notification", aNotification,
            "language", aLanguage, "quality", aQuality, "meeple_bounce", aMeepleBounce, "auto_zoom", aInGameAutoZoom, "meeple_outline", aMeepleOutline);
    }

    #region Shop

    public void ShopStart(AmplitudeShopEntryPoint aEntryPoint, EGameVersion aItem)
    {
        m_ShopStartTime = Time.realtimeSinceStartup;
        ShopItemPurchase = false;
        ShopItemPurchaseConfirmedUser = false;
        ShopItemPurchaseConfirmedFirstParty = false;
        Log("SHOP_START", "entry_point", aEntryPoint, "item", aItem);
    }

    public void ShopItemFocus(AmplitudeShopEntryPoint aEntryPoint, EGameVersion aItem)
    {
        Log("SHOP_ITEM_FOCUS", "entry_point", aEntryPoint, "item", aItem);
    }

    public void ShopStop()
    {
        // Same rule as MatchStop: no ShopStart gives a duration of 0, and the start time is
        // cleared afterwards.
        float vDuration = m_ShopStartTime < 0f ? 0f : Time.realtimeSinceStartup - m_ShopStartTime;
        m_ShopStartTime = -1f;
        Log("SHOP_STOP", "shop_duration", vDuration, "purchase", ShopItemPurchase,
            "purchase_confirmed_user", ShopItemPurchaseConfirmedUser, "purchase_confirmed_first_party", ShopItemPurchaseConfirmedFirstParty);
    }

    #endregion
}
