using System.Collections.Generic;
using System.Linq;
using NodeEditorFramework;
using NodeEditorFramework.Standard;
using UnityEngine;
using Xunit;

public class AITests
{
    /// <summary>
    /// Starts a base game of four AI players, one of each level, and holds the AI's turns
    /// (the game's own AI wait) once each has chosen its action.
    /// </summary>
    private static GameInstance StartGameOfEachLevel(GameHost aGame)
    {
        aGame.Run("call MainMenuScreen.OnLocalClick");
        string[] vLevels = { "OnAIEasyClick", "OnAIMediumClick", "OnAIHardClick", "OnAIExpertClick" };
        for (int i = 0; i < vLevels.Length; i++)
        {
            aGame.Run("call PlayerSelectionScreen/m_PlayerSelection/m_PlayerScriptActive/" + i + ".OnChangePlayerClick");
            aGame.Run("call CreateGameTypeOfPlayerPopup." + vLevels[i]);
        }
        aGame.Run("call PlayerSelectionScreen.OnNextClick");
        aGame.Run("call ExpansionSelectionScreen.OnNextClick");
        aGame.Run("call GameplayOptionsScreen.OnNextClick");
        MonoSingleton<GameManager>.Instance.GameInfo.WaitAI = true;
        aGame.Run("call GameOverviewScreen.OnGoClick");
        return MonoSingleton<GameManager>.Instance.Game;
    }

    /// <summary>
    /// Runs frames until an AI has chosen the action for the tile in hand, and returns its agent.
    /// </summary>
    private static AIAgent WaitForChosenAction(GameInstance aGame)
    {
        for (int i = 0; i < 3000; i++)
        {
            foreach (AsmodeePlayer vPlayer in MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values)
            {
                AIAgent vAgent = (AIAgent)vPlayer.Agent;
                if (vAgent.AIAction != null && !aGame.Board.TileGrid.ContainsKey(vAgent.AIAction.Position))
                {
                    return vAgent;
                }
            }
            EngineLoop.RunFrame();
        }
        throw new Xunit.Sdk.XunitException("no AI chose an action");
    }

    /// <summary>
    /// Each level loads its own graph, scores its actions with it (leaving the game's tiles as they
    /// were) and plays a legal one: the tile in hand, turned as chosen, matches every neighbour; the
    /// tile goes where chosen, and the meeple too unless its region closed at once.
    /// </summary>
    [Fact]
    public void EachAILevelPlaysALegalActionScoredByItsGraph()
    {
        using (GameHost vHost = GameHost.Start())
        {
            GameInstance vGame = StartGameOfEachLevel(vHost);
            HashSet<EAILevel> vPlayed = new HashSet<EAILevel>();
            while (vPlayed.Count < 4)
            {
                AIAgent vAgent = WaitForChosenAction(vGame);
                AIPossibleAction vAction = vAgent.AIAction;
                Assert.Equal(vAgent.AILevel.ToString(), vGame.AICanvas.name);
                Assert.True(vAction.GetScore() > float.MinValue);
                // The meeples it tried out on the board's copies are not left on the tile in hand.
                Assert.All(vGame.Board.CurrentTile.m_TileData.m_MeepleSlot, s => Assert.Null(s.MeepleData));
                TileData vTile = vGame.Board.CurrentTile.m_TileData.CreateCopy();
                Assert.Equal(vTile.m_Key, vAction.TileKey);
                vTile.Position = vAction.Position;
                vTile.Rotation = vAction.Rotation;
                List<TileData> vNeighbours = vGame.Board.TileGrid.Values.Where(t => System.Math.Abs(t.Position.x - vTile.Position.x) + System.Math.Abs(t.Position.y - vTile.Position.y) == 1).ToList();
                Assert.NotEmpty(vNeighbours);
                Assert.All(vNeighbours, t => Assert.True(vTile.CanConnect(t)));

                MonoSingleton<GameManager>.Instance.GameInfo.WaitAI = false;
                for (int i = 0; i < 300 && vAgent.AIAction == vAction && vGame.Board.CurrentTile != null && vGame.Board.CurrentTile.m_TileData.m_Key == vAction.TileKey; i++)
                {
                    EngineLoop.RunFrame();
                }
                MonoSingleton<GameManager>.Instance.GameInfo.WaitAI = true;
                Assert.Equal(vAction.Rotation, vGame.Board.TileGrid[vAction.Position].Rotation);
                if (vAction.MeepleData != null)
                {
                    Assert.True((vAction.MeepleSlot.MeepleData != null && vAction.MeepleSlot.MeepleData.Owner == vAgent.Player)
                        || vGame.Board.BoardState.GetRootRegionByMeepleSlot(vAction.MeepleSlot).IsRegionClosed());
                }
                vPlayed.Add(vAgent.AILevel);
            }
        }
    }

