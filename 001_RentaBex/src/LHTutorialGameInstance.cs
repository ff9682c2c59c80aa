/*
 * Game instance for the LH tutorial. It builds its components from the tutorial's initial state
 * and holds the animation speed setting at 1 while it exists, restoring the previous value on
 * destroy. Before the base loading runs, it adds the tutorial expansion and the Fields option.
 * Once setup completes, it replays each initial tile of the tutorial as place-tile, place-meeple
 * and next-player events in the game state. Only then does it start the tutorial, which it ends
 * again on quit.
 */
using System.Collections;
using System.Linq;

public class LHTutorialGameInstance : GameInstance
{
    private int m_PreviousAnimationSpeed;

    protected override void CreateAllBaseComponents()
    {
        // Created and initialized before the dragon phase system is subscribed and the managers
        // are unloaded.
        GameFlow = new GameFlow();
        GameFlow.Initialize();

        DragonPhaseSystem = new DragonPhaseSystem();
        // The handler is attached right after construction, so no phase event raised later is
        // missed.
        DragonPhaseSystem.DragonPhaseActiveEvent += OnDragonPhaseActive;

        UnloadAllManagers();

        // BOARD COPY
        var copyBoardObj = new UnityEngine.GameObject("BoardCopyAI");
        // Two separate GameObjects are created, each with its own Board component, and stored in
        // the inherited board-copy fields.
        m_BoardCopy = copyBoardObj.AddComponent <Board>();

        // BOARD GRAPH COPY
        var copyBoardAndGraph = new UnityEngine.GameObject("BoardGraphCopyAI");
        m_BoardGraphCopy = copyBoardAndGraph.AddComponent<Board>();

        // The state string comes from the current tutorial, and the game is flagged as a tutorial
        // before GameInfo is filled from it.
        string initialState = LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial.GetInitialState();
        MonoSingleton<GameManager>.Instance.GameInfo.SetIsTutorial(true);

        MonoSingleton<GameManager>.Instance.GameInfo.FillGameStateFromData(initialState);
        MonoSingleton<GameManager>.Instance.GameInfo.CheckFillGameStateFromBinary();

        // Built after the state is filled, from whatever players GameInfo then holds by slot. Cast
        // throws InvalidCastException if any of them is not a CarcPlayer.
        ScoreSystem = new ScoreSystem(
            MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.Cast<CarcPlayer>().ToList()
            );

        // The old value is kept so OnDestroy can restore it. The forced value of 1 is saved to
        // disk right away.
        m_PreviousAnimationSpeed = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_AnimationSpeed;
        MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_AnimationSpeed = 1;
        MonoSingleton<IglooSaveGameManager>.Instance.SaveSettings();
    }

    protected override IEnumerator LoadGameComponentsCoroutine()
    {
        // Both additions happen before the base coroutine, so base loading already sees the
        // expansion and the Fields option.
        MonoSingleton<GameManager>.Instance.GameInfo.AddExpansion(MonoSingleton<GameManager>.Instance.CurrentTutorialGameVersion);
        MonoSingleton<GameManager>.Instance.GameInfo.AddOption(EGameOption.Fields); // necesaria para jugar con campos

        // Waits for the base loading to finish before setting the remaining tile types.
        yield return StartCoroutine(base.LoadGameComponentsCoroutine());
        // Asignamos al TileContenner los tiles restantes
        MonoSingleton<TileManager>.Instance.SetTypeTileLeftLHTuto();
    }

    protected override void OnDestroy()
    {
        // Restores and saves the previous speed only if the save manager still exists at destroy
        // time.
        if (MonoSingleton<IglooSaveGameManager>.IsInstantiated)
        {
            MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_AnimationSpeed = m_PreviousAnimationSpeed;
            MonoSingleton<IglooSaveGameManager>.Instance.SaveSettings();
        }

        base.OnDestroy();
    }

    protected override void OnSetupCompleted()
    {
        // Slot indices used for every replayed event: the human is slot 1 and the bot is slot 0.
        int HumanIndex = 1;
        int BotIndex = 0;

        Tutorial Current = LorvaTor.TutorialModule.LHTutorialManager.Instance.CurrentTutorial;

        // Mostramos como que la pieza ha sido robada y otra carta está en las manos del jugador y devolvemos los meeples de las fichas robadas de nuevo a las manos de los jugadores
        for (int i = 0; i < Current.InitialTilesSetupList.Count; ++i)
        {
            // Each setup entry is replayed as a tile placement under the human index, whether or
            // not PlayedByBot is set.
            InitialTileSetup IniSetup = Current.InitialTilesSetupList[i];

            ((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).AddPlaceTileEvent
                (HumanIndex, HumanIndex, new BoardPosition(IniSetup.Position.x, IniSetup.Position.y), (ETileEdge)IniSetup.Rotation, true);

            if (Current.InitialTilesSetupList[i].HaveMeeple)
            {
                // Meeples on bot tiles go to the bot slot and the others to the human slot.
                int PlayerIndex = IniSetup.PlayedByBot ? BotIndex : HumanIndex;
                // Entry i is read from tile container i + 1, so the container index is always one
                // ahead of the setup list. MeeplePositionIndex selects the slot on that tile.
                MeepleSlot MyMeeplaSlot = MonoSingleton<GameManager>.Instance.Game.Board.m_TileContainer[i + 1].m_TileData.m_MeepleSlot[IniSetup.MeeplePositionIndex];

                ((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).AddPlaceMeepleEvent
                    (PlayerIndex, PlayerIndex, MyMeeplaSlot.m_AssociatedRegion.x, MyMeeplaSlot.m_AssociatedRegion.y, (EMeepleType)Current.InitialTilesSetupList[i].MeepleType, true, MyMeeplaSlot.TileDataRef.m_Key);
            }

            // With entries human, bot, human, the calls are (0, 0), then (1, 1), then for the last
            // entry (0, 1). A bot entry passes the human twice, a human entry passes the bot
            // twice, and the last entry always passes bot then human.
            if (i == Current.InitialTilesSetupList.Count - 1)
            {
                ((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).AddNextPlayerEvent
                    (BotIndex, HumanIndex, true);
            }
            else if (Current.InitialTilesSetupList[i].PlayedByBot)
            {           
                ((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).AddNextPlayerEvent
                    (HumanIndex, HumanIndex, true);
            }
            else
            {
                ((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).AddNextPlayerEvent
                    (BotIndex, BotIndex, true);
            }
        }

        ((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).IsLoading = true;
        // Runs only after every setup event is queued and the state is flagged as loading.
        LorvaTor.TutorialModule.LHTutorialManager.Instance.StartTutorial();
    }

    protected override void OnQuit()
    {
        base.OnQuit();
        // The base quit runs first, then the tutorial is ended.
        LorvaTor.TutorialModule.LHTutorialManager.Instance.EndTutorial();
    }
}
