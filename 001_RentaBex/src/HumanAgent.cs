/*
 * Drives a local human player's turn by reacting to taps on the board, one game-flow phase at a
 * time: tile placement, tile rotation, meeple placement or take-back, dragon movement, ginger
 * placement and turn confirmation. Each Enter method attaches a touch listener for that phase's
 * input order and shows the matching board markers; the paired Exit method detaches the listener
 * and hides the markers. Tile placement caches the legal connections in m_TileConnection, and the
 * tapped one becomes m_TileConnectionPlayed, whose rotation flag later drives rotation cycling.
 * Confirmation runs as a coroutine that plays the meeple animations, moves the camera and then
 * reports the step as done.
 */
using allalor.carcassonne;
using allalor.carcassonne.input;
using LorvaTor.TutorialModule;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Human-controlled agent; every decision comes from touch callbacks registered with the
/// InputManager instead of being computed.
/// </summary>
public class HumanAgent : CarcAgent
{
    /// <summary>
    /// Set when the last successful meeple click used the Abbot type; cleared on the next click and
    /// in ExitConfirmTurn.
    /// </summary>
    bool m_AbbotPlaced = false;

    /// <summary>
    /// Index into the active edges of m_TileConnectionPlayed.m_Rotation, not an angle; it is reset
    /// to 0 on each new tile click.
    /// </summary>
    private int m_CurRotation = 0;

    /// <summary>
    /// Legal positions for the next tile, filled by ShowSelectionObj and searched by
    /// GetTileConnection.
    /// </summary>
    private List<TileConnection> m_TileConnection;

    /// <summary>
    /// Board position whose selection marker is currently hidden because the tile sits there; null
    /// when nothing is selected.
    /// </summary>
    private BoardPosition m_CurTilePos;

    /// <summary>
    /// Gates the meeple and take-back click handlers; it is true only while meeple slots are shown
    /// in EnterPlaceMeeple.
    /// </summary>
    protected bool m_CanPlaceMeeple = false;

    /// <summary>
    /// Lets ShowSelectionObj skip work when the requested visibility already matches.
    /// </summary>
    protected bool m_SelectionObjShown = false;

    /// <summary>
    /// Earliest time a placement or dragon click is accepted; each accepted click pushes it 0.2 s
    /// ahead.
    /// </summary>
    private float m_NextAvailableClickTime = Time.time;
    /// <summary>
    /// Earliest time a rotation tap is accepted, set 0.3 s after a tile click so that tap does not
    /// also rotate the tile.
    /// </summary>
    private float m_NextAvailableRotationTime = Time.time;
    private const float STEPWAITTIME = 3.0f;

    /// <summary>
    /// The tile the camera returns to at the start of the next placement phase when no tutorial
    /// target applies.
    /// </summary>
    [HideInInspector]
    public Tile m_LastTilePlaceOnBoard = null;

    /// <summary>
    /// Registers the agent as a human player type with the base agent.
    /// </summary>
    public HumanAgent() : base(EPlayerType.Human)
    { 
    }

    /// <summary>
    /// Starts tile placement: it listens for taps on selection squares, shows one square per legal
    /// position and moves the camera to the tutorial target or to the last placed tile.
    /// </summary>
    public override void EnterPlaceTile()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("DEBUG HumanAgent::EnterPlaceTile");

        // Detaching first keeps OnSelectionClick from being registered twice if this phase is
        // entered again without an intervening Clean or confirm.
        MonoSingleton<InputManager>.Instance.DetachListener(EInputSelectionOrder.TilePlacement, ESelectionTriggerType.OnUp, OnSelectionClick);
        MonoSingleton<InputManager>.Instance.AttachListener(EInputSelectionOrder.TilePlacement, ESelectionTriggerType.OnUp, OnSelectionClick);
        // Cleared before the markers are shown, so SwitchToSelectedPosition inside
        // ShowSelectionObj has no position to hide.
        m_CurTilePos = null;

        MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.PlayerTurn, null);

        base.EnterPlaceTile();

        // Builds m_TileConnection, which OnSelectionClick needs before the first tap can be
        // matched.
        ShowSelectionObj(true);

        // On the first tutorial step, or in a scripted step during a double turn, the tutorial's
        // connection highlights are hidden.
        if (LHTutorialManager.Instance != null) {
            if (LHTutorialManager.Instance.CurrentTutorial.CurrentStepIndex == 0 || ((!LHTutorialManager.Instance.CurrentTutorial.CurrentStep.IsFreePlay ) && ((CarcPlayer)m_Player).HasDoubleTurn)) {
                LHTutorialManager.Instance.CurrentTutorial.CurrentStep.HideAllAvailableTileConnection();
            }
        }

        // A tutorial step that requires a specific tile moves the camera to that step's selection
        // square; the move is skipped if the board has no square there.
        if (LHTutorialManager.Instance != null && LHTutorialManager.Instance.CurrentTutorial.CurrentStep.PlaceATile) {
            BoardPosition boardPosition = new BoardPosition(LHTutorialManager.Instance.CurrentTutorial.CurrentStep.TilePosition.x, LHTutorialManager.Instance.CurrentTutorial.CurrentStep.TilePosition.y);
            GameObject selectionObj = MonoSingleton<GameManager>.Instance.Game.Board.GetSelectionObj(boardPosition);
            if (selectionObj != null) {
                MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMoveFast(selectionObj.transform.position, null);
            }
        }
        else if (m_LastTilePlaceOnBoard != null)
        {
            // Outside that tutorial case the camera goes back to the last tile this agent
            // recorded.
            MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMoveFast(m_LastTilePlaceOnBoard.transform.position, null);
        }
    }

    /// <summary>
    /// Handles a tap during tile placement. It drops the tap if it is too soon, over the GUI, on
    /// nothing, during a tile drop, a camera drag, not on a SelectionSquare, or offline; otherwise
    /// it puts the tile on the tapped square with its first allowed rotation.
    /// </summary>
    private void OnSelectionClick(TouchInfo aTouch)
    {
        // Example: a click accepted at time 10.0 blocks further clicks until 10.2, even when later
        // checks reject the click.
        if (Time.time < m_NextAvailableClickTime)
            return;
        m_NextAvailableClickTime = Time.time + 0.2f;

        if (aTouch.m_IsOverGUI)
            return;

        // Only the first detector under the touch is considered.
        if (aTouch.ClickDetectorObjects.Count == 0 || aTouch.ClickDetectorObjects[0].TargetObject == null)
            return;

        // Ignores taps while the current tile is still falling onto the board.
        if (MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile != null && MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile.m_IsDropingToGround)
            return;

        if (MovedCam(aTouch))
            return;

        SelectionSquare aPlacement = aTouch.ClickDetectorObjects[0].TargetObject.GetComponent<SelectionSquare>();
        if (aPlacement == null)
            return;

        // In online games a tap is ignored without a connected player and network connectivity.
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer == null)
                return;

            if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity == false)
                return;
        }

        if (ApplicationManager.useDebugLog)
            Debug.Log("DEBUG HumanAgent::EnterPlaceTile");

        // The tapped square is looked up among the cached legal connections; a rotation flag of
        // None means the tile has no allowed orientation there.
        m_TileConnectionPlayed = GetTileConnection(aPlacement.Position);
        if (m_TileConnectionPlayed.m_Rotation == ETileEdgeFlag.None)
        {
            return;
        }

        MonoSingleton<GameManager>.Instance.Game.HUD.ShowConfirm(true);

        // The tile is moving, so any meeple slots and any meeple already placed on the previous
        // spot are cleared.
        MonoSingleton<GameManager>.Instance.Game.Board.SetActiveMeepleSlotObj(false, (CarcPlayer)m_Player);

        RemoveCurrentMeeple();

        // Delays rotation input so this same tap is not read as a rotation tap once
        // EnterRotateTile attaches its listener.
        m_NextAvailableRotationTime = Time.time + 0.3f;
        m_CurRotation = 0;

        // In a scripted tutorial step the starting rotation index is the position of the required
        // edge among the allowed ones, instead of 0.
        if (LHTutorialManager.Instance != null && LHTutorialManager.Instance.CurrentTutorial.TutorialIsOngoing && !LHTutorialManager.Instance.CurrentTutorial.CurrentStep.IsFreePlay && LHTutorialManager.Instance.CurrentTutorial.CurrentStep.TileRotation != -1)
        {
            m_CurRotation = TileEdgeUtils.GetIndexOfActiveEdgeFromFlag(m_TileConnectionPlayed.m_Rotation, (ETileEdge)LHTutorialManager.Instance.CurrentTutorial.CurrentStep.TileRotation);
        }

        // The tile is placed with the edge at m_CurRotation, and the selection marker moves from
        // the old spot to this one.
        MonoSingleton<GameManager>.Instance.Game.Board.TryToPlaceTile(m_TileConnectionPlayed.m_Pos, TileEdgeUtils.GetActiveEdgeAtIndexFromFlag(m_TileConnectionPlayed.m_Rotation, m_CurRotation));
        SwitchToSelectedPosition(m_TileConnectionPlayed.m_Pos);

        // Notifies the game flow that a tile spot was chosen.
        MonoSingleton<GameManager>.Instance.Game.GameFlow.TileClicked();
        m_CanPlaceMeeple = false;

        MonoSingleton<GameManager>.Instance.Game.HUD.ActivateCheckmarkButton();

        // Dead-tile check runs during live play, and during a reload only when the last recorded
        // event is reached.
        if (MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading == false || MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLastEvent())
        {
            if (MonoSingleton<GameManager>.Instance.GameInfo.IsOptionEnabled(EGameOption.DeadTile))
                MonoSingleton<GameManager>.Instance.Game.Board.CheckTemporaryDeadTile();
        }

        if (MonoSingleton<SoundManager>.IsInstantiated)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.Click, null);
        }
    }

    /// <summary>
    /// Enters the rotation phase after a tile spot is chosen: it reports placement done, shows the
    /// tile HUD and listens for rotation taps.
    /// </summary>
    public override void EnterRotateTile()
    {
        base.EnterRotateTile();
        // Tells listeners such as the tutorial that the placement step has finished.
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.GameFlowStepDone, GAMEFLOW_STATE.PLACETILE);
        
        MonoSingleton<GameManager>.Instance.Game.HUD.ShowTile();
        ShowSelectionObj(true);
        RemoveCurrentMeeple();

        // Remembers the tile just placed as the camera target for the next turn.
        m_LastTilePlaceOnBoard = MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile;

        // The rotation control is shown only when the spot allows more than one orientation.
        if (m_TileConnectionPlayed != null && TileEdgeUtils.GetActiveEdgeCountFromFlag(m_TileConnectionPlayed.m_Rotation) > 1)
        {
            MonoSingleton<GameManager>.Instance.Game.Board.ShowRotationObj(true);
        }

        MonoSingleton<InputManager>.Instance.AttachListener(EInputSelectionOrder.TileRotation, ESelectionTriggerType.OnUp, OnRotateClick);
    }

    /// <summary>
    /// Undoes EnterRotateTile; the detach is skipped when the InputManager no longer exists, such
    /// as during shutdown.
    /// </summary>
    public override void ExitRotateTile()
    {
        base.ExitRotateTile();
        if (InputManager.IsInstantiated)
        {
            MonoSingleton<InputManager>.Instance.DetachListener(EInputSelectionOrder.TileRotation, ESelectionTriggerType.OnUp, OnRotateClick);
        }

        MonoSingleton<GameManager>.Instance.Game.Board.ShowRotationObj(false);
    }

    /// <summary>
    /// Removes the tile-placement listener attached in EnterPlaceTile.
    /// </summary>
    public override void Clean()
    {
        MonoSingleton<InputManager>.Instance.DetachListener(EInputSelectionOrder.TilePlacement, ESelectionTriggerType.OnUp, OnSelectionClick);
    }

    /// <summary>
    /// Cycles the placed tile to its next allowed orientation when a tap hits a rotation-order
    /// detector.
    /// </summary>
    private void OnRotateClick(TouchInfo aTouch)
    {
        // Blocks the tap that placed the tile, using the 0.3 s delay set in OnSelectionClick.
        if (Time.time < m_NextAvailableRotationTime)
            return;

        if (aTouch.m_IsOverGUI)
            return;

        if (MovedCam(aTouch))
            return;

        if (aTouch.ClickDetectorObjects.Count == 0)
            return;

        // Unlike the other handlers, any detector under the touch, not just the first, can count
        // as a rotation tap.
        bool aotated = false;
        foreach (var item in aTouch.ClickDetectorObjects)
        {
            if (item.SelectionOrder == EInputSelectionOrder.TileRotation)
            {
                aotated = true;
                break;
            }
        }
        if (!aotated)
            return;

        // Wraps through the allowed orientations; with three allowed edges the index goes 0, 1, 2,
        // 0.
        m_CurRotation = (m_CurRotation + 1) % TileEdgeUtils.GetActiveEdgeCountFromFlag(m_TileConnectionPlayed.m_Rotation);
        MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile.SetRotation(TileEdgeUtils.GetActiveEdgeAtIndexFromFlag(m_TileConnectionPlayed.m_Rotation, m_CurRotation));

        // The dead-tile check reruns because the new orientation can change it, under the same
        // loading rule as tile placement.
        if (MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading == false || MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLastEvent())
        {
            if (MonoSingleton<GameManager>.Instance.GameInfo.IsOptionEnabled(EGameOption.DeadTile))
                MonoSingleton<GameManager>.Instance.Game.Board.CheckTemporaryDeadTile();
        }

        if (MonoSingleton<SoundManager>.IsInstantiated)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.Click, null);
        }
    }

    /// <summary>
    /// Enters meeple placement: it drops the tile to the ground, then either shows slots and
    /// take-back options or goes straight to confirmation when nothing can be done.
    /// </summary>
    public override void EnterPlaceMeeple()
    {
        base.EnterPlaceMeeple();
        if (ApplicationManager.useDebugLog)
            Debug.Log("DEBUG HumanAgent::EnterPlaceMeeple");

        // Tells listeners the rotation step has finished.
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.GameFlowStepDone, GAMEFLOW_STATE.ROTATETILE);

        // Only the local player's own turn animates the hovering tile down.
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsMyPlayerTurn())
        {
            if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile)
                Debug.Log("HumanAgent::EnterPlaceMeeple GameManager.Instance.Game.Board.CurrentTile == null");
            MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile.HoverToGround();
        }

        ShowSelectionObj(false);

        // Meeple placement is offered if any action is possible: a meeple on the current tile, an
        // Abbot take-back, a Princess take-back or a Fairy placement.
        bool CanPrincessTakeBack = MonoSingleton<GameManager>.Instance.Game.Board.CanPrincessTakeBack();
        bool HasFairyAvailable= MonoSingleton<GameManager>.Instance.Game.Board.CanPlaceFairy((CarcPlayer)m_Player);
        bool CanAbbotTakeBack = CanTakeBackAbbot();
        if (MonoSingleton<GameManager>.Instance.Game.Board.CanPlaceMeepleOnCurrentTile((CarcPlayer)m_Player) || CanAbbotTakeBack || CanPrincessTakeBack || HasFairyAvailable)
        {
            // A tutorial step can skip this choice, which confirms at once as in the no-action
            // case.
            if (LHTutorialManager.Instance == null || !LHTutorialManager.Instance.CurrentTutorial.CurrentStep.SkipMeeplePlacement)
            {
                MonoSingleton<GameManager>.Instance.Game.HUD.ShowMeeple();

                m_CanPlaceMeeple = true;

                MonoSingleton<GameManager>.Instance.Game.Board.SetActiveMeepleSlotObj(true, (CarcPlayer)m_Player);
                // Meeple slot taps go to OnMeepleClick; take-back taps get their own listener only
                // when a take-back is possible.
                MonoSingleton<InputManager>.Instance.AttachListener(EInputSelectionOrder.PlaceMeeple, ESelectionTriggerType.OnUp, OnMeepleClick);
                if (CanAbbotTakeBack || CanPrincessTakeBack)
                {
                    if (CanAbbotTakeBack)
                        MonoSingleton<GameManager>.Instance.Game.Board.SetActiveAbbotTakeBack(true, this);
                    if (CanPrincessTakeBack)
                        MonoSingleton<GameManager>.Instance.Game.Board.SetActivePrincessMeepleTakeBack(true, this);
                    MonoSingleton<InputManager>.Instance.AttachListener(EInputSelectionOrder.TakeBackMeeple, ESelectionTriggerType.OnUp, OnTakeBackMeepleClick);
                }

                // The camera moves only when auto-zoom or full animation is enabled in the saved
                // settings.
                if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_InGameAutoZoom || MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation)
                {
                    Tile tileTarget = null;
                    //In Tutorial mode must focus a special tile if its specified in the next step
                    if (LHTutorialManager.Instance != null && LHTutorialManager.Instance.CurrentTutorial.NextStep != null &&
                        LHTutorialManager.Instance.CurrentTutorial.NextStep.ForceMeeplePlacement &&
                        !string.IsNullOrEmpty(LHTutorialManager.Instance.CurrentTutorial.NextStep.MeepleSlotTileName))
                    {
                        // The tutorial target tile comes from the next step's slot tile name; it
                        // is used only when that step forces meeple placement.
                        tileTarget = MonoSingleton<GameManager>.Instance.Game.Board.GetTileByName(LHTutorialManager.Instance.CurrentTutorial.NextStep.MeepleSlotTileName);
                    }
                    else
                    {
                        tileTarget = MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile;
                    }

                    // Auto-zoom is used only if a meeple fits on the current tile; otherwise a
                    // plain move is used with full animation. Camera input is locked during either
                    // move.
                    if (MonoSingleton<GameManager>.Instance.Game.Board.CanPlaceMeepleOnCurrentTile((CarcPlayer)m_Player) && MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_InGameAutoZoom)
                    {
                        MonoSingleton<GameManager>.Instance.CamTarget.CancelAutoZoomMove(true);
                        MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(true);
                        // Camera input stays locked until the zoom move completes.
                        MonoSingleton<GameManager>.Instance.CamTarget.StartAutoZoomMove(tileTarget.transform.position, () => { MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(false); });
                    }
                    else if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation)
                    {
                        MonoSingleton<GameManager>.Instance.CamTarget.CancelAutoZoomMove(true);
                        MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(true);
                        MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(tileTarget.transform.position, () =>
                        {
                            MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(false);
                        });
                    }
                }


            }
            else
            {
                // With no choice offered, the turn moves to confirmation without waiting for
                // input.
                m_CanPlaceMeeple = false;
                MonoSingleton<GameManager>.Instance.Game.GameFlow.ConfirmPlacement();
            }
        }
        else
        {
            // Same shortcut when no meeple action is possible.
            m_CanPlaceMeeple = false;
            MonoSingleton<GameManager>.Instance.Game.GameFlow.ConfirmPlacement();
        }
    }

    /// <summary>
    /// Detaches both meeple listeners and hides every slot and take-back marker, whichever ones
    /// EnterPlaceMeeple showed.
    /// </summary>
    public override void ExitPlaceMeeple()
    {
        base.ExitPlaceMeeple();
        if (ApplicationManager.useDebugLog)
            Debug.Log("DEBUG HumanAgent::ExitPlaceMeeple");


        // Detaching is skipped when the InputManager is gone.
        if (InputManager.IsInstantiated)
        {
            MonoSingleton<InputManager>.Instance.DetachListener(EInputSelectionOrder.PlaceMeeple, ESelectionTriggerType.OnUp, OnMeepleClick);
            MonoSingleton<InputManager>.Instance.DetachListener(EInputSelectionOrder.TakeBackMeeple, ESelectionTriggerType.OnUp, OnTakeBackMeepleClick);
        }

        MonoSingleton<GameManager>.Instance.Game.Board.SetActiveMeepleSlotObj(false, (CarcPlayer)m_Player);
        MonoSingleton<GameManager>.Instance.Game.Board.SetActivePrincessMeepleTakeBack(false, this);
        MonoSingleton<GameManager>.Instance.Game.Board.SetActiveAbbotTakeBack(false, this);
    }

    /// <summary>
    /// Places the HUD-selected meeple type on a tapped slot that accepts it.
    /// </summary>
    private void OnMeepleClick(TouchInfo aTouch)
    {
        if (aTouch.m_IsOverGUI)
            return;

        if (MovedCam(aTouch))
            return;

        // m_CanPlaceMeeple keeps taps out after the phase was skipped or confirmed.
        if (aTouch.ClickDetectorObjects.Count == 0 || !m_CanPlaceMeeple)
            return;

        // In the scripted meeple tutorial step, a meeple that is already placed cannot be moved.
        if (TutorialManager.Instance != null)
        {
            if (TutorialManager.Instance.TutorialStep == TutorialManager.ETutorialStep.STEP_PLACEMEEPLE && m_CurMeeple != null)
                return;
        }

        if (ApplicationManager.useDebugLog)
            Debug.Log("HumanAgent::OnMeepleClick");

        ClickDetector detector = aTouch.ClickDetectorObjects[0];
        // Only a first detector with the place-meeple order counts; the slot component sits on the
        // detector's parent object.
        if (detector != null && detector.SelectionOrder == EInputSelectionOrder.PlaceMeeple)
        {
            var meepleSlot = detector.TargetObject.transform.parent.GetComponent<MeepleSlot>();
            if (meepleSlot != null && meepleSlot.AcceptMeepleType(MonoSingleton<GameManager>.Instance.Game.HUD.SelectedType))
            {
                // A tap is allowed if the player still has that type, or if a meeple is already
                // out and can be moved to another slot.
                if (((CarcPlayer)m_Player).HasMeepleTypeAvailable(MonoSingleton<GameManager>.Instance.Game.HUD.SelectedType) || (m_CurMeeple != null && m_CurMeeple.MeepleObject != null))
                {
                    if (ApplicationManager.useDebugLog)
                        Debug.Log("HumanAgent::OnMeepleClick touh meeple slot");
                    PlaceMeeple(meepleSlot, MonoSingleton<GameManager>.Instance.Game.HUD.SelectedType);
                    MonoSingleton<GameManager>.Instance.Game.Board.UpdateMeepleSlotObj((CarcPlayer)m_Player, MonoSingleton<GameManager>.Instance.Game.HUD.SelectedType);


                    // Records whether this placement used an Abbot.
                    m_AbbotPlaced = false;

                    if (MonoSingleton<GameManager>.Instance.Game.HUD.SelectedType == EMeepleType.Abbot)
                    {
                        m_AbbotPlaced = true;
                    }

                    // The tutorial is told about the placement, depending on which of the two
                    // meeple steps is active.
                    if (MonoSingleton<GameManager>.Instance.GameInfo.IsTutorial() && TutorialManager.Instance != null)
                    {
                        if (TutorialManager.Instance.TutorialStep == TutorialManager.ETutorialStep.STEP_PLACEMEEPLE)
                        {
                            TutorialManager.Instance.ConfirmPlaceMeeple();
                        }

                        if (TutorialManager.Instance.TutorialStep == TutorialManager.ETutorialStep.STEP_PLACEMEEPLE2)
                        {
                            TutorialManager.Instance.OnMeeplePlaced2(m_CurMeeple != null);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Takes a meeple back from a tapped take-back slot and then ends the placement phase at once.
    /// </summary>
    private void OnTakeBackMeepleClick(TouchInfo aTouch)
    {
        if (aTouch.m_IsOverGUI)
            return;

        if (MovedCam(aTouch))
            return;

        // Uses the same gate as OnMeepleClick, so take-back works only while the meeple phase is
        // open.
        if (aTouch.ClickDetectorObjects.Count == 0 || !m_CanPlaceMeeple)
            return;

        if (ApplicationManager.useDebugLog)
            Debug.Log("HumanAgent::OnTakeBackMeepleClick");

        ClickDetector detector = aTouch.ClickDetectorObjects[0];
        if (detector != null && detector.SelectionOrder == EInputSelectionOrder.TakeBackMeeple)
        {
            MeepleSlot meepleSlot = detector.TargetObject.transform.parent.GetComponent<MeepleSlot>();
            if (meepleSlot != null)
            {
                Meeple m = meepleSlot.MeepleData.MeepleObject;
                // A meeple the player already put out this turn is returned first, so the
                // take-back replaces it instead of adding a second action.
                if (m_CurMeeple != null)
                {
                    bool hadAbbottActive = m_CurMeeple.MeepleType == EMeepleType.Abbot;
                    if (m_CurMeeple != null && m_CurMeeple.MeepleObject != null)
                        ReturnCurrentMeeple();

                }

                // The type comes from the slot's meeple, not from the HUD selection.
                TakeBackMeeple(MonoSingleton<GameManager>.Instance.Game.Board, meepleSlot.MeepleData.MeepleType, meepleSlot);
                MonoSingleton<GameManager>.Instance.Game.Board.UpdateMeepleSlotObj((CarcPlayer)m_Player, MonoSingleton<GameManager>.Instance.Game.HUD.SelectedType);
                // The Abbot take-back option is cleared, so CanTakeBackAbbot reports false
                // afterwards.
                m_MeepleSlotWithAbbot = null;
                // A take-back ends the meeple decision, so the turn moves to confirmation with no
                // extra tap.
                MonoSingleton<GameManager>.Instance.Game.GameFlow.ConfirmPlacement();
            }
        }
    }

    /// <summary>
    /// Enters dragon movement: it listens for taps on place-meeple slots, shows the movement
    /// indicators and centres the camera on the dragon's tile.
    /// </summary>
    public override void EnterMoveDragon()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("DEBUG HumanAgent::EnterMoveDragon");

        // Dragon targets use the place-meeple input order, so OnMoveDragonSelectionClick listens
        // on that order.
        MonoSingleton<InputManager>.Instance.AttachListener(EInputSelectionOrder.PlaceMeeple, ESelectionTriggerType.OnUp, OnMoveDragonSelectionClick);
        m_CurTilePos = null;

        MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.PlayerTurn, null);


        base.EnterMoveDragon();

        MonoSingleton<GameManager>.Instance.Game.Board.SetActiveDragonMovementIndicators(true);
        // The camera goes to the tile that holds the dragon's current slot.
        MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMoveFast(MonoSingleton<GameManager>.Instance.Game.Board.m_Dragon.MeepleSlot.TileRef.transform.position, null);
    }

    /// <summary>
    /// Detaches the dragon listener from the same order used in EnterMoveDragon and hides the
    /// indicators.
    /// </summary>
    public override void ExitMoveDragon()
    {
        base.ExitMoveDragon();

        MonoSingleton<InputManager>.Instance.DetachListener(EInputSelectionOrder.PlaceMeeple, ESelectionTriggerType.OnUp, OnMoveDragonSelectionClick);

        MonoSingleton<GameManager>.Instance.Game.Board.SetActiveDragonMovementIndicators(false);
    }

    /// <summary>
    /// Moves the dragon to a tapped slot, with the same cooldown, GUI, drag and online checks as
    /// tile placement.
    /// </summary>
    private void OnMoveDragonSelectionClick(TouchInfo aTouch)
    {
        if (Time.time < m_NextAvailableClickTime)
            return;
        m_NextAvailableClickTime = Time.time + 0.2f;

        if (aTouch.m_IsOverGUI)
            return;

        if (aTouch.ClickDetectorObjects.Count == 0 || aTouch.ClickDetectorObjects[0].TargetObject == null)
            return;

        if (MovedCam(aTouch))
            return;

        ClickDetector detector = aTouch.ClickDetectorObjects[0];
        if (detector == null || detector.SelectionOrder != EInputSelectionOrder.PlaceMeeple)
            return;

        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            if (MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer == null)
                return;

            if (MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity == false)
                return;
        }

        if (ApplicationManager.useDebugLog)
            Debug.Log("DEBUG HumanAgent::EnterMoveDragon");

        MeepleSlot meepleSlot = detector.TargetObject.transform.parent.GetComponent<MeepleSlot>();

        // Tapping the slot the dragon was just moved to does nothing.
        if (m_CurMeeple != null && m_CurMeeple.MeepleObject != null && meepleSlot.transform == m_CurMeeple.MeepleObject.transform.parent)
            return;

        // The dragon goes through the same PlaceMeeple path as other meeples, and the indicators
        // refresh from its new slot.
        PlaceMeeple(meepleSlot, EMeepleType.Dragon);
        MonoSingleton<GameManager>.Instance.Game.Board.UpdateDragonMovementIndicators();

        MonoSingleton<GameManager>.Instance.Game.HUD.ShowConfirm(true);
        MonoSingleton<GameManager>.Instance.Game.HUD.ActivateCheckmarkButton();

        if (MonoSingleton<SoundManager>.IsInstantiated)
        {
            MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.Click, null);
        }
    }

    /// <summary>
    /// Enters ginger placement if any slot can take the ginger meeple; otherwise it confirms at
    /// once.
    /// </summary>
    public override void EnterGingerPlacement()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("DEBUG HumanAgent::EntergingerPlacement");


        m_CurTilePos = null;

        base.EnterGingerPlacement();

        bool canPlaceGinger = MonoSingleton<GameManager>.Instance.Game.Board.CanPlaceGingerMeeple(false);
        if (canPlaceGinger)
        {
            MonoSingleton<GameManager>.Instance.Game.Board.SetActiveGingerMeepleSlotObj(true);
            MonoSingleton<InputManager>.Instance.AttachListener(EInputSelectionOrder.PlaceMeeple, ESelectionTriggerType.OnUp, OnGingerPlacementSelectionClick);


            // The camera aims at the ginger meeple's tile if one is on the board, else at the
            // current tile.
            Vector3 TargetPos = MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile.transform.position;
            if (MonoSingleton<GameManager>.Instance.Game.Board.m_Ginger != null)
            {
                TargetPos = MonoSingleton<GameManager>.Instance.Game.Board.m_Ginger.MeepleSlot.TileRef.transform.position;
            }

            // The auto-zoom move is used only when the setting is on and the camera is already
            // zoomed; otherwise a plain move is used.
            if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_InGameAutoZoom && MonoSingleton<GameManager>.Instance.CamTarget.IsAutoZoomed())
            {
                MonoSingleton<GameManager>.Instance.CamTarget.StartAutoZoomMove(TargetPos, null, false);
            }
            else
            {
                MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(TargetPos, null);
            }
        }
        else
        {
            // No legal ginger slot, so the phase is skipped.
            MonoSingleton<GameManager>.Instance.Game.GameFlow.ConfirmPlacement();
        }
    }

    /// <summary>
    /// Detaches the ginger listener and hides ginger slots.
    /// </summary>
    public override void ExitGingerPlacement()
    {
        base.ExitPlaceMeeple();
        if (ApplicationManager.useDebugLog)
            Debug.Log("DEBUG HumanAgent::ExitPlaceMeeple");


        if (InputManager.IsInstantiated)
        {
            MonoSingleton<InputManager>.Instance.DetachListener(EInputSelectionOrder.PlaceMeeple, ESelectionTriggerType.OnUp, OnGingerPlacementSelectionClick);
        }

        MonoSingleton<GameManager>.Instance.Game.Board.SetActiveGingerMeepleSlotObj(false);
    }

    /// <summary>
    /// Places the ginger meeple on a tapped slot that accepts it; no cooldown or online check is
    /// applied here.
    /// </summary>
    private void OnGingerPlacementSelectionClick(TouchInfo aTouch)
    {
        if (aTouch.m_IsOverGUI)
            return;

        if (aTouch.ClickDetectorObjects.Count == 0 || aTouch.ClickDetectorObjects[0].TargetObject == null)
            return;

        if (MovedCam(aTouch))
            return;

        ClickDetector detector = aTouch.ClickDetectorObjects[0];
        if (detector != null && detector.SelectionOrder == EInputSelectionOrder.PlaceMeeple)
        {
            var meepleSlot = detector.TargetObject.transform.parent.GetComponent<MeepleSlot>();
            if (meepleSlot != null && meepleSlot.AcceptMeepleType(EMeepleType.Ginger))
            {
                if (ApplicationManager.useDebugLog)
                    Debug.Log("HumanAgent::OnMeepleClick touh meeple slot");
                PlaceMeeple(meepleSlot, EMeepleType.Ginger);
                MonoSingleton<GameManager>.Instance.Game.Board.UpdateMeepleSlotObj((CarcPlayer)m_Player, EMeepleType.Ginger);
                MonoSingleton<GameManager>.Instance.Game.HUD.ShowConfirm(true);

                MonoSingleton<GameManager>.Instance.Game.HUD.ActivateCheckmarkButton();

            }
        }
    }

    /// <summary>
    /// An Abbot take-back is possible only while m_MeepleSlotWithAbbot holds a slot.
    /// </summary>
    private bool CanTakeBackAbbot()
    {
        return m_MeepleSlotWithAbbot != null;
    }

    /// <summary>
    /// Reports the meeple step done and runs the confirmation sequence as a coroutine on the
    /// GameManager.
    /// </summary>
    public override void EnterConfirmTurn()
    {
        base.EnterConfirmTurn();
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.GameFlowStepDone, GAMEFLOW_STATE.PLACEMEEPLE);
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + "HumanAgent::EnterConfirmTurn");


        MonoSingleton<GameManager>.Instance.StartCoroutine(ConfirmTurnState());




    }

    /// <summary>
    /// Stops listening for tile placement taps and records the current tile as the camera target
    /// for next turn.
    /// </summary>
    public void RemoveEndTileListener()
    {
        if (InputManager.IsInstantiated)
        {
            MonoSingleton<InputManager>.Instance.DetachListener(EInputSelectionOrder.TilePlacement, ESelectionTriggerType.OnUp, OnSelectionClick);
        }

        m_LastTilePlaceOnBoard = MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile;
    }

    /// <summary>
    /// Clears the Abbot flag before the base class ends the turn.
    /// </summary>
    public override void ExitConfirmTurn()
    {
        if (m_AbbotPlaced)
        {
            m_AbbotPlaced = false;
        }
        base.ExitConfirmTurn();
    }

    /// <summary>
    /// Shows or hides the selection squares. Showing fetches the legal connections again and
    /// creates one square for each.
    /// </summary>
    private void ShowSelectionObj(bool aShow)
    {
        // Repeated calls with the same value do nothing, so the pool is not emptied and filled
        // again.
        if (m_SelectionObjShown == aShow)
            return;

        // All squares go back to the pool first, so hiding clears them and showing starts from an
        // empty board.
        MonoSingleton<GameManager>.Instance.Game.Board.ReturnAllSelectionObjsToPool();

        if (aShow)
        {
            m_TileConnection = MonoSingleton<GameManager>.Instance.Game.Board.GetNextTileAvailableConnections();

            for (int i = 0; i < m_TileConnection.Count; i++)
            {
                MonoSingleton<GameManager>.Instance.Game.Board.AddSelectionObj(m_TileConnection[i].m_Pos);
            }

            // If a position is already selected, its square is hidden again because the tile
            // occupies it.
            SwitchToSelectedPosition(m_CurTilePos);

        }


        m_SelectionObjShown = aShow;
    }

    /// <summary>
    /// Moves the hidden marker: the previous position gets its square back and the new one loses
    /// it. A null position changes nothing.
    /// </summary>
    private void SwitchToSelectedPosition(BoardPosition aPos)
    {

        if (aPos == null)
            return;

        // Compared by reference; the same BoardPosition object passed again does not re-add its
        // marker.
        if (m_CurTilePos != null && (object)m_CurTilePos != (object)aPos)
        {
            MonoSingleton<GameManager>.Instance.Game.Board.AddSelectionObj(m_CurTilePos);
        }
        m_CurTilePos = aPos;
        MonoSingleton<GameManager>.Instance.Game.Board.RemoveSelectionObj(aPos);
    }

    /// <summary>
    /// Finds the cached connection whose x and y match the tapped position; it returns null with an
    /// error log when none matches.
    /// </summary>
    private TileConnection GetTileConnection(BoardPosition aPos)
    {
        if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
            Debug.Log("DEBUG TILE_CONNECTION_BUG HumanAgent::GetTileConnection x:" + aPos.x + " y:" + aPos.y + "  for player: " + m_Player.LocalPlayerID);


        for (int i = 0; i < m_TileConnection.Count; i++)
        {
            TileConnection conn = m_TileConnection[i];

            if (ApplicationManager.useDebugLog && MonoSingleton<GameManager>.Instance.Game.IsMainThread)
                Debug.Log("DEBUG TILE_CONNECTION_BUG HumanAgent::GetTileConnection i:" + i + " x:" + conn.m_Pos.x + " y:" + conn.m_Pos.y);

            // Positions are compared by value, because the tapped square's position is not the
            // same object as the cached one.
            if (conn.m_Pos.x != aPos.x || conn.m_Pos.y != aPos.y)
                continue;

            return conn;
        }

        Debug.LogError("TileConnection Not Found!");
        return null;
    }

    /// <summary>
    /// Re-places the current meeple into the slot it occupies, if one is out.
    /// </summary>
    private void RemoveCurrentMeeple()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log("DEBUG HumanAgent::RemoveCurrentMeeple");

        if (m_CurMeeple == null)
            return;

        //Dock the Meeple to ground
        PlaceMeeple(m_CurMeeple.MeepleObject.transform.parent.GetComponent<MeepleSlot>());
    }

    /// <summary>
    /// A touch that moved more than 5 screen units is treated as a camera drag; 6 counts as a drag,
    /// exactly 5 as a tap.
    /// </summary>
    private bool MovedCam(TouchInfo aTouch)
    {
        return aTouch.m_ScreenDistanceTraveled > 5.0f;
    }

    /// <summary>
    /// Finishes the turn: it locks the camera, detaches placement listeners, plays the move, return
    /// and place meeple animations in that order, and then optionally zooms to the tile before
    /// confirming.
    /// </summary>
    private IEnumerator ConfirmTurnState()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "TILE_MISPLACED_BUG HumanAgent::ConfirmTurnState");

        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.GameFlowStepDone, GAMEFLOW_STATE.CONFIRMTURN);

        // Camera input stays locked until OnConfirmTurnStateCameraMoveComplete unlocks it.
        MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(true);

        if (InputManager.IsInstantiated)
        {
            MonoSingleton<InputManager>.Instance.DetachListener(EInputSelectionOrder.TilePlacement, ESelectionTriggerType.OnUp, OnSelectionClick);
            MonoSingleton<InputManager>.Instance.DetachListener(EInputSelectionOrder.TilePlacement, ESelectionTriggerType.OnUp, OnMoveDragonSelectionClick);
        }

        m_LastTilePlaceOnBoard = MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile;


        // Waits one frame before the meeple animations start.
        yield return null;

        // Each animation finishes before the next one starts.
        yield return MonoSingleton<GameManager>.Instance.Game.StartAnimMoveMeeples();
        yield return MonoSingleton<GameManager>.Instance.Game.StartAnimReturnMeeples();
        yield return MonoSingleton<GameManager>.Instance.Game.StartAnimPlaceMeeples();

        // The zoom move to the placed tile is skipped during the dragon phase, or when auto-zoom
        // is off or not active.
        if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_InGameAutoZoom && MonoSingleton<GameManager>.Instance.CamTarget.IsAutoZoomed() 
            && !MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive)
        {
            MonoSingleton<GameManager>.Instance.CamTarget.StartAutoZoomMove(MonoSingleton<TileManager>.Instance.GetTileInstance(MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile.m_TileData.m_Key).transform.position, OnConfirmTurnStateCameraMoveComplete, false);
        }
        else
        {
            // Without a camera move, confirmation runs in this frame.
            OnConfirmTurnStateCameraMoveComplete();
        }

    }

    /// <summary>
    /// Commits the tile, finishes placement, ends the step and unlocks the camera; it runs as the
    /// zoom callback or directly.
    /// </summary>
    private void OnConfirmTurnStateCameraMoveComplete()
    {
        ConfirmTilePlacement();
        ConfirmTilePlacementDone();
        StepDone();
        MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(false);
    }
}
