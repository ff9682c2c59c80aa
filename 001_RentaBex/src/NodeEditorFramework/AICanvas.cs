/*
 * Scores candidate tile placements for a computer player in a tile-laying board game by running a
 * node graph over a deep-copied board. PrepareBeforeEvaluateAIPhase runs first in each turn. It
 * works on the live board and records every root region, every player's points, potential, meeple
 * risk and the war zones into BoardDataBefore. EvaluateAIGraph then handles one AIPossibleAction
 * at a time. It places the tile and meeple on the copy, and callbacks gather the regions that
 * closed or grew. It rebuilds the same figures into BoardDataByAction, walks the graph from its
 * start node to its end node, asks the action for its fuzzy score and then undoes the placement.
 * The lists, flags and board data filled between the two snapshots are public on the canvas, and
 * SetNodeAIReferences hands the canvas to every node.
 */
#region Using Statements
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Eppy;

using NodeEditorFramework.Standard;
using NodeEditorFramework.Utilities;
using UnityEngine.Assertions;

#endregion

namespace NodeEditorFramework
{
    /// <summary>
    /// Node canvas registered under the "AICanvas" type. One instance holds all per-turn and
    /// per-action evaluation state in shared fields, so two evaluations interleaved on the same
    /// canvas would overwrite each other's lists.
    /// </summary>
    [NodeCanvasType("AICanvas")]
    public class AICanvas : NodeCanvas
    {
        #region Public API

        /// <summary>
        /// Refreshed from the game manager on every EvaluateAIGraph call. AIPlayer and AIAgent
        /// below are also set there, and they can be set without evaluating through SetUpAgent.
        /// </summary>
        public GameInstance GameInstance { get; private set; }

        public CarcPlayer AIPlayer { get; private set; }

        /// <summary>
        /// Used by the dragon branches of both snapshots to find and score dragon paths, so it must
        /// be set before preparation when a dragon tile is in play.
        /// </summary>
        public AIAgent AIAgent { get; private set; }

        /// <summary>
        /// The board copy handed to the latest EvaluateAIGraph call; the region, fairy and
        /// gingerbread helpers read it rather than the live board.
        /// </summary>
        public Board Board { get; private set; }

        /// <summary>
        /// The action being scored. PrepareBeforeEvaluateAIPhase sets it to null, so the first
        /// evaluation of a turn copies null into PreviousAction.
        /// </summary>
        public AIPossibleAction CurrentAction { get; private set; }

        /// <summary>
        /// The action scored just before the current one in the same turn. Its position is switched
        /// off in the path grid before the current position is switched on.
        /// </summary>
        public AIPossibleAction PreviousAction { get; private set; }

        #endregion

        /// <summary>
        /// Found by exact type in GetNodeReferences on every evaluation. The graph walk starts from
        /// whatever node is connected to the start node's output.
        /// </summary>
        [HideInInspector] public AIStartNode StartNode;
        [HideInInspector] public AIEndNode EndNode;
        /// <summary>
        /// Reset to 0 before each action by ResetGraphVariables.
        /// </summary>
        [HideInInspector] public float MeepleThreshold;
        [HideInInspector] public bool PlayerCloseOwnRegion;
        public Region NewRegionOwnership;
        public Region ClosingRegionEdge;
        /// <summary>
        /// Reset to 0 before each action by ResetGraphVariables.
        /// </summary>
        public int NumRegionBlockedByDeadTiles;

        /// <summary>
        /// Fraction of tiles left below which UpdateLastsTurnsValue counts the game as late. With
        /// 72 tiles in total and the default 0.25, 17 or fewer tiles left qualifies, because the
        /// test is strictly less than.
        /// </summary>
        [SerializeField]
        public float IsLastTurnsTilesRatio = 0.25f;

        /// <summary>
        /// Score per remaining turn that the region of the meeple just placed must reach late in
        /// the game to set IsLastsTurns. For example, 4 turns left at 2 per turn needs a score of
        /// 8.
        /// </summary>
        [SerializeField]
        public float IsLastTurnsScorePerTurn = 2f;

        /// <summary>
        /// Same test as IsLastTurnsScorePerTurn, but applied to the meeple region's potential plus
        /// its war-zone margin.
        /// </summary>
        [SerializeField]
        public float IsLastTurnsPotentialPerTurn = 3f;

        /// <summary>
        /// Multiplies the war-zone potential added to each player in
        /// CalculateAllPlayerCurrentActionScore. The inspector limits it to 0..1, but
        /// ExtendCanvasSideGUI accepts any float.
        /// </summary>
        [SerializeField] [Range(0, 1)]
        public float WeighOfAttPotentiel = 1f;

        /// <summary>
        /// Multiplies the resource majority score for each player and, when Traders and Builders is
        /// active, the resource potential as well. The before-snapshot uses neither weight.
        /// </summary>
        [SerializeField] [Range(0, 1)]
        public float WeighOfGetResources = 1f;

        public float m_RatioNowLater;
        public float m_CurrentPlayerFieldScore;
        public int m_PointLeader= -1;
        /// <summary>
        /// Computed by UpdateLastsTurnsValue as the last step of PopulateRegionList for each
        /// action.
        /// </summary>
        public bool IsLastsTurns;
        /// <summary>
        /// Replaced on each action by UpdateRootRegions; it stays null until the first evaluation.
        /// </summary>
        public List<Region> AllRootRegions;
        /// <summary>
        /// Root, non-field regions reported closed while the current action's tile was placed, each
        /// listed once.
        /// </summary>
        public List<Region> ClosedRegionsByAction = new List<Region>();
        /// <summary>
        /// Every region that received a tile during the current placement, as a key.
        /// UpdateRegionOwnedByPlayer later removes child, closed and childless new regions from it.
        /// </summary>
        public Dictionary<Region, List<int>> BuffedRegionsByAction = new Dictionary<Region, List<int>>();
        public List<Region> RegionsOwnedByPlayer = new List<Region>();
        public List<Region> NewlyCreatedRegion = new List<Region>();
        public List<Region> NewlyOwnedRegions = new List<Region>();
        public List<Region> RegionsPlayerHaveButnotClose = new List<Region>();
        /// <summary>
        /// IsBlocked checks this list together with ExistingDeadTileList. Both lists are cleared in
        /// PrepareBeforeEvaluateAIPhase and not in ResetGraphVariables.
        /// </summary>
        public List<BoardPosition> DeadTileList = new List<BoardPosition>();
        public List<BoardPosition> ExistingDeadTileList = new List<BoardPosition>();
        public Dictionary<Region, Tuple<int,int>> PointReduction = new Dictionary<Region, Tuple<int,int>>();
        /// <summary>
        /// Filled with every region's attacks while the before-snapshot is built, then cleared by
        /// ResetGraphVariables at the start of each EvaluateAIGraph.
        /// </summary>
        public List<AttackData> InfoAttack = new List<AttackData>();
        public List<BlockData> InfoOpponentBlock = new List<BlockData>();
        public List<BlockData> InfoMyselfBlock = new List<BlockData>();
        /// <summary>
        /// Figures for the board as it stands before the AI plays, built once per turn.
        /// BoardDataByAction holds the same figures after the hypothetical placement and is cleared
        /// again when each evaluation ends.
        /// </summary>
        public AiBoardData BoardDataBefore = new AiBoardData();
        public AiBoardData BoardDataByAction = new AiBoardData();
        public AiBoardData BoardDataSelectedAction = new AiBoardData();
        /// <summary>
        /// Every region that grew during the placement, copied before pruning, so it keeps regions
        /// that were removed from BuffedRegionsByAction.
        /// </summary>
        public List<Region> AllNewRegions = new List<Region>();
        public List<Region> NewlyClosedCastleRegion = new List<Region>();
        public List<Region> NewlyClosedRoadRegion = new List<Region>();
        public List<Region> NewlyClosedAbbeyRegion = new List<Region>();
        public List<Region> NewlyClosedFieldRegion = new List<Region>();
        public List<Region> NewlyExpendedCastleRegion = new List<Region>();
        public List<Region> NewlyExpendedRoadRegion = new List<Region>();
        public List<Region> NewlyExpendedFieldRegion = new List<Region>();
        public List<Region> NewlyExpendedAbbeyRegion = new List<Region>();
        /// <summary>
        /// Cleared per action by ResetGraphVariables.
        /// </summary>
        public Dictionary<ERegion, List<BoardPosition>> AiFreePosByRegion = new Dictionary<ERegion, List<BoardPosition>>();
        /// <summary>
        /// Action positions for which dragon paths were already recomputed this turn; cleared in
        /// PrepareBeforeEvaluateAIPhase.
        /// </summary>
        private List<BoardPosition> VisitedTilePos = new List<BoardPosition>();
        /// <summary>
        /// Position and rotation pairs already evaluated this turn, grouped by tile key. The first
        /// time a pair appears, a second dead tile check runs for it.
        /// </summary>
        private Dictionary<int, List<PositionRotation>> m_TileMarkers = new Dictionary<int, List<PositionRotation>>();
        /// <summary>
        /// Average turns left per player. The value -1 means it has not been computed yet, and
        /// UpdateLastsTurnsValue then computes it.
        /// </summary>
        public float NbrTurnByPlayer = -1;

        /// <summary>
        /// Filters closed regions by exact runtime type, so subclasses of the given type are not
        /// returned.
        /// </summary>
        public List<Region> GetNewlyClosingRegions(System.Type type)
        {
            List<Region> NewlyClosingRegions = ClosedRegionsByAction.Where(r => r.GetType() == type).ToList();
            return NewlyClosingRegions;
        }

        /// <summary>
        /// Returns the regions the placement extended: buffed regions of exactly the given type
        /// that did not close. Once UpdateRegionOwnedByPlayer has run, the buffed keys no longer
        /// include child, closed or childless new regions.
        /// </summary>
        public List<Region> GetNewExtendedRegion(System.Type type)
        {
            List<Region> NewlyExtendedRegions = new List<Region>();
            List<Region> BuffedRegion = BuffedRegionsByAction.Keys.Where(r => r.GetType() == type).ToList();
            foreach (var v in BuffedRegion)
            {
                // Rebuilds the closing list for each region checked; the result depends only on
                // the type, so it is the same list each time.
                if (!GetNewlyClosingRegions(type).Contains(v))
                {
                    NewlyExtendedRegions.Add(v);
                }
            }
            return NewlyExtendedRegions;
        }

        #region Graph setup

        /// <summary>
        /// Runs when a new canvas is made. It places a start node on the left and an end node on
        /// the right so the graph can be wired between them.
        /// </summary>
        public override void OnCanvasCreated()
        {
            Node.Create(name: AIGraphNode.GetNodeID<AIStartNode>(), position: new Vector2(-450, -50));
            Node.Create(name: AIGraphNode.GetNodeID<AIEndNode>(), position: new Vector2(250, -50));
        }

        /// <summary>
        /// Points every node at this canvas, which is how nodes reach the evaluation lists and
        /// board data.
        /// </summary>
        public void SetNodeAIReferences()
        {
            foreach (var item in nodes)
            {
                item.Canvas = this;
            }
        }

        #endregion

        #region Evaluation

