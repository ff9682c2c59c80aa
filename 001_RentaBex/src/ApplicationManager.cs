using System;
using System.Collections;
using allalor.carcassonne.input;
using allalor.screenmanager;
using UnityEngine;

/// <summary>
/// The application's boot: brings up the managers, makes localisation ready, raises
/// ApplicationReady, then opens the menu scene with the main menu.
/// </summary>
public class ApplicationManager : MonoSingleton<ApplicationManager>
{
    /// <summary>
    /// Global switch read by every log line; taken from Configuration.UseDebugLog at boot.
    /// </summary>
    public static bool useDebugLog = false;

    /// <summary>
    /// Set once the application quits: managers are no longer created on demand.
    /// </summary>
    public static bool IsQuitting;

    public ApplicationConfiguration Configuration = new ApplicationConfiguration();

    private bool m_IsAppBoot = true;

    /// <summary>
    /// True from the start until the first main menu has been shown.
    /// </summary>
    public bool IsAppBoot
    {
        get { return m_IsAppBoot; }
    }

    public bool IsLocalizationReady { get; private set; }

    /// <summary>
    /// True once every manager has been created; MonoSingleton.WaitAllManagerIsReady waits on it.
    /// </summary>
    public bool AreManagersInstantiated { get; private set; }

    public event Action ApplicationReady;

    protected override void Init()
    {
        IsQuitting = false;
        useDebugLog = Configuration.UseDebugLog;
        StartCoroutine(Boot());
    }

    private IEnumerator Boot()
    {
        if (useDebugLog)
            Debug.Log("ApplicationManager::Boot");

        // Managers other managers listen to come first; AvatarSpriteManager hooks AsmodeeManager2.
        InstantiateManagers();
        AreManagersInstantiated = true;
        MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.LoadingScreen);
        yield return null;

        LorvaTor.Localization.LocalizationInterface.Initialize();
        IsLocalizationReady = true;

        if (ApplicationReady != null)
        {
            ApplicationReady();
        }
        yield return null;

        yield return StartCoroutine(MonoSingleton<GameSceneManager>.Instance.ChangeSceneWithoutTransitionAsync(EScene.MenuScene));
        MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.MainMenuScreen);
        MonoSingleton<ScreenManager>.Instance.RemoveScreen(EScreen.LoadingScreen);

        // The first menu still sees the boot (version check on entry), so the flag drops a frame
        // after it has started.
        yield return null;
        yield return null;
        m_IsAppBoot = false;
    }

    private void InstantiateManagers()
    {
        Touch(MonoSingleton<GenericEventManager>.Instance);
        Touch(MonoSingleton<InputManager>.Instance);
        Touch(MonoSingleton<ScreenManager>.Instance);
        Touch(MonoSingleton<GameSceneManager>.Instance);
        Touch(MonoSingleton<SoundManager>.Instance);
        Touch(MonoSingleton<AmplitudeManager>.Instance);
        Touch(MonoSingleton<IglooSaveGameManager>.Instance);
        Touch(MonoSingleton<DLCAccessManager>.Instance);
        Touch(MonoSingleton<CarcaStoreDataManager>.Instance);
        Touch(MonoSingleton<AsmodeeManager2>.Instance);
        Touch(MonoSingleton<AvatarSpriteManager>.Instance);
        Touch(MonoSingleton<ConnectivityManager>.Instance);
        Touch(MonoSingleton<CurrencyRateManager>.Instance);
        Touch(MonoSingleton<CarcaStore_GogManager>.Instance);
        Touch(MonoSingleton<AchievementManager>.Instance);
        Touch(MonoSingleton<GameManager>.Instance);
        // The scene's cheat manager is the game's own kind, which the game flow casts to.
        Touch(new GameObject("CarcCheatManager").AddComponent<CarcCheatManager>());
    }

    private static void Touch(MonoBehaviour aManager)
    {
        if (useDebugLog)
            Debug.Log("ApplicationManager::InstantiateManagers " + aManager.GetType().Name);
    }

    /// <summary>
    /// Calls aAction on the first frame where aCondition is true (at once if it already is).
    /// </summary>
    public void DelayCallUntilTrue(Action aAction, Func<bool> aCondition)
    {
        if (aCondition == null || aCondition())
        {
            if (aAction != null)
            {
                aAction();
            }
            return;
        }
        StartCoroutine(Wait_DelayCallUntilTrue(aAction, aCondition));
    }

    private IEnumerator Wait_DelayCallUntilTrue(Action aAction, Func<bool> aCondition)
    {
        while (!aCondition())
        {
            yield return null;
        }
        if (aAction != null)
        {
            aAction();
        }
    }
}
