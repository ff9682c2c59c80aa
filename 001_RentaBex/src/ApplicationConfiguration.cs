/*
 * Holds the serialisable settings of the application, grouped under inspector headers: debug log
 * switches, menu, game, platform and account options. Each sub-configuration is a nested
 * serialisable class with its own defaults. The game-related classes (meeple animation, expansion
 * tutorials, account limits) are defined here, alongside their field defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Settings of the whole application, read through ApplicationManager.Configuration.
/// </summary>
[Serializable]
public class ApplicationConfiguration
{
    [Header("Debug")]
    public Boolean UseDebugLog;
    public Boolean UseDebugLogDeep;
    public Boolean UseDebugLogRegion;
    public Boolean UseDebugLogConnectivity;
    public Boolean UseDebugLogAsmodeeManager;
    public Boolean UseDebugLogNordadexManager;
    public Boolean UseDebugLogStateMachine;
    public Boolean UseDebugLogAI;
    /// <summary>
    /// Log level handed to the named logger type, separate from the Boolean switches above.
    /// </summary>
    public RentaBex.Common.Plugin.Utils.AsmoLogger.Severity AsmodeeLogger;

    [Header("Menu")]
    public Boolean UseFTUEPopup = true;
    [Tooltip("Seconds between two refreshes of the online game list")]
    public Single FrequencyWhatsNewPussycat = 30f;

    [Header("Game")]
    public Single WaitBeforeNextTurn_OnlineGame = 1f;
    public Single WaitBeforeNextTurn_LocalGame = 1f;
    public MeepleAnimationConfiguration MeepleAnimationConfig = new MeepleAnimationConfiguration();
    public ExpansionTutorialConfiguration ExpansionTutorialConfig = new ExpansionTutorialConfiguration();
    public GameExpansionConfiguration GameExpansionConfig = new GameExpansionConfiguration();
    public GameOptionKarmaConfiguration GameOptionKarmaConfig = new GameOptionKarmaConfiguration();
    public InGameViewConfiguration InGameViewConfig = new InGameViewConfiguration();
    public DebugCustomOrderTile DebugCustomOrderTile = new DebugCustomOrderTile();

    [Header("Platform")]
    public ResolutionConfiguration ResolutionConfig = new ResolutionConfiguration();
    public StoreConfiguration StoreConfig = new StoreConfiguration();
    public RateMyAppConfiguration RateMyAppConfig = new RateMyAppConfiguration();

    [Header("Account")]
    public AccountConfiguration AccountConfig = new AccountConfiguration();
}

[Serializable]
public class MeepleAnimationConfiguration
{
    public Single DelayStartBounce = 2f;
    public Single IntervalBounce = 1f;

    public Single MoveDuration = 0.5f;
    public Single MoveHeight = 1f;
    public Single MoveScale = 1.2f;
    /// <summary>
    /// The curves get no value in code, so they hold only what the inspector sets.
    /// </summary>
    public AnimationCurve HorizontalMovementCurve;
    public AnimationCurve VerticalMovementInCurve;
    public AnimationCurve VerticalMovementOutCurve;

    public Single TakeBackDuration = 0.5f;
    public AnimationCurve TakeBackCurve;
}

[Serializable]
public class ExpansionTutorialConfiguration
{
    /// <summary>
    /// Expansions that have their own tutorial scene.
    /// </summary>
    public List<EGameVersion> VersionsWithTutorial = new List<EGameVersion>();

    public Boolean DoesGameVersionHaveTutorial(EGameVersion aVersion)
    {
        // A null list answers false instead of throwing, and duplicate entries change nothing.
        return VersionsWithTutorial != null && VersionsWithTutorial.Contains(aVersion);
    }
}

[Serializable]
public class AccountConfiguration
{
    [Tooltip("x: minimum length, y: maximum length")]
    public Vector2 m_Login = new Vector2(3, 20);
    [Tooltip("x: minimum length, y: maximum length")]
    public Vector2 m_Password = new Vector2(6, 30);
    public Boolean m_SearchPlayer;
}