        /// <summary>
        /// Only a castle with at least one cathedral, or a road with at least one inn, can count as
        /// blocked; any other region returns false whatever the dead tiles are. A qualifying region
        /// is blocked if either the dead tiles found for this action or the existing dead tiles
        /// block it.
        /// </summary>
        public static bool IsBlocked(AICanvas aCanvas, Region aRegion)
        {
            if ((aRegion is CastleRegion && (aRegion as CastleRegion).NumberOfCathedral > 0) || (aRegion is RoadRegion && ((RoadRegion)aRegion).NumberOnInns > 0))
            {
                if (aRegion.IsBlockedByDeadTile(aCanvas.Board, aCanvas.DeadTileList) || aRegion.IsBlockedByDeadTile(aCanvas.Board, aCanvas.ExistingDeadTileList))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Must run once before a turn's actions are scored. It reads the live board from the game
        /// manager, not the copy passed to EvaluateAIGraph. It recomputes region ownership for all
        /// players and resets every region's scores before taking the before-snapshot.
        /// </summary>
        public void PrepareBeforeEvaluateAIPhase()
        {
            CurrentAction = null;
            VisitedTilePos.Clear();
            ResetGraphVariables();
            var board = MonoSingleton<GameManager>.Instance.Game.Board;
            // UpdateRegionOwnedByPlayer later reads per-player root ownership from this same live
            // board state.
            board.BoardState.CalculateAllRegionsOwnedForAllPlayer(true);
            foreach (var v in board.BoardState.GetAllRegions())
            {
                v.ResetScores();
            }
            BoardDataBefore.Clear();
            BoardDataByAction.Clear();
            // Region states are compiled before player scores because
            // CalculateAllPlayerScoreBefore reads the score, potential and anchors that each
            // region has just compiled.
            CalculateAllRegionStateBeforeAction(board);
            CalculateAllPlayerScoreBefore(board);
            // Best and second scores are ranked only after every player has been added.
            BoardDataBefore.UpdateBestAndSecondScore();
            // Tile markers and dead tile lists start each turn empty, while ResetGraphVariables
            // leaves them alone between actions.
            m_TileMarkers.Clear();
            DeadTileList.Clear();
            ExistingDeadTileList.Clear();
            // Reset last so that the first action of the turn does not switch a stale position off
            // in the path grid.
            PreviousAction = null;
        }

        /// <summary>
        /// Counts the abbey and garden meeple slots on tiles still to be drawn, skipping the entry
        /// equal to the current tile. A tile with both kinds counts both, so the result is a number
        /// of slots, not tiles.
        /// </summary>
        public int GetRemainingGardenAbbeyTiles()
        {
            int aRemainingTile = 0;

            for (int i = 0; i < Board.RemainingTiles.Count; i++)
            {
                TileData tileData = Board.RemainingTiles[i];

                if (tileData == Board.CurrentTileData)
                {
                    continue;
                }

                aRemainingTile += tileData.GetMeepleSlotsOfType(ETileSectionType.Abbey).Count;
                aRemainingTile += tileData.GetMeepleSlotsOfType(ETileSectionType.Garden).Count;
            }

            return aRemainingTile;
        }
        /// <summary>
        /// Scores one candidate action on the board copy and restores the copy afterwards. The
        /// steps must stay in this order. The callbacks are hooked up before the tile and meeple
        /// are placed, so that closures and region growth are recorded. The region lists are built
        /// while the hooks are still live. The hooks are removed before the graph walk. The tile is
        /// taken off only after CalculateFuzzyScore. PrepareBeforeEvaluateAIPhase must already have
        /// run this turn.
        /// </summary>
        public void EvaluateAIGraph(Board aBoard, AIPossibleAction aPossibleAction, AIAgent aAIAgent)
        {
            // The deep-copy check only logs an error; evaluation goes on even when it is given the
            // live board or board state.
            if (ApplicationManager.useDebugLog)
            {
                if (!aBoard.IsDeepCopy)
                {
                    Debug.LogError("AICanvas:: EvaluateAIGraph AI works with real Board");
                }
                else if (!aBoard.BoardState.IsCopy)
                {
                    Debug.LogError("AICanvas:: EvaluateAIGraph AI works with real BoardState");
                }
            }
            GameInstance = MonoSingleton<GameManager>.Instance.Game;
            AIPlayer = aAIAgent.Player as CarcPlayer;
            AIAgent = aAIAgent;
            Board = aBoard;
            // Moving the current action into PreviousAction lets
            // CalculateAllRegionStateCurrentAction switch the last evaluated position back off in
            // the path grid.
            PreviousAction = CurrentAction;
            CurrentAction = aPossibleAction;
            // Runs before placement because the region callbacks below write into the lists it
            // clears.
            ResetGraphVariables();
            GetNodeReferences();
            var node = StartNode.Output.GetNodeAcrossConnection() as AIGraphNode;
            // The tile data takes the action's position and rotation before it is placed.
            TileData td = aBoard.GetTileDataByID(aPossibleAction.TileKey);
            td.Position = aPossibleAction.Position;
            td.Rotation = aPossibleAction.Rotation;
            // Static event, so tile additions in every region feed BuffedRegionsByAction until the
            // handler is removed after PopulateRegionList.
            Region.OnTileAddedToRegion += OnTileAddedToRegionCallback;
            foreach (var v in aBoard.BoardState.GetAllRegions())
            {
                // Assigning with = replaces any close handler already set on each region, and the
                // handler is set back to null once the lists are built.
                v.OnRegionClosed = OnRegionClosedCallback;
            }  
            aBoard.HypotheticalSetCurrentTilePos(td, aPossibleAction.Position);
            Tile.PlaceTile(td, aBoard);
            // The meeple step needs both a slot and meeple data. With RemoveMeeple set, an
            // existing meeple is taken back instead of a new one being placed.
            if (aPossibleAction.MeepleSlot != null && aPossibleAction.MeepleData != null)
            {
                if (aPossibleAction.RemoveMeeple)
                {
                    Tile.TakeBackMeeple(Board, CurrentAction.MeepleSlot, aPossibleAction.MeepleData.MeepleType, true);
                }
                else
                {
                    Tile.PlaceMeeple(aPossibleAction.MeepleSlot, aPossibleAction.MeepleData, Board);             
                    if (aPossibleAction.MeepleData.MeepleType == EMeepleType.Fairy)
                    {
                        // Records the placed fairy on the board, where CalculateFairyScoreBonus
                        // and CalculateFairyPotentielBonus look for it.
                        Board.m_Fairy = aPossibleAction.MeepleData;
                    }
                }
            }
            // Confirmation is also passed the close callback directly.
            Tile.ConfirmTilePlacement(td, aBoard, aPossibleAction.MeepleSlot, aPossibleAction.MeepleData, OnRegionClosedCallback);
            // Free positions, placement options and blocking chances are refreshed before dead
            // tiles are checked and before PopulateRegionList reads the board.
            aBoard.UpdateFreePos(td);
            aBoard.UpdateAllTilePositionPossibilities();
            aBoard.UpdateChanceToBlockPosition();
            aBoard.CheckAIDeadTiles(this);
            PopulateRegionList();
            Region.OnTileAddedToRegion -= OnTileAddedToRegionCallback;
            foreach (var v in aBoard.BoardState.GetAllRegions())
            {
                v.OnRegionClosed = null;
            }
            // The marker check uses PositionRotation.Equals, so the same tile key at the same x, y
            // and rotation is recognised even though each PositionRotation is a new object.
            if (!m_TileMarkers.ContainsKey(aPossibleAction.TileKey))
            {
                m_TileMarkers.Add(aPossibleAction.TileKey, new List<PositionRotation>());
            }
            PositionRotation aPosRot = new PositionRotation();
            aPosRot.m_Rotation = aPossibleAction.Rotation;
            aPosRot.m_Position = aPossibleAction.Position;
            if (!m_TileMarkers[aPossibleAction.TileKey].Contains(aPosRot))
            {
                m_TileMarkers[aPossibleAction.TileKey].Add(aPosRot);
                aBoard.CheckAIDeadTiles(this);
            }
            // Starts from the node connected to the start node's output, so that connection must
            // exist. GetNextNode is then followed until a node reports IsEndNode, so the graph
            // must lead to an end node.
            while (!node.IsEndNode)
            {
                node = node.GetNextNode() as AIGraphNode;
            }
            aPossibleAction.CalculateFuzzyScore();
            //At the end of the expention, remove and retake back the meeple originaly on board if needeed. 
            if (aPossibleAction.MeepleSlot!= null && aPossibleAction.MeepleData != null && aPossibleAction.RemoveMeeple)
            {
                Tile.PlaceMeeple(aPossibleAction.MeepleSlot, aPossibleAction.MeepleData, Board);
            }
            // Removes the tile at tile level and from the board grid, leaving the copy ready for
            // the next action.
            Tile.RemoveTile(td, aBoard);
            aBoard.RemoveTileFromBoard(td);
            BoardDataByAction.Clear();
        }
        /// <summary>
        /// Order matters. Root regions and region states come first. Ownership then prunes the
        /// buffed regions. The per-type lists need AllNewRegions and ClosedRegionsByAction. Player
        /// scores need the region data and NewlyOwnedRegions. The last-turns flag needs
        /// NbrTurnByPlayer and the war zones built for this action.
        /// </summary>
        private void PopulateRegionList()
        {
            UpdateRootRegions();
            BoardDataByAction.Clear();
            CalculateAllRegionStateCurrentAction(Board);
            UpdateRegionOwnedByPlayer();
            UpdateListOfNewlyAndExpendedRegionByType();
            CalculateAllPlayerCurrentActionScore(Board);
            BoardDataByAction.UpdateBestAndSecondScore();
            UpdateNbrTurnByPlayer();
            UpdateLastsTurnsValue();
        }

        /// <summary>
        /// Compares what the AI owns on the copy after the placement with what it owned on the live
        /// board before. Regions are matched by GUID rather than by reference.
        /// </summary>
        private void UpdateRegionOwnedByPlayer()
        {
            RegionsOwnedByPlayer = Board.BoardState.GetRegionsOwnedByPlayer(AIPlayer, true);
            // Read from the live board. The dictionary indexer throws if the AI player has no
            // entry.
            List<Region> regionsOwnedBeforePlay = MonoSingleton<GameManager>.Instance.Game.Board.BoardState.m_RegionsOwnedByPlayerOnlyRoot[AIPlayer];
            List<Region> regionToDelete = new List<Region>();
            AllNewRegions.Clear();
            // Copied before pruning, so AllNewRegions keeps every region that grew, including
            // those removed from BuffedRegionsByAction below.
            AllNewRegions.AddRange(BuffedRegionsByAction.Keys);
            foreach (KeyValuePair<Region, List<int>> buffedRegion in BuffedRegionsByAction)
            {
                // Three kinds of region are pruned: child regions that have a parent, regions that
                // are now closed, and new mergeable regions without children. The last kind is
                // still added to NewlyCreatedRegion.
                if (buffedRegion.Key is MergeableRegion && (buffedRegion.Key as MergeableRegion).ParentRegion != null)
                {
                    regionToDelete.Add(buffedRegion.Key);
                }
                else if (buffedRegion.Key.IsRegionClosed())
                {
                    regionToDelete.Add(buffedRegion.Key);
                }
                else
                {
                    if (!regionsOwnedBeforePlay.Exists(r => r.GUID == buffedRegion.Key.GUID))
                    {
                        if (buffedRegion.Key is MergeableRegion && (buffedRegion.Key as MergeableRegion)._ChildRegions.Count <= 0)
                        {
                            regionToDelete.Add(buffedRegion.Key);
                            
                        }
                        NewlyCreatedRegion.Add(buffedRegion.Key);
                    }  
                }
            }
            // The removals run after the loop because a dictionary cannot change while it is being
            // enumerated.
            foreach (var v in regionToDelete)
            {
                BuffedRegionsByAction.Remove(v);
            }  
            NewlyOwnedRegions.Clear();
            // A region counts as newly owned when no region the AI owned before the play shares
            // its GUID.
            for (int i = 0; i < RegionsOwnedByPlayer.Count; i++)
            {
                Region currentRegion = RegionsOwnedByPlayer[i];
                bool owned = false;
                for (int j = 0; j < regionsOwnedBeforePlay.Count; j++)
                {
                    if (currentRegion.GUID == regionsOwnedBeforePlay[j].GUID)
                    {
                        owned = true;
                        break;
                    }
                    // For a mergeable region, a child entry equal to its own GUID also counts as
                    // owned before, when the AI is not its sole owner.
                    if (currentRegion is MergeableRegion)
                    {
                        for (int k = 0; k < (currentRegion as MergeableRegion)._ChildRegions.Count; k++)
                        {
                            if ((currentRegion as MergeableRegion)._ChildRegions[k] == currentRegion.GUID)
                            {
                                List<CarcPlayer> regionOwner = currentRegion.GetRegionOwners();
                                if (regionOwner == null || regionOwner.Count != 1 || !regionOwner.Contains(AIPlayer))
                                {
                                    owned = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (owned)
                    {
                        break;
                    }
                }
                if (!owned)
                {
                    NewlyOwnedRegions.Add(currentRegion);
                }
            }
        }

        /// <summary>
        /// Sorts AllNewRegions by type into closed and expanded lists, using ClosedRegionsByAction.
        /// Fields are never tested for closure here, so they go only to the expanded list, and
        /// NewlyClosedFieldRegion stays as ResetGraphVariables left it.
        /// </summary>
        private void UpdateListOfNewlyAndExpendedRegionByType()
        {
            NewlyClosedCastleRegion.Clear();
            NewlyClosedRoadRegion.Clear();
            NewlyClosedAbbeyRegion.Clear();

            NewlyExpendedCastleRegion.Clear();
            NewlyExpendedRoadRegion.Clear();
            NewlyExpendedFieldRegion.Clear();
            NewlyExpendedAbbeyRegion.Clear();

            foreach (var v in AllNewRegions)
            {
                if (v is CastleRegion)
                {
                    if (ClosedRegionsByAction.Contains(v))
                    {
                        NewlyClosedCastleRegion.Add(v);
                    }
                    else
                    {
                        NewlyExpendedCastleRegion.Add(v);
                    }
                }
                if (v is RoadRegion)
                {
                    if (ClosedRegionsByAction.Contains(v))
                    {
                        NewlyClosedRoadRegion.Add(v);
                    }
                    else
                    {
                        NewlyExpendedRoadRegion.Add(v);
                    }
                }
                if (v is AbbeyRegion)
                {
                    if (ClosedRegionsByAction.Contains(v))
                    {
                        NewlyClosedAbbeyRegion.Add(v);
                    }
                    else
                    {
                        NewlyExpendedAbbeyRegion.Add(v);
                    }
                }
                if (v is FieldRegion)
                {
                    NewlyExpendedFieldRegion.Add(v);
                }
            }
        }

        /// <summary>
        /// Returns an empty map unless Traders and Builders is active. For each resource, any
        /// player holding at least the dominance threshold is recorded, and when several qualify
        /// the last one in slot order wins.
        /// </summary>
        public Dictionary<ETradersResources, CarcPlayer> UpdateDominantPlayerByResource(Board aBoard)
        {
            if (!MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders))
            {
                return new Dictionary<ETradersResources, CarcPlayer>();
            }
            List<AsmodeePlayer> allPlayer = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.ToList();

            Dictionary<ETradersResources, CarcPlayer> aDominantResources = new Dictionary<ETradersResources, CarcPlayer>();
            // Casts each int below None to a resource, so every resource value ordered before None
            // is checked.
            for (int i = 0; i < (int)ETradersResources.None; i++)
            {
                ETradersResources resourceToBeChecked = (ETradersResources)i;

                int aResourceNeededToBeDominant = ResourceNeededToBeDominat(resourceToBeChecked, aBoard);
                // aCount is reset for each player, so a player without the resource key is
                // checked with a count of 0.
                int aCount = 0;
                foreach (CarcPlayer aPlayer in allPlayer)
                {
                    aCount = 0;
                    if (aPlayer.NumberOfEachResource.ContainsKey(resourceToBeChecked))
                    {
                        aCount = aPlayer.NumberOfEachResource[resourceToBeChecked];
                    }

                    if (aCount >= aResourceNeededToBeDominant)
                    {
                        if (aDominantResources.ContainsKey(resourceToBeChecked))
                        {
                            aDominantResources[resourceToBeChecked] = aPlayer;
                        }
                        else
                        {
                            aDominantResources.Add(resourceToBeChecked, aPlayer);
                        }
                    }
                }
            }

            return aDominantResources;
        }

        // if fairy owner and the evaluated player are both not the current player: +1
        // if the current player owns the fairy and its region is closed: +3
        public float CalculateFairyScoreBonus(CarcPlayer player)
        {
            float fairyScoreBounus = 0;
            // Both rules need Princess and Dragon to be active and a fairy with an owner on the
            // board; otherwise the bonus is 0.
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon))
            {
                CarcPlayer currentPlayer = (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer;
                MeepleData finary = Board.m_Fairy;
                if (finary != null && finary.Owner != null)
                {
                    if (finary.Owner != currentPlayer && player != currentPlayer)
                    {
                        fairyScoreBounus += 1;
                    }
                    else if (finary.Owner == player && player == currentPlayer)
                    {
                        // The closed test uses the root region of the fairy's slot.
                        Region fairyRegion = Board.BoardState.GetRootRegionByMeepleSlot(finary.MeepleSlot);
                        if (fairyRegion.IsRegionClosed())
                        {
                            fairyScoreBounus += 3;
                        }
                    }
                }
            }
            return fairyScoreBounus;
        }

        /// <summary>
        /// Adds 1 only when the fairy belongs to the current game player and that player is the one
        /// being scored. It is 0 in every other case and without Princess and Dragon.
        /// </summary>
        public float CalculateFairyPotentielBonus(CarcPlayer player)
        {
            float potentielBonus = 0;
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon))
            {
                CarcPlayer currentPlayer = (CarcPlayer)MonoSingleton<GameManager>.Instance.GameInfo.CurrentPlayer;
                MeepleData MF = Board.m_Fairy;
                if (MF != null && MF.Owner != null && MF.Owner == currentPlayer)
                {
                    if (player == currentPlayer)
                    {
                        potentielBonus += 1;
                    }
                }
            }

            return potentielBonus;
        }
        /// <summary>
        /// On-board score plus this player's bonus for the region. Closed and open regions both
        /// count here, unlike CalculatePotentiel.
        /// </summary>
        public float CalculateScore(Region r, CarcPlayer carcPlayer)
        {
            float score = r.ScoreOnboard + r.ScoreOnBoardBonus(carcPlayer);
            return score;
        }

        /// <summary>
        /// Open regions give their potential score, and closed regions give 0.
        /// </summary>
        public float CalculatePotentiel(Region r, CarcPlayer carcPlayer)
        {
            float potentiel = 0;
            if (!r.IsRegionClosed())
            {
                potentiel = r.PotentielScore;
            }
            return potentiel;
        }

        /// <summary>
        /// Picks the free gingerbread meeple slot whose castle favours the AI most. A castle's
        /// value is the AI's gingerbread points minus the largest opponent points. Opponents in the
        /// losers map are weighted 0.75, and all others 1. With at least one opponent, Mathf.Min(1,
        /// OppCount) is 1, so the difference is not scaled. Example: AI 4 against a trailing
        /// opponent with 4 gives 4 − 3 = 1. With no free slot, the result is a null slot and
        /// float.MinValue.
        /// </summary>
        public KeyValuePair <MeepleSlot, float> GetBestGingerRegion()
        {
            MeepleSlot aMostInterestingCastle = null;
            List<AsmodeePlayer> aLoosers = BoardDataByAction._WeightLoosersScoreByPlayer.Keys.ToList();
            List<AsmodeePlayer> aLeaders = BoardDataByAction._WeightLeadersScoreByPlayer.Keys.ToList();
            Dictionary<MeepleSlot, float> aCastle = new Dictionary<MeepleSlot, float>();
            List<MeepleSlot> allGingerPossibleMeeple = FastPoolUtil.GetListMeepleSlot();
            Board.GetFreeGingerMeepleSlots(allGingerPossibleMeeple);
            List<CarcPlayer> players = FastPoolUtil.GetListPlayer();
            foreach (var v in allGingerPossibleMeeple)
            {
                CastleRegion aCastleRegion = Board.BoardState.GetRootRegionByMeepleSlot(v) as CastleRegion;
                players.Clear();
                aCastleRegion.GetRegionPlayers(players);
                float ratiocherf = 1;
                float myself = 0;
                float maxOpp = 0;
                float OppCount = 0;
                foreach (var v2 in players)
                {
                    ratiocherf = 1;
                    if (aLoosers.Contains(v2))
                    {
                        ratiocherf = 0.75f;
                    }
                    if (aLeaders.Contains(v2))
                    {
                        ratiocherf = 1f;
                    }
                    float count = aCastleRegion.GetGingerBreadPoint(v2);
                    if (v2 == AIPlayer)
                    {
                        myself = count;
                    }
                    else
                    {
                        OppCount++;
                        maxOpp = Mathf.Max(maxOpp, count * ratiocherf);
                    }
                }
                float castleValue = OppCount > 0 ? myself - maxOpp / Mathf.Min(1, OppCount) : myself;
                aCastle.Add(v, castleValue);
            }
            // The pooled lists go back to FastPoolUtil here and must not be touched after this
            // point.
            FastPoolUtil.Put(allGingerPossibleMeeple);
            FastPoolUtil.Put(players);
            float aBest = float.MinValue;
            foreach (var v in aCastle.Keys)
            {
                float aCurrentBest = aCastle[v];
                // The strict comparison keeps the first castle among equal values.
                if (aBest < aCurrentBest)
                {
                    aBest = aCurrentBest;
                    aMostInterestingCastle = v;
                }
            }
            return new KeyValuePair<MeepleSlot, float>(aMostInterestingCastle, aBest);
        }

        /// <summary>
        /// Returns 10 when the player holds the majority of at least one resource, whether one or
        /// several, and 0 otherwise.
        /// </summary>
        public float CalculateScoreForResources(CarcPlayer carcPlayer, Dictionary<ETradersResources, CarcPlayer> dominantResource)
        {
            float points = 0;
            for (int i = 0; i < (int)ETradersResources.None; i++)
            {
                ETradersResources key = (ETradersResources)i;
                if (dominantResource.ContainsKey(key) && dominantResource[key] == carcPlayer)
                {
                    points = 10;
                }
            }
            return points;
        }
        /// <summary>
        /// Potential toward resource majorities. Each resource the player already dominates adds
        /// 10. Each undominated resource adds 10 times the share of the threshold the player could
        /// reach, capped at 10. That reach is what the player holds plus the resources in open
        /// castles it owns, each castle weighted by its chance to close. Example: holding 2, plus
        /// one open castle with 3 resources at 0.5 chance, gives 3.5; with a threshold of 7 the
        /// ratio is 0.5, so 5 points.
        /// </summary>
        public float CaluculatePotentielForResources(Board aBoard, CarcPlayer carcPlayer, Dictionary<ETradersResources, CarcPlayer> dominantResource)
        {
            float points = 0;
            for (int i = 0; i < (int)ETradersResources.None; i++)
            {
                ETradersResources key = (ETradersResources)i;
                if (dominantResource.ContainsKey(key))
                {
                    if (dominantResource[key] == carcPlayer)
                    {
                        points += 10;
                    }
                }
                else
                {
                    int aCurrentAmount = 0;
                    if (carcPlayer.NumberOfEachResource.ContainsKey(key))
                    {
                        aCurrentAmount = carcPlayer.NumberOfEachResource[key];
                    }

                    int aResourceNeededToBeDominant = ResourceNeededToBeDominat(key, aBoard);
                    float ratio = 0;
                    float otherPotential = 0;

                    // The owned regions are fetched again for every undominated resource, and only
                    // open castles among them count.
                    List<Region> allCastleOwnedByAi = aBoard.BoardState.GetRegionsOwnedByPlayer(carcPlayer, true);
                    foreach (var v in allCastleOwnedByAi)
                    {
                        if (v.RegionType == ERegion.Castle)
                        {
                            if (!v.IsRegionClosed())
                            {
                                int numberOfResources = ((CastleRegion)v).GetNumberOfCastleResources(key);
                                otherPotential += numberOfResources * v.ChanceToClose();
                            }
                        }
                    }

                    // A threshold of 0 adds nothing, which avoids dividing by zero.
                    if (aResourceNeededToBeDominant > 0)
                    {
                        ratio += (aCurrentAmount + otherPotential) / aResourceNeededToBeDominant;

                        if (ratio > 1)
                        {
                            ratio = 1;
                        }

                        points += ratio * 10;
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Change in free position counts, which the Compile methods store as each region's MTTC.
        /// It covers action regions the player owns that are castles or inn roads with a usable
        /// chance to close. Each is compared with the first pre-action region owned by the player
        /// whose GUID it contains, or with 0 if there is none. One more is taken off when the
        /// action's own meeple was just placed in a newly owned region. Example: 4 before, 3 after,
        /// meeple placed: 3 − 1 − 4 = −2.
        /// </summary>
        public float CalculateMttcByAction(List<Region> allActionRegion, CarcPlayer carcPlayer)
        {
            float mttc = 0;
            List<Region> allRegions = BoardDataBefore._MTTCByRegion.Keys.ToList();

            foreach (Region r in allActionRegion)
            {
                bool zerochance = r.ChanceToClose() <= VariableGlobal.MinChanceToCloseValide;
                bool castle = r.RegionType == ERegion.Castle;
                bool inn = r.RegionType == ERegion.Road && (r as RoadRegion).NumberOnInns > 0;
                bool validate = castle || inn;
                bool isOwner = r.IsOwner(carcPlayer);
                bool bAddMerge = NewlyOwnedRegions.Contains(r) && CurrentAction.MeepleSlot != null && !CurrentAction.RemoveMeeple && CurrentAction.MeepleData.MeepleType != EMeepleType.Fairy && r._Meeples.Contains(CurrentAction.MeepleData);
                if (isOwner && !zerochance && validate)
                {
                    float MTTCBefore = 0;
                    foreach (Region oldRegion in allRegions)
                    {
                        if (oldRegion.IsOwner(carcPlayer) && r.ContainsGUIDS(oldRegion.GUID))
                        {
                            MTTCBefore = BoardDataBefore.GetMTTC(oldRegion.GUID);
                            break;
                        }
                    }
                    mttc += BoardDataByAction.GetMTTC(r) + (bAddMerge? -1 : 0) - MTTCBefore;
                }
            }
            return mttc;
        }

        /// <summary>
        /// Field meeples always count, at half value. Meeples in other regions count in full only
        /// when the region's chance to close is at or below VariableGlobal.MinChanceToCloseValide.
        /// </summary>
        public float CalculateMeepleLost(Region r, CarcPlayer carcPlayer)
        {
            float meepleLost = 0;
            if (r.ChanceToClose() <= VariableGlobal.MinChanceToCloseValide || r.RegionType == ERegion.Field)
            {
                meepleLost = r.GetMeeplesValue(carcPlayer);
                if (r.RegionType == ERegion.Field)
                {
                    meepleLost *= 0.5f;
                }
            }
            return meepleLost;
        }

        /// <summary>
        /// Measures how exposed the player's meeples in a region are to the dragon. A follower is
        /// worth 1, a big follower 2, a builder 3 and any other type 0. Each value is scaled by (6
        /// − distance) / 6 when the meeple is closer than 6. Example: a big follower 3 away adds 1.
        /// When the current tile is a volcano, the action's position is used as the dragon
        /// position.
        /// </summary>
        public float CalculateMeepleValueVsDragon(Board aBoard, Region r, CarcPlayer player)
        {
            // Regions that were already closed before the action contribute nothing.
            if (r.mRegionAlreadyClosed)
            {
                return 0;
            }
            float meepleValueVsDragon = 0;
            BoardPosition posDragon;
            if (aBoard.CurrentTileData.SpecialTileType == ETileSpecialType.Volcano && CurrentAction != null)
            {
                posDragon = CurrentAction.Position;
            }
            else if (aBoard.m_Dragon != null)
            {
                posDragon = aBoard.m_Dragon.MeepleSlot.TileDataRef.Position;
            }
            else
            {
                return 0;
            }
            float meepleValue = 0;
            foreach (var v in r._Meeples)
            {
                if (v.Owner != player)
                {
                    continue;
                }
                meepleValue = 0;
                switch (v.MeepleType)
                {
                    case EMeepleType.BigFollower:
                        meepleValue = 2;
                        break;
                    case EMeepleType.Builder:
                        meepleValue = 3;
                        break;
                    case EMeepleType.Follower:
                        meepleValue = 1;
                        break;
                    default:
                        break;
                }
                BoardPosition meeplePosition = v.MeepleSlot.TileDataRef.Position;
                // A meeple on the tile being placed may have no position yet, so the action's
                // position is used for it.
                if (meeplePosition == null)
                {
                    meeplePosition = CurrentAction.Position;

                }
                int distance = TileData.Distance(meeplePosition, posDragon);
                if (distance < 6)
                {
                    meepleValue *= ((6f - distance) / 6f);
                    meepleValueVsDragon += meepleValue;
                }
            }
            return meepleValueVsDragon;
        }

        /// <summary>
        /// Returns the fitting tile count of the last anchor enumerated rather than a sum, and 0
        /// when the region has no anchors.
        /// </summary>
        public float CalculateAttackAnchorChance(Region r, CarcPlayer carcPlayer)
        {
            float retVal = 0;         
            foreach (var v in r.AllCurrentAttackAnchor)
            {
                retVal = v.fittingTileToAttackCount;
            }
            return retVal;
        }
        /// <summary>
        /// For each current anchor, adds its fitting count and subtracts the count the anchor at the
        /// same position had before, if any. Regions are keyed by reference, so regions not in the
        /// before-snapshot skip the subtraction.
        /// </summary>
        public float CalculateAttackAnchorChanceByAction(Region r, CarcPlayer carcPlayer)
        {
            float retVal = 0;
            foreach (var anchor in r.AllCurrentAttackAnchor)
            {
                if (BoardDataBefore._AttackAncoreChancebyRegion.ContainsKey(r))
                {
                    var v = BoardDataBefore._AttackAncoreChancebyRegion[r].FirstOrDefault(y => y.position.Equals(anchor.position));
                    if (v != null)
                    {
                        retVal -= v.fittingTileToAttackCount;
                    }
                }
                retVal += anchor.fittingTileToAttackCount;
            }
            return retVal;
        }

        /// <summary>
        /// Sums how the war zones involving a player change with the action, comparing the zones in
        /// BoardDataBefore with those in BoardDataByAction. A zone is touched when one of its root
        /// regions has the same type as an action region and that action region contains its GUID.
        /// </summary>
        public float CalculatePotentielWarzone(CarcPlayer carcPlayer, List<Region> allActionRegion)
        {
            float potentielscore = 0;
            List<WarZone> aRemovalOldWarZone = new List<WarZone>();
            // Before-zones touched by the action.
            foreach (var old in BoardDataBefore._WarZones)
            {
                bool bRemove = false;
                foreach (var oldRegion in old.ImpliquadeRootRegion)
                {
                    foreach (var newRegion in allActionRegion)
                    {
                        if (oldRegion.RegionType == newRegion.RegionType && newRegion.ContainsGUIDS(oldRegion.GUID))
                        {
                            bRemove = true;
                            break;
                        }
                    }
                    if (bRemove)
                    {
                        break;
                    }
                }
                if (bRemove)
                {
                    aRemovalOldWarZone.Add(old);
                }
            }
            List<WarZone> aRemovalNewWarZone = new List<WarZone>();
            // After-zones touched by the action, found the same way.
            foreach (var New in BoardDataByAction._WarZones)
            {
                bool bRemove = false;
                foreach (var NewRegion in New.ImpliquadeRootRegion)
                {
                    foreach (var newRegion in allActionRegion)
                    {
                        if (NewRegion.RegionType == newRegion.RegionType && newRegion.ContainsGUIDS(NewRegion.GUID))
                        {
                            bRemove = true;
                            break;
                        }
                    }
                    if (bRemove)
                    {
                        break;
                    }
                }
                if (bRemove)
                {
                    aRemovalNewWarZone.Add(New);
                }
            }
            // Before-zones with no counterpart among the touched after-zones. Their gain for the
            // player is added when one of their regions lies in an action region, and subtracted
            // otherwise.
            foreach (var r in aRemovalOldWarZone)
            {
                bool bRemove = true;
                foreach (var foldRegion in r.ImpliquadeRootRegion)
                {
                    foreach (var newWarZone in aRemovalNewWarZone)
                    {
                        foreach (var FnewRegion in newWarZone.ImpliquadeRootRegion)
                        {
                            if (FnewRegion.RegionType == foldRegion.RegionType && FnewRegion.ContainsGUIDS(foldRegion.GUID))
                            {
                                bRemove = false;
                                break;
                            }
                        }
                        if (!bRemove)
                        {
                            break;
                        }
                    }
                    if (!bRemove)
                    {
                        break;
                    }
                }
                if (bRemove)
                {
                    float newPoint = 0;
                    if (r.PointGainByPlayer.ContainsKey(carcPlayer))
                    {
                        newPoint = r.PointGainByPlayer[carcPlayer];
                    }
                    bool bRemove2 = false;
                    foreach (var FnewRegion in allActionRegion)
                    {
                        bRemove2 = false;
                        foreach (var foldRegion in r.ImpliquadeRootRegion)
                        {
                            if (foldRegion.RegionType == FnewRegion.RegionType && FnewRegion.ContainsGUIDS(foldRegion.GUID))
                            {
                                bRemove2 = true;
                                break;
                            }
                        }
                        if (bRemove2)
                        {
                            break;
                        }
                    }
                    if (bRemove2)
                    {
                        potentielscore += newPoint;
                    }
                    else
                    {
                        potentielscore -= newPoint;
                    }
                }
            }
            // Touched after-zones that have a counterpart add their gain minus the gain of the
            // first matching before-zone; for example, 5 now against 3 before adds 2. Touched
            // after-zones without a counterpart add their full gain.
            foreach (var r in aRemovalNewWarZone)
            {
                bool bRemove = true;
                foreach (var fNewRegion in r.ImpliquadeRootRegion)
                {
                    foreach (var oldWarZone in aRemovalOldWarZone)
                    {
                        foreach (var fnewRegion in oldWarZone.ImpliquadeRootRegion)
                        {
                            if (fnewRegion.RegionType == fNewRegion.RegionType && fnewRegion.ContainsGUIDS(fNewRegion.GUID))
                            {
                                bRemove = false;
                                break;
                            }
                        }
                        if (!bRemove)
                        {
                            float oldPoint = 0;
                            float newPoint = 0;
                            if (r.PointGainByPlayer.ContainsKey(carcPlayer))
                            {
                                newPoint = r.PointGainByPlayer[carcPlayer];
                            }
                            if (oldWarZone.PointGainByPlayer.ContainsKey(carcPlayer))
                            {
                                oldPoint = oldWarZone.PointGainByPlayer[carcPlayer];
                            }
                            potentielscore += newPoint - oldPoint;
                            break;
                        }
                    }
                    if (!bRemove)
                    {
                        break;
                    }
                }
                if (bRemove)
                {
                    if (r.PointGainByPlayer.ContainsKey(carcPlayer))
                    {
                        potentielscore += r.PointGainByPlayer[carcPlayer];
                    }
                }
            }

            // Separately from the steps above, each before-zone whose attack positions overlap
            // none of the after-zones' attack positions has its gain taken off, so one zone can
            // affect the sum in more than one step.
            foreach (var oldWarZone in BoardDataBefore._WarZones)
            {
                bool bRemove = false;
                foreach (var newWarZone in BoardDataByAction._WarZones)
                {
                    foreach (var pos in newWarZone.AttackTilePosition)
                    {
                        if (oldWarZone.AttackTilePosition.Contains(pos))
                        {
                            bRemove = true;
                            break;
                        }
                    }
                    if (bRemove)
                    {
                        break;
                    }
                }
                if (!bRemove)
                {
                    if (oldWarZone.PointGainByPlayer.ContainsKey(carcPlayer))
                    {
                        potentielscore -= oldWarZone.PointGainByPlayer[carcPlayer];
                    }
                }
            }
            return potentielscore;
        }
		
		/// <summary>
		/// Weights the other players by their gap to the AI. Scores must follow the order of
		/// PlayersBySlotIndex.Values, and aiScore is the AI's own entry. The first pass totals gaps
		/// only over players with non-zero points for this action, but the second pass weights
		/// every player. Leaders get their gap divided by the total leader gap: gaps 5 and 10 give
		/// 1/3 and 2/3. Tied players share 1 / count. Trailers get (total trailing gap − own gap) /
		/// total: gaps 6 and 2 out of 8 give 0.25 and 0.75, and a sole trailer gets 1.
		/// </summary>
		public void SetOtherPlayerRatioByRank(float aiScore,List<float> Scores)
		{
            List<AsmodeePlayer> allPlayer = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.ToList();
            float leadersScore = 0;
            float loosersScore = 0;
            float neutralScore = 0;
            for (int i = 0; i < Scores.Count; i++)
            {
                AsmodeePlayer player = allPlayer[i];
                
				if (player == AIPlayer)
				{
					continue;
				}
                float playerClosedPoint = BoardDataByAction.GetPoint(player);
                if (playerClosedPoint == 0)
                {
                    continue;
				}

                float difScore = (Scores[i] - aiScore);
                if (difScore > 0)
                {
                    leadersScore += difScore;
                }
                else if(difScore == 0)
                {
                    neutralScore++;
                }
                else
                {
                    loosersScore += -1 * difScore;
                }
            }
            for (int i = 0; i < Scores.Count; i++)
			{
                float ratio = 1; 
                AsmodeePlayer player = allPlayer[i];

				if (player == AIPlayer)
				{
					continue;
				}

                float difScore =  (Scores[i] - aiScore);
				if (difScore > 0)
				{
					// If every leader was skipped in the first pass, this player's own gap becomes
					// the total, so its ratio is 1.
					if (leadersScore == 0)
					{
						leadersScore = difScore;
					}
					ratio = difScore / leadersScore;
					// Dictionary.Add throws if the player is already a key, so these weight maps
					// must not already hold the player when an action is scored.
					BoardDataByAction._WeightLeadersScoreByPlayer.Add(player, ratio);
				}
                else if (difScore == 0)
                {
                    if (neutralScore == 0)
                    {
                        neutralScore = 1;
                    }
                    ratio = 1 / neutralScore;
                    BoardDataByAction._WeightNeutralScoreByPlayer.Add(player, ratio);

                }
				else
				{
					if (loosersScore == 0)
					{
                        ratio = 1;
					}
                    else if (-1* difScore == loosersScore)
                    {
                        ratio = 1;
                    }
                    else
                    {
                        ratio = ((loosersScore - -1 * difScore) / loosersScore);
                    }
					BoardDataByAction._WeightLoosersScoreByPlayer.Add(player, ratio);
				}
			}
		}

        /// <summary>
        /// Builds the before-snapshot for each player. It sums previously owned region scores, then
        /// the score, potential, lost meeples, anchor count and dragon exposure of the regions
        /// owned now, plus the resource majority score and potential. The resource figures are
        /// unweighted here, unlike in the after-snapshot. When a dragon tile is to be played and a
        /// dragon is on the board, the player's best dragon path score is stored too.
        /// </summary>
        public void CalculateAllPlayerScoreBefore(Board aBoard)
        {
            List<AsmodeePlayer> allPlayer = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.ToList();
            List<Region> allRegionOwnedByThisPlayer = new List<Region>();
            List<Region> allRegionPreviouslyOwnedByThisPlayer = new List<Region>();

            Dictionary<ETradersResources, CarcPlayer> aDominantResources = UpdateDominantPlayerByResource(aBoard);

            foreach (CarcPlayer aPlayer in allPlayer)
            {
                float playerClosedPoint = 0;
                float potentielOnboard = 0;
                float meepleLost = 0;
                float attackAncoreChance = 0;
                float MeeplesValueVsDragonPos = 0;

                allRegionPreviouslyOwnedByThisPlayer.Clear();
                allRegionPreviouslyOwnedByThisPlayer = aBoard.BoardState.GetRegionsPreviouslyOwnedByPlayer(aPlayer, true);
                foreach (var v in allRegionPreviouslyOwnedByThisPlayer)
                        playerClosedPoint += v.GetPreviouslyOwnedRegionScoreOnboard(aPlayer);

                allRegionOwnedByThisPlayer.Clear();
                allRegionOwnedByThisPlayer = aBoard.BoardState.GetRegionsOwnedByPlayer(aPlayer, true);

                foreach (var v in allRegionOwnedByThisPlayer)
                {
                    playerClosedPoint += CalculateScore(v, aPlayer);
                    potentielOnboard += CalculatePotentiel(v, aPlayer);
                    meepleLost += CalculateMeepleLost(v, aPlayer);
                    attackAncoreChance += CalculateAttackAnchorChance(v, aPlayer);
                    MeeplesValueVsDragonPos += CalculateMeepleValueVsDragon(aBoard, v, aPlayer);
                }

                playerClosedPoint += CalculateScoreForResources(aPlayer, aDominantResources);
                potentielOnboard += CaluculatePotentielForResources(aBoard, aPlayer, aDominantResources);

                if (aBoard.CurrentTileData.SpecialTileType == ETileSpecialType.Dragon && aBoard.m_Dragon != null)
                {
                    foreach (DragonPath path in aBoard.m_AllDragonPaths)
                    {
                        path.CalculateNewRegionValue(aBoard);
                    }
                    // An index of -1 stores no dragon path score for this player, and the
                    // after-snapshot's fallback then finds nothing.
                    int sommeil = AIAgent.GetBestPath_New(aBoard, AIAgent.Player.LocalPlayerID);
                    if (sommeil != -1)
                    {
                        DragonPath bestpath = aBoard.m_AllDragonPaths[sommeil];
                        BoardDataBefore.DragonPathScoreByPlayer.Add(aPlayer, AIAgent.EvaluatePathScore(bestpath, aPlayer));
                    }
                }
                BoardDataBefore.AddPointByPlayer(aPlayer, playerClosedPoint);
                BoardDataBefore.AddPotentielPointByPlayer(aPlayer, potentielOnboard);
                BoardDataBefore.AddAttackAncoreChance(aPlayer, attackAncoreChance);
                BoardDataBefore.SetMeepleLost(aPlayer, meepleLost);
                BoardDataBefore.MeeplesValueVsDragonPos.Add(aPlayer, MeeplesValueVsDragonPos);
            }
        } 

        /// <summary>
        /// Builds the after-snapshot for each player with the same parts as the before one. It adds
        /// fairy bonuses, the MTTC change, the anchor change, war-zone potential and, when one
        /// applies, the gingerbread bonus. Meeple loss is stored as the change from the
        /// before-snapshot.
        /// </summary>
        public void CalculateAllPlayerCurrentActionScore(Board aBoard)
        {
            List<AsmodeePlayer> allPlayer = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.ToList();
            // Root regions reached from the current tile's meeple slots; the MTTC and war-zone
            // calculations for every player are measured against them.
            List<Region> allActionRegion = GetAllRegionForCurrentAction();
            List<Region> allRegionPreviouslyOwnedByThisPlayer = new List<Region>();
            List<Region> allRegionOwnedByThisPlayer = new List<Region>();
            float score = 0;
            Dictionary<ETradersResources, CarcPlayer> aDominantResources = UpdateDominantPlayerByResource(aBoard);
            List<float> Scores = new List<float>();
            int indexPath = -1;
            int mindis = int.MaxValue;
            // Dragon handling applies only when the tile at the action's position is a dragon tile
            // and a dragon is on the board. mindis is the sum of the x and y parts of the distance
            // from the dragon's tile to the action's position. Dragon paths are recomputed only
            // when it is 6 or less.
            if (aBoard.TileGrid[CurrentAction.Position].SpecialTileType == ETileSpecialType.Dragon && aBoard.m_Dragon != null)
            {
                BoardPosition dist = aBoard.m_Dragon.MeepleSlot.TileDataRef.Distance(CurrentAction.Position);
                mindis = dist.x + dist.y;
                if (CurrentAction.MeepleData != null)
                {
                    BoardPosition pos = CurrentAction.MeepleSlot.TileDataRef.Position;
                    BoardPosition dist2 = aBoard.m_Dragon.MeepleSlot.TileDataRef.Distance(CurrentAction.Position);
                    int tempdif = dist.x + dist.y;
                    if (tempdif < mindis)
                    {
                        mindis = tempdif;
                    }
                }
                if (mindis <= 6)
                {
                    foreach (DragonPath path in aBoard.m_AllDragonPaths)
                    {
                        path.CalculateNewRegionValue(aBoard);
                    }
                    indexPath = AIAgent.GetBestPath_New(aBoard, AIAgent.Player.LocalPlayerID);
                }
            }
            // Becomes true, and stays true, once any player's region is closed now but was not
            // closed before, while a gingerbread slot is free and the current tile is not itself a
            // gingerbread tile. The bonus then goes to the AI once, after all players are done.
            bool canPlaceGinger = false;
            foreach (CarcPlayer aPlayer in allPlayer)
            {
                float playerClosedPoint = 0;
                float potentielOnboard = 0;
                float MTTC = 0;
                float attackAncoreChance = 0;
                float meepleLost = 0;
                float meepleValueVsDragon = 0;

                allRegionPreviouslyOwnedByThisPlayer.Clear();
                allRegionPreviouslyOwnedByThisPlayer = aBoard.BoardState.GetRegionsPreviouslyOwnedByPlayer(aPlayer, true);
                foreach (var v in allRegionPreviouslyOwnedByThisPlayer)
                    playerClosedPoint += v.GetPreviouslyOwnedRegionScoreOnboard(aPlayer);

                playerClosedPoint += CalculateFairyScoreBonus(aPlayer);

                potentielOnboard += CalculateFairyPotentielBonus(aPlayer);

                allRegionOwnedByThisPlayer.Clear();
                allRegionOwnedByThisPlayer = aBoard.BoardState.GetRegionsOwnedByPlayer(aPlayer, true);
                foreach (var v in allRegionOwnedByThisPlayer)
                {
                    meepleLost += CalculateMeepleLost(v, aPlayer);
                    playerClosedPoint += CalculateScore(v, aPlayer);
                    potentielOnboard += CalculatePotentiel(v, aPlayer);
                    attackAncoreChance += CalculateAttackAnchorChanceByAction(v, aPlayer);
                    // Dragon exposure counts here only with Princess and Dragon active, while the
                    // before-snapshot counts it without checking.
                    if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon))
                    {
                        meepleValueVsDragon += CalculateMeepleValueVsDragon(aBoard, v, aPlayer);
                    }
                    if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Gingerbread) && !canPlaceGinger)
                    {
                        bool bGingerMeeple = aBoard.CurrentTileData.SpecialTileType == ETileSpecialType.Ginger;
                        bool bGingerSlot = aBoard.CanPlaceGingerMeeple(false);
                        canPlaceGinger = bGingerSlot && !bGingerMeeple && !v.mRegionAlreadyClosed && v.IsRegionClosed();
                    }
                }
                MTTC = CalculateMttcByAction(allActionRegion, aPlayer);
                
                playerClosedPoint += CalculateScoreForResources(aPlayer, aDominantResources)*WeighOfGetResources;
                if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders))
                {
                    potentielOnboard += CaluculatePotentielForResources(aBoard, aPlayer, aDominantResources)* WeighOfGetResources;
                }
                potentielOnboard += CalculatePotentielWarzone(aPlayer, allActionRegion) * WeighOfAttPotentiel;

                // score takes the AI's points before any dragon path score is added, the same
                // value that goes into Scores just below.
                if (aPlayer.LocalPlayerID == AIPlayer.LocalPlayerID)
                {
                    score= playerClosedPoint;
                }
                Scores.Add(playerClosedPoint);
                // Dragon path scores go into the stored points but not into Scores, so the rank
                // weights ignore them. A freshly found best path is used when there is one;
                // otherwise the before-snapshot's stored score is used when present.
                if (aBoard.TileGrid[CurrentAction.Position].SpecialTileType == ETileSpecialType.Dragon)
                {
                    if (mindis <= 6)
                    {
                        if (indexPath != -1)
                        {
                            DragonPath path = aBoard.m_AllDragonPaths[indexPath];
                            playerClosedPoint += AIAgent.EvaluatePathScore(path, aPlayer);
                        }
                        else if (BoardDataBefore.DragonPathScoreByPlayer.ContainsKey(aPlayer))
                        {
                            playerClosedPoint += BoardDataBefore.DragonPathScoreByPlayer[aPlayer];
                        }
                    }
                    else if (BoardDataBefore.DragonPathScoreByPlayer.ContainsKey(aPlayer))
                    {
                        playerClosedPoint += BoardDataBefore.DragonPathScoreByPlayer[aPlayer];
                    }
                }
                float point = playerClosedPoint;
                BoardDataByAction.AddPointByPlayer(aPlayer, point);
                float potentielPoint = potentielOnboard;
                BoardDataByAction.AddPotentielPointByPlayer(aPlayer, potentielPoint);
                float mttc = MTTC;
                BoardDataByAction.AddMTTCByPlayer(aPlayer, mttc);
                float attackAncore = attackAncoreChance;
                BoardDataByAction.AddAttackAncoreChance(aPlayer, attackAncore);
                // Stored as a difference, so a value above 0 means the action exposes more meeples
                // than before.
                BoardDataByAction.SetMeepleLost(aPlayer, meepleLost- BoardDataBefore.GetMeepleLost(aPlayer));
                BoardDataByAction.MeeplesValueVsDragonPos.Add(aPlayer, meepleValueVsDragon);
            }
            // The AI's figures are copied onto the action before the rank weights and the
            // gingerbread bonus are applied, so PotentielPointGain does not include that bonus.
            CurrentAction.m_AiInfo.PointGain = BoardDataByAction.GetPoint(AIPlayer);
            CurrentAction.m_AiInfo.PotentielPointGain = BoardDataByAction.GetPotentielPoint(AIPlayer);

            SetOtherPlayerRatioByRank(score, Scores);
            // The bonus is the value of the best gingerbread castle, added to the AI's current
            // potential.
            if (canPlaceGinger)
            {
                float aBest = GetBestGingerRegion().Value;
                float oldPotentielPoint = BoardDataByAction.GetPotentielPoint(AIPlayer);
                BoardDataByAction.AddPotentielPointByPlayer(AIPlayer, oldPotentielPoint + aBest);
                canPlaceGinger = false;
            }
        }

