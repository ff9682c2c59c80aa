using System.Collections;
using System.Linq;
using UnityEngine;

public class TutorialGameInstance : GameInstance
{
    private int m_PreviousAnimationSpeed;

    /// <summary>
    /// Builds the tutorial game from the tutorial manager's fixed initial state instead of a saved
    /// or lobby setup.
    /// </summary>
    protected override void CreateAllBaseComponents()
    {
        GameFlow = new GameFlow();
        GameFlow.Initialize();

        DragonPhaseSystem = new DragonPhaseSystem();
        DragonPhaseSystem.DragonPhaseActiveEvent += OnDragonPhaseActive;

        // A scenario requirement is that only one theme should appear in the game. If SPK was already loaded, the tilemaps for those elements will still exist in our system, so we unload all of it first.
        UnloadAllManagers();

        // Don't delete this game object, because that would also destroy the AI's board instance.
        var copyBoardGO = new GameObject("BoardCopyAI");
        // Second board used only as the AI's working copy; its GameObject must stay alive for the
        // AI to keep its board.
        m_BoardCopy = copyBoardGO.AddComponent<Board>();

        var copyBoardGraphGO = new GameObject("BoardGraphCopyAI");
        m_BoardGraphCopy = copyBoardGraphGO.AddComponent<Board>();

        var gameState = TutorialManager.Instance.GetInitialState();

        MonoSingleton<GameManager>.Instance.GameInfo.SetIsTutorial(true);
        // The tutorial flag is set before the state is filled so the fill runs in tutorial mode.
        MonoSingleton<GameManager>.Instance.GameInfo.FillGameStateFromData(gameState);

        // Binary format is used only when starting from a saved game.
        MonoSingleton<GameManager>.Instance.GameInfo.CheckFillGameStateFromBinary();

        ScoreSystem = new ScoreSystem(MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.Cast<CarcPlayer>().ToList());

        // The player's animation speed is stored so OnDestroy can restore it; the tutorial forces
        // speed 1 and saves it to settings.
        m_PreviousAnimationSpeed = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_AnimationSpeed;
        MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_AnimationSpeed = 1;
        MonoSingleton<IglooSaveGameManager>.Instance.SaveSettings();
    }

    protected override IEnumerator LoadGameComponentsCoroutine()
    {
        yield return StartCoroutine(base.LoadGameComponentsCoroutine());
        // Runs after the base loading finishes so the tutorial tile order replaces whatever the
        // base set up.
        MonoSingleton<TileManager>.Instance.SetTypeTileLeftTuto();
    }

    protected override void OnDestroy()
    {
        // Skipped if the save manager is already gone during shutdown, in which case the forced
        // speed stays saved.
        if (MonoSingleton<IglooSaveGameManager>.IsInstantiated)
        {
            MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_AnimationSpeed = m_PreviousAnimationSpeed;
            MonoSingleton<IglooSaveGameManager>.Instance.SaveSettings();
        }
        base.OnDestroy();
    }
}
