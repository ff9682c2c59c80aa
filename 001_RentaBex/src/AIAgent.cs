/*
 * Plays a computer-controlled turn. When tile placement starts, it lists every legal tile
 * position, rotation and meeple option on a board copy, and runs each option through a node-graph
 * decision canvas. That work is spread over frames by a stopwatch budget. A chain of tie-breaks
 * then settles on one action, stored in AIAction, which the later step handlers read to place the
 * tile, place or take back a meeple, and confirm the turn. Dragon moves are chosen by scoring
 * precomputed dragon paths for whichever player would move at each step. Gingerbread placement
 * picks the free castle slot with the best score margin over rivals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NodeEditorFramework;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using allalor.carcassonne.input;

/// <summary>
/// Each Enter step handler ends its own step by calling StepDone or ConfirmPlacement, so the game
/// flow advances without waiting for input.
/// </summary>
public class AIAgent : CarcAgent
{
    /// <summary>
    /// Actions already run through the decision graph, in evaluation order. CalculateNodes fills
    /// it, EnterPlaceTile clears it, and WaitForBestScore ranks only these.
    /// </summary>
    private List<AIPossibleAction> CalculatedActions = new List<AIPossibleAction>();
    /// <summary>
    /// Every action generated this turn, evaluated or not. It supplies the fallback action, the
    /// debug selection squares and the per-position lookup used when clicking.
    /// </summary>
    private List<AIPossibleAction> AllPossibleActions = new List<AIPossibleAction>();
    private System.Random RandomObj;

    /// <summary>
    /// A single cached yield instruction, reused each time CalculateNodes hands control back at the
    /// end of a frame.
    /// </summary>
    private WaitForEndOfFrame _WaitendOfFrame = new WaitForEndOfFrame();
    /// <summary>
    /// Milliseconds of evaluation allowed in one frame, compared against the stopwatch's
    /// ElapsedMilliseconds.
    /// </summary>
    private float m_MaxProcessTimeAllowedPerFrame;
    /// <summary>
    /// Earliest time another debug click is accepted; each accepted click pushes it 0.2 s ahead.
    /// </summary>
    private float m_NextAvailableClickTime = Time.time;
    private float m_NextAvailableRotationTime = Time.time;
    /// <summary>
    /// Counts only evaluation time within the current frame. It is stopped between actions and
    /// zeroed whenever CalculateNodes yields.
    /// </summary>
    private Stopwatch m_ProcessStopwatch;

    public bool IsAIDebug;

    /// <summary>
    /// Debug preview state: the square last clicked, and the index into that square's actions,
    /// which advances by one on each click.
    /// </summary>
    private BoardPosition SelectionPosition;
    private int CurrentActionIndex;
    /// <summary>
    /// Cleared each time a dragon move starts.
    /// </summary>
    private Dictionary<int, float> PointByPathId = new Dictionary<int, float>();

    /// <summary>
    /// Both platform branches below set the same 30 ms budget.
    /// </summary>
    public AIAgent(EAILevel aAILevel) : base(EPlayerType.AI)
    {
        this.AILevel = aAILevel;
        this.RandomObj = new System.Random(DateTime.Now.Millisecond);

        if (Application.isMobilePlatform)
            m_MaxProcessTimeAllowedPerFrame = 30f;
        else
            m_MaxProcessTimeAllowedPerFrame = 30f;

        // The stopwatch is created once here and reused across turns.
        m_ProcessStopwatch = new Stopwatch();
    }

    /// <summary>
    /// Selects which list of canvases InitAiCanvas draws from; the integer value of the enum is
    /// used as the index.
    /// </summary>
    public EAILevel AILevel { get; private set; }

    /// <summary>
    /// The action chosen for this turn. It is null from EnterPlaceTile until WaitForBestScore or
    /// the fallback assigns it.
    /// </summary>
    public AIPossibleAction AIAction { get; private set; }

    /// <summary>
    /// The action currently previewed in debug wait mode; it is replaced on each click of a
    /// selection square.
    /// </summary>
    public AIPossibleAction SelectedAction;
	
	/// <summary>
	/// Picked once by InitAiCanvas when still null, then kept for later turns.
	/// </summary>
	private AICanvas AICanvas;
    /// <summary>
    /// Changing the level does not re-pick AICanvas, so a canvas already chosen under the old level
    /// stays in use.
    /// </summary>
    public void SwitchAILevel(EAILevel aLevel)
    {
        this.AILevel = aLevel;
    }

    /// <summary>
    /// Per-turn lists are cleared before the search starts. The coroutine runs synchronously up to
    /// its first yield inside StartCoroutine, so action generation finishes before
    /// base.EnterPlaceTile runs.
    /// </summary>
    public override void EnterPlaceTile()
    {
        this.AIAction = null;

        if (this.CalculatedActions != null)
            this.CalculatedActions.Clear();

        if (this.AllPossibleActions != null)
            this.AllPossibleActions.Clear();

        GameManager.Instance.StartCoroutine(this.WaitForActionCoroutine());
        base.EnterPlaceTile();
    }

    /// <summary>
    /// Pipeline for one turn: generate actions, evaluate them over several frames, pick the best,
    /// wait out pause and any debug hold, then apply the tile placement.
    /// </summary>
    private IEnumerator WaitForActionCoroutine()
    {
        float debugAIStartTime = Time.unscaledTime;
        GameManager.Instance.Game.HUD.EnableAnimThinkingAI(m_Player);

        // Runs entirely within one frame; only the evaluation below is time-sliced.
        List<AIPossibleAction> possibleActions = this.GetAIPossibleActions();

        // Yielding the enumerator makes this coroutine wait until every action has been evaluated.
        yield return this.CalculateNodes(possibleActions);
        
        // Sets AIAction, or leaves it null when the tie-break chain ends with no candidate.
        yield return GameManager.Instance.StartCoroutine(this.WaitForBestScore());


        GameManager.Instance.Game.HUD.DisableAnimThinking();

        yield return null; // Attention IMPORTANT NE SUPPPRIME PAS

        // No placement happens while the game is paused; the coroutine checks again each frame.
        while (GameManager.Instance.GamePaused)
        {
            yield return null;
        }
        // Fallback for an empty best-score set, or a final tie-break over an empty list. Because
        // of the sort at the end of GetAIPossibleActions, element 0 is the action with the lowest
        // position.
        if(AIAction == null)
        {
            this.AIAction = this.AllPossibleActions[0];
        }
        this.WriteDebugInfo();

        //DEBUG WAIT
         if (GameManager.Instance.GameInfo.IsAiWaitDebug)
        {
            // Detaching before attaching keeps the click handler from being registered twice when
            // several turns pass through here.
            InputManager.Instance.DetachListener(EInputSelectionOrder.TilePlacement, ESelectionTriggerType.OnUp, OnSelectionClick);
            InputManager.Instance.AttachListener(EInputSelectionOrder.TilePlacement, ESelectionTriggerType.OnUp, OnSelectionClick);
            var SelectionObj = GameManager.Instance.Game.Board;
            SelectedAction = AIAction;
            // OnTilePlaced runs once the tile has moved, and places the previewed action's meeple.
            GameManager.Instance.Game.Board.TryToPlaceTile(SelectedAction.Position, SelectedAction.Rotation, OnTilePlaced);
            //Montrer les possibilités du AI avec Carré 
            foreach (AIPossibleAction action in AllPossibleActions)
            {
                if (!SelectionObj.IsSelectioSquareExist(action.Position))
                {
                    SelectionObj.AddSelectionObj(action.Position);
                }
            }
        }
        // WaitAI holds the turn here until other code clears it.
        while(GameManager.Instance.GameInfo.WaitAI)
        {
            yield return null;
        }
        // Re-arms the hold for the next turn only when debug wait is enabled; otherwise WaitAI
        // becomes false.
        GameManager.Instance.GameInfo.WaitAI = GameManager.Instance.GameInfo.IsAiWaitDebug;
        // Runs before PlaceTile in both modes; in debug mode a preview meeple may already have
        // been placed through OnTilePlaced.
        this.ReturnCurrentMeeple();
        this.PlaceTile();
        // Preview squares and the click handler are removed whether or not debug wait was active.
        GameManager.Instance.Game.Board.ReturnAllSelectionObjsToPool();
        InputManager.Instance.DetachListener(EInputSelectionOrder.TilePlacement, ESelectionTriggerType.OnUp, OnSelectionClick);
        if (ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogAI)
        {
            UnityEngine.Debug.Log("AI evaluation duration: " + (Time.unscaledTime - debugAIStartTime));
        }
    }

    /// <summary>
    /// Tie-break chain over the top-scoring actions. Prefer a single winner; otherwise prefer
    /// actions without a meeple, then meeple actions other than BigFollower, then the highest
    /// PointGain, then the highest PotentielPointGain. Example: two tied actions, one with a meeple
    /// and one without, selects the one without. The final branch is the only place this coroutine
    /// yields a frame.
    /// </summary>
    private IEnumerator WaitForBestScore()
    {
        List<AIPossibleAction> bestScoreActions = AIAgent.FindBestScoreActions(this.CalculatedActions);

        if (bestScoreActions.Count == 1)
        {
            this.AIAction = bestScoreActions[0];
        }
        else
        {
            // Placing no meeple wins ties, which keeps meeples in reserve.
            List<AIPossibleAction> bestActionsNoMeeple = bestScoreActions.FindAll(tAction => tAction.MeepleData == null);
            if (bestActionsNoMeeple.Count == 1)
            {
                this.AIAction = bestActionsNoMeeple[0];
            }
            else
            {
                List<AIPossibleAction> bestPointGainActions;
                if (bestActionsNoMeeple.Count != 0)
                {
                    bestPointGainActions = AIAgent.FindBestPointGainActions(bestActionsNoMeeple);
                }
                else
                {
                    // Reached only when every tied action carries MeepleData, because none matched
                    // the null filter above.
                    List<AIPossibleAction> regularMeepleActions = bestScoreActions.FindAll(tAction => tAction.MeepleData.MeepleType != EMeepleType.BigFollower);
                    if (regularMeepleActions.Count != 0)
                    {
                        bestPointGainActions = AIAgent.FindBestPointGainActions(regularMeepleActions);
                    }
                    else
                    {
                        bestPointGainActions = AIAgent.FindBestPointGainActions(bestScoreActions);
                    }
                }

                if (bestPointGainActions.Count == 1)
                {
                    this.AIAction = bestPointGainActions[0];
                }
                else
                {
                    // Returns the first action holding the maximum potential gain, or null for an
                    // empty list.
                    this.AIAction = AIAgent.FindBestPotentialPointGainActions(bestPointGainActions);
                    yield return null;
                }
            }
        }
    }
    
    /// <summary>
    /// A single pass that keeps every action tied for the highest GetScore. Example: scores 3
    /// (meeple), 5 (none), 5 (meeple) give [3], then a clear and [5], then [5, 5]. A meeple action
    /// scored float.MinValue is never added, and an empty list may be returned.
    /// </summary>
    private static List<AIPossibleAction> FindBestScoreActions(List<AIPossibleAction> aAIActions)
    {
        List<AIPossibleAction> actionOptions = new List<AIPossibleAction>();
        foreach (AIPossibleAction action in aAIActions)
        {
            float actionScore = action.GetScore();
            if (actionOptions.Count != 0)
            {
                // Each comparison is made against the first kept action, because everything in the
                // list shares its score.
                if (actionScore < actionOptions[0].GetScore())
                {
                    continue;
                }
                else if (actionScore > actionOptions[0].GetScore())
                {
                    actionOptions.Clear();
                }
            }
            // float.MinValue marks a rejected meeple option. A plain placement is kept even at
            // that score, so it is never filtered out by score alone.
            if (actionScore > float.MinValue || action.MeepleData == null)
            {
                actionOptions.Add(action);
            }
        }
        return actionOptions;
    }

    /// <summary>
    /// Returns the actions tied for the largest PointGain, counting only gains of zero or more.
    /// Example: gains 2, 5, 5, 1 give [5, 5]; if all gains are negative, the list is empty. Shuffle
    /// reorders the caller's list first, so the first-of-ties rule in
    /// FindBestPotentialPointGainActions picks at random among equals.
    /// </summary>
    private static List<AIPossibleAction> FindBestPointGainActions(List<AIPossibleAction> aAIActions)
    {
        float bestPointGainActionGain = 0f;
        aAIActions.Shuffle();
        List<AIPossibleAction> actionOptions = new List<AIPossibleAction>();
        foreach (AIPossibleAction action in aAIActions)
        {
            if (action.m_AiInfo.PointGain > bestPointGainActionGain)
            {
                actionOptions.Clear();
                actionOptions.Add(action);
                bestPointGainActionGain = action.m_AiInfo.PointGain;
            }
            else if (action.m_AiInfo.PointGain >= bestPointGainActionGain)
            {
                actionOptions.Add(action);
            }
        }
        return actionOptions;
    }

    /// <summary>
    /// Strict comparison keeps the earliest action with the maximum value. After the shuffle above,
    /// that makes the choice among equal actions random. Returns null for an empty list.
    /// </summary>
    private static AIPossibleAction FindBestPotentialPointGainActions(List<AIPossibleAction> aAIActions)
    {
        float bestPotentielGain = float.MinValue;
        AIPossibleAction actionOption = null;
        foreach (AIPossibleAction action in aAIActions)
        {
            if (action.m_AiInfo.PotentielPointGain > bestPotentielGain)
            {
                actionOption = action;
                bestPotentielGain = action.m_AiInfo.PotentielPointGain;
            }
        }
        return actionOption;
    }

    /// <summary>
    /// Same effect as SwitchAILevel.
    /// </summary>
    public void SetAILevel(EAILevel aAILevel)
    {
        this.AILevel = aAILevel;
    }

    private void WriteDebugInfo()
    {
    }

    /// <summary>
    /// If no action exists yet, it logs an error and regenerates the full action list, taking
    /// element 0. StepDone is passed as the callback, so the step ends only when the board finishes
    /// positioning the tile.
    /// </summary>
    private void PlaceTile()
    {
        if (this.AIAction == null)
        {
            UnityEngine.Debug.LogError("AIAction ==  null");
            this.AIAction = this.GetAIPossibleActions()[0];
        }
        GameManager.Instance.Game.Board.SetCurrentTilePos(this.AIAction.Position, this.AIAction.Rotation, this.StepDone);
    }

    public override void Clean()
    {
    }

    /// <summary>
    /// Rotation was already decided as part of AIAction, so this step completes immediately.
    /// </summary>
    public override void EnterRotateTile()
    {
        base.EnterRotateTile();
        this.StepDone();
    }

    /// <summary>
    /// Applies the meeple part of AIAction. With no action, nothing happens. An action with a slot
    /// either takes back a meeple from that slot or places a new one. A slot-less removing action
    /// (the abbot option built in GetAIPossibleActions) returns the abbot recorded earlier.
    /// </summary>
    public override void EnterPlaceMeeple()
    {
        base.EnterPlaceMeeple();
        if(this.AIAction == null)
        {
            this.StepDone();
            return;
        }
        if (this.AIAction.MeepleSlot != null)
        {
            if (this.AIAction.RemoveMeeple)
            {
                TakeBackMeeple(GameManager.Instance.Game.Board, this.AIAction.MeepleData.MeepleType, this.AIAction.MeepleSlot);
            }
            else
            {
                this.PlaceMeeple(this.AIAction.MeepleSlot, this.AIAction.MeepleData.MeepleType);
                if (this.AIAction.MeepleData.MeepleType == EMeepleType.Abbot)
                {
                    // Remembers where the abbot went so a later slot-less take-back action and
                    // AbbotTakeBackThreshold can find it.
                    this.m_MeepleSlotWithAbbot = GameManager.Instance.Game.Board.m_LastMeepleSlotPlaced;
                }
            }
        }
        else if (this.AIAction.RemoveMeeple && this.m_MeepleSlotWithAbbot != null)
        {
            // The stored slot is cleared after the take-back, so CheckIfTakeBackAbbot reports
            // false until another abbot is placed.
            TakeBackMeeple(GameManager.Instance.Game.Board, EMeepleType.Abbot, this.m_MeepleSlotWithAbbot);
            this.m_MeepleSlotWithAbbot = null;
        }
        StepDone();
    }

    /// <summary>
    /// With an abbot on the board, returns true when no meeple is being placed, or when the current
    /// action scores below the threshold. This reads AIAction, so it needs an assigned action when
    /// called with true and an abbot placed.
    /// </summary>
    public bool CheckIfTakeBackAbbot(bool aIsTryingToPlaceMeeple)
    {
        bool takeBackAbbot = false;
        if (this.m_MeepleSlotWithAbbot != null)
        {
            if (aIsTryingToPlaceMeeple)
            {
                if (this.AIAction.GetScore() < AbbotTakeBackThreshold())
                {
                    takeBackAbbot = true;
                }
            }
            else
            {
                takeBackAbbot = true;
            }
        }
        return takeBackAbbot;
    }

    /// <summary>
    /// Threshold is 9 minus the number of tiles the abbot's region still needs to close. Example: 3
    /// tiles needed gives 6, so an action scoring under 6 prefers taking the abbot back. If no
    /// region holds the abbot, the stored slot is cleared and 0 is returned.
    /// </summary>
    public int AbbotTakeBackThreshold()
    {
        Region region = Tile.FindRegionWithAbbot(GameManager.Instance.Game.Board, this.m_MeepleSlotWithAbbot.TileDataRef);
        int unplayedTilesInRegion = 0;
        if (region != null)
        {
            unplayedTilesInRegion = region.NumberTilesNeededToClose();
        }
        else
        {
            this.m_MeepleSlotWithAbbot = null;
            return 0;
        }
        int threshold = 9 - unplayedTilesInRegion;
        return threshold;
    }

    public override void EnterConfirmTurn()
    {
        if (ApplicationManager.useDebugLog)
        {
            UnityEngine.Debug.Log(Time.frameCount+GameManager.Instance.GetGameID() +"TILE_MISPLACED_BUG AIAgent::EnterConfirmTurn");
        }
        base.EnterConfirmTurn();
        GameManager.Instance.StartCoroutine(this.ConfirmTurnState());
    }

    /// <summary>
    /// The three meeple animations run one after another, each awaited in turn. The tile placement
    /// is confirmed and the step advanced only after all of them finish.
    /// </summary>
    private IEnumerator ConfirmTurnState()
    {
        /////////////////////////////////////////////////////////////////////////Meeple placement done 
        //Effectuer les anim de placement de meeple   
        yield return GameManager.Instance.Game.StartAnimMoveMeeples();
        yield return GameManager.Instance.Game.StartAnimReturnMeeples();
        yield return GameManager.Instance.Game.StartAnimPlaceMeeples();

        this.ConfirmTilePlacement();
        this.StepDone();
    }

    /// <summary>
    /// Appends to result, without clearing it, every tested tile that can connect to the region.
    /// The region is first refreshed from the board state by GUID. A merged region forwards to its
    /// parent, so the test always runs on the top-level region. aSpecificPositions, when given, is
    /// passed through to the connection test.
    /// </summary>
    public static void GetTilesAbleToContinueRegion(Board aBoard, Region aRegion, List<TileData> aTilesToTest, List<TileData> result, List<BoardPosition> aSpecificPositions = null)
    {
        Region currentRegion = aBoard.BoardState.GetRegion(aRegion.GUID);
        if(currentRegion != null)
        {
            aRegion = currentRegion;
        }
        if (aRegion is MergeableRegion && (aRegion as MergeableRegion).ParentRegion != null)
        {
            AIAgent.GetTilesAbleToContinueRegion(aBoard, (aRegion as MergeableRegion).ParentRegion, aTilesToTest, result, aSpecificPositions);
        }
        else
        {
            for (int i = 0; i < aTilesToTest.Count; i++)
            {
                if (Board.CanTileConnectToRegion(aTilesToTest[i], aBoard, aRegion, aSpecificPositions))
                {
                    result.Add(aTilesToTest[i]);
                }
            }
        }
    }

    /// <summary>
    /// Fills the per-level canvas table, then picks one canvas at random from the list for this
    /// level; Random.Range excludes its upper bound, so any index from 0 to Count-1 can come out.
    /// With no active game it returns early and AICanvas stays null.
    /// </summary>
    public void InitAiCanvas()
    {
        if (GameManager.Instance.Game == null)
        {
            return;
        }
        int AILvl = (int)this.AILevel;
        AiCanvasData.FillByLevel(GameManager.Instance.Game.AICanvasByType);
        var AiCanvasList = GameManager.Instance.Game.AICanvasByType[AILvl];

        int DiffList = AiCanvasList.AiCanvas.Count;
        AICanvas = AiCanvasList.AiCanvas[UnityEngine.Random.Range(0, DiffList)];
    }
    /// <summary>
    /// Evaluates each action on its own fresh board copy, so the live board is untouched.
    /// IsMainThread stays false for the whole evaluation. After each action, it yields to the end
    /// of the frame once elapsed time plus that action's duration would reach the budget. Example
    /// with the 30 ms budget: elapsed 22 and last action 9 gives 22 &gt;= 21, so it yields; elapsed
    /// 10 and last 5 continues.
    /// </summary>
    private IEnumerator CalculateNodes(List<AIPossibleAction> aPossibleActions)
    {
        GameManager.Instance.Game.IsMainThread = false;
        if (AICanvas == null)
        {
            this.InitAiCanvas();
        }
        AICanvas AIDecisionGraphProxy = AICanvas;
        GameManager.Instance.Game.AICanvas = AIDecisionGraphProxy;
        AIDecisionGraphProxy.SetUpAgent(this);
        AIDecisionGraphProxy.SetNodeAIReferences();
        AIDecisionGraphProxy.PrepareBeforeEvaluateAIPhase();
        // The full list is stored before evaluation, so debug views and the fallback see every
        // action even mid-evaluation.
        this.AllPossibleActions.AddRange(aPossibleActions);

        this.m_ProcessStopwatch.Reset();

        for (int i = 0; i < aPossibleActions.Count; i++)
        {
            // Read before Start, because the stopwatch is stopped between actions; the difference
            // afterwards is this action's cost alone.
            long actionStartTime = this.m_ProcessStopwatch.ElapsedMilliseconds;
            this.m_ProcessStopwatch.Start();

            // A new copy for every action, so placements simulated by one evaluation cannot leak
            // into the next.
            Board boardCopy = GameManager.Instance.Game.GetBoardCopy();

            if (ApplicationManager.useDebugLog)
            {
                if (!boardCopy.IsDeepCopy)
                {
                    UnityEngine.Debug.LogError("AIAgent::CalculateNodes create board copy but is not a copy");
                }
                else if(!boardCopy.BoardState.IsCopy)
                {
                    UnityEngine.Debug.LogError("AICanvas:: EvaluateAIGraph AI works with real BoardState");
                }
            }
            AIDecisionGraphProxy.EvaluateAIGraph(boardCopy, aPossibleActions[i], this);
            this.CalculatedActions.Add(aPossibleActions[i]);
            FastPoolUtil.Inspect();
            this.m_ProcessStopwatch.Stop();
            float actionProcessDuration = this.m_ProcessStopwatch.ElapsedMilliseconds - actionStartTime;

            if (this.m_ProcessStopwatch.ElapsedMilliseconds >= this.m_MaxProcessTimeAllowedPerFrame - actionProcessDuration)
            {
                // Reset both stops and zeroes the stopwatch, so each frame's budget starts from
                // nothing.
                this.m_ProcessStopwatch.Reset();
                yield return this._WaitendOfFrame;
            }
        }
        GameManager.Instance.Game.IsMainThread = true;

    }
    
    /// <summary>
    /// Simulates the current tile on a board copy at every available connection and allowed
    /// rotation. For each one, it records a plain placement plus variants: abbot take-back,
    /// princess take-backs, fairy moves, and every meeple type per free slot. The tile is removed
    /// again before trying the next option. The result is sorted by position.
    /// </summary>
    private List<AIPossibleAction> GetAIPossibleActions()
    {
        List<AIPossibleAction> possibleActions = new List<AIPossibleAction>();
        Board board = GameManager.Instance.Game.Board;

        MaskFlag gameVersion = GameManager.Instance.GameInfo.GameVersions;

        // Position possibilities are refreshed on both the live board and the copy before any
        // queries run.
        board.UpdateAllTilePositionPossibilities(false);
        board.UpdateChanceToBlockPosition();
        // Working copy, so rotation changes and simulated placements never touch the live current
        // tile.
        TileData originalTile = board.CurrentTile.m_TileData.CreateCopy();//Tile simulé , pour position
        BoardPosition originalpos = originalTile.Position;
        Board boardCopyForAction = GameManager.Instance.Game.GetBoardCopy();

        boardCopyForAction.UpdateAllTilePositionPossibilities(false);
        boardCopyForAction.UpdateChanceToBlockPosition();

        CarcPlayer thisPlayer = this.Player as CarcPlayer;

        if (ApplicationManager.useDebugLog)
        {
            if (!boardCopyForAction.IsDeepCopy)
            {
                UnityEngine.Debug.LogError("AIAgent::GetAIPossibleActions create board copy but is not a copy");
            }
            else if (!boardCopyForAction.BoardState.IsCopy)
            {
                UnityEngine.Debug.LogError("AICanvas:: GetAIPossibleActions AI works with real BoardState");
            }
        }

        List<TileConnection> possibleTiles = boardCopyForAction.GetNextTileAvailableConnections();

        for (int i = 0; i < possibleTiles.Count; i++)
        {
            TileConnection c = possibleTiles[i];

            for (int j = 0; j < 4; j++)
            {
                // m_Rotation is a bit mask where bit j allows rotation j. Example: mask 0b0101
                // tries rotations 0 and 2 only.
                if ((c.m_Rotation & (ETileEdgeFlag) (1 << j)) == 0)
                {
                    continue;
                }

                ETileEdge rotation = (ETileEdge) j;
                originalTile.Rotation = rotation;
                // Placing the tile on the copy lets the slot and region queries below see it in
                // its simulated spot.
                boardCopyForAction.HypotheticalSetCurrentTilePos(originalTile, c.m_Pos);
                Tile.PlaceTile(originalTile, boardCopyForAction);

                possibleActions.Add(new AIPossibleAction(originalTile.m_Key, c.m_Pos, rotation));

                // Offered only with the Abbot version active and no abbot available to the player.
                // This slot-less variant is the one the abbot branch of EnterPlaceMeeple handles.
                if (gameVersion.HasFlag(EGameVersion.Abbot) && !thisPlayer.HasMeepleTypeAvailable(EMeepleType.Abbot))
                {
                    possibleActions.Add(new AIPossibleAction(originalTile.m_Key, c.m_Pos, rotation, null, null, true));
                }

                // One take-back action per meeple the princess could remove, and one action per
                // free fairy slot; both pooled lists are returned after use.
                if (gameVersion.HasFlag(EGameVersion.PrincessAndDragon))
                {
                    List<MeepleData> princessTakes = FastPoolUtil.GetListMeepleData();
                    boardCopyForAction.GetPrincessTakeBackMeeples(princessTakes, originalTile);
                    foreach (MeepleData meepleChoice in princessTakes)
                    {
                        possibleActions.Add(new AIPossibleAction(originalTile.m_Key, c.m_Pos, rotation, meepleChoice.MeepleSlot,
                            meepleChoice, true));
                    }

                    FastPoolUtil.Put(princessTakes);
                    
                    List<MeepleSlot> fairyChoices = FastPoolUtil.GetListMeepleSlot();
                    boardCopyForAction.GetFreeFairyMeepleSlots(fairyChoices, thisPlayer);
                    foreach (MeepleSlot fairySlot in fairyChoices)
                    {
                        possibleActions.Add(new AIPossibleAction(originalTile.m_Key, c.m_Pos, rotation, fairySlot, 
                                        new MeepleData(thisPlayer, EMeepleType.Fairy, null)));
                    }

                    FastPoolUtil.Put(fairyChoices);
                }

                // No placement variants are built once the player has no meeples left.
                if (thisPlayer.MeepleCountLeft != 0)
                {
                    bool portalTilePlaced = originalTile.SpecialTileType == ETileSpecialType.Portal; //portal takeback
                    
                    List<MeepleSlot> pigMeepleSlots = FastPoolUtil.GetListMeepleSlot();
                    List<MeepleSlot> builderMeepleSlots = FastPoolUtil.GetListMeepleSlot();
                    List<MeepleSlot> normalMeepleSlotChoices = FastPoolUtil.GetListMeepleSlot();
                    // Fills the normal slot list directly, and the pig and builder lists through
                    // the ref arguments.
                    Tile.GetFreeMeepleSlot(originalTile, boardCopyForAction, normalMeepleSlotChoices, ref pigMeepleSlots, ref builderMeepleSlots);
                    // With a portal, a meeple may go on any played tile. Free slots are grouped by
                    // root region, and regions are ranked by weighted slot count: road 0.33,
                    // castle 0.5, field 0.2, garden 0 without an abbot available, others
                    // unweighted. Example: field with 10 slots scores 2.0, road with 6 scores
                    // 1.98, castle with 3 scores 1.5. One random slot is taken from each of up to
                    // 25 top regions.
                    if (portalTilePlaced)
                    {
                        Dictionary<Region, List<MeepleSlot>> SlotByRegion = new Dictionary<Region, List<MeepleSlot>>();
                        foreach (TileData data in boardCopyForAction.PlayedTiles)
                        {
                            //Regroup meeple slots pas région
                            List<MeepleSlot> PlayedSlots = FastPoolUtil.GetListMeepleSlot();
                            // The same pig and builder lists are passed again, so portal scans add
                            // board-wide pig and builder slots to them too.
                            Tile.GetFreeMeepleSlot(data, boardCopyForAction, PlayedSlots, ref pigMeepleSlots, ref builderMeepleSlots, true);
                            foreach (MeepleSlot slot in PlayedSlots)
                            {
                                Region region = boardCopyForAction.BoardState.GetRootRegionByMeepleSlot(slot);
                                if (region != null)
                                {
                                    if (!SlotByRegion.ContainsKey(region))
                                    {
                                        SlotByRegion.Add(region, new List<MeepleSlot>());
                                    }
                                    SlotByRegion[region].Add(slot);
                                }
                                  
                            }
                            FastPoolUtil.Put(PlayedSlots);
                        }
                        //On choisi base sue des ratio ( plus grand status, les champs sont moin intérressant a prendre)
                        List<KeyValuePair<Region, List<MeepleSlot>>> aSortedReagionByMeeple = SlotByRegion.ToList();
                        float roadFactor = 0.33f;
                        float castleFactor = 0.5f;
                        float fieldFactor = 0.2f;
                        aSortedReagionByMeeple.Sort((x, y) =>
                        {
                            float firstResult = (float)x.Value.Count;
                            float secondResult = (float)y.Value.Count;

                            if (x.Key.RegionType == ERegion.Road)
                                firstResult = firstResult * roadFactor;
                            else if (x.Key.RegionType == ERegion.Castle)
                                firstResult = firstResult * castleFactor;
                            else if (x.Key.RegionType == ERegion.Field)
                                firstResult = firstResult * fieldFactor;
                            else if (x.Key.RegionType == ERegion.Garden && !thisPlayer.HasMeepleTypeAvailable(EMeepleType.Abbot))
                                firstResult = 0;

                            if (y.Key.RegionType == ERegion.Road)
                                secondResult = secondResult * roadFactor;
                            else if (y.Key.RegionType == ERegion.Castle)
                                secondResult = secondResult * castleFactor;
                            else if (y.Key.RegionType == ERegion.Field)
                                secondResult = secondResult * fieldFactor;
                            else if (y.Key.RegionType == ERegion.Garden && !thisPlayer.HasMeepleTypeAvailable(EMeepleType.Abbot))
                                secondResult = 0;


                             // Arguments are reversed so the sort runs in descending weighted
                             // order.
                             return secondResult.CompareTo(firstResult);
                        });
                        //On prend jusqu'à 25 région choisi 
                        int maximumChoice = 25;
                        foreach(KeyValuePair<Region, List<MeepleSlot>> data in aSortedReagionByMeeple)
                        {
                            // AddUnique keeps one slot from being offered twice.
                            normalMeepleSlotChoices.AddUnique(data.Value.Random());
                            maximumChoice--;
                            if(maximumChoice == 0)
                            {
                                break;
                            }
                        }
                    }
                    foreach (MeepleSlot slot in normalMeepleSlotChoices)
                    {
                            List<EMeepleType> possibleMeepleTypes = thisPlayer.CanPlayOnSpecificMeepleSlot(slot.MeepleType);
                            if (possibleMeepleTypes.Count > 0)
                            {
                                foreach (EMeepleType possiblePlayableMeepleType in possibleMeepleTypes)
                                {
                                    // Pig, builder and fairy options are built by their own loops,
                                    // so they are skipped here.
                                    if (possiblePlayableMeepleType == EMeepleType.Pig || 
                                        possiblePlayableMeepleType == EMeepleType.Builder || 
                                        possiblePlayableMeepleType == EMeepleType.Fairy) continue;
                                    possibleActions.Add(new AIPossibleAction(originalTile.m_Key, c.m_Pos, rotation, slot,
                                        new MeepleData(thisPlayer, possiblePlayableMeepleType, null),
                                        false));
                                }
                            }
                    }
                    foreach (MeepleSlot slot in pigMeepleSlots)
                    {
                        // The availability check runs per slot; when the type is unavailable, no
                        // pig actions are added.
                        if (thisPlayer.HasMeepleTypeAvailable(EMeepleType.Pig))
                        {
                            possibleActions.Add(new AIPossibleAction(originalTile.m_Key, c.m_Pos, rotation, slot,
                                new MeepleData(thisPlayer, EMeepleType.Pig, null), false));
                        }
                    }
                    foreach (MeepleSlot slot in builderMeepleSlots)
                    {
                        if (thisPlayer.HasMeepleTypeAvailable(EMeepleType.Builder))
                        {
                            possibleActions.Add(new AIPossibleAction(originalTile.m_Key, c.m_Pos, rotation, slot,
                                new MeepleData(thisPlayer, EMeepleType.Builder, null), false));
                        }
                    }

                    FastPoolUtil.Put(pigMeepleSlots);
                    FastPoolUtil.Put(builderMeepleSlots);
                    FastPoolUtil.Put(normalMeepleSlotChoices);
                }

                // Undoes the simulated placement before the next rotation is tried at the same
                // connection.
                Tile.RemoveTile(originalTile, boardCopyForAction);
            }

            // Runs once all rotations of this connection are done, clearing the tile from the copy
            // before the next position.
            boardCopyForAction.RemoveTileFromBoard(originalTile);
        }
        if (ApplicationManager.useDebugLog)
        {
            UnityEngine.Debug.Log("GetAIPossibleActions: " + possibleActions.Count + " " + this.AILevel);
        }

        // Null positions sort first, then the positions' own CompareTo order. This fixes which
        // action is at index 0 for the fallbacks.
        possibleActions.Sort((a, b) =>
        {
            if (a.Position == null && b.Position == null) return 0;
            if (a.Position == null) return -1;
            if (b.Position == null) return 1;
            return a.Position.CompareTo(b.Position);
        });
        return possibleActions;
    }
    
    #region Debug Mode
    /// <summary>
    /// Debug click handler. Clicks are throttled to one per 0.2 s and ignored over GUI, with no
    /// hit, or while the tile is dropping. Each click on a square advances CurrentActionIndex and
    /// previews the next action there. The index carries over between squares, so moving from index
    /// 2 to a square with 2 actions gives (2+1)%2 = 1.
    /// </summary>
    private void OnSelectionClick(TouchInfo aTouch)
    {
        if (Time.time < this.m_NextAvailableClickTime)
            return;

        this.m_NextAvailableClickTime = Time.time + 0.2f;

        if (aTouch.m_IsOverGUI)
            return;

        if (aTouch.ClickDetectorObjects.Count == 0)
            return;

        if (GameManager.Instance.Game.Board.CurrentTile != null && GameManager.Instance.Game.Board.CurrentTile.m_IsDropingToGround)
        {
            return;
        }

        SelectionSquare selectionSquare = null;
        for (int i = 0; i < aTouch.ClickDetectorObjects.Count; i++)
        {
            // The first hit with any target object decides the result; if it lacks a
            // SelectionSquare, the click is ignored.
            if (aTouch.ClickDetectorObjects[i].TargetObject != null)
            {
                selectionSquare = aTouch.ClickDetectorObjects[i].TargetObject.GetComponent<SelectionSquare>();
                break;
            }
        }
        
        if (selectionSquare == null)
            return;

        SelectionPosition = selectionSquare.Position;
        //on fetch les action (même positoon avec des rotation différente
        List<AIPossibleAction> CurAction = this.GetAllActionAtPosistion(SelectionPosition);
        
        m_NextAvailableRotationTime = Time.time + 0.3f;

        this.CurrentActionIndex = (this.CurrentActionIndex + 1)% CurAction.Count; // on peut repasser sur la première action

        // The previous preview's info is hidden and its meeple handled before switching actions.
        if(this.SelectedAction != null)
        {
            SelectedAction.m_AiInfo.ShowInfo = false;
            ReturnCurrentMeeple();
        }

        this.SelectedAction = CurAction[CurrentActionIndex];

        //select and move tile
       GameManager.Instance.Game.Board.TryToPlaceTile(SelectedAction.Position, SelectedAction.Rotation, OnTilePlaced);

        if (SoundManager.IsInstantiated)
        {
            SoundManager.Instance.PlaySound(ESFXs.Click);
        }
        //show rotation arrow with right current tile position 
        
        
        if(CurAction.Count > 1)
            GameManager.Instance.Game.Board.ShowRotationObj(true);

    }
    /// <summary>
    /// Callback after the preview tile reaches its spot: places the previewed action's meeple, if
    /// it has one, and turns on its info display.
    /// </summary>
    private void OnTilePlaced()
    {
        if (SelectedAction != null)
        {
            //move meeple 
            if (SelectedAction.MeepleSlot != null)
            {
                PlaceMeeple(SelectedAction.MeepleSlot, SelectedAction.MeepleData.MeepleType);
            }
            SelectedAction.m_AiInfo.ShowInfo = true;
        }
    }
    /// <summary>
    /// Collects every generated action whose position matches under the == operator, keeping
    /// generation order.
    /// </summary>
    List<AIPossibleAction> GetAllActionAtPosistion(BoardPosition pos)
    {
        List<AIPossibleAction> retAction = new List<AIPossibleAction>();
        foreach (AIPossibleAction tempAction in AllPossibleActions)
        {
            if (tempAction.Position == pos)
                retAction.Add(tempAction);
        }

        return retAction;
    }
    #endregion Debug Mode
    
    #region Base Method Override
    /// <summary>
    /// With several possible directions, a recursive path search picks a path and the dragon moves
    /// to the entry right after the positions already in m_DragonPath. Example: with 3 recorded
    /// positions, it moves to element 3 of the chosen path. Otherwise it steps along the single
    /// direction from the dragon's tile, and the pooled position is returned after the move.
    /// </summary>
    public override void EnterMoveDragon()
    {
         PointByPathId.Clear();
        base.EnterMoveDragon();
        Board board = GameManager.Instance.Game.Board;

        EDirectionFlag possibleDirections = board.GetAvailableDragonMoves(null);
        if (DirectionUtils.CountFromFlag(possibleDirections) > 1)
        {
            // EvaluatedPath starts empty, with capacity for 1000 ids reserved up front.
            int bestPath = GetBestIntersectionPath(board, board.m_DragonPath, new List<int>(1000));

            this.MoveDragon(board.m_AllDragonPaths[bestPath].m_CalculatedPath[board.m_DragonPath.Count]);
        }
        else
        {
            BoardPosition offset = DirectionUtils.GetActiveDirectionOffsetAtIndexFromFlag(possibleDirections, 0);
            BoardPosition boardPosition = board.m_Dragon.MeepleSlot.TileDataRef.Position;
            BoardPosition newPos = FastPoolUtil.GetBoardPosition(boardPosition.x + offset.x, boardPosition.y + offset.y);
            this.MoveDragon(newPos);

            FastPoolUtil.Put(newPos);
        }

    }

    /// <summary>
    /// Recursive choice among dragon paths that share currentPath as a prefix and avoid the fairy.
    /// No candidates returns -1; one returns that id. Otherwise, at each intersection of the first
    /// candidate from the current step onward, each unevaluated branch is extended and recursed
    /// into. The result is scored for the player moving at that step, and the best is kept. Losers
    /// go into EvaluatedPath, which is shared through recursion.
    /// </summary>
    public int GetBestPath(Board aBoard, List<BoardPosition> currentPath, List<int> EvaluatedPath,  int FirstPlayer = -1)
    {
        int choosenPath = -1;

        //Get PathId Posibilité
        List<int> possiblePathIds = FastPoolUtil.GetListInt();
        this.GetAvalableDragonPath(possiblePathIds, aBoard, currentPath, aBoard.m_AllDragonPaths);
        
        if (possiblePathIds.Count <= 1)
        {
            if(possiblePathIds.Count == 1)
            {
                choosenPath = possiblePathIds[0];
                EvaluatedPath.AddUnique(choosenPath);
            }

            FastPoolUtil.Put(possiblePathIds);
            
            return choosenPath;
        }

        float bestScore = float.MinValue;
        DragonPath path = aBoard.m_AllDragonPaths[possiblePathIds[0]];
        foreach (int index in path.m_IntersectionByIndex.Keys)
        {
            // Intersections already behind the dragon's current position cannot change its route.
            if (index < currentPath.Count - 1)
            {
                continue;
            }
            foreach (int possibleId in possiblePathIds)
            {
                if (EvaluatedPath.Contains(possibleId))
                {
                    continue;
                }

                if (choosenPath == possibleId)
                {
                    continue;
                }

                path = aBoard.m_AllDragonPaths[possibleId];
                // A branch must reach past the intersection by at least one step to be followed.
                if (path.m_CalculatedPath.Count < index + 2)
                {
                    continue;
                }

                //Get currentPath till new position
                List<BoardPosition> newPath = FastPoolUtil.GetListBoardPositions();
                // The prefix ends one step past the intersection, so the recursive call only sees
                // paths that took this branch.
                for (int i = 0; i < index + 2; i++)
                {
                    newPath.Add(path.m_CalculatedPath[i]);
                }

                int remainingPathId = GetBestPath(aBoard, newPath, EvaluatedPath, FirstPlayer);

                FastPoolUtil.Put(newPath);

                if (remainingPathId == -1)
                {
                    continue;
                }

                if (choosenPath != -1)
                {
                    // LastConnectedPath gives the last index where two paths agree. A result that
                    // leaves the current choice before this intersection is not an alternative
                    // here. Example: shared through index 3 at intersection 5 gives 3 < 5, so it
                    // is skipped.
                    int connectionIndex = LastConnectedPath(aBoard, remainingPathId, choosenPath);
                    if (connectionIndex < index)
                    {
                        continue;
                    }
                }

                // Scores are seen from the player who would move the dragon at this step.
                CarcPlayer currentPlayer = PlayerDragonTurn(index, FirstPlayer);


                float remainingPathScore = EvaluatePathScore(aBoard.m_AllDragonPaths[remainingPathId], currentPlayer);
                if (bestScore < remainingPathScore)
                {
                    // The displaced choice is marked evaluated so later iterations skip it.
                    if (choosenPath != -1 && !EvaluatedPath.Contains(choosenPath))
                    {
                        EvaluatedPath.Add(choosenPath);
                    }

                    bestScore = remainingPathScore;
                    choosenPath = remainingPathId;
                }
                else
                {
                    if (choosenPath != -1 && !EvaluatedPath.Contains(remainingPathId))
                    {
                        EvaluatedPath.Add(remainingPathId);
                    }
                }
            }

            // The winner is unmarked after each intersection so it stays eligible in later
            // iterations and callers.
            if (choosenPath != -1 && EvaluatedPath.Contains(choosenPath))
            {
                EvaluatedPath.Remove(choosenPath);
            }
        }

        FastPoolUtil.Put(possiblePathIds);

        return choosenPath;
    }

    /// <summary>
    /// Walks the dragon tree iteratively. It descends while a node's bestPath is null, otherwise it
    /// moves to the next sibling or back to the parent. Each non-root node with a path is scored
    /// for the player moving at its depth, and its path is pushed to the parent when it beats the
    /// parent's best child. A node on the fairy's position gets -1000000, so it loses nearly every
    /// comparison. Returns the root's path id, or -1.
    /// </summary>
    public int GetBestPath_New(Board aBoard, int FirstPlayer)
    {
        if (aBoard.m_DragonTree == null)
        {
            return -1;
        }
        BoardPosition fairyPos = null;
        if (aBoard.m_Fairy != null)
        {
            fairyPos = aBoard.m_Fairy.MeepleSlot.TileDataRef.Position;
        }

        // Scores and best paths left in the tree from earlier use are reset before walking.
        DragonTreeNode.SoftResetDragonTree(aBoard.m_DragonTree);

        DragonTreeNode current = aBoard.m_DragonTree;
        while (current != null)
        {
            if (current != aBoard.m_DragonTree && current.bestPath != null)
            {
                if (fairyPos == current.position)
                {
                    current.selfScore = -1000000f;
                }
                else
                {
                    CarcPlayer currentPlayer = PlayerDragonTurn(current.depth - 1, FirstPlayer);
                    current.selfScore = EvaluatePathScore(current.bestPath, currentPlayer);
                }

                // Once a parent receives a bestPath here, the walk treats it as done, and on
                // return moves on to its sibling or parent.
                if (current.parent.bestChildScore < current.selfScore)
                {
                    current.parent.bestChildScore = current.selfScore;
                    current.parent.bestPath = current.bestPath;
                }
            }

            DragonTreeNode next = null;
            if (current.bestPath == null)
            {
                next = current.firstChild;
            }
            else if (current.nextSibling != null)
            {
                next = current.nextSibling;
            }
            else
            {
                next = current.parent;
            }
            current = next;
        }

        if (aBoard.m_DragonTree.bestPath == null)
        {
            return -1;
        }

        return aBoard.m_DragonTree.bestPath.PathId;
    }

    /// <summary>
    /// Same search as GetBestPath, except only a single candidate is special-cased, the prefix is
    /// copied with GetRange, and losers are marked even when no path has been chosen yet.
    /// </summary>
    public int GetBestIntersectionPath(Board aBoard, List<BoardPosition> currentPath, List<int> EvaluatedPath, int FirstPlayer = -1)
    {
        int choosenPath = -1;
        //Get PathId Posibilité
        List<int> possiblePathIds = FastPoolUtil.GetListInt();
        this.GetAvalableDragonPath(possiblePathIds, aBoard, currentPath, aBoard.m_AllDragonPaths);
        if (possiblePathIds.Count == 1)
        {
            choosenPath = possiblePathIds[0];
            EvaluatedPath.AddUnique(choosenPath);
        }
        else
        {
            float bestScore = float.MinValue;
            DragonPath path = aBoard.m_AllDragonPaths[possiblePathIds[0]];
            List<int> intersectionsKeys = path.m_IntersectionByIndex.Keys.ToList();
            foreach (int index in intersectionsKeys)
            {
                if (index < currentPath.Count - 1)
                {
                    continue;
                }
                foreach (int possibleId in possiblePathIds)
                {
                    if (EvaluatedPath.Contains(possibleId))
                    {
                        continue;
                    }

                    if (choosenPath == possibleId)
                    {
                        continue;
                    }

                    path = aBoard.m_AllDragonPaths[possibleId];
                    if (path.m_CalculatedPath.Count < index + 2)
                    {
                        continue;
                    }

                    //Get currentPath till new position
                    List<BoardPosition> newPath = FastPoolUtil.GetListBoardPositions();
                    newPath.AddRange(path.m_CalculatedPath.GetRange(0, index + 2));

                    int remainingPathId = GetBestIntersectionPath(aBoard, newPath, EvaluatedPath, FirstPlayer);

                    FastPoolUtil.Put(newPath);

                    if (remainingPathId == -1)
                    {
                        continue;
                    }

                    if (choosenPath != -1)
                    {
                        int connectionIndex = this.LastConnectedPath(aBoard, remainingPathId, choosenPath);
                        if (connectionIndex < index)
                        {
                            continue;
                        }
                    }

                    CarcPlayer currentPlayer = this.PlayerDragonTurn(index, FirstPlayer);


                    float remainingPathScore = this.EvaluatePathScore(aBoard.m_AllDragonPaths[remainingPathId], currentPlayer);
                    if (bestScore < remainingPathScore)
                    {
                        if (choosenPath != -1 && !EvaluatedPath.Contains(choosenPath))
                        {
                            EvaluatedPath.AddUnique(choosenPath);
                        }

                        bestScore = remainingPathScore;
                        choosenPath = remainingPathId;
                    }
                    else
                    {
                        if (!EvaluatedPath.Contains(remainingPathId))
                        {
                            EvaluatedPath.AddUnique(remainingPathId);
                        }
                    }
                }

                if (choosenPath != -1 && EvaluatedPath.Contains(choosenPath))
                {
                    EvaluatedPath.Remove(choosenPath);
                }
            }
        }

        FastPoolUtil.Put(possiblePathIds);

        return choosenPath;
    }

    /// <summary>
    /// Returns the index just before the first position where the two paths differ. Example:
    /// agreeing on 0 to 3 and differing at 4 gives 3. It returns -1 when they differ at index 0, or
    /// when path1 runs out without any difference.
    /// </summary>
    int LastConnectedPath(Board aBoard, int pathId_1, int pathId_2)
    {
        DragonPath path1 = aBoard.m_AllDragonPaths[pathId_1];
        DragonPath path2 = aBoard.m_AllDragonPaths[pathId_2];

        //Compare les index ou non une position
        for (int index = 0; index < path1.m_CalculatedPath.Count; index++)
        {
            if (path1.m_CalculatedPath[index] != path2.m_CalculatedPath[index])
            {
                return index - 1;
            }
        }

        return -1;
    }

    /// <summary>
    /// Sums each player's score adjustment along the path, weighted by the path's ratio between the
    /// current player and that player. Example: adjustments 4 and -2 with ratios 1 and 0.5 give 4 +
    /// (-1) = 3.
    /// </summary>
    public float EvaluatePathScore(DragonPath path, CarcPlayer currentPlayer)
    {
        float totalRemainingPointAjustement = 0;
        foreach (CarcPlayer player in path.m_ScoreAjustement.Keys)
        {
            float ratio = path.GetRatioPathScore(currentPlayer, player);
            totalRemainingPointAjustement += path.m_ScoreAjustement[player] * ratio;
        }

        return totalRemainingPointAjustement;
    }

    /// <summary>
    /// Finds the player who moves the dragon at a given step. It locates the phase's starting
    /// player in nextPlayers and counts index turns onward, wrapping by PlayerCount. Example:
    /// nextPlayers [2,0,1] with starter 0 gives disp 1; index 3 gives (1+3)%3 = 1, so player 0.
    /// When FirstPlayerIndex is supplied, disp stays 0 and counting starts at the first entry.
    /// </summary>
    private CarcPlayer PlayerDragonTurn(int index, int FirstPlayerIndex = -1)
    {
        var gameInfo = GameManager.Instance.GameInfo;

        //Get First Player
        int firstTurnPlayerIndex = GameManager.Instance.Game.DragonPhaseSystem.PhaseStartingPlayerLocalId;
        int phaseTurnCount = GameManager.Instance.Game.DragonPhaseSystem.PhaseTurnCount;

        List<int> nextPlayers = GameManager.Instance.GameInfo.GameState.NextPlayers;

        int disp = 0;

        if (FirstPlayerIndex != -1)
        {
            firstTurnPlayerIndex = FirstPlayerIndex;
            phaseTurnCount = 0;
        }
        else
        {
            for (int turn = 0; turn < gameInfo.PlayerCount; turn++)
            {
                if (nextPlayers[turn] == firstTurnPlayerIndex)
                {
                    disp = turn;
                    break;
                }
            }
        }

        int currentPlayerId = nextPlayers[(disp + index ) % gameInfo.PlayerCount];
        
        return gameInfo.GetCarcPlayer(currentPlayerId);
    }

    /// <summary>
    /// Appends, without clearing result, the id of every path that matches currentDragonPath
    /// position by position over their overlap and does not pass through the fairy's tile. A path
    /// shorter than currentDragonPath still matches if all of its own positions agree.
    /// </summary>
    private void GetAvalableDragonPath(List<int> result, Board aBoard, List<BoardPosition> currentDragonPath,
        List<DragonPath> remainingDragonPaths)
    {
        //Get Posiiton of fairie
        BoardPosition FairyPos = null;

        if (aBoard.m_Fairy != null)
        {
            FairyPos = aBoard.m_Fairy.MeepleSlot.TileDataRef.Position;
        }

        foreach (DragonPath path in remainingDragonPaths)
        {
            bool isPathLongEnough = true;

            for (int i = 0; i < currentDragonPath.Count; i++)
            {
                if (i >= path.m_CalculatedPath.Count)
                    break;

                BoardPosition pathPos = path.m_CalculatedPath[i];
                BoardPosition currentPathPos = currentDragonPath[i];

				if(pathPos.x != currentPathPos.x || pathPos.y != currentPathPos.y)
				{
					isPathLongEnough = false;
					break;
				}
            }

            if (isPathLongEnough)
            {
                bool isFairyPositionInPath = FairyPos != null && path.m_CalculatedPath.Contains(FairyPos);
                if (!isFairyPositionInPath)
                {
                    result.Add(path.PathId);
                }
            }
        }
    }

    /// <summary>
    /// Places the dragon on the dragon-type slot of the tile at the selected position, then
    /// confirms the placement.
    /// </summary>
    public void MoveDragon(BoardPosition selection)
    {
        Board board = GameManager.Instance.Game.Board;
        TileData selectTile = board.TileGrid[selection];
        MeepleSlot dragonSlot = selectTile.m_MeepleSlot.Find(m => m.MeepleSlotType == EMeepleSlotType.Dragon);
        this.PlaceMeeple(dragonSlot, EMeepleType.Dragon);
        GameManager.Instance.Game.GameFlow.ConfirmPlacement();
    }

    public override void ExitMoveDragon()
    {
        base.ExitMoveDragon();
    }

    /// <summary>
    /// When gingerbread placement is possible, the camera moves to the current tile, or to the
    /// gingerbread meeple's tile if one exists. Each free castle slot is then scored by this
    /// player's gingerbread points minus rivals' weighted points divided by the rival count. The
    /// highest-scoring slot is used. Example: mine 6, one lower-ranked rival with 8 gives 6 −
    /// 8·0.75 = 0.
    /// </summary>
    public override void EnterGingerPlacement()
    {
        base.EnterGingerPlacement();
        Board board = GameManager.Instance.Game.Board;
        if (board.CanPlaceGingerMeeple(false))
        {
            Vector3 anchor = board.CurrentTile.transform.position;
            if (board.m_Ginger != null)
                anchor = board.m_Ginger.MeepleSlot.TileRef.transform.position;

            if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_InGameAutoZoom && MonoSingleton<GameManager>.Instance.CamTarget.IsAutoZoomed())
            {
                MonoSingleton<GameManager>.Instance.CamTarget.StartAutoZoomMove(anchor);
            }
            else
            {
                MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(anchor);
            }

            MeepleSlot chosenSlot = null;
            CarcGameInfo gameInfo = GameManager.Instance.GameInfo;
            CarcPlayer currentPlayer = (CarcPlayer) this.Player;

            List<CarcPlayer> higherScorePlayers = FastPoolUtil.GetListPlayer();
            List<CarcPlayer>  lowerScorePlayers = FastPoolUtil.GetListPlayer();

            float currentPlayerScore = GameManager.Instance.Game.ScoreSystem.GetPlayerTotalScore((CarcPlayer) this.Player);
            CarcPlayer otherPlayer = null;
            float otherPlayerScore = 0f;
            foreach (int id in gameInfo.GetLocalPlayerIdList())
            {
                otherPlayer = gameInfo.GetCarcPlayer(id);
                otherPlayerScore = GameManager.Instance.Game.ScoreSystem.GetPlayerTotalScore(otherPlayer);
                // The agent's own score is fetched but it is not classified; players with equal
                // scores land in neither list.
                if (m_Player.LocalPlayerID == id)
                {
                    continue;
                }
                if (currentPlayerScore < otherPlayerScore)
                {
                    higherScorePlayers.Add(otherPlayer);
                }
                else if (currentPlayerScore > otherPlayerScore)
                {
                    lowerScorePlayers.Add(otherPlayer);
                }
            }

            Dictionary<MeepleSlot, float> pts = new Dictionary<MeepleSlot, float>();
            List<MeepleSlot> slots = FastPoolUtil.GetListMeepleSlot();
            board.GetFreeGingerMeepleSlots(slots, true);

            List<CarcPlayer> region_players = FastPoolUtil.GetListPlayer();
            CastleRegion region;

            float factor = 1;
            float score = 0;
            foreach (MeepleSlot slot in slots)
            {
                region = board.BoardState.GetRootRegionByMeepleSlot(slot) as CastleRegion;

                region_players.Clear();
                region.GetRegionPlayers(region_players);

                float myScore = 0;
                float theirScore = 0;
                float otherPlayers = 0;
                float theirPts;

                foreach (CarcPlayer player in region_players)
                {
                    factor = 1;

                    // Rivals already behind in total score count for 0.75 of their points; leaders
                    // and ties count in full.
                    if (lowerScorePlayers.Contains(player))
                    {
                        factor = 0.75f;
                    }
                    if (higherScorePlayers.Contains(player))
                    {
                        factor = 1f;
                    }
                    theirPts = region.GetGingerBreadPoint(player);

                    if (currentPlayer == player)
                    {
                        myScore = theirPts;
                    }
                    else
                    {
                        otherPlayers++;
                        theirScore = theirPts * factor;
                    }
                }
                score = myScore - (theirScore / Mathf.Max(1f, otherPlayers));
                pts.Add(slot, score);
            }

            FastPoolUtil.Put(region_players);

            FastPoolUtil.Put(slots);

            float max = float.MinValue;

            // Strict comparison keeps the first slot reaching the maximum in dictionary
            // enumeration order.
            foreach (MeepleSlot keySlot in pts.Keys)
            {
                float currentSlotScore = pts[keySlot];
                if (max < currentSlotScore)
                {
                    max = currentSlotScore;
                    chosenSlot = keySlot;
                }
            }

            PlaceMeeple(chosenSlot, EMeepleType.Ginger);
            GameManager.Instance.Game.GameFlow.ConfirmPlacement();

            FastPoolUtil.Put(higherScorePlayers);
            FastPoolUtil.Put(lowerScorePlayers);
        }
        else
        {
            // With no valid slot, the gingerbread reference is cleared and the step still confirms
            // so play continues.
            GameManager.Instance.Game.Board.m_Ginger = null;

            GameManager.Instance.Game.GameFlow.ConfirmPlacement();
        }
    }

    /// <summary>
    /// Leaving this step reuses the meeple-placement exit.
    /// </summary>
    public override void ExitGingerPlacement()
    {
        ExitPlaceMeeple();
    }
    #endregion Base Method Override
}