        /// <summary>
        /// Records castles with a usable chance to close, and roads with at least one inn whatever
        /// their chance, because &amp;&amp; binds tighter than ||. The stored value is the region's
        /// free position count.
        /// </summary>
        public void CompileMttcBefore(Region r)
        {
            if ((r.ChanceToClose() > VariableGlobal.MinChanceToCloseValide && r.RegionType == ERegion.Castle) || r.RegionType == ERegion.Road && (r as RoadRegion).NumberOnInns > 0)
            {
                BoardDataBefore.AddMTTCByRegion(r, r.GetFreePositionsCount());
                if (r.RegionType == ERegion.Castle)
                {
                    (r as CastleRegion).UpdateCastleIfRuined();
                }
            }
        }

        /// <summary>
        /// Same rule as CompileMttcBefore, written into BoardDataByAction instead.
        /// </summary>
        public void CompileMttcbyAction(Region r)
        {
            if ((r.ChanceToClose() > VariableGlobal.MinChanceToCloseValide && r.RegionType == ERegion.Castle) || r.RegionType == ERegion.Road && (r as RoadRegion).NumberOnInns > 0)
            {
                BoardDataByAction.AddMTTCByRegion(r, r.GetFreePositionsCount());
                if (r.RegionType == ERegion.Castle)
                {
                    (r as CastleRegion).UpdateCastleIfRuined();
                }
            }
        }
        /// <summary>
        /// Groups a mergeable region and the regions it attacks into before-snapshot war zones. A
        /// region already in a zone extends that zone with its attacked regions and attack
        /// positions; otherwise it starts a new zone. ChanceToMerge sums the attack chances,
        /// adjusts by 0.01 for regions already present (minus in an existing zone, plus in a new
        /// one), then divides by the attacked region count. Example: 0.6 and 0.4 on two different
        /// regions give 1.0 / 2 = 0.5.
        /// </summary>
        public void CompileWarZone(Region r)
        {
            if (r is MergeableRegion)
            {
                MergeableRegion merge = r as MergeableRegion;
                if (merge.AttackedRegion.Count == 0)
                {
                    return;
                }
                bool newwarzone = true;
                foreach (WarZone v in BoardDataBefore._WarZones)
                {
                    if (v.ImpliquadeRootRegion.Contains(merge)) // region already added to some previous warzone
                    {
                        newwarzone = false;
                        foreach (AttackData att in merge.AttackedRegion)
                        {
                            if (!v.ImpliquadeRootRegion.Contains(att.AttackedRegion))
                            {
                                v.ChanceToMerge += att.ChanceToMerge;
                                v.AttRegionCount += 1;
                                v.ImpliquadeRootRegion.Add(att.AttackedRegion);
                            }
                            else
                            {
                                v.ChanceToMerge -= 0.01f;
                            }
                            // Each attack position is stored once, with the tiles that could
                            // connect there keyed by that position.
                            if (!v.AttackTilePosition.Contains(att.NextTile))
                            {
                                v.AttackTilePosition.Add(att.NextTile);
                                if (!v.TileToMergeByAttackPosition.ContainsKey(att.NextTile))
                                {
                                    v.TileToMergeByAttackPosition.Add(att.NextTile, att.PossibleTileToMakeConnection);
                                }
                                else
                                {
                                    v.TileToMergeByAttackPosition[att.NextTile].AddRangeUnique(att.PossibleTileToMakeConnection);
                                }
                            }
                        }
                        v.ChanceToMerge /= Mathf.Max(1, v.AttRegionCount);
                        break;
                    }
                }
                if (newwarzone)
                {
                    WarZone newOne = new WarZone();
                    newOne.ImpliquadeRootRegion.Add(merge);
                    foreach (AttackData att in merge.AttackedRegion)
                    {
                        newOne.ChanceToMerge += att.ChanceToMerge;
                        newOne.AttRegionCount += 1;
                        if (!newOne.ImpliquadeRootRegion.Contains(att.AttackedRegion))
                        {
                            newOne.ImpliquadeRootRegion.Add(att.AttackedRegion);
                        }
                        else
                        {
                            newOne.ChanceToMerge += 0.01f;
                        }
                        if (!newOne.AttackTilePosition.Contains(att.NextTile))
                        {
                            newOne.AttackTilePosition.Add(att.NextTile);
                            if (!newOne.TileToMergeByAttackPosition.ContainsKey(att.NextTile))
                            {
                                newOne.TileToMergeByAttackPosition.Add(att.NextTile, att.PossibleTileToMakeConnection);
                            }
                            else
                            {
                                newOne.TileToMergeByAttackPosition[att.NextTile].AddRangeUnique(att.PossibleTileToMakeConnection);
                            }
                        }
                    }
                    newOne.ChanceToMerge /= Mathf.Max(1, newOne.AttRegionCount);
                    BoardDataBefore._WarZones.Add(newOne);
                }
            }
        }
        /// <summary>
        /// Builds the before-snapshot of region state. The path grid is built from the board first.
        /// Every root region then compiles its data, points, potential, MTTC, chance to close and
        /// attack anchors. Merge data is updated in a second loop after all regions are compiled.
        /// War zones are rebuilt from scratch and their gains compiled, and dragon data is
        /// refreshed last.
        /// </summary>
        public void CalculateAllRegionStateBeforeAction(Board aBoard)
        {
            PathRequestManager.instance.CreateGrid(aBoard, true);
            List<Region> aRegionList = aBoard.BoardState.GetAllRootRegions();
            foreach (var regionState in aRegionList)
            {
                regionState.UpdateRegionData();
                regionState.CompilePointsOnBoard();
                regionState.CompilePotentielPointsOnBoard();
                CompileMttcBefore(regionState);
                BoardDataBefore.AddChanceToCloseByRegion(regionState, regionState.ChanceToClose());
                // Dictionary.Add keyed by region object, which CalculateAttackAnchorChanceByAction
                // later looks up by reference.
                BoardDataBefore._AttackAncoreChancebyRegion.Add(regionState, regionState.AllCurrentAttackAnchor);
            }
            foreach (var regionState in aRegionList)
            {

                if (regionState is MergeableRegion)
                {
                    (regionState as MergeableRegion).UpdateMergeData();
                }
                InfoAttack.AddRange(regionState.AttackedRegion);
            }
            BoardDataBefore._WarZones.Clear();
            foreach (var regionState in aRegionList)
            {
                CompileWarZone(regionState);
            }
            foreach (var v in BoardDataBefore._WarZones)
            {
                v.CompilePotentielGain();
            }

            UpdateDragonData(aBoard);
        }

