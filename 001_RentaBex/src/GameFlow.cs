/*
 * Runs one player's turn as a state machine. Initialize registers enter and exit handlers for each
 * GAMEFLOW_STATE, and Update ticks the machine every frame. Public entry points such as PlayTurn,
 * ConfirmPlacement, CancelPlaceMeeple, TileClicked, StepDone and ForceSetState move it between
 * states. Most handlers forward to the current player's CarcAgent, while the scoring code gathers
 * region, ginger, fairy and resource rewards and either applies them at once (when loading or at
 * end of game) or plays them through coroutines started on the GameManager. Apart from the
 * machine, the class keeps only two flags; all other shared state is read from singletons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RentaBex.Common.Plugin.Utils;
using Eppy;
using Allalor.Igloo.CheatManager;
using allalor.screenmanager;
using LorvaTor.TutorialModule;
using UnityEngine;
using com.zenmerix.async;

using RentaBex.PlayReal.Allalor.Domain.GameState.Events;
using RentaBex.PlayReal.Allalor.Domain.Message;

/// <summary>
/// Plain class, not a MonoBehaviour, so every coroutine it needs is started through the GameManager
/// instance. Initialize must run before Update or any state change, because m_SM is created there.
/// </summary>
public class GameFlow
{
	/// <summary>
	/// The machine stores states as ints. GetGameState casts CurrentState back to GAMEFLOW_STATE,
	/// and StepDone moves to the next numeric value, so the declaration order of GAMEFLOW_STATE
	/// decides the default flow.
	/// </summary>
	protected StateMachineGame m_SM;
    /// <summary>
    /// Raised by ConfirmPlacement right after the machine is told to go from PLACETILE or
    /// ROTATETILE to PLACEMEEPLE.
    /// </summary>
    public Action OnConfirmTilePlacement;
    public Action OnMeeplePlacement;
    public Action OnMeepleTakeBack;
    /// <summary>
    /// Raised by ConfirmPlacement only when confirming from PLACEMEEPLE, before the deferred switch
    /// to CONFIRMTURN.
    /// </summary>
    public Action OnConfirmMeeplePlacement;
    /// <summary>
    /// Raised from ExitGivePoint, i.e. each time the machine leaves GIVEPOINT.
    /// </summary>
    public Action OnConfirmEndTurn;

    /// <summary>
    /// Set by GiveResourcePoints and checked by GivePoints so that end-of-game resource majority
    /// scoring happens at most once for this instance; nothing in this class clears it.
    /// </summary>
    bool mHasDistributedResourcePoints = false;
    /// <summary>
    /// Polled by Internal_PlayTurn while it waits for an online game list refresh; cleared only by
    /// OnReceiveAUserGameEvent once the current game's entry is found.
    /// </summary>
    bool mWaitingForGameStatusUpdate = false;

    /// <summary>
    /// Does no setup; callers must follow it with Initialize.
    /// </summary>
    public GameFlow()
    {
    }

    /// <summary>
    /// Subscribes to the player-turn event before building the machine; OnQuitGame removes the same
    /// subscription.
    /// </summary>
    public void Initialize()
    {
        MonoSingleton<GenericEventManager>.Instance.AddListener<bool>(EGlobalEvent.OnPlayerTurn, OnPlayerTurn);
        // State Machine initialization
        m_SM = new StateMachineGame();
        // State machine logging needs both the global debug flag and the configuration switch.
        m_SM.LogActive = ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogStateMachine;
        

        // Each gameplay state is registered twice, once with its OnEnter handler and once with its
        // OnExit handler.
        m_SM.AddState(GAMEFLOW_STATE.PLACETILE, StateMachineGame.TypeActionState.OnEnter, EnterPlaceTile);
        m_SM.AddState(GAMEFLOW_STATE.PLACETILE, StateMachineGame.TypeActionState.OnExit, ExitPlaceTile);
        
        m_SM.AddState(GAMEFLOW_STATE.ROTATETILE, StateMachineGame.TypeActionState.OnEnter, EnterRotateTile);
        m_SM.AddState(GAMEFLOW_STATE.ROTATETILE, StateMachineGame.TypeActionState.OnExit, ExitRotateTile);

        m_SM.AddState(GAMEFLOW_STATE.PLACEMEEPLE, StateMachineGame.TypeActionState.OnEnter, EnterPlaceMeeple);
        m_SM.AddState(GAMEFLOW_STATE.PLACEMEEPLE, StateMachineGame.TypeActionState.OnExit, ExitPlaceMeeple);

        m_SM.AddState(GAMEFLOW_STATE.AUTOPLACEDRAGON, StateMachineGame.TypeActionState.OnEnter, EnterAutoPlaceDragon);
        m_SM.AddState(GAMEFLOW_STATE.AUTOPLACEDRAGON, StateMachineGame.TypeActionState.OnExit, ExitAutoPlaceDragon);

        m_SM.AddState(GAMEFLOW_STATE.MOVEDRAGON, StateMachineGame.TypeActionState.OnEnter, EnterMoveDragon);
        m_SM.AddState(GAMEFLOW_STATE.MOVEDRAGON, StateMachineGame.TypeActionState.OnExit, ExitMoveDragon);

        m_SM.AddState(GAMEFLOW_STATE.GINGER_PLACEMENT, StateMachineGame.TypeActionState.OnEnter, EnterGingerPlacement);
        m_SM.AddState(GAMEFLOW_STATE.GINGER_PLACEMENT, StateMachineGame.TypeActionState.OnExit, ExitGingerPlacement);

        m_SM.AddState(GAMEFLOW_STATE.CONFIRMTURN, StateMachineGame.TypeActionState.OnEnter, EnterConfirmTurn);
        m_SM.AddState(GAMEFLOW_STATE.CONFIRMTURN, StateMachineGame.TypeActionState.OnExit, ExitConfirmTurn);

        m_SM.AddState(GAMEFLOW_STATE.GIVEPOINT, StateMachineGame.TypeActionState.OnEnter, EnterGivePoint);
        m_SM.AddState(GAMEFLOW_STATE.GIVEPOINT, StateMachineGame.TypeActionState.OnExit, ExitGivePoint);

        m_SM.AddState(GAMEFLOW_STATE.CHECKSTARTDRAGONPHASE, StateMachineGame.TypeActionState.OnEnter, EnterCheckStartDragonPhase);
        m_SM.AddState(GAMEFLOW_STATE.CHECKSTARTDRAGONPHASE, StateMachineGame.TypeActionState.OnExit, ExitCheckStartDragonPhase);

        // CHECKENDGAME has an enter handler only, so leaving it runs no callback from this class.
        m_SM.AddState(GAMEFLOW_STATE.CHECKENDGAME, StateMachineGame.TypeActionState.OnEnter, EnterCheckEndGame);

        // Registered without handlers; it serves as an idle state that WaitForOtherPlayer switches
        // to and StepDone refuses to step into.
        m_SM.AddState(GAMEFLOW_STATE.WAITINGFOROTHERPLAYERS);

        // Starts with no current player; handlers that cast CurrentPlayer assume it has been
        // assigned before any turn state is entered.
        MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer = null;
    }

    public void OnQuitGame()
    {
        // Instance is only read when the event manager still exists, so quitting while singletons
        // are torn down does not reach for a missing manager.
        if (MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnPlayerTurn, OnPlayerTurn);
        }
    }

	public void Update()
	{
		// Per-frame tick; must be called by the owner every frame for state updates to run.
		m_SM.SMUpdate();
	}

	/// <summary>
	/// Next state:
    ///    if has a tile placed -> PLACEMEEPLE
    ///    else end of the turn -> CONFIRMTURN
	/// </summary>
	public void ConfirmPlacement()
	{
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::ConfirmPlacement");

        // Reads the current player's agent; the cast requires every agent in play to be a
        // CarcAgent.
        var carcAgent = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        GameManager gameManager = MonoSingleton<GameManager>.Instance;

        // Ignores the confirm for AI agents or when no tile was placed, unless a dragon phase is
        // active or the player has a pending ginger placement. Example: a human with a placed tile
        // passes; a human with no tile during a dragon phase also passes; an AI agent outside both
        // special cases returns here.
        if ((carcAgent is AIAgent || !carcAgent.HasPlacedTile) && !(gameManager.Game.DragonPhaseSystem.IsPhaseActive || ((CarcPlayer)carcAgent.Player).HasGingerPlacement))
        {
            return;
        }

        // While the current tile is still dropping onto the board, the confirm is dropped, so the
        // state cannot advance mid-animation.
        if (MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile.m_IsDropingToGround)
        {
            return;
        }

        // Confirming from either tile state moves to meeple placement, and OnConfirmTilePlacement
        // is raised only after SetState has been called.
        if (m_SM.CompareState(GAMEFLOW_STATE.PLACETILE) || m_SM.CompareState(GAMEFLOW_STATE.ROTATETILE))
        {
            m_SM.SetState(GAMEFLOW_STATE.PLACEMEEPLE);
            if (OnConfirmTilePlacement != null)
                OnConfirmTilePlacement();
        }
        else
        {
            // Any other state (meeple, dragon, ginger) ends the turn. Only a confirm from
            // PLACEMEEPLE raises the meeple-confirm callback.
            if (m_SM.CompareState(GAMEFLOW_STATE.PLACEMEEPLE))
                if (OnConfirmMeeplePlacement != null)
                    OnConfirmMeeplePlacement();

            // The condition holds when no tutorial manager exists or the current tutorial step
            // does not block scoring.
            Func<bool> tCondition = () =>
            {
                // check if tutorial is playing
                return (LHTutorialManager.Instance == null || !LHTutorialManager.Instance.CurrentTutorial.CurrentStep.BlockScoring);
            };

            Action tAction = () =>
            {
                m_SM.SetState(GAMEFLOW_STATE.CONFIRMTURN);
            };

            // The switch to CONFIRMTURN is handed to DelayCallUntilTrue with the tutorial
            // condition, so a blocking tutorial step holds the turn in its current state.
            MonoSingleton<ApplicationManager>.Instance.DelayCallUntilTrue(tAction, tCondition);
        }
	}

	public GAMEFLOW_STATE GetGameState()
	{
		// Cast only; an int that matches no enum member would come back as an unnamed enum value.
		return (GAMEFLOW_STATE)m_SM.CurrentState;
	}

    public void ChooseMeepleType(EMeepleType aMeepleTypeChoosed, CarcAgent aAgent)
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log("DEBUG GameFlow::ChooseMeepleType");
        
        // Only rebuilds the board's meeple slots for the chosen type and agent; the state machine
        // is not touched.
        MonoSingleton<GameManager>.Instance.Game.Board.ChangeMeepleSlots(aMeepleTypeChoosed, aAgent);
    }


    /// <summary>
    /// CancelPlacement
    /// </summary>
    public void CancelPlaceMeeple()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log("DEBUG GameFlow::CancelPlaceMeeple");
        
        var carcAgent = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        // Same guard as ConfirmPlacement but without the dragon and ginger exceptions: AI agents
        // and agents without a placed tile cannot cancel.
        if ((carcAgent is AIAgent || !carcAgent.HasPlacedTile))
        {
            return;
        }
        
        // The meeple is removed from the board before any camera move or state change.
        Tile.RemoveLastMeeple(MonoSingleton<GameManager>.Instance.Game.Board);

        // The camera only moves when auto-zoom or full animation is enabled. With full animation
        // but no auto-zoom it pans back to the current tile; with auto-zoom on it re-zooms only if
        // already zoomed in. With auto-zoom on but not zoomed, nothing moves.
        if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_InGameAutoZoom || MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.UseFullAnimation)
        {
            if (!MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_InGameAutoZoom)
            {
                // Any running auto-zoom is cancelled before a new move starts, so two moves never
                // compete for the camera.
                MonoSingleton<GameManager>.Instance.CamTarget.CancelAutoZoomMove(true);

               MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(true);
               // Input stays locked from here until the move's completion callback unlocks it, so
               // the player cannot drag the camera during the pan.
               MonoSingleton<GameManager>.Instance.CamTarget.StartAutoMove(MonoSingleton<TileManager>.Instance.GetTileInstance(MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile.m_TileData.m_Key).transform.position, delegate
               {
                   MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(false);
               });
           }
           // Option is on but player is already zoomed in
           else if(MonoSingleton<GameManager>.Instance.CamTarget.IsAutoZoomed())
           {
                MonoSingleton<GameManager>.Instance.CamTarget.CancelAutoZoomMove(true);
                MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(true);
                // Same lock and unlock pairing as the pan above, but uses the auto-zoom move with
                // its final flag set to false.
                MonoSingleton<GameManager>.Instance.CamTarget.StartAutoZoomMove(MonoSingleton<TileManager>.Instance.GetTileInstance(MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile.m_TileData.m_Key).transform.position,
                () => {
                    MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(false);
                }, false);
           }
        }

       // Only the local player's own turn lifts the tile back to hover; other players' turns leave
       // it grounded.
       if (MonoSingleton<GameManager>.Instance.GameInfo.IsMyPlayerTurn())
       {
           MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile.GroundToHover();
       }

        // Only PLACEMEEPLE falls back to ROTATETILE. In any other state the meeple is still
        // removed, but the state stays the same.
        if (m_SM.CompareState(GAMEFLOW_STATE.PLACEMEEPLE)) 
            m_SM.SetState(GAMEFLOW_STATE.ROTATETILE);

        
    }

	public void TileClicked()
	{
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::TileClicked");
        
         // GameFlow cannot run coroutines itself, so it borrows the GameManager to defer the
         // switch to PLACEMEEPLE until the end of the frame.
         MonoSingleton<GameManager>.Instance.StartCoroutine(SetStateDelayedFrame((int)GAMEFLOW_STATE.PLACEMEEPLE));
	}


    IEnumerator SetStateDelayedFrame(int aState)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::SetStateDelayedFrame");
        
        // Waits for the end of the current frame before changing state, so the click handling that
        // frame finishes under the old state.
        yield return new WaitForEndOfFrame();
        // Takes the state as an int and passes true as the second argument, unlike the
        // single-argument SetState calls elsewhere.
        m_SM.SetState(aState, true);
    }

    public void StepDone()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::StepDone " + (GAMEFLOW_STATE)m_SM.CurrentState);
        
        // The next state is simply the current value plus one. Example: if the current state's
        // value is n, the machine moves to the member whose value is n + 1. Callers are
        // EnterGivePoint's callback, EnterCheckStartDragonPhase and HandleCheckEndGame.
        int tNextState = (m_SM.CurrentState + 1);
        // StepDone never enters GAMEOVER or WAITINGFOROTHERPLAYERS; those states must be set
        // explicitly, e.g. through WaitForOtherPlayer or ForceSetState.
        if (tNextState == (int)GAMEFLOW_STATE.GAMEOVER || tNextState == (int)GAMEFLOW_STATE.WAITINGFOROTHERPLAYERS)
        {
            return;
        }

        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::StepDone next " + (GAMEFLOW_STATE)tNextState);

        m_SM.SetState((GAMEFLOW_STATE)tNextState);
    }

    public void ForceSetState(GAMEFLOW_STATE state)
    {
        // Skips every guard the other entry points apply and switches straight to the given state.
        m_SM.SetState(state);
    }

    private void EnterAutoPlaceDragon()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::EnterAutoPlaceDragon");
        
        var player = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        // The agent performs the automatic dragon placement first.
        player.EnterAutoPlaceDragon();
        // Moves on to CONFIRMTURN from inside the enter handler, so this state has no waiting step
        // of its own.
        m_SM.SetState(GAMEFLOW_STATE.CONFIRMTURN);
    }

    private void ExitAutoPlaceDragon()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::ExitAutoPlaceDragon");
        
        var agent = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        // Forwards the exit to the agent; this and the other exit handlers only delegate.
        agent.ExitAutoPlaceDragon();
    }

    private void EnterMoveDragon()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::EnterMoveDragon");

        var agent = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        // The static phase-end check runs before the agent's move; when it reports true, the agent
        // is not asked to move the dragon.
        if (CarcAgent.EndDragonPhaseIfOver())
            return;
        agent.EnterMoveDragon();
    }

    private void ExitMoveDragon()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::ExitMoveDragon");
        
        var agent = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        agent.ExitMoveDragon();
    }

    private void EnterGingerPlacement()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::EnterGingerPlacement");

        var agent = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        // Ginger placement is driven entirely by the agent; the state only forwards enter and
        // exit.
        agent.EnterGingerPlacement();
    }

    private void ExitGingerPlacement()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::ExitGingerPlacement");

        var agent = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        agent.ExitGingerPlacement();
    }

    /// <summary>
    /// Scores the ginger meeple's city when a ginger placement ends. Each owner earns region tiles
    /// × that owner's Follower and BigFollower count. Example: a 6-tile region where one owner has
    /// 2 followers gives that owner 12 points. When animated, the scoring runs through
    /// WaitGiveGingerPoint; otherwise it is applied at once. aCallback runs on every path.
    /// </summary>
    public void GiveEndGingerPoint(bool aEndGame, bool animated = false, Action aCallback = null)
    {
        var gingerDataRef = MonoSingleton<GameManager>.Instance.Game.Board.m_Ginger;

        // At end of game, or when no ginger is on the board, nothing is scored and only the
        // callback runs.
        if(aEndGame || gingerDataRef == null)
        {
            aCallback.SafeInvoke();
            return;
        }

        var player = (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer;
        var tRewardList = new List<Eppy.Tuple<CarcPlayer, RegionReward>>();
        bool isInGingerPlacement = player.HasGingerPlacement;

        // Scoring needs three things together: the player is in ginger placement, the ginger's
        // root region is not already closed, and the last placed tile is the ginger special tile.
        bool wasGingerTilePlaced = MonoSingleton<GameManager>.Instance.Game.Board.LastTilePlaced.SpecialTileType == ETileSpecialType.Ginger;
        Region ginderRegion = MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetRootRegionByMeepleSlot(gingerDataRef.MeepleSlot);
        if (isInGingerPlacement && !ginderRegion.mRegionAlreadyClosed && wasGingerTilePlaced)
        {
            // The same root region is fetched again, this time as a CastleRegion, to read its
            // owners and meeples.
            CastleRegion tRegion = MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetRootRegionByMeepleSlot(gingerDataRef.MeepleSlot) as CastleRegion;
            // Pooled list; it is handed back by FastPoolUtil.Put after the reward loop and must
            // not be used after that.
            var tRegionOwners = FastPoolUtil.GetListPlayer();
            tRegion.GetRegionPlayers(tRegionOwners);
            // With no owners, a single zero-point Ginger entry with a null player is queued.
            // WaitGiveGingerPoint reacts to any Ginger entry, so the ginger animation still plays.
            if (tRegionOwners.Count == 0)
            {
                var tRewardData = new RegionReward()
                {
                    PointsWon = 0,
                    m_ScoreType = EScoreType.Ginger,
                };

                tRewardList.Add(new Eppy.Tuple<CarcPlayer, RegionReward>(null, tRewardData));
            }
            else
            {
                for (int i = 0, length = tRegionOwners.Count ; i < length ; i++)
                {
                    CarcPlayer tOwner = tRegionOwners[i];

                    // An owner gets an entry only if the region holds a Ginger-type meeple; the
                    // check is the same for every owner.
                    if (tRegion._Meeples.Where(x => x.MeepleType == EMeepleType.Ginger).Count() > 0)
                    {
                        // How many normal meeple are in region ?
                        int tOwnerNbFollower = tRegion._Meeples.Where(x => x.Owner == tOwner && (x.MeepleType == EMeepleType.Follower || x.MeepleType == EMeepleType.BigFollower)).Count();

                        var tRewardData = new RegionReward()
                        {
                            PointsWon = tRegion.GetNbTiles() * tOwnerNbFollower,
                            m_ScoreType = EScoreType.Ginger,
                        };

                        tRewardList.Add(new Eppy.Tuple<CarcPlayer, RegionReward>(tOwner, tRewardData));

                    }
                }
            }
            
            FastPoolUtil.Put(tRegionOwners);
            

            // Give points
            if (animated)
            {
                var player2 = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
                player2.EnterGiveGingerPoint();

                MonoSingleton<GameManager>.Instance.StartCoroutine(WaitGiveGingerPoint(tRewardList, false, aCallback));
            }
            else
            {
                // Immediate path: every queued entry is added to the score system, with aEndGame
                // passed through, before the callback runs.
                for (int i = 0, length = tRewardList.Count ; i < length ; i++)
                {
                    var item = tRewardList[i];

                    MonoSingleton<GameManager>.Instance.Game.ScoreSystem.AddRewardToPlayer(item.Item1, item.Item2, aEndGame);
                }

                aCallback.SafeInvoke();
            }
        }
        else
        {
            aCallback.SafeInvoke();
        }
    }

    /// <summary>
    /// Gives the fairy's owner 1 point at turn start. The point is skipped when there is no fairy
    /// or no owner, or when the owner is not the current player. It is also skipped during a double
    /// turn, a ginger placement, an active dragon phase, an unfinished original players' turn, or
    /// an automatic dragon placement. UpdateFairyOwner clears the owner once the fairy's region
    /// closes, which stops this reward.
    /// </summary>
    public void GiveStartTurnFairyPoint(bool aEndGame, bool animated = false, Action aCallback = null)
    {
        var fairyDataRef = MonoSingleton<GameManager>.Instance.Game.Board.m_Fairy;
        var player = (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer;
        var hasDoubleTurn = player.HasDoubleTurn;
        var isDragonPhase = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive;
        var hasGingerPlacement = player.HasGingerPlacement;
        var isDragonDoneEntirePhase = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsOriginalPlayersTurnComplete;
        var isPlaceDragonTurn = player.IsAutoPlacingDragon;
        // Any one of these conditions skips the reward, and aCallback still runs.
        if (fairyDataRef == null || fairyDataRef.Owner == null || fairyDataRef.Owner != player || hasDoubleTurn || hasGingerPlacement || isDragonPhase || !isDragonDoneEntirePhase || isPlaceDragonTurn)
        {
            aCallback.SafeInvoke();
            return;
        }

        var tRewardList = new List<Eppy.Tuple<CarcPlayer, RegionReward>>();
        var tRewardData = new RegionReward()
        {
            m_ScoreType = EScoreType.Fairy,
            PointsWon = 1,
        };
        tRewardList.Add(new Eppy.Tuple<CarcPlayer, RegionReward>(fairyDataRef.Owner, tRewardData));

        // Give points
        if (animated)
        {
            var player2 = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
            player2.EnterGiveFairyPoint();

            MonoSingleton<GameManager>.Instance.StartCoroutine(WaitGiveFairyPoint(tRewardList, false, aCallback));
        }
        else
        {
            for (int i = 0, length = tRewardList.Count ; i < length ; i++)
            {
                var item = tRewardList[i];

                MonoSingleton<GameManager>.Instance.Game.ScoreSystem.AddRewardToPlayer(item.Item1, item.Item2, aEndGame);
            }

            aCallback.SafeInvoke();
        }

        // Runs whenever the reward was granted. In the animated case it runs while the coroutine
        // is still under way.
        MonoSingleton<AchievementManager>.Instance.GiveStartTurnFairyPoint();
    }

	#region State Enter Methods

	private void EnterPlaceTile()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "TILE_MISPLACED_BUG GameFlow::EnterPlaceTile");
        
        // #85 Not required when loading because the game saved the last placed tile before dying
        if (!MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading || MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLastEvent())
        {
			if (MonoSingleton<GameManager>.Instance.GameInfo.IsOptionEnabled(EGameOption.DeadTile))
			{ 
				MonoSingleton<GameManager>.Instance.Game.Board.CheckDeadTile();
			}
        }

		// With no tile left, the state is entered but does nothing beyond logging, and no agent is
		// told to place.
		if (MonoSingleton<GameManager>.Instance.Game.Board.HasLeftTile)
		{

			Tile tCurrentTile = MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile;
			// A missing current tile is treated as a match error and the handler stops.
			if (tCurrentTile == null)
			{
				MonoSingleton<GameManager>.Instance.ProcessErrorDuringMatch(true);
				return;
			}

            // An end tile is placed automatically on the first available connection, using the
            // first edge taken from that connection's rotation flag.
            if (tCurrentTile.m_TileData.IsEndTile)
            {
                List<TileConnection> tConnections = MonoSingleton<GameManager>.Instance.Game.Board.GetNextTileAvailableConnections();
				MonoSingleton<GameManager>.Instance.Game.Board.SetCurrentTilePos(tConnections[0].m_Pos, TileEdgeUtils.GetFirstEdgeFromFlag(tConnections[0].m_Rotation),
                () =>
                {
                    if (ApplicationManager.useDebugLog)
                        Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + "TILE_MISPLACED_BUG GameFlow::EnterPlaceTile callback SetCurrentTilePos");
                    
                    Tile.ConfirmTilePlacement(MonoSingleton<GameManager>.Instance.Game.Board.CurrentTile.m_TileData, MonoSingleton<GameManager>.Instance.Game.Board, null, null, Tile.OnRegionClose, true);
                    MonoSingleton<GameManager>.Instance.Game.Board.TryShowNextTile();
                    MonoSingleton<GameManager>.Instance.Game.HUD.ShowTile();
                    var player = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
                    player.EnterPlaceTile();
                }, true);
            }
			else
			{
				// A normal tile is shown in the HUD and control passes to the agent for manual
				// placement.
				MonoSingleton<GameManager>.Instance.Game.HUD.ShowTile();
                var player = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
                player.EnterPlaceTile();
            }
        }
		else
		{
			if (ApplicationManager.useDebugLog)
				Debug.Log("GameFlow::EnterPlaceTile no left tile");
		}
				
	}

    private void ExitPlaceTile()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::ExitPlaceTile");
        
        var player = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        // Exit and enter handlers for tile, rotate and meeple states only forward to the matching
        // agent method.
        player.ExitPlaceTile();
    }

    private void EnterRotateTile()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::EnterRotateTile");
        
        var player = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        // Rotation is handled by the agent; GameFlow only marks the phase.
        player.EnterRotateTile();
    }

    private void ExitRotateTile()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::ExitRotateTile");
        
        var player = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        player.ExitRotateTile();
    }


    private void EnterPlaceMeeple()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::EnterPlaceMeeple");
        
        var player = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        // The agent shows and handles meeple slots for the placed tile.
        player.EnterPlaceMeeple();
    }

    private void ExitPlaceMeeple()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::ExitPlaceMeeple");
        
        var player = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        player.ExitPlaceMeeple();
    }

    private void EnterConfirmTurn()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::EnterConfirmTurn");

        // During a dragon phase, the HUD's dragon turn is closed before the agent enters its
        // confirm step.
        if (MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive)
        {
            MonoSingleton<GameManager>.Instance.Game.HUD.OnDragonTurnEnd();
        }
        
        var player = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        player.EnterConfirmTurn();

        // The confirm and cancel buttons are hidden once the turn is being confirmed.
        MonoSingleton<GameManager>.Instance.Game.HUD.HideConfirmCancel();

        // The camera limit is set from the last placed tile's scene instance, looked up by its key
        // in the TileManager.
        Tile tTile = MonoSingleton<TileManager>.Instance.GetTileInstance(MonoSingleton<GameManager>.Instance.Game.Board.LastTilePlaced.m_Key);
        MonoSingleton<GameManager>.Instance.CamTarget.SetLimit(tTile.transform.position);
    }

    private void ExitConfirmTurn()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::ExitConfirmTurn");
        
        var player = (CarcAgent)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.Agent;
        player.ExitConfirmTurn();
    }

    private void EnterGivePoint()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::EnterGivePoint");

        // Runs after the closed-region animation: with the Gingerbread version flag, ginger points
        // are given (animated unless loading) and StepDone is passed as their callback; otherwise
        // StepDone runs directly. Either way the state only advances after all scoring finishes.
        Action tCallBack = () => {
            bool tIsLoading = MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading;
            var CarcVersion = MonoSingleton<GameManager>.Instance.GameInfo.GameVersions;
            if (CarcVersion.HasFlag(EGameVersion.Gingerbread))
            {
                GiveEndGingerPoint(false, !tIsLoading, StepDone);
            }
            else
            {
                StepDone();
            }
        };

        // Mid-game scoring: with aEndGame false, only closed regions are scored.
        MonoSingleton<GameManager>.Instance.StartCoroutine(WaitGivePoint(false, tCallBack));
    }

    private void ExitGivePoint()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::ExitGivePoint");
        
        // Fires each time the machine leaves GIVEPOINT.
        OnConfirmEndTurn?.Invoke();
    }

	private void EnterCheckStartDragonPhase()
	{
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::EnterCheckStartDragonPhase");
        
        // The dragon phase can start only if it is not already active, the original players' turn
        // is complete and the board allows it.
        if (!MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive && 
            MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsOriginalPlayersTurnComplete && 
            MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.CanStartDragonPhase(MonoSingleton<GameManager>.Instance.Game.Board))
        {
            Func<bool> tConditionCall = () =>
            {
                // A tutorial step can hold the dragon phase start until it no longer blocks.
                if (LHTutorialManager.Instance != null && LHTutorialManager.Instance.CurrentTutorial.CurrentStep.BlockStartDragonPhase)
                    return false;

                return true;
            };
            
            Action tActionCall = () => 
            {
                // StepDone is the completion callback, so the next state is entered only after the
                // phase start finishes.
                MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.StartDragonPhase(true, StepDone);
            };
            
            MonoSingleton<ApplicationManager>.Instance.DelayCallUntilTrue(tActionCall, tConditionCall);
        }
        else
        {
            // When no phase can start, the flow advances immediately.
            StepDone();
        }
    }

    private void ExitCheckStartDragonPhase()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::ExitCheckStartDragonPhase");
    }

    public void EnterCheckEndGame()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::EnterCheckEndGame");
        
        // The end-of-turn handling is held while the current tutorial step blocks the end of the
        // turn.
        Func<bool> tConditionCall = () =>
        {
            // Delay call if tutorial is playing and is blocking end of turn
            if (LHTutorialManager.Instance != null && LHTutorialManager.Instance.CurrentTutorial.CurrentStep.BlockEndOfTurn)
                return false;

            return true;
        };
        
        MonoSingleton<ApplicationManager>.Instance.DelayCallUntilTrue(HandleCheckEndGame, tConditionCall);
    }

    public void HandleCheckEndGame()
    {
        // The turn is ended (player cycling, next-player event, messages) before the end-of-game
        // check, so the game-over data includes this turn.
        EndTurn();
        if (CheckEndGame(true))
        {
            // On game over nothing is saved here and the state does not advance; the end-of-game
            // sequence takes over.
            return;
        }

        // The local save happens after every turn that does not end the game.
        MonoSingleton<GameManager>.Instance.SaveLocalGame(false);

        // Only online games advance the state from here; offline, no step is taken in this method.
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            StepDone();
        }
    }

    public bool CheckEndGame(bool aSendGameOver)
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::CheckEndGame aSendGameOver:" + aSendGameOver);
        
        // Short-game cheat: the value computed next is TotalGameTiles minus TileLeftCount, i.e.
        // tiles already drawn. Example: 72 total and 60 left gives 12; with ShortGame 15, 12 ≤ 15
        // keeps the game going, and it ends once more than 15 tiles are drawn.
        if (((CarcCheatManager)MonoSingleton<CheatManager>.Instance).IsShortGame)
        {
			int shortGameTilesRemaining = MonoSingleton<GameManager>.Instance.Game.Board.TotalGameTiles - MonoSingleton<GameManager>.Instance.Game.Board.TileLeftCount;
			if(shortGameTilesRemaining <= ((CarcCheatManager)MonoSingleton<CheatManager>.Instance).ShortGame || MonoSingleton<GameManager>.Instance.Game.IsResultScreenShown())
			{
				return false;
			}

        }
        else if (IsGameOver() == false || MonoSingleton<GameManager>.Instance.Game.IsResultScreenShown())
        {
            return false;
        }


		// Final scoring: every root region is scored, resource majorities are added once, then the
		// end-of-game fairy point is checked.
		GivePoints(true);

        GiveStartTurnFairyPoint(true);

        // Unit test runs stop after scoring and skip reporting, animations and profile stats.
        if (MonoSingleton<UnitTestManager>.Instance.UnitTestStarted)
        {
            MonoSingleton<UnitTestManager>.Instance.UnitTest_EndGame();
            return true;
        }

        // The online game-over report is sent only when the caller asks for it with aSendGameOver.
        // It carries per-player scores, the base game state and the ranked flag.
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline && aSendGameOver)
        {
            // Game is over
            List<RentaBex.Common.Plugin.Utils.Tuple<int, int>> tAllPlayerScore = MonoSingleton<GameManager>.Instance.Game.ScoreSystem.GetOnlineAllPlayerScore();
            
            MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameOver(tAllPlayerScore, MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.GetBaseState(), MonoSingleton<GameManager>.Instance.GameInfo.IsRanked);
        }

        // Starts the meeple end-game animation and the end sequence, then records achievements.
        MonoSingleton<GameManager>.Instance.Game.gameObject.GetComponent<MeepleAnimManager>().EndGame();
        MonoSingleton<GameManager>.Instance.Game.StartEndOfGameSequence();
        MonoSingleton<AchievementManager>.Instance.NewGameDone(MonoSingleton<GameManager>.Instance.Game.ScoreSystem.GetAllPlayerScore());

        //Profile Stats
        MonoSingleton<IglooSaveGameManager>.Instance.AddProfileGamePlayed(MonoSingleton<GameManager>.Instance.Game.ScoreSystem.IWon());
        MonoSingleton<IglooSaveGameManager>.Instance.AddProfileLifeTimePts(MonoSingleton<GameManager>.Instance.Game.ScoreSystem.GetMyTotalScore());

		return true;
    }

    public bool IsGameOver()
    {
        // Counts zero or fewer tiles left as game over.
        return MonoSingleton<GameManager>.Instance.Game.Board.TileLeftCount <= 0;
    }

    /// <summary>
    /// Applies scores without animation. At end of game it covers every root region; otherwise only
    /// closed ones. During a loading replay it also reapplies the ginger move-out reward.
    /// </summary>
    public void GivePoints(bool aEndGame)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::GivePoints endgame:" + aEndGame);

        Board tBoard = MonoSingleton<GameManager>.Instance.Game.Board;
        
        List<Region> rewardRegion = aEndGame ? tBoard.BoardState.GetAllRootRegions() : tBoard.BoardState.GetAllClosedRegions();
        List<Eppy.Tuple<CarcPlayer, RegionReward>> tRewardList = new List<Eppy.Tuple<CarcPlayer, RegionReward>>();

        // if a player is in ginger placement the "ginger moveout" point will be distributed with others AFTER his ginger placement
        var isGingerPlacement = ((CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer).HasGingerPlacement;

        // Only runs while loading and when the current player has no pending ginger placement; the
        // existing comment explains why that case waits.
        if (MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading && !isGingerPlacement)
        {
            if(tBoard.m_Ginger != null)
            {
                Region tGingerRegion = tBoard.BoardState.GetRootRegionByMeepleSlot(tBoard.m_Ginger.MeepleSlot);
                bool tPlacedTileContainsGinger = tBoard.CurrentTileData.SpecialTileType == ETileSpecialType.Ginger;
                // The move-out is scored when the current tile data is a ginger tile or the
                // ginger's region has closed.
                if (tPlacedTileContainsGinger || tGingerRegion.IsRegionClosed())
                {
                    var tRegionOwners = FastPoolUtil.GetListPlayer();
                    tGingerRegion.GetRegionPlayers(tRegionOwners);
                    // A region with no owners yields one zero-point entry with a null player.
                    // Because the apply loop sits in the else branch, that entry is never passed
                    // to the score system.
                    if (tRegionOwners.Count == 0)
                    {
                        var tRewardData = new RegionReward()
                        {
                            PointsWon = 0,
                            m_ScoreType = EScoreType.Ginger,
                        };

                        tRewardList.Add(new Eppy.Tuple<CarcPlayer, RegionReward>(null, tRewardData));
                    }
                    else
                    {
                        for (int i = 0, length = tRegionOwners.Count ; i < length ; i++)
                        {
                            CarcPlayer tOwner = tRegionOwners[i];

                            // How many normal meeple are in region ?
                            int tOwnerNbFollower = tGingerRegion._Meeples.Where(x => x.Owner == tOwner && (x.MeepleType == EMeepleType.Follower || x.MeepleType == EMeepleType.BigFollower)).Count();

                            var tRewardData = new RegionReward()
                            {
                                PointsWon = tGingerRegion.GetNbTiles() * tOwnerNbFollower,
                                m_ScoreType = EScoreType.Ginger,
                            };

                            tRewardList.Add(new Eppy.Tuple<CarcPlayer, RegionReward>(tOwner, tRewardData));
                        }

                        for (int i = 0, length = tRewardList.Count ; i < length ; i++)
                        {
                            var item = tRewardList[i];
                            MonoSingleton<GameManager>.Instance.Game.ScoreSystem.AddRewardToPlayer(item.Item1, item.Item2, aEndGame);
                            // Loading also restores resources from the reward, not just points.
                            item.Item1.AddResourcesFromReward(item.Item2);
                        }
                    }

                    FastPoolUtil.Put(tRegionOwners);

                    Debug.LogError("GingerMoveOut GivePoint");

                    Action tAction = () =>
                    {
                        // The ginger leaves the board once its move-out animation completes.
                        tBoard.m_Ginger = null;

                        // The flag lets only the first completion mark the move-out event done and
                        // run the next replay event.
                        if (!((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).m_HasCompleteGingerMoveOutEvent)
                        {
                            ((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).m_HasCompleteGingerMoveOutEvent = true;
                            ((CarcGameState)MonoSingleton<GameManager>.Instance.GameInfo.GameState).ExecuteNextEvent();
                        }
                    };
                    // The move-out is started after the rewards are applied; tAction runs when it
                    // completes.
                    MonoSingleton<GameManager>.Instance.Game.MoveGingerMeepleOut(false, tAction);
                }
            }
        }

        for (int i = 0, length = rewardRegion.Count ; i < length ; i++)
        {
            Region tRegion = rewardRegion[i];
                // Regions already flagged are skipped, so each region's rewards are collected at
                // most once.
                if (tRegion.PointsHaveBeenDistributed)
                    continue;

                tRegion.PointsHaveBeenDistributed = true;
                // This replaces the list built for the ginger move-out; those entries were already
                // applied above.
                tRewardList = tRegion.GetRewardsPerRegionOwners(aEndGame);
                for (int j = 0, regionTypeLength = tRewardList.Count ; j < regionTypeLength ; j++)
                {
                    var item = tRewardList[j];

                    // Do NOT add in animation they will be distributed in coroutine
                    if (MonoSingleton<GameManager>.Instance.GameInfo.GameState.IsLoading || aEndGame)
                    {
                        // Ginger entries are left out here because the ginger paths score them
                        // separately.
                        if (item.Item2.m_ScoreType != EScoreType.Ginger)
                        {
                            MonoSingleton<GameManager>.Instance.Game.ScoreSystem.AddRewardToPlayer(item.Item1, item.Item2, aEndGame);
                            item.Item1.AddResourcesFromReward(item.Item2);
                        }
                    }
                }

            // Mid-game, Abbey and Garden regions are partly reset after scoring; at end of game
            // they are left as scored.
            if (aEndGame == false)
            {
                if (tRegion.RegionType == ERegion.Abbey ||
                    tRegion.RegionType == ERegion.Garden)
                {
                    tRegion.PartialReset();
                }
            }
        }

        // Resource majorities are scored once, only at end of game, after all regions have added
        // their resources.
        if (aEndGame && !mHasDistributedResourcePoints)
        {
            GiveResourcePoints(aEndGame);
            MonoSingleton<AchievementManager>.Instance.ValidateResourcesPoints();
        }
	}
    
    void GiveResourcePoints(bool aEndGame)
    {
        mHasDistributedResourcePoints = true;
        // Every value of ETradersResources is scored in turn, each with its own majority.
        foreach (ETradersResources tResourceType in Enum.GetValues(typeof(ETradersResources)))
        {
            var tRegionRewards = GetRegionRewardsForPlayersWithMostResources(tResourceType);
            for (int i = 0 ; i < tRegionRewards.Count ; i++)
            {
                var item = tRegionRewards[i];
                MonoSingleton<GameManager>.Instance.Game.ScoreSystem.AddRewardToPlayer(item.Item1, item.Item2, aEndGame);
            }
        }
    }

    /// <summary>
    /// Builds a 10-point Resource reward for every player tied for the highest count of this
    /// resource. When every count is zero the list is empty. Example: counts 3, 5, 5 reward both
    /// players with 5.
    /// </summary>
    public static List<Eppy.Tuple<CarcPlayer, RegionReward>> GetRegionRewardsForPlayersWithMostResources(ETradersResources resourceType)
    {
        // Pooled list; it is returned with Put once the rewards are built, and only the new reward
        // list leaves the method.
        List<CarcPlayer> tPlayersForScore = FastPoolUtil.GetListPlayer();
        GetPlayersWithMostResources(tPlayersForScore, resourceType);

        List<Eppy.Tuple<CarcPlayer, RegionReward>> tRewardList = new List<Eppy.Tuple<CarcPlayer, RegionReward>>();

        for (int i = 0 ; i < tPlayersForScore.Count ; i++)
        {
            var tRegionReward = new RegionReward
            {
                m_ScoreType = EScoreType.Resource,
            };

            // Every majority holder gets the same flat 10 points, however many players tie.
            tRegionReward.PointsWon = 10;
            tRewardList.Add(new Eppy.Tuple<CarcPlayer, RegionReward>(tPlayersForScore[i], tRegionReward));
        }

        FastPoolUtil.Put(tPlayersForScore);
        return tRewardList;
    }

    /// <summary>
    /// Appends to result the players holding the most of resourceType. A new highest count clears
    /// the list and a tie adds to it. Example: A=3, B=5, C=5 gives [A], then [B], then [B, C].
    /// </summary>
    static void GetPlayersWithMostResources(List<CarcPlayer> result, ETradersResources resourceType)
    {
        int tHighestValue = 0;
        foreach (CarcPlayer tPlayer in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values)
        {
            // Remember resources have already been added to playerResourceTypeCount by Region.GetRewardsPerRegionOwners(aEndGame)
            tPlayer.NumberOfEachResource.TryGetValue(resourceType, out int tPlayerResourceTypeCount);
            if(tPlayerResourceTypeCount > tHighestValue)
            {
                tHighestValue = tPlayerResourceTypeCount;
                result.Clear();
                result.Add(tPlayer);
            }
            // Player tied with highest score
            else if(tHighestValue != 0 && tPlayerResourceTypeCount == tHighestValue)
            {
                result.Add(tPlayer);
            }
        }
    }

    /// <summary>
    /// Next player.
    /// </summary>
    private void EndTurn()
    {
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::EndTurn");

        // Pooled tile data is recovered at the start of each turn end.
        FastPoolUtil.RecoverAllUsedTileData();
        
        // The original player's first full turn is marked complete when it ends outside a dragon
        // phase.
        if (MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive == false && 
            MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsOriginalPlayersTurnComplete == false && 
            MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsCurrentPlayerOriginalPlayer())
        {
            MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.CompletedOriginalPlayersTurn();
        }

        // The next tile is only revealed outside a dragon phase.
        if (!MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive)
        {
            MonoSingleton<GameManager>.Instance.Game.Board.TryShowNextTile();
			MonoSingleton<GameManager>.Instance.Game.HUD.ShowTile();
		}
		
        var tCurrentPlayer = (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer;
        var tHasDoubleTurn = tCurrentPlayer.HasDoubleTurn;
        var tHasGingerPlacement = tCurrentPlayer.HasGingerPlacement;
        var tDragonPhaseActive = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive;
        var tDragonPhaseComplete = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsOriginalPlayersTurnComplete;
        var tIsCurrentPlayerOriginalPlayer = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsCurrentPlayerOriginalPlayer();
        var tIsPhaseTurnSkip = MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.PhaseTurnCount == -1;
        var isPlaceDragonTurn = tCurrentPlayer.IsAutoPlacingDragon;

        // The turn passes to the next player only if none of these holds: a pending ginger
        // placement, a double turn outside a dragon phase, a skipped dragon-phase turn
        // (PhaseTurnCount −1), an unfinished original players' turn outside a phase, or an
        // automatic dragon placement. Otherwise the same player keeps the turn.
        if (!tHasGingerPlacement && 
            !(tHasDoubleTurn && !tDragonPhaseActive) && 
            !(tDragonPhaseActive && tIsPhaseTurnSkip) && 
            !(!tDragonPhaseActive && !tDragonPhaseComplete) && 
            !isPlaceDragonTurn)
        {
            MonoSingleton<GameManager>.Instance.GameInfo.CycleNextPlayer();
        }

        // A next-player event is recorded and the round counter increments whether or not the
        // player changed.
        MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.AddNextPlayerEvent(MonoSingleton<GameManager>.Instance.GameInfo.GetNextPlayerLocalId(), MonoSingleton<GameManager>.Instance.GameInfo.GetPlayingPlayerLocalId());
        MonoSingleton<GameManager>.Instance.CurrentRound++;

        // Send privacy message
        Message tMsg = new Message(MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.GetBaseState(), MessageType.Privacy);
        MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.SendMessage(MonoSingleton<GameManager>.Instance.GameInfo.GetLocalPlayerIdList(), tMsg);

        // MyTurn is cleared before the online turn end is sent with the (possibly new) current
        // player's id.
        MonoSingleton<GameManager>.Instance.GameInfo.MyTurn = false;
        // On end turn send the message
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.EndTurn(MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer.LocalPlayerID, MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState);
        }
    }

    #endregion

	public void OnPlayerTurn(bool mIsForPlayerTimeOut)
	{
        if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::OnPlayerTurn:");

        CarcGameInfo tGameInfo = MonoSingleton<GameManager>.Instance.GameInfo;
		// Acts only once the game state has reached its end and finished its last event, which is
		// then read as a NextPlayerEvent.
		if(((CarcGameState)tGameInfo.GameState).IsAtEndAndFinishedLastEvent())
        {
            // The timeout flag from the event is passed on to SetCurrentPlayer.
            MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.SetCurrentPlayer((NextPlayerEvent)tGameInfo.GameState.GetLastEvent(), mIsForPlayerTimeOut);
        }
    }

    public void PlayTurn()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::PlayTurn:");

        // While game events are still running or a temporary event exists, the turn is deferred to
        // Internal_PlayTurn, which calls PlayTurn again once they finish.
        if (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.AllGameEventDone == false || MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.HasGameEventTemp == true)
        {
            MonoSingleton<GameManager>.Instance.StartCoroutine(Internal_PlayTurn());
        }
        else
        {
            // MyTurn is set before the starting state is chosen.
            MonoSingleton<GameManager>.Instance.GameInfo.MyTurn = true;

            // The starting state is picked in priority order: automatic dragon placement, then an
            // active dragon phase, then an unfinished original players' turn, then ginger
            // placement, and tile placement otherwise.
            if(((CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer).IsAutoPlacingDragon)
            {
                m_SM.SetState(GAMEFLOW_STATE.AUTOPLACEDRAGON);
            }

            else if (MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsPhaseActive)
            {
                m_SM.SetState(GAMEFLOW_STATE.MOVEDRAGON);
            }

            else if (!MonoSingleton<GameManager>.Instance.Game.DragonPhaseSystem.IsOriginalPlayersTurnComplete)
            {
                // An unfinished original players' turn goes straight to CONFIRMTURN, skipping tile
                // placement.
                m_SM.SetState(GAMEFLOW_STATE.CONFIRMTURN);
            }

            else if (((CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer).HasGingerPlacement)
            {
                m_SM.SetState(GAMEFLOW_STATE.GINGER_PLACEMENT);
            }

            else
            {
                m_SM.SetState(GAMEFLOW_STATE.PLACETILE);
            }
        }
	}

    IEnumerator Internal_PlayTurn()
    {
        // Checks once per frame, at its end, until all events are done and no temporary event
        // remains.
        while (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.AllGameEventDone == false || MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.HasGameEventTemp == true)
        {
            if (ApplicationManager.useDebugLog)
            {
                if (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.AllGameEventDone == false)
                    Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::Internal_PlayTurn all game event not executed");
                if (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.HasGameEventTemp == true)
                    Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::Internal_PlayTurn has game event tempo");
            }

            yield return new WaitForEndOfFrame();
        }

        // Must check if potential problem has been found and fix before playing turn
        if (MonoSingleton<GameManager>.Instance.GameInfo.IsOnline)
        {
            if (ApplicationManager.useDebugLog)
                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " GameFlow::Internal_PlayTurn get data update");

            // Online, a flagged potential problem causes a game data refresh before playing; the
            // flag is cleared first so the check runs once.
            if (MonoSingleton<GameManager>.Instance.GameInfo.PotentialProblemFound)
            {
                MonoSingleton<GameManager>.Instance.GameInfo.PotentialProblemFound = false;
                // The listener is added before the update request so the reply cannot be missed.
                MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEvent);
                MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.UpdateGameData(MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails.game_id);
                mWaitingForGameStatusUpdate = true;
                while (mWaitingForGameStatusUpdate)
                {
                    yield return new WaitForEndOfFrame();
                }

                // If now it's my turn
                if (MonoSingleton<GameManager>.Instance.GameInfo.WillBeMyTurn)
                {
                    MonoSingleton<GameManager>.Instance.GameInfo.MyTurn = true;
                    MonoSingleton<GameManager>.Instance.GameInfo.WillBeMyTurn = false;
                    PlayTurn();
                }
            }
            else
            {
                PlayTurn();
            }
        }
        else
        {
            if (ApplicationManager.useDebugLog)
                Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::Internal_PlayTurn:");

            // Play local turn
            PlayTurn();
        }
    }

    private void OnReceiveAUserGameEvent()
    {
        if (ApplicationManager.useDebugLog && MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails != null)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " CarcGameInfo::OnReceiveAUserGameEvent");
        
        // Removes itself first, so each refresh request is handled by one call.
        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnReceiveUserGameList, OnReceiveAUserGameEvent);
        for (int i = 0; i < MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.InProgressGames.Count; i++)
        {
            StatusReport tSr = MonoSingleton<AsmodeeManager2>.Instance.OnlineGameList.InProgressGames[i];
            if (tSr.game_id == MonoSingleton<AsmodeeManager2>.Instance.OnlineInGameWorkflow.GameDetails.game_id)
            {
                // WillBeMyTurn is true when the game's active player equals the local online
                // player's id. Only a matching game entry clears the wait flag.
                MonoSingleton<GameManager>.Instance.GameInfo.WillBeMyTurn = (tSr.active_player == MonoSingleton<GameManager>.Instance.GameInfo.GetMyOnlinePlayer().LocalPlayerID);
                mWaitingForGameStatusUpdate = false;
                break;
            }
        }
    }

    public void WaitForOtherPlayer()
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::WaitForOtherPlayer:");
        
        // Enters the idle state registered without handlers.
        m_SM.SetState(GAMEFLOW_STATE.WAITINGFOROTHERPLAYERS);
    }

    /// <summary>
    /// Scores newly distributed regions with animation. It collects rewards from unflagged regions;
    /// while loading it applies them at once. Otherwise it plays ginger, fairy and resource
    /// animations as the version flags allow, then the generic points. With no rewards it only
    /// waits the pause before the next turn. It ends with the Abbey and Garden reset and aCallback.
    /// </summary>
    public IEnumerator WaitGivePoint(bool aEndGame, Action aCallback = null)
    {
        if (ApplicationManager.useDebugLog)
            Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::WaitGivePoint " + aEndGame);
        
        // Regions are read only after two end-of-frame waits.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        List<Region> rewardRegion = aEndGame ? MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetAllRootRegions() : MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetAllClosedRegions();

        List<Eppy.Tuple<CarcPlayer, RegionReward>> tRewardList = new List<Eppy.Tuple<CarcPlayer, RegionReward>>();

        for (int i = 0, length = rewardRegion.Count ; i < length ; i++)
        {
            Region tRegion = rewardRegion[i];
            if (tRegion.PointsHaveBeenDistributed)
                continue;

            tRegion.PointsHaveBeenDistributed = true;
            tRewardList.AddRange(tRegion.GetRewardsPerRegionOwners(aEndGame));
        }

        if (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading)
        {
            
            for (int i = 0, length = tRewardList.Count ; i < length ; i++)
            {
                var item = tRewardList[i];
                // While loading, points and resources are both applied without animation.
                MonoSingleton<GameManager>.Instance.Game.ScoreSystem.AddRewardToPlayer(item.Item1, item.Item2, false);
                item.Item1.AddResourcesFromReward(item.Item2);
            }
        }
        else if (tRewardList.Count > 0)
        {
            // Camera input is locked for the whole animated scoring and waits 10 frames before the
            // first animation.
            MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(true);
            int wait = 10;
            while (wait > 0)
            {
                wait--;
                yield return new WaitForEndOfFrame();
            }

            var CarcVersion = MonoSingleton<GameManager>.Instance.GameInfo.GameVersions;
            // Order matters: ginger, fairy and resources run first, and the generic WaitGivePoint
            // skips Fairy and Ginger entries, so each entry type is added once.
            if (CarcVersion.HasFlag(EGameVersion.Gingerbread))
            {
                yield return WaitGiveGingerPoint(tRewardList);
            }

            if (CarcVersion.HasFlag(EGameVersion.PrincessAndDragon))
            {
                yield return WaitGiveFairyPoint(tRewardList);
            }

            if(CarcVersion.HasFlag(EGameVersion.TradersAndBuilders))
            {
                yield return WaitGiveResources(tRewardList);
            }

            yield return WaitGivePoint(tRewardList);
            MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(false);
        }
        else
        {
            // Nothing to score: a fixed pause gives the turn a delay before the next one.
            yield return WaitForNextTurn();
        }

        if (aEndGame == false)
            foreach(Region tRegion in rewardRegion)
            {
                if (tRegion.RegionType == ERegion.Abbey || tRegion.RegionType == ERegion.Garden)
                    tRegion.PartialReset();
            }

        aCallback.SafeInvoke();
    }

    /// <summary>
    /// Plays the closed-region point animation if any entry has positive points. Scores other than
    /// Fairy and Ginger are added once StartAnimPointsCloseRegion's result has been yielded, then
    /// the coroutine waits for the completion callback before clearing the animated regions.
    /// </summary>
    IEnumerator WaitGivePoint(List<Eppy.Tuple<CarcPlayer, RegionReward>> tRewardList)
    {
        bool tHavePointsToDistribute = false;

        for (int i = 0, length = tRewardList.Count ; i < length ; i++)
        {
            var item = tRewardList[i];
            if (item.Item2.PointsWon > 0)
            {
                tHavePointsToDistribute = true;
                break;
            }
        }

        if (tHavePointsToDistribute)
        {
            bool tAllPointDistrubute = false;

            // The callback only sets a flag; the loop below polls it.
            yield return MonoSingleton<GameManager>.Instance.Game.StartAnimPointsCloseRegion(() => { tAllPointDistrubute = true; });

            for (int i = 0, length = tRewardList.Count ; i < length ; i++)
            {
                var item = tRewardList[i];
                if (item.Item2.m_ScoreType != EScoreType.Fairy && item.Item2.m_ScoreType != EScoreType.Ginger)
                {
                    MonoSingleton<GameManager>.Instance.Game.ScoreSystem.AddRewardToPlayer(item.Item1, item.Item2, false);
                }
            }

            // Polls every three frames until the animation reports completion.
            while (!tAllPointDistrubute)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }

            MonoSingleton<GameManager>.Instance.Game.ClearRegionToAnimClose();
        }
    }

    /// <summary>
    /// Plays the ginger animation if any Ginger entry exists, even a zero-point one, then adds the
    /// Ginger scores. aCallback runs whether or not anything played.
    /// </summary>
    IEnumerator WaitGiveGingerPoint(List<Eppy.Tuple<CarcPlayer, RegionReward>> tRewardList, bool isForClosing = true, Action aCallback = null)
    {
        bool tHavePointsToDistribute = false;

        for (int i = 0, length = tRewardList.Count ; i < length ; i++)
        {
            var item = tRewardList[i];
            if (item.Item2.m_ScoreType == EScoreType.Ginger)
            {
                tHavePointsToDistribute = true;
            }
        }

        if (tHavePointsToDistribute)
        {
            // The achievement manager receives the whole reward list, not only the Ginger entries.
            MonoSingleton<AchievementManager>.Instance.OnGiveGingerPoint(tRewardList);

            bool tAllPointDistrubute = false;

            yield return MonoSingleton<GameManager>.Instance.Game.StartAnimGingerCloseRegion(() => { tAllPointDistrubute = true; }, isForClosing);

            for (int i = 0, length = tRewardList.Count ; i < length ; i++)
            {
                var item = tRewardList[i];
                if (item.Item2.m_ScoreType == EScoreType.Ginger)
                {
                    MonoSingleton<GameManager>.Instance.Game.ScoreSystem.AddRewardToPlayer(item.Item1, item.Item2, false);
                }
            }

            while (!tAllPointDistrubute)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
        }

        aCallback.SafeInvoke();
    }

    /// <summary>
    /// Unlike the ginger version, this animation needs a Fairy entry with positive points. Only
    /// Fairy scores are added, and aCallback runs in every case.
    /// </summary>
    IEnumerator WaitGiveFairyPoint(List<Eppy.Tuple<CarcPlayer, RegionReward>> tRewardList, bool isForClosing = true, Action aCallback = null)
    {
        bool tHavePointsToDistribute = false;

        for (int i = 0, length = tRewardList.Count ; i < length ; i++)
        {
            var item = tRewardList[i];
            if (item.Item2.PointsWon > 0 && item.Item2.m_ScoreType == EScoreType.Fairy)
            {
                tHavePointsToDistribute = true;
            }
        }

        if (tHavePointsToDistribute)
        {
            bool tAllPointDistrubute = false;

            yield return MonoSingleton<GameManager>.Instance.Game.StartAnimFairyCloseRegion(() => { tAllPointDistrubute = true; }, isForClosing);

            for (int i = 0, length = tRewardList.Count ; i < length ; i++)
            {
                var item = tRewardList[i];
                if (item.Item2.m_ScoreType == EScoreType.Fairy)
                {
                    MonoSingleton<GameManager>.Instance.Game.ScoreSystem.AddRewardToPlayer(item.Item1, item.Item2, false);
                }
            }

            while (!tAllPointDistrubute)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
        }

        aCallback.SafeInvoke();
    }

    /// <summary>
    /// Plays the resource animation when any reward has a positive gathered count. It then opens
    /// resource panels, adds the resources, restores the panels and clears the animated regions,
    /// which happens even when nothing played.
    /// </summary>
    IEnumerator WaitGiveResources(List<Eppy.Tuple<CarcPlayer, RegionReward>> tRewardList)
    {
        bool haveResourcesToDistribute = false;

        for (int i = 0, length = tRewardList.Count ; i < length ; i++)
        {
            var item = tRewardList[i];
            for (int j = 0, resourceLength = item.Item2._ResourcesGathered.Length ; j < resourceLength ; j++)
            {
                if (item.Item2._ResourcesGathered[j] > 0)
                {
                    haveResourcesToDistribute = true;
                }
            }
        }

        if (haveResourcesToDistribute)
        {
            HUDScreen tHudScreen = MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.HUDScreen) as HUDScreen;

            // Disable all hud player so people don't click during resource point distribution
            tHudScreen.LockAllPlayersHudInput(true);

            // Start Resource count animation
            bool tAllResourcesDistributed = false;
            yield return MonoSingleton<GameManager>.Instance.Game.StartAnimResourcesCloseRegion(() => { tAllResourcesDistributed = true; });

            while (!tAllResourcesDistributed)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
            
            // Finish, display resource count in hud
            var hudPanelsToReturnTo = DisplayPlayerPanels(tRewardList, EHudPlayerPanelTypes.Resource);

            //Wait a little to let the player see the score panel before ding the add point
            if (hudPanelsToReturnTo.Count > 0)
            {
                // The pause scales with animation speed: 1 second at factor 1, 0.5 seconds at
                // factor 2.
                yield return new WaitForSeconds(1f / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor);
            }

            for (int i = 0, length = tRewardList.Count ; i < length ; i++)
            {
                var item = tRewardList[i];
                // Resources are added only after the panels are open, so players see the counts
                // change.
                item.Item1.AddResourcesFromReward(item.Item2);
            }

            // Re-enable all hud player so people can display score panels
            if (hudPanelsToReturnTo.Count > 0)
            {
                yield return new WaitForSeconds(1f / MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor);
                // Each switched HUD is put back to the panel it had before.
                foreach (var hudPlayerPair in hudPanelsToReturnTo)
                {
                    var tPlayerHud = hudPlayerPair.Key;
                    tPlayerHud.DisplayPanelType(hudPlayerPair.Value);
                }
            }

            tHudScreen.LockAllPlayersHudInput(false);
        }

        MonoSingleton<GameManager>.Instance.Game.ClearRegionToAnimResourcesClose();
    }

	/// <summary>
	/// Online variant of WaitGivePoint with no callback. It runs all four animation coroutines
	/// regardless of version flags, since each does nothing without matching entries, and locks
	/// player HUD input for the whole sequence. While loading it adds only points, not resources.
	/// </summary>
	public IEnumerator WaitGivePointOnline(bool aEndGame)
	{
		if (ApplicationManager.useDebugLog)
			Debug.Log(Time.frameCount + MonoSingleton<GameManager>.Instance.GetGameID() + " DEBUG GameFlow::WaitGivePoint " + aEndGame);

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		List<Region> rewardRegion = aEndGame ? MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetAllRootRegions() : MonoSingleton<GameManager>.Instance.Game.Board.BoardState.GetAllClosedRegions();

		List<Eppy.Tuple<CarcPlayer, RegionReward>> tRewardList = new List<Eppy.Tuple<CarcPlayer, RegionReward>>();

		for (int i = 0, length = rewardRegion.Count ; i < length ; i++)
		{
			Region tRegion = rewardRegion[i];
			if (tRegion.PointsHaveBeenDistributed)
				continue;

			tRegion.PointsHaveBeenDistributed = true;
			tRewardList.AddRange(tRegion.GetRewardsPerRegionOwners(aEndGame));
		}

		// Loading path: rewards are applied without animation.
		if (MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.IsLoading)
		{
			for (int i = 0, length = tRewardList.Count ; i < length ; i++)
			{
				var item = tRewardList[i];
				MonoSingleton<GameManager>.Instance.Game.ScoreSystem.AddRewardToPlayer(item.Item1, item.Item2, false);
			}
		}
		else if (tRewardList.Count != 0)
		{
			MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(true);

			HUDScreen tHudScreen = MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.HUDScreen) as HUDScreen;
			tHudScreen.LockAllPlayersHudInput(true);

			int wait = 10;
			while (wait > 0)
			{
				wait--;
				yield return new WaitForEndOfFrame();
			}

			// Same order as the offline path: ginger, fairy, resources, then generic points.
			yield return WaitGiveGingerPoint(tRewardList);
			yield return WaitGiveFairyPoint(tRewardList);
			yield return WaitGiveResources(tRewardList);
			yield return WaitGivePoint(tRewardList);
			tHudScreen.LockAllPlayersHudInput(false);

			MonoSingleton<GameManager>.Instance.CamTarget.LockCameraInput(false);
		}
		else
		{
			yield return WaitForNextTurn();
		}

		// Mid-game, Abbey and Garden regions are partly reset, as in the offline path.
		if (aEndGame == false)
			foreach (Region tRegion in rewardRegion)
				if (tRegion.RegionType == ERegion.Abbey || tRegion.RegionType == ERegion.Garden)
					tRegion.PartialReset();
	}

    IEnumerator WaitForNextTurn()
    {
        // Unit tests wait only one frame.
        if(MonoSingleton<UnitTestManager>.Instance.UnitTestStarted)
        {
            yield return null;
        }
        else
        {
            // The base wait comes from configuration, online or local, and is divided by the
            // animation speed factor; e.g. 2 seconds at factor 2 waits 1 second.
            float tWaitTime = MonoSingleton<GameManager>.Instance.GameInfo.IsOnline ? MonoSingleton<ApplicationManager>.Instance.Configuration.WaitBeforeNextTurn_OnlineGame : MonoSingleton<ApplicationManager>.Instance.Configuration.WaitBeforeNextTurn_LocalGame;
            tWaitTime /= MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor;
            yield return new WaitForSeconds(tWaitTime);
        }
    }

    /// <summary>
    /// Opens the requested panel type for each rewarded player whose HUD is not already showing it.
    /// It returns each switched HUD with its previous panel so the caller can restore it.
    /// </summary>
    private Dictionary<HUDPlayer, EHudPlayerPanelTypes> DisplayPlayerPanels(List<Eppy.Tuple<CarcPlayer, RegionReward>> tRewardList, EHudPlayerPanelTypes aPanelType)
    {
        HUDScreen tHudScreen = MonoSingleton<ScreenManager>.Instance.GetScreen(EScreen.HUDScreen) as HUDScreen;
        var hudTuple = new Dictionary<HUDPlayer, EHudPlayerPanelTypes>();
        for (int i = 0, length = tRewardList.Count ; i < length ; i++)
        {
            var item = tRewardList[i];
            bool shouldDisplayPanel = false;
            switch (aPanelType)
            {
                case EHudPlayerPanelTypes.Points:
                {
                    // A points panel needs a positive score; a resource panel needs at least one
                    // positive gathered count.
                    shouldDisplayPanel = item.Item2.PointsWon > 0;
                    break;
                }
                case EHudPlayerPanelTypes.Resource:
                {
                    shouldDisplayPanel = item.Item2._ResourcesGathered.Count(r => r > 0) > 0;
                    break;
                }
            }

            if (shouldDisplayPanel)
            {
                HUDPlayer tPlayerHud = tHudScreen.GetCarcPlayerHUD(item.Item1);
                // Each HUD is recorded once, even when its player has several reward entries, so
                // the first previous panel is the one restored.
                if (tPlayerHud.CurrentlyOpenedPlayerPanelType != aPanelType && !hudTuple.Keys.Contains(tPlayerHud))
                {
                    hudTuple.Add(tPlayerHud, tPlayerHud.CurrentlyOpenedPlayerPanelType);
                    tPlayerHud.DisplayPanelType(aPanelType);
                }
            }
        }
        return hudTuple;
    }

    /// <summary>
    /// Clears the fairy's owner once the fairy's root region is closed, which stops
    /// GiveStartTurnFairyPoint from paying that owner.
    /// </summary>
    internal void UpdateFairyOwner()
    {
        Board tBoard = MonoSingleton<GameManager>.Instance.Game.Board;
        MeepleData tFairy = tBoard.m_Fairy;

        // With no fairy on the board there is nothing to update.
        if(tFairy == null)
        {
            return;
        }
        
        Region tRegion = tBoard.BoardState.GetRootRegionByMeepleSlot(tFairy.MeepleSlot);

        // A missing region or one not yet closed leaves the owner unchanged.
        if(tRegion != null && tRegion.mRegionAlreadyClosed)
        {
            tFairy.Owner = null;
        }
    }
}