    private static string AlwaysFires(string aName, string aRule, float aWeight, string aNext)
    {
        return "{\"Name\": \"" + aName + "\", \"Type\": \"AIFuzzyNode\", \"AIFuzzyNodeType\": \"EvaluateScore\", \"LowPeak\": 1000, \"LowRule\": \"" + aRule
            + "\", \"weight\": " + aWeight + ", \"Next\": [\"" + aNext + "\"]},";
    }

    /// <summary>
    /// A graph does what its data says: a yes-no node sends a meeple on its kind of region one way and
    /// any other action the other, and an agent below its level out by the level output; the score
    /// is the mean of the rules' values weighted by the node weights; membership ramps between the
    /// peaks.
    /// </summary>
    [Fact]
    public void AGraphBranchesAndScoresAsItsDataSays()
    {
        using (GameHost vHost = GameHost.Start())
        {
            GameInstance vGame = StartGameOfEachLevel(vHost);
            AIPossibleAction vChosen = WaitForChosenAction(vGame).AIAction;
            List<AIAgent> vAgents = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Values.Select(p => (AIAgent)p.Agent).ToList();
            MeepleSlot vSlot = vGame.Board.CurrentTile.m_TileData.m_MeepleSlot[0];
            AICanvas vCanvas = AiCanvasData.LoadCanvas("{\"Nodes\": ["
                + "{\"Name\": \"Start\", \"Type\": \"AIStartNode\", \"Next\": [\"Gate\"]},"
                + "{\"Name\": \"Gate\", \"Type\": \"AIYesNoConditionNode\", \"FuzzyNodeType\": \"PutMeepleOn" + Converter.ConvertMeepleSlotTypeToRegionType(vSlot.MeepleSlotType)
                + "\", \"RequiredLevel\": \"Hard\", \"Next\": [\"Yes\", \"No\", \"TooLow\"]},"
                + AlwaysFires("Yes", "VeryDesirable", 1, "End") + AlwaysFires("No", "VeryDesirable", 1, "Heavy")
                + AlwaysFires("Heavy", "Undesirable", 3, "End") + AlwaysFires("TooLow", "VeryUndesirable", 1, "End")
                + "{\"Name\": \"Ramp\", \"Type\": \"AIFuzzyNode\", \"LowPeak\": 0, \"MidPeak\": 10, \"HighPeak\": 20, \"LowRule\": \"Desirable\", \"MidRule\": \"Desirable\", \"HighRule\": \"Desirable\"},"
                + "{\"Name\": \"End\", \"Type\": \"AIEndNode\"}]}", "Test");
            vCanvas.SetNodeAIReferences();
            System.Func<EAILevel, MeepleSlot, AIPossibleAction> Evaluate = (aLevel, aSlot) =>
            {
                AIAgent vAgent = vAgents.Find(a => a.AILevel == aLevel);
                AIPossibleAction vAction = new AIPossibleAction(vChosen.TileKey, vChosen.Position, vChosen.Rotation, aSlot,
                    aSlot == null ? null : new MeepleData((CarcPlayer)vAgent.Player, EMeepleType.Follower, null));
                vCanvas.SetUpAgent(vAgent);
                vCanvas.PrepareBeforeEvaluateAIPhase();
                vCanvas.EvaluateAIGraph(vGame.GetBoardCopy(), vAction, vAgent);
                return vAction;
            };

            Assert.Equal(87.5f, Evaluate(EAILevel.Expert, vSlot).GetScore());
            Assert.Equal(12.5f, Evaluate(EAILevel.Easy, vSlot).GetScore());
            AIPossibleAction vNoMeeple = Evaluate(EAILevel.Expert, null);
            Assert.Equal((87.5f + 3 * 37.5f) / 4, vNoMeeple.GetScore());

            AIFuzzyNode vRamp = (AIFuzzyNode)vCanvas.nodes.Find(n => ((AIGraphNode)n).Name == "Ramp");
            foreach (Vector4 vExpected in new[] { new Vector4(4, 0.6f, 0.4f, 0), new Vector4(15, 0, 0.5f, 0.5f), new Vector4(25, 0, 0, 1) })
            {
                vRamp.Fuzzify(vExpected.x);
                Vector4 vValues = vNoMeeple.m_AiInfo.FuzzyValues.Last();
                Assert.Equal(new[] { vExpected.y, vExpected.z, vExpected.w }, new[] { vValues.y, vValues.z, vValues.w }, (a, b) => System.Math.Abs(a - b) < 0.001f);
            }
        }
    }
}