        public void OnPathFinded(PathRequest request, List<BoardPosition[]> Paths)
        {
            if (Paths != null && Paths.Count > 0)
            {
                foreach (var path in Paths)
                {
                    foreach (var v2 in path)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Adds to UnOccupidePotentiel the expected value of open, unoccupied, non-field mergeable
        /// regions touched by the action: score times chance to close, plus potential. Example:
        /// score 6, chance 0.5 and potential 2 add 5.
        /// </summary>
        public void CompileUnOccupidePotentiel(Region r, List<Region> allRegionByAction)
        {
            if (r.RegionType != ERegion.Field && r is MergeableRegion)
            {
                if (!r.IsOccupied() && !r.IsRegionClosed() && allRegionByAction.Contains(r))
                {
                    BoardDataByAction.UnOccupidePotentiel += (r.ScoreOnboard * r.ChanceToClose()) + r.PotentielScore;
                }
            }
        }
        /// <summary>
        /// Works like CompileWarZone but for the after-snapshot. The difference is that a region
        /// also joins an existing zone when that zone already holds any region it attacks, so a
        /// zone can grow through regions that only attack into it.
        /// </summary>
        public void CompileWarZoneByAction(Region r)
        {
            if (r is MergeableRegion)
            {
                MergeableRegion merge = r as MergeableRegion;
                if (merge.AttackedRegion.Count == 0)
                {
                    return;
                }
                bool newwarzone = true;
                foreach (WarZone v in BoardDataByAction._WarZones)
                {
                    bool attinclude = false;
                    foreach (AttackData att in merge.AttackedRegion)
                    {
                        if (v.ImpliquadeRootRegion.Contains(att.AttackedRegion))
                        {
                            attinclude = true;
                            break;
                        }
                    }
                    if (v.ImpliquadeRootRegion.Contains(merge) || attinclude) // region already added to some previous warzone
                    {
                        newwarzone = false;
                        foreach (AttackData att in merge.AttackedRegion)
                        {
                            if (!v.ImpliquadeRootRegion.Contains(att.AttackedRegion))
                            {
                                v.ChanceToMerge += att.ChanceToMerge;
                                v.AttRegionCount += 1;
                                v.ImpliquadeRootRegion.Add(att.AttackedRegion);
                            }
                            else
                            {
                                v.ChanceToMerge -= 0.01f;
                            }
                            if (!v.AttackTilePosition.Contains(att.NextTile))
                            {
                                v.AttackTilePosition.Add(att.NextTile);
                                if (!v.TileToMergeByAttackPosition.ContainsKey(att.NextTile))
                                {
                                    v.TileToMergeByAttackPosition.Add(att.NextTile, att.PossibleTileToMakeConnection);
                                }
                                else
                                {
                                    v.TileToMergeByAttackPosition[att.NextTile].AddRangeUnique(att.PossibleTileToMakeConnection);
                                }
                            }
                        }
                        v.ChanceToMerge /= Mathf.Max(1, v.AttRegionCount);
                        break;
                    }
                }
                if (newwarzone)
                {
                    WarZone newOne = new WarZone();
                    newOne.ImpliquadeRootRegion.Add(merge);
                    foreach (AttackData att in merge.AttackedRegion)
                    {
                        newOne.ChanceToMerge += att.ChanceToMerge;
                        newOne.AttRegionCount += 1;
                        if (!newOne.ImpliquadeRootRegion.Contains(att.AttackedRegion))
                        {
                            newOne.ImpliquadeRootRegion.Add(att.AttackedRegion);
                        }
                        else
                        {
                            newOne.ChanceToMerge += 0.01f;
                        }
                        if (!newOne.AttackTilePosition.Contains(att.NextTile))
                        {
                            newOne.AttackTilePosition.Add(att.NextTile);
                            if (!newOne.TileToMergeByAttackPosition.ContainsKey(att.NextTile))
                            {
                                newOne.TileToMergeByAttackPosition.Add(att.NextTile, att.PossibleTileToMakeConnection);
                            }
                            else
                            {
                                newOne.TileToMergeByAttackPosition[att.NextTile].AddRangeUnique(att.PossibleTileToMakeConnection);
                            }
                        }
                    }
                    newOne.ChanceToMerge /= Mathf.Max(1, newOne.AttRegionCount);
                    BoardDataByAction._WarZones.Add(newOne);
                }
            }
        }
        /// <summary>
        /// Builds the after-snapshot of region state. It switches the previous action's position
        /// off in the path grid and the current one on, compiles every root region like the
        /// before-snapshot, and gathers the free positions of every castle and road by GUID. For
        /// each castle (range 2) or road (range 3) touched by the action, it creates path requests,
        /// with OnPathFinded as the callback. They run from the region's free positions next to the
        /// action to free positions of other same-type regions within range.
        /// </summary>
        public void CalculateAllRegionStateCurrentAction(Board aBoard)
        {

            if (PreviousAction != null)
            {
                PathRequestManager.instance.UpdateGrid(PreviousAction.Position, false);                
            }
            PathRequestManager.instance.UpdateGrid(CurrentAction.Position, true);
            List<Region> allActionRegion = GetAllRegionForCurrentAction();
            List<Region> aRegionList = aBoard.BoardState.GetAllRootRegions();

            Dictionary<int, List<BoardPosition>> allRoadFreePosition = new Dictionary<int, List<BoardPosition>>();
            Dictionary<int, List<BoardPosition>> allCastleFreePosition = new Dictionary<int, List<BoardPosition>>();  
            foreach (var regionState in aRegionList)
            {
                regionState.UpdateRegionData();
                regionState.CompilePointsOnBoard();
                regionState.CompilePotentielPointsOnBoard();
                CompileUnOccupidePotentiel(regionState, allActionRegion);
                CompileMttcbyAction(regionState);
                BoardDataByAction.AddChanceToCloseByRegion(regionState, regionState.ChanceToClose());
                BoardDataByAction._AttackAncoreChancebyRegion.Add(regionState, regionState.AllCurrentAttackAnchor);
                if (regionState.RegionType == ERegion.Castle)
                {
                    List<BoardPosition> positions = new List<BoardPosition>();
                    regionState.GetFreePositions(positions);
                    allCastleFreePosition.Add(regionState.GUID, positions);
                }
                else if (regionState.RegionType == ERegion.Road)
                {
                    List<BoardPosition> positions = new List<BoardPosition>();
                    regionState.GetFreePositions(positions);
                    allRoadFreePosition.Add(regionState.GUID, positions);
                }
            }
            // Merge data is updated only after every region was compiled in the loop above.
            foreach (var regionState in aRegionList)
            {
                if (regionState is MergeableRegion)
                {
                    (regionState as MergeableRegion).UpdateMergeData();
                }
            }

            List<BoardPosition> allFreePos = FastPoolUtil.GetListBoardPositions();
            foreach (var v in allActionRegion)
            {
                int distanceCheck = 3;
                PathRequest request = new PathRequest();
                allFreePos.Clear();
                if (v.RegionType == ERegion.Castle)
                {
                    distanceCheck = 2;
                    foreach (var v2 in allCastleFreePosition.Keys)
                    {
                        if (v.GUID != v2)
                        {
                            allFreePos.AddRange(allCastleFreePosition[v2]);
                        }
                    }
                }
                else if(v.RegionType == ERegion.Road)
                {
                    distanceCheck = 3;
                    foreach (var v2 in allRoadFreePosition.Keys)
                    {
                        if (v.GUID != v2)
                        {
                            allFreePos.AddRange(allRoadFreePosition[v2]);
                        }
                    }
                }
                // Regions of other types, and regions with no other same-type free positions, make
                // no path requests.
                if (allFreePos.Count > 0)
                {
                    List<BoardPosition> allRegionFreePos = FastPoolUtil.GetListBoardPositions();                   
                    v.GetFreePositions(allRegionFreePos);
                    foreach (BoardPosition aRegionTile in allRegionFreePos)
                    {
                        if (aRegionTile.IsAdjacentTo(CurrentAction.Position))
                        {
                            ETileEdge allowedEdge = Board.GetConnectedEdge(CurrentAction.Position, aRegionTile);
                            foreach (BoardPosition aAllaroundTile in allFreePos)
                            {
                                if (TileData.Distance(aRegionTile, aAllaroundTile) <= distanceCheck)
                                {
                                    ETileEdge replacementEdge = Board.GetConnectedEdge(CurrentAction.Position, aAllaroundTile);
                                    request = new PathRequest(PathRequest.ERequestType.EmptyTilePath, aBoard, aRegionTile, aAllaroundTile, distanceCheck, OnPathFinded, v.RegionType, v.GUID);                                    
                                }
                            }
                        }
                    }
                    FastPoolUtil.Put(allRegionFreePos);
                }
            }
            FastPoolUtil.Put(allFreePos);
            // After-snapshot war zones are rebuilt from scratch for each action and then have
            // their gains compiled.
            BoardDataByAction._WarZones.Clear();
            foreach (var regionState in aRegionList)
            {
                CompileWarZoneByAction(regionState);
            }
            foreach (var v in BoardDataByAction._WarZones)
            {
                v.CompilePotentielGain();
            }
            
            UpdateDragonData(aBoard);
        }

        /// <summary>
        /// Acts only when the current tile is a dragon tile. Dragon region state and scores are
        /// refreshed on every call. Dragon paths are recomputed once per action position this turn,
        /// as tracked in VisitedTilePos, and on every call when there is no current action, as
        /// during preparation.
        /// </summary>
        public void UpdateDragonData(Board aBoard)
        {
            if (aBoard.CurrentTileData.SpecialTileType == ETileSpecialType.Dragon)
            {                
                aBoard.DragonBoardData.Clear();
                aBoard.UpdateDragonRegionState();
                aBoard.EvaluateScoreForAi();
                aBoard.DragonBoardData.UpdateBestAndSecondScore();
                if (CurrentAction == null || !VisitedTilePos.Contains(CurrentAction.Position))
                {
                    if (CurrentAction != null)
                    {
                        VisitedTilePos.Add(CurrentAction.Position);
                    }
                    aBoard.UpdateDragonPaths();
                }
            }
        }

        /// <summary>
        /// Threshold for holding a resource majority: half the top holding rounded up, plus half
        /// the second holding rounded up, plus half the unclaimed amount in castles. The unclaimed
        /// count is made odd and then divided as an integer before rounding, so 4 becomes 5 and 5 /
        /// 2 gives 2. Example: top 3, second 1, unclaimed 4 gives 2 + 1 + 2 = 5. A null board falls
        /// back to the live board.
        /// </summary>
        public int ResourceNeededToBeDominat(ETradersResources resource, Board aBoard)
        {
            if (aBoard == null)
            {
                aBoard = MonoSingleton<GameManager>.Instance.Game.Board;
            }
            float firstPlayerAmount = 0;
            float secondPlayerAmount = 0;

            List<Region> allCastle = aBoard.BoardState.GetAllRootRegions(ERegion.Castle);
            foreach (CarcPlayer player in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values)
            {
                if (!player.NumberOfEachResource.ContainsKey(resource))
                {
                    continue;
                }
                int playerResourceAmount = player.NumberOfEachResource[resource];
                // Keeps the two largest amounts; an amount equal to the top one becomes the
                // second.
                if (playerResourceAmount > firstPlayerAmount)
                {
                    secondPlayerAmount = firstPlayerAmount;
                    firstPlayerAmount = playerResourceAmount;
                }
                else if (playerResourceAmount > secondPlayerAmount)
                {
                    secondPlayerAmount = playerResourceAmount;
                }
            }

            int unlaimResourceAmount = aBoard.GetNumberOfUnclaimResources(resource, allCastle);
            // An even unclaimed count is raised by one, so 0 becomes 1, which then divides to 0.
            if (unlaimResourceAmount % 2 == 0)
            {
                unlaimResourceAmount += 1;
            }

            return Mathf.CeilToInt(firstPlayerAmount / 2) + Mathf.CeilToInt(secondPlayerAmount / 2) + Mathf.CeilToInt(unlaimResourceAmount / 2);
        }
        /// <summary>
        /// Enumerable.First throws if the canvas lacks either node, and the types must match
        /// exactly.
        /// </summary>
        private void GetNodeReferences()
        {
            StartNode = (AIStartNode)nodes.First(n => n.GetType() == typeof(AIStartNode));
            EndNode = (AIEndNode)nodes.First(n => n.GetType() == typeof(AIEndNode));
        }

        /// <summary>
        /// Collects the regions closed by the placement, each listed once. It ignores child
        /// mergeable regions that have a parent and regions whose exact type is FieldRegion.
        /// </summary>
        private void OnRegionClosedCallback(Region aRegionClosed)
        {
            if (aRegionClosed is MergeableRegion && (aRegionClosed as MergeableRegion).ParentRegion != null || aRegionClosed.GetType() == typeof(FieldRegion))
            { 
                return;
            }
            if (!ClosedRegionsByAction.Contains(aRegionClosed))
            {
                ClosedRegionsByAction.Add(aRegionClosed);
            }
        }

        /// <summary>
        /// Gives every region that gains a tile a key in BuffedRegionsByAction.
        /// UpdateRegionOwnedByPlayer and GetNewExtendedRegion read those keys.
        /// </summary>
        private void OnTileAddedToRegionCallback(Region aRegionClosed, int aTileDataKey)
        {
            if (!BuffedRegionsByAction.ContainsKey(aRegionClosed))
            {
                BuffedRegionsByAction.Add(aRegionClosed, new List<int>());
            }
            if (BuffedRegionsByAction[aRegionClosed].Contains(aTileDataKey))
            {
                BuffedRegionsByAction[aRegionClosed].Add(aTileDataKey);
            }
            
        }

        public List<Region> GetAllRegionForCurrentAction()
        {
            //all the region the old region has unified together by adding the current action tiledata
            //if there is none this should contain only the old region so the current action region
            List<Region> allActionRegion = new List<Region>();
            foreach (var v in Board.CurrentTileData.m_MeepleSlot)
            {
                allActionRegion.AddRange(Board.BoardState.GetRootRegionByTile(Board.CurrentTileData.m_Key, v));
            }
            return allActionRegion;
        }
        /// <summary>
        /// Marker stored in m_TileMarkers. Equals compares x, y and rotation, so List.Contains
        /// finds a pair even when it is a new object.
        /// </summary>
        class PositionRotation
        {
            public BoardPosition m_Position;
            public ETileEdge m_Rotation;
            public override bool Equals(object obj)
            {
                PositionRotation pR = (PositionRotation)obj;
                return pR.m_Position.x == m_Position.x && pR.m_Position.y == m_Position.y && pR.m_Rotation == m_Rotation;
            }
            public override int GetHashCode()
            {
                return GetHashCode();
            }
        }
        /// <summary>
        /// Clears the per-action lists and counters. The dead tile lists, the before-snapshot, the
        /// tile markers and the visited positions are cleared only in PrepareBeforeEvaluateAIPhase.
        /// </summary>
        private void ResetGraphVariables()
        {
            MeepleThreshold = 0f;
            NumRegionBlockedByDeadTiles = 0;
            ClosedRegionsByAction.Clear();
            BuffedRegionsByAction.Clear();
            RegionsOwnedByPlayer.Clear();
            NewlyCreatedRegion.Clear();
            NewlyOwnedRegions.Clear();
            RegionsPlayerHaveButnotClose.Clear();
            PointReduction.Clear();
            InfoAttack.Clear();
            InfoOpponentBlock.Clear();
            InfoMyselfBlock.Clear();
            BoardDataByAction.Clear();
            AllNewRegions.Clear();
            NewlyClosedCastleRegion.Clear();
            NewlyClosedRoadRegion.Clear();
            NewlyClosedAbbeyRegion.Clear();
            NewlyClosedFieldRegion.Clear();
            NewlyExpendedCastleRegion.Clear();
            NewlyExpendedRoadRegion.Clear();
            NewlyExpendedFieldRegion.Clear();
            NewlyExpendedAbbeyRegion.Clear();
            AiFreePosByRegion.Clear();
        }

        /// <summary>
        /// Editor side panel for the tuning values. The last two fields write static VariableGlobal
        /// thresholds, which every region check reading them shares.
        /// </summary>
        public override void ExtendCanvasSideGUI()
        {
            IsLastTurnsTilesRatio = RTEditorGUI.FloatField("IsLastTurns tile ratio: ", IsLastTurnsTilesRatio);
            IsLastTurnsScorePerTurn = RTEditorGUI.FloatField("IsLastTurns score needed per turn left: ", IsLastTurnsScorePerTurn);
            IsLastTurnsPotentialPerTurn = RTEditorGUI.FloatField("IsLastTurns score needed per turn left: ", IsLastTurnsPotentialPerTurn);
            WeighOfAttPotentiel = RTEditorGUI.FloatField("Att ration for potentiel: ", WeighOfAttPotentiel);
            WeighOfGetResources = RTEditorGUI.FloatField("Resource ration for potentiel: ", WeighOfGetResources);

            VariableGlobal.MinChanceToCloseValide = RTEditorGUI.FloatField("Min Chance To Close to be not 0: ", VariableGlobal.MinChanceToCloseValide);
            VariableGlobal.MinBlockChanceToNegateAttack = RTEditorGUI.FloatField("ratio block, merge: ", VariableGlobal.MinBlockChanceToNegateAttack);
        }

        /// <summary>
        /// Sets the player and agent without evaluating anything, so the dragon branch of the
        /// before-snapshot can use AIAgent before the first EvaluateAIGraph.
        /// </summary>
        public void SetUpAgent(AIAgent aIAgent)
        {
            AIPlayer = aIAgent.Player as CarcPlayer;
            AIAgent = aIAgent;
        }
        /// <summary>
        /// Tiles left on the live board divided by the number of players, as a float: 20 tiles and
        /// 3 players give about 6.67 turns each.
        /// </summary>
        public void UpdateNbrTurnByPlayer()
        {
            int numOfPlayer = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Count;
            int aTilesRemaining = MonoSingleton<GameManager>.Instance.Game.Board.TileLeftCount;
            float aNumOfTurnByPlayerAhead = (float)aTilesRemaining / numOfPlayer;
            NbrTurnByPlayer = aNumOfTurnByPlayerAhead;
        }

        /// <summary>
        /// Returns the root region, among the action's regions, that holds the meeple placed by
        /// this action. It is null when no meeple is placed or one is taken back.
        /// </summary>
        public Region GetCurrentMeepleRegion()
        {
            if (CurrentAction.MeepleSlot == null || CurrentAction.RemoveMeeple)
            {
                return null;
            }
            foreach (Region r in GetAllRegionForCurrentAction())
            {
                if (r._Meeples.Contains(CurrentAction.MeepleData))
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets IsLastsTurns when a player has at most one turn left, or when the AI's followers
        /// and big followers left are at least the number of turns left. It is also set late in the
        /// game when the region of the meeple just placed has enough score or potential for each
        /// turn left.
        /// </summary>
        private void UpdateLastsTurnsValue()
        {
            if (NbrTurnByPlayer == -1)
            {
                UpdateNbrTurnByPlayer();
            }

            bool bLastsTilesWorth = (((float)MonoSingleton<GameManager>.Instance.Game.Board.TileLeftCount / MonoSingleton<GameManager>.Instance.Game.Board.TotalGameTiles) < IsLastTurnsTilesRatio);
            
            AiBoardData aBefore = BoardDataBefore;
            AiBoardData aAfter = BoardDataByAction;
            Region CurrentMeepleRegion = GetCurrentMeepleRegion();
            float MeepleRegionPotential = 0;
            float MeepleRegioScore = 0;
            if (CurrentMeepleRegion != null)
            {
                MeepleRegioScore = CurrentMeepleRegion.ScoreOnboard;
                Region regionToTest = CurrentMeepleRegion;
                MeepleRegionPotential = CurrentMeepleRegion.PotentielScore;
                // War zones are matched against the root of the meeple's region.
                Region root = regionToTest is MergeableRegion ? (regionToTest as MergeableRegion).GetRootRegion() : regionToTest;
                foreach (WarZone w in aAfter._WarZones)
                {
                    // Only contested zones count: more than one player has a gain and the AI is
                    // among them. When the AI leads, its lead over the runner-up is added;
                    // otherwise the runner-up's gain minus the leader's gain is added. Example: AI
                    // 7 against another player's 4 adds 3, and AI 4 against 7 adds −3.
                    if (w.PointGainByPlayer.Count > 1 && w.PointGainByPlayer.ContainsKey(AIPlayer) && w.ImpliquadeRootRegion.Contains(root))
                    {
                        float leaderPotential = float.MinValue;
                        float secondLeader = leaderPotential;
                        CarcPlayer leader = null;
                        CarcPlayer secondleader = null;
                        // Tracks the top two gains; a value equal to the current second replaces
                        // it.
                        foreach (CarcPlayer p in w.PointGainByPlayer.Keys)
                        {
                            float pointVal = w.PointGainByPlayer[p];
                            if (pointVal > leaderPotential)
                            {
                                secondLeader = leaderPotential;
                                leaderPotential = pointVal;
                                secondleader = leader;
                                leader = p;
                            }
                            else if (pointVal >= secondLeader)
                            {
                                secondLeader = pointVal;
                                secondleader = p;
                            }
                        }
                        float ai = 0;
                        if (AIPlayer == leader)
                        {
                            ai = leaderPotential - secondLeader;
                        }
                        else
                        {
                            ai = secondLeader - leaderPotential;
                        }
                        MeepleRegionPotential += ai;
                    }
                }
            }
            // Example: 12 tiles left out of 72 is under 0.25, and with 3 players that is 4 turns
            // each, so a region score of 8 at 2 per turn passes the first test.
            bool bisKinda = bLastsTilesWorth && MeepleRegioScore >= (NbrTurnByPlayer*IsLastTurnsScorePerTurn);
            bool bisKinda2 = bLastsTilesWorth && MeepleRegionPotential >= (NbrTurnByPlayer * IsLastTurnsPotentialPerTurn);
            MeepleQuantity aAITotalFollowers = 0;
            // TryGetValue sets the out value to its type's default when the meeple type is
            // missing.
            AIPlayer.MeeplesLeft.TryGetValue(EMeepleType.Follower, out aAITotalFollowers);
            MeepleQuantity bigfollower;
            AIPlayer.MeeplesLeft.TryGetValue(EMeepleType.BigFollower, out bigfollower);
            int countfol = (int)aAITotalFollowers + (int)bigfollower;            
            IsLastsTurns = (NbrTurnByPlayer <= 1 || countfol >= NbrTurnByPlayer || bisKinda || bisKinda2);
        }

        /// <summary>
        /// Clears the old list before AllRootRegions is pointed at the list the board state
        /// returns, so any code still holding the old reference sees it empty.
        /// </summary>
        private void UpdateRootRegions()
        {
            if (AllRootRegions != null)
            {
                AllRootRegions.Clear();
            }
            AllRootRegions = Board.BoardState.GetAllRootRegions();
        }

        #endregion
    }
}
