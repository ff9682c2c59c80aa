using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Changes scene: destroys the root objects of the last scene and builds those of the next one in
/// code, since there are no scene files.
/// </summary>
public class GameSceneManager : MonoSingleton<GameSceneManager>
{
    private readonly List<GameObject> m_SceneObjects = new List<GameObject>();

    public EScene CurrentScene { get; private set; }

    public bool IsChangingScene { get; private set; }

    protected override void Init()
    {
        CurrentScene = EScene.InitialScene;
    }

    public void ChangeSceneWithoutTransition(EScene aScene)
    {
        StartCoroutine(ChangeSceneWithoutTransitionAsync(aScene));
    }

    public IEnumerator ChangeSceneWithoutTransitionAsync(EScene aScene)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("GameSceneManager::ChangeSceneWithoutTransitionAsync " + CurrentScene + " -> " + aScene);

        IsChangingScene = true;
        UnloadCurrentScene();
        // Destroy takes effect at the end of the frame, so the new scene starts on a clean one.
        yield return null;

        CurrentScene = aScene;
        BuildScene(aScene);
        yield return null;
        IsChangingScene = false;
    }

    private void UnloadCurrentScene()
    {
        for (int i = 0; i < m_SceneObjects.Count; i++)
        {
            if (m_SceneObjects[i] != null)
            {
                Destroy(m_SceneObjects[i]);
            }
        }
        m_SceneObjects.Clear();
    }

    /// <summary>
    /// Creates a root object that belongs to the current scene and goes away with it.
    /// </summary>
    public GameObject CreateSceneObject(string aName)
    {
        GameObject vObject = new GameObject(aName);
        m_SceneObjects.Add(vObject);
        return vObject;
    }

    private void BuildScene(EScene aScene)
    {
        switch (aScene)
        {
            case EScene.InitialScene:
            case EScene.MenuScene:
                // The menu is made of screens only; the ScreenManager attaches them.
                break;
            case EScene.GameScene:
                // The game's board, score and flow hang on GameInstance; the camera rig is its own
                // root. The game reads its cheat settings (short game) from the game's cheat manager.
                if (!MonoSingleton<Allalor.Igloo.CheatManager.CheatManager>.IsInstantiated)
                {
                    new GameObject("CheatManager").AddComponent<CarcCheatManager>();
                }
                CreateSceneObject("CameraTarget").AddComponent<CameraTarget>();
                GameObject lGame = CreateSceneObject("GameInstance");
                lGame.AddComponent<MeepleAnimManager>();
                lGame.AddComponent<GameInstance>();
                break;
            case EScene.TutoScene:
            case EScene.LHTutoScene:
                BuildTutorialScene(aScene);
                break;
            default:
                Debug.LogError("GameSceneManager::BuildScene no roots for " + aScene);
                break;
        }
    }

    /// <summary>
    /// The game scene with the tutorial's game instance, its manager and its popup.
    /// </summary>
    private void BuildTutorialScene(EScene aScene)
    {
        if (!MonoSingleton<Allalor.Igloo.CheatManager.CheatManager>.IsInstantiated)
        {
            new GameObject("CheatManager").AddComponent<CarcCheatManager>();
        }
        CreateSceneObject("CameraTarget").AddComponent<CameraTarget>();
        TutorialPopup lPopup = (TutorialPopup)MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.TutorialPopup);
        GameObject lGame = CreateSceneObject("GameInstance");
        lGame.AddComponent<MeepleAnimManager>();
        if (aScene == EScene.TutoScene)
        {
            lGame.AddComponent<TutorialManager>().m_Popup = lPopup;
            lGame.AddComponent<TutorialGameInstance>();
        }
        else
        {
            lGame.AddComponent<LorvaTor.TutorialModule.LHTutorialManager>().m_Popup = lPopup;
            lGame.AddComponent<LHTutorialGameInstance>();
        }
    }
}
