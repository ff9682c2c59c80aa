/*
 * Scores one measurement of a candidate AI action as fuzzy low, mid and high memberships and
 * records the resulting confidence values on that action. When the graph walks through the node,
 * GetNextNode runs ExecuteAction. ExecuteAction resets the per-run state, picks one Evaluate
 * method from AIFuzzyNodeType and, unless a per-player loop has already done so, calls
 * SetConfidentialValue. Each Evaluate method reads board data from AICanvasProxy and passes a
 * number to Fuzzify, which turns it into three memberships using the peaks; SetConfidentialValue
 * sends these through ApplyRule into four confidence fields and appends them to the current
 * action. NodeGUI draws the editor controls for the peaks, rules, weight, node type and region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodeEditorFramework.Utilities;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace NodeEditorFramework.Standard {
    /// <summary>
    /// Editor node that holds the fuzzy configuration (three peaks, three rules, a weight, a node
    /// type and an optional region). It also carries the scratch state for one evaluation, which
    /// ExecuteAction rebuilds on every pass through the graph.
    /// </summary>
    [Serializable]
    [NodeAttribute(false, "AI/Fuzzy Node")]
    public class AIFuzzyNode : AIGraphNode {
        /// <summary>
        /// Popup for choosing AIFuzzyNodeType; while it is open, NodeGUI makes the node taller so
        /// the list has room.
        /// </summary>
        [SerializeField] public NodeEditorPopup m_NodeEditorPopup_NodeType;

        /// <summary>
        /// Selects which Evaluate method ExecuteAction runs; changing it in the editor resets
        /// SelectedRegion to None.
        /// </summary>
        public EAIFuzzyNodeType AIFuzzyNodeType;
        /// <summary>
        /// The three peaks are the breakpoints of the membership functions in Fuzzify, which forces
        /// them into strictly increasing order by nudging MidPeak and HighPeak up by 0.01 when
        /// needed.
        /// </summary>
        public float LowPeak;
        public float MidPeak;
        public float HighPeak;
        /// <summary>
        /// Memberships produced by the latest Fuzzify call; Init zeroes them before each run and
        /// SetConfidentialValue reads them.
        /// </summary>
        private float FuzzyLow;
        private float FuzzyMid;
        private float FuzzyHigh;
        /// <summary>
        /// Per-run confidence values; ApplyRule only ever raises them, so within one run each holds
        /// the largest scaled membership mapped to that kind.
        /// </summary>
        private float VeryUndesirableConfidence;
        private float UndesirableConfidence;
        private float DesirableConfidence;
        private float VeryDesirableConfidence;
        /// <summary>
        /// Maps each membership to a confidence kind; a rule of None also stops Fuzzify from
        /// setting that membership in its open-ended branch.
        /// </summary>
        public EAIFuzzyRuleType LowRule;
        public EAIFuzzyRuleType MidRule;
        public EAIFuzzyRuleType HighRule;

        /// <summary>
        /// Region filter read only by EvaluateCloseChance and EvaluateNumberOfMeepleByRegion; None
        /// means the region type is derived from the action's meeple slot.
        /// </summary>
        public ERegion SelectedRegion = ERegion.None;
        [SerializeField] public NodeEditorPopup m_SelectectedRegionPopup;
        public NodeEditorPopup LowRulePopup;
        public NodeEditorPopup MidRulePopup;
        public NodeEditorPopup HighRulePopup;
        /// <summary>
        /// Extra node height in pixels, 15 per popup entry, added while a popup list is open.
        /// </summary>
        private int offset;
        /// <summary>
        /// Rebuilt on every NodeGUI pass by InitFuzzyRuleLists; the value and name lists are used
        /// in parallel, so index i in one matches index i in the other.
        /// </summary>
        private List<int> enumRuleValues;
        private List<string> enumRuleNames;
        /// <summary>
        /// Style passed to every popup list the node draws.
        /// </summary>
        private GUIStyle listStyle = new GUIStyle();
        /// <summary>
        /// Node-wide multiplier that ApplyRule applies to every membership, together with
        /// customWeight; it is edited in the header row drawn by NodeGUI.
        /// </summary>
        public float weight = 1f; //* poids de l'arbre
        /// <summary>
        /// Per-player factor set by the loops over weighted players; Init resets it to 1, so
        /// single-player evaluations are not scaled by it.
        /// </summary>
        private float customWeight = 1f;
        /// <summary>
        /// Set by per-player loops that have already recorded confidences inside the loop, so that
        /// ExecuteAction does not record them again with the last player's memberships.
        /// </summary>
        private bool skipSetconfidence = false;
        private const string m_GetNextNode_OutputMissing = "Action node does not have an output connection.";

        /// <summary>
        /// First input slot, created as "In" by Create.
        /// </summary>
        public NodeInput Input {
            get => Inputs[0];
        }

        /// <summary>
        /// First output slot, created as "Out" by Create; GetNextNode follows it.
        /// </summary>
        public NodeOutput Output {
            get => Outputs[0];
        }

        /// <summary>
        /// Builds a node with a 250x200 rect, one AIFlow input, one AIFlow output and fresh popups;
        /// NodeGUI later widens the rect to 400.
        /// </summary>
        public override Node Create(Vector2 pos) {
            AIFuzzyNode node = new AIFuzzyNode();
            node.rect = new Rect(pos.x, pos.y, 250, 200);
            node.CreateInput("In", "AIFlow");
            node.CreateOutput("Out", "AIFlow");
            node.m_NodeEditorPopup_NodeType = new NodeEditorPopup();
            node.LowRulePopup = new NodeEditorPopup();
            node.MidRulePopup = new NodeEditorPopup();
            node.HighRulePopup = new NodeEditorPopup();
            node.m_SelectectedRegionPopup = new NodeEditorPopup();
            return node;
        }

        /// <summary>
        /// Evaluation runs here as a side effect of moving through the graph, so the confidences
        /// land on the current action before control passes on; the as cast yields null when the
        /// connected node is not an AIGraphNode.
        /// </summary>
        public override AIGraphNode GetNextNode() {
            ExecuteAction();
            // Retrieve next node:
            Node nextNode = this;
            nextNode = Output.GetNodeAcrossConnection();

            return nextNode as AIGraphNode;
        }

        /// <summary>
        /// Sets up the popup style: white text, a 2x2 texture as the hover background, and 4 pixels
        /// of padding on every side.
        /// </summary>
        protected void InitDraw() {
            listStyle.normal.textColor = Color.white;
            Texture2D whiteTex = new Texture2D(2, 2);
            listStyle.onHover.background = listStyle.hover.background = whiteTex;
            listStyle.padding.left = listStyle.padding.right = listStyle.padding.top = listStyle.padding.bottom = 4;
        }

        /// <summary>
        /// Both lists come from the same enum, so their order matches and an index found in one
        /// names the same member in the other.
        /// </summary>
        protected void InitFuzzyRuleLists() {
            enumRuleValues = Enum.GetValues(typeof(EAIFuzzyRuleType)).Cast<int>().ToList();
            enumRuleNames = Enum.GetNames(typeof(EAIFuzzyRuleType)).ToList();
        }

        /// <summary>
        /// Runs on every editor GUI pass. It resizes the node, draws the connection slots, the
        /// three peak/rule columns and the weight field, then the node-type popup and, for
        /// region-aware types, the region popup.
        /// </summary>
        protected internal override void NodeGUI() {
            InitFuzzyRuleLists();
            List<int> enumValuesNodeType = Enum.GetValues(typeof(EAIFuzzyNodeType)).Cast<int>().ToList();
            List<string> enumNamesNodeType = Enum.GetNames(typeof(EAIFuzzyNodeType)).ToList();
            // Reset on each pass. If both popups are open, the region popup's height wins because
            // it is assigned last; for example, an enum with 6 entries gives an offset of 90 and a
            // node height of 290.
            offset = 0;
            if (m_NodeEditorPopup_NodeType.isClickedComboButton) {
                offset = enumValuesNodeType.Count * 15;
            }

            int count = Enum.GetValues(typeof(ERegion)).Cast<int>().Count();
            if (m_SelectectedRegionPopup.isClickedComboButton) {
                offset = count * 15;
            }

            // The width is fixed at 400, which replaces the 250 set in Create, so the three
            // columns and the popups at fixed x positions fit.
            rect = new Rect(rect.x, rect.y, 400, 200 + offset);
            int selectedIndex = enumValuesNodeType.IndexOf((int) AIFuzzyNodeType);

            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            Inputs[0].DisplayLayout();
            GUILayout.EndVertical();
            GUILayout.BeginVertical();
            Outputs[0].DisplayLayout();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            // The low, mid and high columns sit side by side inside one box.
            GUILayout.BeginHorizontal(GUI.skin.box);
            DrawLowFuzzyElement();
            DrawMidFuzzyElement();
            DrawHighFuzzyElement();
            GUILayout.EndHorizontal();

            // A fixed area in node-local coordinates puts the weight field near the top of the
            // node, outside the layout flow of the rows above.
            GUILayout.BeginArea(new Rect(100, 5, 250, 20));
            GUILayout.BeginHorizontal();
            GUILayout.Label("weight of that node:");
            weight = RTEditorGUI.FloatField(weight);
            GUILayout.EndHorizontal();
            GUILayout.EndArea();

            GUIContent[] menuList = new GUIContent[enumNamesNodeType.Count];
            for (int i = 0; i < enumNamesNodeType.Count; ++i)
                menuList[i] = new GUIContent(enumNamesNodeType[i]);
            // Keeps the previous type so a change made through the popup can be detected.
            EAIFuzzyNodeType oldtype = AIFuzzyNodeType;

            selectedIndex = m_NodeEditorPopup_NodeType.List(new Rect(25, 150, 200, 20),
                AIFuzzyNodeType.ToString(),
                menuList, listStyle);
            // Maps the popup's returned index back to an enum value through the parallel value
            // list.
            AIFuzzyNodeType = (EAIFuzzyNodeType) enumValuesNodeType[selectedIndex];
            // Only two node types use a region, so a stale region choice is cleared whenever the
            // type changes.
            if (oldtype != AIFuzzyNodeType)
                SelectedRegion = ERegion.None;


            // Drawn last; it shows a control only for the two region-aware node types.
            DrawRegionToEvaluate();
        }

        /// <summary>
        /// Draws the LowPeak field and the low-rule popup. LowRule must be a defined
        /// EAIFuzzyRuleType value, otherwise IndexOf gives -1 and indexing the name list throws.
        /// </summary>
        private void DrawLowFuzzyElement() {
            int selIndex = enumRuleValues.IndexOf((int) LowRule);

            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.BeginHorizontal();
            GUILayout.Label("LowPeak");
            LowPeak = RTEditorGUI.FloatField(GUIContent.none, LowPeak);
            GUILayout.EndHorizontal();

            GUIContent[] menuList = new GUIContent[enumRuleNames.Count];
            for (int i = 0; i < enumRuleNames.Count; ++i)
                menuList[i] = new GUIContent(enumRuleNames[i]);

            // Reserves layout height for the popup, which is drawn at a fixed rect instead of in
            // the layout flow.
            GUILayout.Space(35);
            // Popups sit at x 25, 158 and 280 so that each lines up with its column in the
            // horizontal box.
            selIndex = LowRulePopup.List(new Rect(25, 55, 90, 20),
                enumRuleNames[selIndex],
                menuList, listStyle);
            LowRule = (EAIFuzzyRuleType) enumRuleValues[selIndex];

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Same pattern as the low column, for MidPeak and MidRule, with the popup placed under the
        /// middle column.
        /// </summary>
        private void DrawMidFuzzyElement() {
            int selIndex = enumRuleValues.IndexOf((int) MidRule);

            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.BeginHorizontal();
            GUILayout.Label("MidPeak");
            MidPeak = RTEditorGUI.FloatField(GUIContent.none, MidPeak);
            GUILayout.EndHorizontal();

            GUIContent[] menuList = new GUIContent[enumRuleNames.Count];
            for (int i = 0; i < enumRuleNames.Count; ++i)
                menuList[i] = new GUIContent(enumRuleNames[i]);

            GUILayout.Space(35);
            selIndex = MidRulePopup.List(new Rect(158, 55, 90, 20),
                enumRuleNames[selIndex],
                menuList, listStyle);
            MidRule = (EAIFuzzyRuleType) enumRuleValues[selIndex];
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Same pattern as the low column, for HighPeak and HighRule, with the popup placed under
        /// the right column.
        /// </summary>
        private void DrawHighFuzzyElement() {
            int selIndex = enumRuleValues.IndexOf((int) HighRule);

            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.BeginHorizontal();
            GUILayout.Label("HighPeak");
            HighPeak = RTEditorGUI.FloatField(GUIContent.none, HighPeak);
            GUILayout.EndHorizontal();

            GUIContent[] menuList = new GUIContent[enumRuleNames.Count];
            for (int i = 0; i < enumRuleNames.Count; ++i)
                menuList[i] = new GUIContent(enumRuleNames[i]);

            GUILayout.Space(35);
            selIndex = HighRulePopup.List(new Rect(280, 55, 90, 20),
                enumRuleNames[selIndex],
                menuList, listStyle);
            HighRule = (EAIFuzzyRuleType) enumRuleValues[selIndex];

            GUILayout.EndVertical();

        }

        /// <summary>
        /// Region selector for the node types whose Evaluate methods read SelectedRegion.
        /// SelectedRegion must be a defined ERegion value for its index lookup to work.
        /// </summary>
        private void DrawRegionToEvaluate() {
            List<int> enumRegionValues = Enum.GetValues(typeof(ERegion)).Cast<int>().ToList();
            List<string> enumRegionNames = Enum.GetNames(typeof(ERegion)).ToList();

            int selIndex = enumRegionValues.IndexOf((int) SelectedRegion);

            // Only these two node types consult SelectedRegion; for other types the popup is not
            // drawn and the stored value is left as it is.
            if (AIFuzzyNodeType == EAIFuzzyNodeType.EvaluateCloseChance ||
                AIFuzzyNodeType == EAIFuzzyNodeType.EvaluateNumberOfMeepleByRegion) {
                GUIContent[] menuList = new GUIContent[enumRegionNames.Count];
                for (int i = 0; i < enumRegionNames.Count; ++i)
                    menuList[i] = new GUIContent(enumRegionNames[i]);

                GUILayout.Space(35);
                selIndex = m_SelectectedRegionPopup.List(new Rect(235, 150, 150, 20),
                    enumRegionNames[selIndex],
                    menuList, listStyle);
                SelectedRegion = (ERegion) enumRegionValues[selIndex];
            }
        }

        #region Execute Node Fonction
        /// <summary>
        /// Clears every per-run value, so confidences and memberships from an earlier action or
        /// node never carry into this evaluation.
        /// </summary>
        private void Init() {
            VeryUndesirableConfidence = 0f;
            UndesirableConfidence = 0f;
            DesirableConfidence = 0f;
            VeryDesirableConfidence = 0f;
            FuzzyHigh = 0f;
            FuzzyMid = 0f;
            FuzzyLow = 0f;
            customWeight = 1f;
            skipSetconfidence = false;
        }

        /// <summary>
        /// Init must run first because the Evaluate methods and SetConfidentialValue build on
        /// zeroed state.
        /// </summary>
        private void ExecuteAction() {
            Init();
            // Cases that only break leave all memberships at zero, so the later
            // SetConfidentialValue records nothing for them.
            switch (AIFuzzyNodeType) {
                case EAIFuzzyNodeType.EvaluateScoreForThisAction:
                    EvaluateScoreForThisAction();
                    break;
                case EAIFuzzyNodeType.EvaluateCalculatedScore:
                    break;
                case EAIFuzzyNodeType.EvaluateMeepleLeft:
                    break;
                case EAIFuzzyNodeType.EvaluateCloseChance:
                    EvaluateCloseChance();
                    break;
                case EAIFuzzyNodeType.EvaluateClosingValue:
                    break;
                case EAIFuzzyNodeType.EvaluateNumberTurnLeft:
                    break;
                case EAIFuzzyNodeType.EvaluateMergeOpponentFeature:
                    break;
                case EAIFuzzyNodeType.EvaluatePotentelScoreToMerge:
                    break;
                case EAIFuzzyNodeType.EvaluateNumberOfClosingCastleOnField:
                    break;
                case EAIFuzzyNodeType.EvaluateDistenceFromRoad:
                    break;
                case EAIFuzzyNodeType.EvaluateDistenceFromCastle:
                    break;
                case EAIFuzzyNodeType.EvaluatePotentielPointForNotOwnedField:
                    break;
                case EAIFuzzyNodeType.EvaluateNumberOfMeepleByRegion:
                    EvaluateNumberOfMeepleByRegion();
                    break;
                case EAIFuzzyNodeType.EvaluateWillReturnMeeple:
                    break;
                case EAIFuzzyNodeType.EvaluateToKeepMeepleForLastRound:
                    EvaluateToKeepMeepleForLastRound();
                    break;
                case EAIFuzzyNodeType.EvaluateLiberty:
                    break;
                case EAIFuzzyNodeType.EvaluatePlayingLastMeeple:
                    break;
                case EAIFuzzyNodeType.EvaluatePlayAbbeyMeeple:
                    EvaluatePlayAbbeyMeeple();
                    break;
                case EAIFuzzyNodeType.EvaluateTakeBackAbbot:
                    EvaluateTakeBackAbbot();
                    break;
                case EAIFuzzyNodeType.EvaluateChanceToCloseOwnCathedral:
                    EvaluateChanceToCloseOwnCathedral();
                    break;
                case EAIFuzzyNodeType.EvaluateChanceToCloseOthersCathedral:
                    EvaluateChanceToCloseOthersCathedral();
                    break;
                case EAIFuzzyNodeType.EvaluateChanceToCloseOwnInn:
                    EvaluateChanceToCloseOwnInn();
                    break;
                case EAIFuzzyNodeType.EvaluateChanceToCloseOthersInn:
                    EvaluateChanceToCloseOthersInn();
                    break;
                case EAIFuzzyNodeType.EvaluatePointGivingToOhters:
                    break;
                case EAIFuzzyNodeType.EvaluatePlayBigMeeple:
                    EvaluatePlayBigMeeple();
                    break;
                case EAIFuzzyNodeType.EvaluatePlayPigMeeple:
                    EvaluatePlayPigMeeple();
                    break;
                case EAIFuzzyNodeType.EvaluatePlayBuilderMeeple:
                    EvaluatePlayBuilderMeeple();
                    break;
                case EAIFuzzyNodeType.EvaluatePlayOnBuilderRegion:
                    EvaluatePlayOnBuilderRegion();
                    break;
                case EAIFuzzyNodeType.EvaluateScoreGainForAttacks:
                    EvaluateScoreGainForAttacks();
                    break;
                case EAIFuzzyNodeType.EvaluateMeepleGainForAttacks:
                    break;
                case EAIFuzzyNodeType.EvaluateScore:
                    EvaluateScore();
                    break;
                case EAIFuzzyNodeType.EvaluateLeadersScore:
                    EvaluateLeadersScore();
                    break;
                case EAIFuzzyNodeType.EvaluateOthersScore:
                    EvaluateOthersScore();
                    break;
                case EAIFuzzyNodeType.EvaluateLoosersScore:
                    EvaluateLoosersScore();
                    break;
                case EAIFuzzyNodeType.EvaluatePotentielPointGain:
                    EvaluatePotentielPointGain();
                    break;
                case EAIFuzzyNodeType.EvaluateLeadersPotentiel:
                    EvaluateLeadersPotentiel();
                    break;
                case EAIFuzzyNodeType.EvaluateLoosersPotentiel:
                    EvaluateLoosersPotentiel();
                    break;
                case EAIFuzzyNodeType.EvaluateOthersPotentiel:
                    EvaluateOthersPotentiel();
                    break;
                case EAIFuzzyNodeType.EvaluateFreePosFeature:
                    EvaluateFreePosFeature();
                    break;
                case EAIFuzzyNodeType.EvaluateAttackAnchorChance:
                    EvaluateAttackAnchorChance();
                    break;
                case EAIFuzzyNodeType.EvaluateLeadersAttackAnchorChance:
                    EvaluateLeadersAttackAnchorChance();
                    break;
                case EAIFuzzyNodeType.EvaluateLoosersAttackAnchorChance:
                    EvaluateLoosersAttackAnchorChance();
                    break;
                case EAIFuzzyNodeType.EvaluateOthersAttackAnchorChance:
                    EvaluateOthersAttackAnchorChance();
                    break;
                case EAIFuzzyNodeType.EvaluateTakeBackMeeple:
                    EvaluateTakeBackMeeple();
                    break;
                case EAIFuzzyNodeType.EvaluateLeadersMttc:
                    EvaluateLeadersMttc();
                    break;
                case EAIFuzzyNodeType.EvaluateLoosersMttc:
                    EvaluateLoosersMttc();
                    break;
                case EAIFuzzyNodeType.EvaluateOthersMttc:
                    EvaluateOthersMttc();
                    break;
                case EAIFuzzyNodeType.EvaluateCollectWine:
                    EvaluateCollectWine();
                    break;
                case EAIFuzzyNodeType.EvaluateCollectGrain:
                    EvaluateCollectGrain();
                    break;
                case EAIFuzzyNodeType.EvaluateCollectCloth:
                    EvaluateCollectCloth();
                    break;
                case EAIFuzzyNodeType.EvaluateUnclaimRegion:
                    EvaluateUnclaimRegion();
                    break;
                case EAIFuzzyNodeType.EvaluateTakeBackMeepleLeaders:
                    EvaluateTakeBackMeepleLeaders();
                    break;
                case EAIFuzzyNodeType.EvaluateTakeBackMeepleLoosers:
                    EvaluateTakeBackMeepleLoosers();
                    break;
                case EAIFuzzyNodeType.EvaluateTakeBackMeepleOthers:
                    EvaluateTakeBackMeepleOthers();
                    break;
                case EAIFuzzyNodeType.EvaluateMeepleLost:
                    EvaluateMeepleLost();
                    break;
                case EAIFuzzyNodeType.EvaluateMeepleLostLeaders:
                    EvaluateMeepleLostLeaders();
                    break;
                case EAIFuzzyNodeType.EvaluateMeepleLostLoosers:
                    EvaluateMeepleLostLoosers();
                    break;
                case EAIFuzzyNodeType.EvaluateMeepleLostOthers:
                    EvaluateMeepleLostOthers();
                    break;
                case EAIFuzzyNodeType.EvaluatePlayFairy:
                    EvaluatePlayFairy();
                    break;
                case EAIFuzzyNodeType.EvaluateDistanceFromDragon:
                    EvaluateDistanceFromDragon();
                    break;
                case EAIFuzzyNodeType.EvaluateDistanceFromDragonLeaders:
                    EvaluateDistanceFromDragonLeaders();
                    break;
                case EAIFuzzyNodeType.EvaluateDistanceFromDragonOthers:
                    EvaluateDistanceFromDragonOthers();
                    break;
                case EAIFuzzyNodeType.EvaluateDistanceFromDragonLoosers:
                    EvaluateDistanceFromDragonLoosers();
                    break;

            }

            // Per-player loops set the flag after recording each player. If their dictionary is
            // empty, the flag stays false and this call finds zero memberships, so nothing is
            // added.
            if (!skipSetconfidence)
                SetConfidentialValue();

        }
        #region Shared
        /// <summary>
        /// Runs only when the PrincessAndDragon flag is set and either a dragon is on the board or
        /// the current tile is a volcano; the input is the value precomputed for the AI player in
        /// MeeplesValueVsDragonPos.
        /// </summary>
        private void EvaluateDistanceFromDragon() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon)) {
                if (AICanvasProxy.Board.m_Dragon != null ||
                    AICanvasProxy.Board.CurrentTileData.SpecialTileType == ETileSpecialType.Volcano) {
                    Fuzzify(AICanvasProxy.BoardDataByAction.MeeplesValueVsDragonPos[AICanvasProxy.AIPlayer]);
                }
            }
        }

        /// <summary>
        /// Looks up the value precomputed for one player in the by-action board data.
        /// </summary>
        private float CalculateDistanceFromDragonRatio(CarcPlayer player) {
            var ratio = AICanvasProxy.BoardDataByAction.MeeplesValueVsDragonPos[player];
            return ratio;
        }

        /// <summary>
        /// Shared per-player loop. For each weighted player it sets customWeight, fuzzifies that
        /// player's value and records confidences at once. The confidence fields are not reset
        /// between players, so with membership 1, weights 0.5 and then 0.2 both record 0.5.
        /// </summary>
        private void EvaluateDistanceFromDragonOthers(Dictionary<AsmodeePlayer, float> othersRatio) {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon)) {
                foreach (CarcPlayer player in othersRatio.Keys) {
                    customWeight = othersRatio[player];
                    Fuzzify(CalculateDistanceFromDragonRatio(player));
                    skipSetconfidence = true;
                    SetConfidentialValue();
                }
            }
        }

        /// <summary>
        /// Applies the dragon-distance loop to the players weighted by _WeightLeadersScoreByPlayer.
        /// </summary>
        private void EvaluateDistanceFromDragonLeaders() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon)) {
                var boardData = AICanvasProxy.BoardDataByAction;
                var othersRatio = boardData._WeightLeadersScoreByPlayer;
                EvaluateDistanceFromDragonOthers(othersRatio);
            }
        }

        /// <summary>
        /// Applies the dragon-distance loop to the players weighted by _WeightLoosersScoreByPlayer.
        /// </summary>
        private void EvaluateDistanceFromDragonLoosers() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon)) {
                var boardData = AICanvasProxy.BoardDataByAction;
                var othersRatio = boardData._WeightLoosersScoreByPlayer;
                EvaluateDistanceFromDragonOthers(othersRatio);
            }
        }

        /// <summary>
        /// Applies the dragon-distance loop to the players weighted by _WeightNeutralScoreByPlayer.
        /// </summary>
        private void EvaluateDistanceFromDragonOthers() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon)) {
                var boardData = AICanvasProxy.BoardDataByAction;
                var othersRatio = boardData._WeightNeutralScoreByPlayer;
                EvaluateDistanceFromDragonOthers(othersRatio);
            }
        }

        /// <summary>
        /// Feeds a fixed input of 1 when the action places a fairy, so the peaks and rules alone
        /// decide how a fairy placement is scored.
        /// </summary>
        private void EvaluatePlayFairy() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.PrincessAndDragon)) {
                var action = AICanvasProxy.CurrentAction;
                if (action.MeepleData != null && action.MeepleData.MeepleType == EMeepleType.Fairy) {
                    Fuzzify(1);
                }
            }
        }

        /// <summary>
        /// Returns the meeple-lost value for one player from the by-action board data.
        /// </summary>
        private float CalculateMeeplesLostRatio(CarcPlayer player) {
            var ratio = AICanvasProxy.BoardDataByAction.GetMeepleLost(player);
            return ratio;
        }

        /// <summary>
        /// Skipped in the last turns; otherwise fuzzifies the AI player's meeple-lost value.
        /// </summary>
        private void EvaluateMeepleLost() {
            if (TheLastsTurns())
                return;

            var meepleCount = CalculateMeeplesLostRatio(AICanvasProxy.AIPlayer);
            Fuzzify( meepleCount);
        }

        /// <summary>
        /// Per-player loop with the same weighting and recording pattern as the dragon-distance
        /// loop, applied to meeple-lost values.
        /// </summary>
        private void EvaluateMeepleLostOthers(Dictionary<AsmodeePlayer, float> othersRatio) {
            foreach (CarcPlayer player in othersRatio.Keys) {
                customWeight = othersRatio[player];
                Fuzzify(CalculateMeeplesLostRatio(player));
                skipSetconfidence = true;
                SetConfidentialValue();
            }
        }

        /// <summary>
        /// The leaders, loosers and others variants below differ only in which weight dictionary
        /// they pass to the shared loop.
        /// </summary>
        private void EvaluateMeepleLostLeaders() {
            if (TheLastsTurns())
                return;
            var bd = AICanvasProxy.BoardDataByAction;
            var othersRatio = bd._WeightLeadersScoreByPlayer;
            EvaluateMeepleLostOthers(othersRatio);
        }

        private void EvaluateMeepleLostLoosers() {
            if (TheLastsTurns())
                return;
            var bd = AICanvasProxy.BoardDataByAction;
            var othersRatio = bd._WeightLoosersScoreByPlayer;
            EvaluateMeepleLostOthers(othersRatio);
        }

        private void EvaluateMeepleLostOthers() {
            if (TheLastsTurns())
                return;
            var bd = AICanvasProxy.BoardDataByAction;
            var othersRatio = bd._WeightNeutralScoreByPlayer;
            EvaluateMeepleLostOthers(othersRatio);
        }

        /// <summary>
        /// The three resource wrappers gate on TradersAndBuilders and pass their resource to
        /// EvaluateCollectGoods, which checks the same flag again.
        /// </summary>
        private void EvaluateCollectCloth() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders) == false)
                return;
            EvaluateCollectGoods(ETradersResources.Cloth);
        }

        private void EvaluateCollectGrain() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders) == false)
                return;
            EvaluateCollectGoods(ETradersResources.Grain);
        }

        private void EvaluateCollectWine() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders) == false)
                return;
            EvaluateCollectGoods(ETradersResources.Wine);
        }

        /// <summary>
        /// Input is the share of the dominance threshold reached once this action's collected goods
        /// are added, clamped to 0..1. For example, holding 2, collecting 3 with 10 needed gives
        /// 0.5. numForCollecting ends up holding the count from the last newly closed castle in
        /// iteration order, and a zero count skips fuzzifying.
        /// </summary>
        private void EvaluateCollectGoods(ETradersResources resource) {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders) == false)
                return;
            var numOfResource = AICanvasProxy.AIPlayer.NumberOfEachResource[resource];
            var numToBeDominant = AICanvasProxy.ResourceNeededToBeDominat(resource, AICanvasProxy.Board);
            var numForCollecting = 0;
            foreach (CastleRegion cr in AICanvasProxy.NewlyClosedCastleRegion) {
                numForCollecting = cr.GetNumberOfCastleResources(resource);
            }
            if (numForCollecting != 0) {
                // Both operands are cast to float, so the ratio is not truncated by integer
                // division.
                Fuzzify(Mathf.Clamp01((float) (numOfResource + numForCollecting) / (float) numToBeDominant));
            }
        }

        #endregion Shared
        /// <summary>
        /// Skipped in the last turns and for actions that remove a meeple; otherwise the input is
        /// UnOccupidePotentiel from the by-action board data.
        /// </summary>
        private void EvaluateUnclaimRegion() {
            if (TheLastsTurns())
                return;
            if (AICanvasProxy.CurrentAction.RemoveMeeple)
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            Fuzzify(boardData.UnOccupidePotentiel);
        }

        /// <summary>
        /// Skipped in the last turns; the input is the AI player's value from
        /// GetAttackAncoreChance.
        /// </summary>
        private void EvaluateAttackAnchorChance() {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            var attackchange = boardData.GetAttackAncoreChance(AICanvasProxy.AIPlayer);
            Fuzzify(attackchange);
        }

        /// <summary>
        /// The leaders, loosers and others variants differ only in the weight dictionary they pass
        /// on.
        /// </summary>
        private void EvaluateLeadersAttackAnchorChance() {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightLeadersScoreByPlayer;
            EvaluateOthersAttackAnchorChance(othersRatio);
        }

        private void EvaluateLoosersAttackAnchorChance() {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightLoosersScoreByPlayer;
            EvaluateOthersAttackAnchorChance(othersRatio);
        }

        private void EvaluateOthersAttackAnchorChance() {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightNeutralScoreByPlayer;
            EvaluateOthersAttackAnchorChance(othersRatio);
        }

        /// <summary>
        /// Per-player loop over GetAttackAncoreChance values; customWeight is set before recording,
        /// so each player's memberships are scaled by that player's weight.
        /// </summary>
        private void EvaluateOthersAttackAnchorChance(Dictionary<AsmodeePlayer, float> othersRatio) {
            var boardData = AICanvasProxy.BoardDataByAction;
            foreach (AsmodeePlayer player in othersRatio.Keys) {
                var ratio = boardData.GetAttackAncoreChance(player);
                customWeight = othersRatio[player];
                Fuzzify(ratio);
                skipSetconfidence = true;
                SetConfidentialValue();
            }
        }

        /// <summary>
        /// Counts the weighted meeples the player gets back from castle, road and abbey regions
        /// closed by the action. Followers count 1, big followers 2, builders 3 and other types 0.
        /// The count starts at -1 when the action places a meeple, so placing one and closing a
        /// road holding one follower and a castle holding one big follower gives -1+1+2=2.
        /// </summary>
        private int GetMeepleTakeBackByAction(CarcPlayer player) {
            int meepleTakeBack = (AICanvasProxy.CurrentAction.MeepleData != null) ? -1 : 0; //si l'action utilise un meeple ne pas le compter
            foreach (Region region in AICanvasProxy.ClosedRegionsByAction) {
                if (region is CastleRegion || region is RoadRegion || region is AbbeyRegion) {
                    foreach (MeepleData meepleData in region._Meeples) {
                        if (meepleData.Owner == player) {
                            int meeplesWeight = 0;
                            switch (meepleData.MeepleType) {
                                case EMeepleType.Follower:
                                    meeplesWeight = 1;
                                    break;
                                case EMeepleType.BigFollower:
                                    meeplesWeight = 2;
                                    break;
                                case EMeepleType.Builder:
                                    meeplesWeight = 3;
                                    break;
                            }
                            meepleTakeBack = meepleTakeBack + meeplesWeight;
                        }
                    }
                }
            }

            return meepleTakeBack;
        }

        /// <summary>
        /// Considered only outside the last turns and when the AI gets meeples back. TryGetValue
        /// leaves a missing type at its default value.
        /// </summary>
        private void EvaluateTakeBackMeeple() {
            if (TheLastsTurns())
                return;
           
            var selfMeepleTakeBack = GetMeepleTakeBackByAction(AICanvasProxy.AIPlayer);
            if (selfMeepleTakeBack > 0) {
                MeepleQuantity regularMeepleLeft;
                AICanvasProxy.AIPlayer.MeeplesLeft.TryGetValue(EMeepleType.Follower, out regularMeepleLeft);
                MeepleQuantity bigMeepleLeft;
                AICanvasProxy.AIPlayer.MeeplesLeft.TryGetValue(EMeepleType.BigFollower, out bigMeepleLeft);
                int assimMeepleLeft = (int) regularMeepleLeft + (int) bigMeepleLeft;
                if (AICanvasProxy.CurrentAction.MeepleSlot != null) {
                    //pour pas compter les meeples posés
                    MeepleData placedMeeple = AICanvasProxy.CurrentAction.MeepleData;
                    foreach (Region region in AICanvasProxy.NewlyOwnedRegions) {
                        if (AICanvasProxy.ClosedRegionsByAction.Contains(region)) {
                            if (region._Meeples.Contains(placedMeeple))
                                break;
                        }
                    }
                }
                //si le nb de tours restants est superieur aux meeples disponibles,
                //    le callcul de points change

                var NumberTurnWillPlayWith = AICanvasProxy.NbrTurnByPlayer;
                // Fuzzifies only when the AI has more turns left than followers plus big
                // followers. For example, 3 left, 2 returned and 5 turns give an input of 1.
                if (NumberTurnWillPlayWith > assimMeepleLeft)
                    Fuzzify(assimMeepleLeft - selfMeepleTakeBack);
            }
        }

        private void EvaluateTakeBackMeepleLeaders() {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightLeadersScoreByPlayer;
            EvaluateTakeBackMeepleOthers(othersRatio);
        }

        private void EvaluateTakeBackMeepleLoosers() {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightLoosersScoreByPlayer;
            EvaluateTakeBackMeepleOthers(othersRatio);
        }

        private void EvaluateTakeBackMeepleOthers() {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightNeutralScoreByPlayer;
            EvaluateTakeBackMeepleOthers(othersRatio);
        }

        /// <summary>
        /// Same calculation as the AI version for each weighted player, recording confidences only
        /// for players whose turns left exceed their follower plus big-follower count.
        /// </summary>
        private void EvaluateTakeBackMeepleOthers(Dictionary<AsmodeePlayer, float> othersRatio) {
            if (TheLastsTurns())
                return;
            foreach (CarcPlayer player in othersRatio.Keys) {
                var meepleTakeBack = GetMeepleTakeBackByAction(player);
                if (meepleTakeBack > 0) {
                    MeepleQuantity regularMeepleLeft;
                    player.MeeplesLeft.TryGetValue(EMeepleType.Follower, out regularMeepleLeft);
                    MeepleQuantity bigMeepleLeft;
                    player.MeeplesLeft.TryGetValue(EMeepleType.BigFollower, out bigMeepleLeft);
                    int assimMeepleLeft = (int) regularMeepleLeft + (int) bigMeepleLeft;
                    //si le nb de tours restants est superieur aux meeples disponibles,
                    //    le callcul de points change
                    if (AICanvasProxy.NbrTurnByPlayer > assimMeepleLeft) {
                        customWeight = othersRatio[player];
                        Fuzzify(assimMeepleLeft - meepleTakeBack);
                        skipSetconfidence = true;
                        SetConfidentialValue();
                    }

                }
            }
        }

        /// <summary>
        /// Skipped in the last turns; the input is the AI player's value from GetMTTCByPlayer.
        /// </summary>
        private void EvaluateFreePosFeature() {
            if (TheLastsTurns())
                return;

            var boardData = AICanvasProxy.BoardDataByAction;
            var freePos = boardData.GetMTTCByPlayer(AICanvasProxy.AIPlayer);

            Fuzzify(freePos);
        }

        /// <summary>
        /// The leaders, others and loosers variants pass their weight dictionaries to
        /// EvaluateMttcOthers.
        /// </summary>
        private void EvaluateLeadersMttc() {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightLeadersScoreByPlayer;
            EvaluateMttcOthers(othersRatio);
        }

        private void EvaluateOthersMttc() {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightNeutralScoreByPlayer;
            EvaluateMttcOthers(othersRatio);
        }

        private void EvaluateLoosersMttc() {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightLoosersScoreByPlayer;
            EvaluateMttcOthers(othersRatio);
        }

        /// <summary>
        /// Per-player loop over GetMTTCByPlayer values, using the shared weighting and recording
        /// pattern.
        /// </summary>
        private void EvaluateMttcOthers(Dictionary<AsmodeePlayer, float> othersRatio) {
            if (TheLastsTurns())
                return;
            var boardData = AICanvasProxy.BoardDataByAction;
            foreach (AsmodeePlayer player in othersRatio.Keys) {
                var mttc = boardData.GetMTTCByPlayer(player);
                customWeight = othersRatio[player];
                Fuzzify(mttc);
                skipSetconfidence = true;
                SetConfidentialValue();
            }
        }

        /// <summary>
        /// Measures how the AI's standing changes with the action. Standing is the gap to the
        /// leader when behind, or the margin over the second-best score when at or above the
        /// leader. For example, AI 20 vs leader 30 before gives -10; AI 35 as leader vs second 30
        /// after gives 5; the input is 15.
        /// </summary>
        private void EvaluateScore() {
            var pointBeforeAction = AICanvasProxy.BoardDataBefore;
            float scoreBefore = pointBeforeAction.GetPoint(AICanvasProxy.AIPlayer);
            var valueBefore = scoreBefore - pointBeforeAction.LeaderScore;
            if (scoreBefore >= pointBeforeAction.LeaderScore) {
                valueBefore = scoreBefore - pointBeforeAction.SecondBestScore;
            }

            var pointByAction = AICanvasProxy.BoardDataByAction;
            float scoreByAction = pointByAction.GetPoint(AICanvasProxy.AIPlayer);
            var valueByAction = scoreByAction - pointByAction.LeaderScore;
            if (scoreByAction >= pointByAction.LeaderScore) {
                valueByAction = scoreByAction - pointByAction.SecondBestScore;
            }

            var gap = valueByAction - valueBefore;
            Fuzzify(gap);
        }

        /// <summary>
        /// Applies the score comparison to the players in _WeightLeadersScoreByPlayer; the others
        /// and loosers variants below use the neutral and loosers dictionaries.
        /// </summary>
        private void EvaluateLeadersScore() {

            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightLeadersScoreByPlayer;
            EvaluateOthersScore(othersRatio);
        }

        private void EvaluateOthersScore() {
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightNeutralScoreByPlayer;
            EvaluateOthersScore(othersRatio);
        }

        private void EvaluateLoosersScore() {
            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightLoosersScoreByPlayer;
            EvaluateOthersScore(othersRatio);
        }

        /// <summary>
        /// For each weighted player, the input is the change in that player's lead over the AI. For
        /// example, an unchanged other player at 10 with the AI going from 12 to 18 gives
        /// (10-18)-(10-12) = -6.
        /// </summary>
        private void EvaluateOthersScore(Dictionary<AsmodeePlayer, float> othersRatio) {
            var boardDataByAction = AICanvasProxy.BoardDataByAction;
            var boardDataBefore = AICanvasProxy.BoardDataBefore;
            float scoreByAction = boardDataByAction.GetPoint(AICanvasProxy.AIPlayer);
            float scoreBefore = boardDataBefore.GetPoint(AICanvasProxy.AIPlayer);
            foreach (AsmodeePlayer player in othersRatio.Keys) {
                var valueByAction = boardDataByAction.GetPoint(player);
                var valueBefore = boardDataBefore.GetPoint(player);

                if (othersRatio.ContainsKey(player)) {
                    customWeight = othersRatio[player];
                }
                Fuzzify(valueByAction - scoreByAction - (valueBefore - scoreBefore));
                skipSetconfidence = true;
                SetConfidentialValue();
            }
        }

        /// <summary>
        /// Potential-points version of EvaluateScore; skipped when NbrTurnByPlayer is at most 1,
        /// and otherwise it uses the leader and second-best potential scores.
        /// </summary>
        private void EvaluatePotentielPointGain() {
            if (AICanvasProxy.NbrTurnByPlayer <= 1)
                return;

            var pointBeforeAction = AICanvasProxy.BoardDataBefore;
            float scoreBefore = pointBeforeAction.GetPotentielPoint(AICanvasProxy.AIPlayer);
            var valueBefore = scoreBefore - pointBeforeAction.LeaderPotentielScore;
            if (scoreBefore >= pointBeforeAction.LeaderPotentielScore) {
                valueBefore = scoreBefore - pointBeforeAction.SecondBestPotentielScore;
            }


            var pointByAction = AICanvasProxy.BoardDataByAction;
            float scoreByAction = pointByAction.GetPotentielPoint(AICanvasProxy.AIPlayer);
            var valueByAction = scoreByAction - pointByAction.LeaderPotentielScore;
            if (scoreByAction >= pointByAction.LeaderPotentielScore) {
                valueByAction = scoreByAction - pointByAction.SecondBestPotentielScore;
            }


            var gap = valueByAction - valueBefore;
            Fuzzify(gap);
        }

        /// <summary>
        /// Potential-points variants for the leaders, others and loosers; each is skipped when
        /// NbrTurnByPlayer is at most 1.
        /// </summary>
        private void EvaluateLeadersPotentiel() {
            if (AICanvasProxy.NbrTurnByPlayer <= 1)
                return;

            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightLeadersScoreByPlayer;
            EvaluateOthersPotentiel(othersRatio);
        }

        private void EvaluateOthersPotentiel() {
            if (AICanvasProxy.NbrTurnByPlayer <= 1)
                return;

            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightNeutralScoreByPlayer;
            EvaluateOthersPotentiel(othersRatio);
        }

        private void EvaluateLoosersPotentiel() {

            if (AICanvasProxy.NbrTurnByPlayer <= 1)
                return;

            var boardData = AICanvasProxy.BoardDataByAction;
            var othersRatio = boardData._WeightLoosersScoreByPlayer;
            EvaluateOthersPotentiel(othersRatio);
        }

        /// <summary>
        /// For each weighted player, the input is the change in (their potential minus the AI's
        /// potential) caused by the action.
        /// </summary>
        private void EvaluateOthersPotentiel(Dictionary<AsmodeePlayer, float> othersRatio) {
            if (AICanvasProxy.NbrTurnByPlayer <= 1)
                return;

            var boardDataByAction = AICanvasProxy.BoardDataByAction;
            var boardDataBefore = AICanvasProxy.BoardDataBefore;
            float scoreByAction = boardDataByAction.GetPotentielPoint(AICanvasProxy.AIPlayer);
            float scoreBefore = boardDataBefore.GetPotentielPoint(AICanvasProxy.AIPlayer);
            foreach (AsmodeePlayer player in othersRatio.Keys) {
                var valueByAction = boardDataByAction.GetPotentielPoint(player);
                var valueBefore = boardDataBefore.GetPotentielPoint(player);

                if (othersRatio.ContainsKey(player)) {
                    customWeight = othersRatio[player];
                }
                var potValueByAction = valueByAction - scoreByAction;
                var potValueBefore = valueBefore - scoreBefore;
                var gap = potValueByAction - potValueBefore;
                Fuzzify(gap);
                skipSetconfidence = true;
                SetConfidentialValue();
            }
        }

        /// <summary>
        /// Skipped when NbrTurnByPlayer is at most 1. For each attack involving the AI, and each
        /// other player in it, the input is the AI's score gain minus that player's gain, scaled by
        /// the chance that a matching tile is drawn this round.
        /// </summary>
        private void EvaluateScoreGainForAttacks() {
            if (AICanvasProxy.NbrTurnByPlayer <= 1)
                return;
            var infoAttack = AICanvasProxy.InfoAttack;
            var count = infoAttack.Count;
            if (count > 0) {
                for (int i = 0; i < count; ++i) {
                    var attackdata = infoAttack[i];
                    if (attackdata.ScoreGainByPlayer.ContainsKey(AICanvasProxy.AIPlayer))
                    {
                        var scoreGain = attackdata.ScoreGainByPlayer[AICanvasProxy.AIPlayer];
                        foreach (CarcPlayer player in attackdata.ScoreGainByPlayer.Keys)
                        {
                            if (player != AICanvasProxy.AIPlayer)
                            {
                                //Calcul chance de posé le bon cote (bête grp)
                                var chanceToPlaced = 0f;
                                var numOfTileSimilar = attackdata.NumberOfTilesMatchingToAttack;
                                var tileleft =
                                    MonoSingleton<GameManager>.Instance.Game.Board.TileLeftCount;
                                // Tiles drawn per round are the tiles left divided by the player
                                // count, for example 20 tiles and 4 players give 5.
                                var numsOfPickedARound =
                                    tileleft / MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount;
                                var combinationAll =
                                    MathUtil.Combinaison(tileleft, numsOfPickedARound);
                                var combinaisonWithMatchingTileRemove =
                                    MathUtil.Combinaison(tileleft - numOfTileSimilar, numsOfPickedARound);
                                if (combinationAll == 0)
                                {
                                    chanceToPlaced = 0f;
                                }
                                // One minus the share of hands of that size holding no matching
                                // tile. With 20 tiles, 5 picks and 2 matching tiles:
                                // (15504-8568)/15504 ≈ 0.447.
                                chanceToPlaced = (float) (combinationAll - combinaisonWithMatchingTileRemove) /
                                                 combinationAll;

                                var scoreGainByPlayer =
                                    (scoreGain - attackdata.ScoreGainByPlayer[player]) * chanceToPlaced;
                                if (scoreGainByPlayer != 0)
                                    Fuzzify(scoreGainByPlayer);
                                // Splits the weight evenly over every opponent in every attack;
                                // for example, 3 players in an attack and 2 attacks give
                                // 1/((3-1)*2) = 0.25.
                                customWeight = 1.0f / ((attackdata.ScoreGainByPlayer.Count - 1) * count);
                                skipSetconfidence = true;
                                SetConfidentialValue();
                            }
                        }
                    }
                }
            }
        }

       

        /// <summary>
        /// Gated on the River flag. Scans root regions for the first open castle with a cathedral
        /// that the AI owns and whose chance to close is at least 0.05 before the action or 0.15
        /// after it; it fuzzifies the after-action chance and stops.
        /// </summary>
        private void EvaluateChanceToCloseOwnCathedral() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.River) == false)
                return;
            var allcastleRegion = AICanvasProxy.AllRootRegions;
            foreach (Region castleRegion in allcastleRegion) {
                var chanceBeforeAction = AICanvasProxy.BoardDataBefore.GetChanceToClose(castleRegion);
                var chanceByAction = AICanvasProxy.BoardDataByAction.GetChanceToClose(castleRegion);

                if (!castleRegion.IsRegionClosed() && castleRegion is CastleRegion &&
                    (castleRegion as CastleRegion).NumberOfCathedral >= 1 &&
                    castleRegion.GetRegionOwners().Contains(AICanvasProxy.AIPlayer))
                {
                    if (chanceBeforeAction >= 0.05f ||
                        chanceByAction >= 0.15f) {
                        Fuzzify(chanceByAction);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Looks at castle root regions with a cathedral that other players own and the AI does
        /// not. The first one meeting a 0.15 threshold ends the loop; it is fuzzified if still
        /// open, or if closed by this very action.
        /// </summary>
        private void EvaluateChanceToCloseOthersCathedral() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.River) == false)
                return;
            var allcastleRegion = AICanvasProxy.Board.BoardState.GetAllRootRegions(ERegion.Castle);
            foreach (CastleRegion castleRegion in allcastleRegion) {
                var chanceBeforeAction = AICanvasProxy.BoardDataBefore.GetChanceToClose(castleRegion);
                var chanceByAction = AICanvasProxy.BoardDataByAction.GetChanceToClose(castleRegion);

                if (castleRegion.NumberOfCathedral >= 1 &&
                    !castleRegion.GetRegionOwners().Contains(AICanvasProxy.AIPlayer) &&
                    castleRegion.GetRegionOwners().Count != 0)
                {
                    if (chanceBeforeAction >= 0.15f ||
                        chanceByAction >= 0.15f) {
                        if (!castleRegion.IsRegionClosed()) {
                            Fuzzify(chanceByAction);
                        }
                        else if (AICanvasProxy.ClosedRegionsByAction.Contains(castleRegion)) {
                            Fuzzify(chanceByAction);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Candidates are roads extended, regions created and roads closed by the action. The first
        /// inn road the AI owns ends the loop whether or not it meets the 0.15 thresholds.
        /// </summary>
        private void EvaluateChanceToCloseOwnInn() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.River) == false)
                return;
            var allFeatureChanged = new List<Region>();
            allFeatureChanged.AddRange(AICanvasProxy.NewlyExpendedRoadRegion);
            allFeatureChanged.AddRange(AICanvasProxy.NewlyCreatedRegion);
            allFeatureChanged.AddRange(AICanvasProxy.NewlyClosedRoadRegion);
            foreach (Region region in allFeatureChanged) {
                if (region is RoadRegion && (region as RoadRegion).NumberOnInns >= 1 &&
                    region.GetRegionOwners().Contains(AICanvasProxy.AIPlayer))
                    //est possede par l'AI
                {
                    var chanceBeforeAction = AICanvasProxy.BoardDataBefore.GetChanceToClose(region);
                    var chanceByAction = AICanvasProxy.BoardDataByAction.GetChanceToClose(region);
                    if (chanceBeforeAction >= 0.15f ||
                        chanceByAction >= 0.15f) {
                        Fuzzify(chanceByAction);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Same as the own-inn check, but for inn roads owned only by others; roads closed by the
        /// action are not included as candidates.
        /// </summary>
        private void EvaluateChanceToCloseOthersInn() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.River) == false)
                return;
            var allFeatureChanged = new List<Region>();
            allFeatureChanged.AddRange(AICanvasProxy.NewlyExpendedRoadRegion);
            allFeatureChanged.AddRange(AICanvasProxy.NewlyCreatedRegion);
            foreach (Region region in allFeatureChanged) {
                if (region is RoadRegion && (region as RoadRegion).NumberOnInns >= 1 &&
                    !region.GetRegionOwners().Contains(AICanvasProxy.AIPlayer) &&
                    region.GetRegionOwners().Count != 0)
                {
                    //n'est pas possede par l'AI et est possede par d'autres
                    var chanceBeforeAction = AICanvasProxy.BoardDataBefore.GetChanceToClose(region);
                    var chanceByAction = AICanvasProxy.BoardDataByAction.GetChanceToClose(region);
                    if (chanceBeforeAction >= 0.15f ||
                        chanceByAction >= 0.15f) {
                        Fuzzify(chanceByAction);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Applies only to actions that remove a meeple without placing one, while the AI has no
        /// abbot available but has one on the board. The input is the remaining garden/abbey tiles
        /// divided by the number of opponents, for example 6 tiles and 4 players give 2.
        /// </summary>
        private void EvaluateTakeBackAbbot() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Abbot) == false)
                return;
            if (AICanvasProxy.IsLastsTurns)
                return;
            var abbotLeft = AICanvasProxy.AIPlayer.HasMeepleTypeAvailable(EMeepleType.Abbot);
            if (!abbotLeft) {
                if (AICanvasProxy.AIAgent.MeepleSlotWithAbbot != null && AICanvasProxy.CurrentAction.RemoveMeeple) {
                    if (AICanvasProxy.CurrentAction.MeepleSlot == null) {
                        var playerCount = MonoSingleton<GameManager>.Instance.GameInfo.PlayersBySlotIndex.Count;
                        var remainingTileAbbbeyAndGarden = AICanvasProxy.GetRemainingGardenAbbeyTiles();
                        var chance = remainingTileAbbbeyAndGarden / (playerCount - 1);
                        Fuzzify(chance);
                    }
                }
            }
        }

        /// <summary>
        /// When the action places on an abbey or garden slot and the AI has an abbot left, this
        /// changes the action's meeple type to Abbot, a change that later nodes and the action
        /// itself will see, and then feeds a fixed input of 0.1.
        /// </summary>
        private void EvaluatePlayAbbeyMeeple() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.Abbot) == false)
                return;
            MeepleSlot aIMeepleSlot = AICanvasProxy.CurrentAction.MeepleSlot;
            if (aIMeepleSlot != null) {
                if (aIMeepleSlot.MeepleSlotType == EMeepleSlotType.Abbey ||
                    aIMeepleSlot.MeepleSlotType == EMeepleSlotType.Garden) {
                    if (AICanvasProxy.AIPlayer.MeeplesLeft.ContainsKey(EMeepleType.Abbot) &&
                        AICanvasProxy.AIPlayer.MeeplesLeft[EMeepleType.Abbot] > 0) {
                        //le meeple  dois etre un Abbot
                        AICanvasProxy.CurrentAction.MeepleData.MeepleType = EMeepleType.Abbot;
                        Fuzzify(0.1f);
                    }
                }
            }
        }

        /// <summary>
        /// For an added big follower in a newly owned region that the action does not close, it
        /// feeds an input of 0; if that region is attacked, it returns with nothing fuzzified.
        /// </summary>
        private void EvaluatePlayBigMeeple() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.River) == false)
                return;
            var score = 0f; //on ne gere pas les attaques
            AIPossibleAction action = AICanvasProxy.CurrentAction;
            if (action.MeepleSlot != null && action.MeepleData.MeepleType == EMeepleType.BigFollower &&
                !action.RemoveMeeple)
            {
                var regions = AICanvasProxy.NewlyOwnedRegions;
                foreach (Region region in regions) {
                    if (region.HasMeepleType(EMeepleType.BigFollower)) {
                        if (!AICanvasProxy.ClosedRegionsByAction.Contains(region)) {
                            if (region.AttackedRegion.Count > 0)
                                return;
                            Fuzzify(score);
                            break;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// For a pig placement, the input is the number of closed castles listed on the root field
        /// of the first extended field region holding a pig.
        /// </summary>
        private void EvaluatePlayPigMeeple() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders) == false)
                return;
            var score = 0.5f;
            var slot = AICanvasProxy.CurrentAction.MeepleSlot;
            var meepleData = (slot != null) ? AICanvasProxy.CurrentAction.MeepleData : null;
            var regions = AICanvasProxy.GetNewExtendedRegion(typeof(FieldRegion));
            if (slot != null && meepleData.MeepleType == EMeepleType.Pig) {
                foreach (Region region in regions) {
                    if (region.HasMeepleType(EMeepleType.Pig)) {
                        score = ((region as MergeableRegion).GetRootRegion() as FieldRegion)._ClosedCastle.Count;
                        Fuzzify(score);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Skipped in the last turns, on a double turn, or when the action places a builder;
        /// &amp;&amp; binds tighter than ||, so the builder test applies only when a slot exists.
        /// </summary>
        private void EvaluatePlayOnBuilderRegion() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders) == false)
                return;
            if (TheLastsTurns())
                return;
            if (AICanvasProxy.AIPlayer.HasDoubleTurn || AICanvasProxy.CurrentAction.MeepleSlot != null && AICanvasProxy.CurrentAction.MeepleData.MeepleType == EMeepleType.Builder) {
                return;
            }
            // Feeds an input of 1 when any road or castle region extended by the action holds the
            // AI's builder.
            var regions = AICanvasProxy.GetNewExtendedRegion(typeof(RoadRegion));
            regions.AddRange(AICanvasProxy.GetNewExtendedRegion(typeof(CastleRegion)));
            foreach (Region region in regions) {
                foreach (MeepleData meepleData in region._Meeples) {
                    if (meepleData.Owner == AICanvasProxy.AIPlayer && meepleData.MeepleType == EMeepleType.Builder) {
                        Fuzzify(1);
                        return;
                    } 
                }
            }
        }

        /// <summary>
        /// For a builder placement, the input is ChanceToClose of the first extended road or castle
        /// region that has a builder and is not closed by the action.
        /// </summary>
        private void EvaluatePlayBuilderMeeple() {
            if (MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag(EGameVersion.TradersAndBuilders) == false)
                return;
            //faut garder a l'esprit que l'on ne gere pas si le builder aura un double tour,
            //tres chercher a fair et pas beaucours de specificier pur le bot
            var slot = AICanvasProxy.CurrentAction.MeepleSlot;
            var meepleData = (slot != null) ? AICanvasProxy.CurrentAction.MeepleData : null;
            var regions = AICanvasProxy.GetNewExtendedRegion(typeof(RoadRegion));
            regions.AddRange(AICanvasProxy.GetNewExtendedRegion(typeof(CastleRegion)));
            if (slot != null && meepleData.MeepleType == EMeepleType.Builder) {
                foreach (Region region in regions) {
                    if (region.HasMeepleType(EMeepleType.Builder) &&
                        !AICanvasProxy.ClosedRegionsByAction.Contains(region)) {
                        Fuzzify(region.ChanceToClose());
                        break;
                    }
                }
            }
        }
       

        /// <summary>
        /// Sums ScoreOnboard over the AI-owned root regions touched by the action's tile and slot.
        /// It aborts if any of them is attacked or is closed and holds the placed meeple, and
        /// fuzzifies only when a meeple is placed.
        /// </summary>
        private void EvaluateScoreForThisAction() {

            if (TheLastsTurns())
                return;
            AIPossibleAction action = AICanvasProxy.CurrentAction;
            if (action.RemoveMeeple)
                return;
            if (action.MeepleData != null && action.MeepleData.MeepleType == EMeepleType.Fairy)
                return;
            MeepleSlot slot = action.MeepleSlot;
            MeepleData meepleData = action.MeepleData;
            float score = 0;

            var regions = AICanvasProxy.Board.BoardState.GetRootRegionByTile(AICanvasProxy.CurrentAction.TileKey,
                action.MeepleSlot);


            foreach (Region region in regions)

            {
                if (region.GetRegionOwners().Contains(AICanvasProxy.AIPlayer)) {
                    if (region.AttackedRegion.Count > 0)
                        return;
                    if (slot != null && region.IsRegionClosed() && region._Meeples.Contains(meepleData))
                        return;
                    score += region.ScoreOnboard;
                }
            }


            if (slot != null) Fuzzify(score);
        }


        /// <summary>
        /// For a follower or big-follower placement, the input is the number of followers plus big
        /// followers left minus the one being placed. The input is dropped when the action closes a
        /// region the AI owns.
        /// </summary>
        private void EvaluateToKeepMeepleForLastRound() {
            AIPossibleAction action = AICanvasProxy.CurrentAction;
            if (action.RemoveMeeple ||
                TheLastsTurns() ||
                (action.MeepleData != null && action.MeepleData.MeepleType == EMeepleType.Fairy) //sauf pour la fée
            )
                return;

            if (AICanvasProxy.CurrentAction.MeepleSlot != null) {
                var typemeeple = action.MeepleData.MeepleType;
                    
                if (typemeeple == EMeepleType.BigFollower || typemeeple == EMeepleType.Follower) {
                    int nmbeofMeepleLeft = AICanvasProxy.AIPlayer.MeepleCountLeft;
                    // The indexer requires a Follower entry in MeeplesLeft, while the BigFollower
                    // entry is added only if present.
                    int meeplePlayerCount = (int) (AICanvasProxy.AIPlayer.MeeplesLeft[EMeepleType.Follower]);


                    if (AICanvasProxy.AIPlayer.MeeplesLeft.ContainsKey(EMeepleType.BigFollower)) {
                        meeplePlayerCount =
                            meeplePlayerCount + (int) (AICanvasProxy.AIPlayer.MeeplesLeft[EMeepleType.BigFollower]);
                    }

                    var closeRegions = AICanvasProxy.ClosedRegionsByAction;
                    foreach (Region region in closeRegions) {
                        if (region.IsOwner(AICanvasProxy.AIPlayer)) {
                            return;
                        }
                    }

                    Fuzzify(meeplePlayerCount - 1);
                }
            }
        }


        /// <summary>
        /// Single place where the nodes read AICanvasProxy.IsLastsTurns.
        /// </summary>
        private bool TheLastsTurns() {
            return AICanvasProxy.IsLastsTurns;
        }


        /// <summary>
        /// Skipped in the last turns and for fields. The region type is SelectedRegion, or the type
        /// derived from the placed slot when that is None. The input is the by-action chance to
        /// close the first matching region, or 0 when none matches, and 0 is still fuzzified
        /// against the peaks.
        /// </summary>
        private void EvaluateCloseChance() {
            if (TheLastsTurns())
                return;
            AIPossibleAction action = AICanvasProxy.CurrentAction;
            var regionToCheck = SelectedRegion;

            if (SelectedRegion == ERegion.None && action.MeepleSlot != null && !action.RemoveMeeple) {
                regionToCheck = Converter.ConvertMeepleSlotTypeToRegionType(action.MeepleSlot.MeepleSlotType);
            }

            if (regionToCheck == ERegion.Field)
                return;

            Region currentRegion = null;
            var scoreNoMeepleNeeded = 0f;
            var regions = AICanvasProxy.GetAllRegionForCurrentAction();
            foreach (Region region in regions) {
                if (region.RegionType == regionToCheck) {
                    currentRegion = region;
                    break;
                }
            }

            if (currentRegion != null) scoreNoMeepleNeeded = AICanvasProxy.BoardDataByAction.GetChanceToClose(currentRegion);

            Fuzzify(scoreNoMeepleNeeded);
        }

        /// <summary>
        /// Counts the AI's regions of the chosen type that still tie up a meeple, per
        /// NeedCountMeppleByRegion. It aborts if a newly owned region of that type is attacked, or
        /// is closed and holds the placed meeple.
        /// </summary>
        private void EvaluateNumberOfMeepleByRegion() {
            AIPossibleAction action = AICanvasProxy.CurrentAction;
            if (action.RemoveMeeple ||
                TheLastsTurns() ||
                (action.MeepleData != null && action.MeepleData.MeepleType == EMeepleType.Fairy) //sauf pour la fée
            )
                return;
            if (AICanvasProxy.CurrentAction.MeepleSlot != null) {
                var regionToCheck = SelectedRegion;

                if (SelectedRegion == ERegion.None) {
                    regionToCheck =
                        Converter.ConvertMeepleSlotTypeToRegionType(AICanvasProxy.CurrentAction.MeepleSlot
                            .MeepleSlotType);
                }

                var newOwnedRegions = AICanvasProxy.NewlyOwnedRegions;
                foreach (Region region in newOwnedRegions) {
                    if (region.RegionType == regionToCheck) {
                        if ((region.IsRegionClosed() && region._Meeples.Contains(AICanvasProxy.CurrentAction.MeepleData)) || region.AttackedRegion.Count > 0)
                            return;
                    }
                }

                var regionOwnedByPlayer = AICanvasProxy.RegionsOwnedByPlayer;
                var countRegions = 0;
                foreach (Region region in regionOwnedByPlayer) {
                    if (region.RegionType == regionToCheck) {
                        if (NeedCountMeppleByRegion(region))
                            countRegions++;
                    }
                }

                Fuzzify(countRegions);
            }
        }

        /// <summary>
        /// Decides whether an open region counts toward the AI's committed meeples for
        /// EvaluateNumberOfMeepleByRegion.
        /// </summary>
        private bool NeedCountMeppleByRegion(Region region) {
            AIPossibleAction action = AICanvasProxy.CurrentAction;
            var IsRegionClosed = region.IsRegionClosed();
            var RegionIsCastle = region.RegionType == ERegion.Castle;
            var RegionIsAbbey = region.RegionType == ERegion.Abbey;
            var RegionIsRoad = region.RegionType == ERegion.Road;
            var roadIsInn = (RegionIsRoad) && ((region as RoadRegion).NumberOnInns > 0);
            var roadIsFinished = (RegionIsRoad) && region.NumberOfOpenEdges() <= 0 && !roadIsInn;
            var currentActionHasMeeple = action.MeepleSlot != null && !action.RemoveMeeple &&
                                         !(action.MeepleData.MeepleType == EMeepleType.Fairy);
            var hasAbbotActionMeeple = currentActionHasMeeple && action.MeepleData.MeepleType == EMeepleType.Abbot &&
                                       RegionIsAbbey;
            var regionIsNotAbbeyOrCastleRoad = (RegionIsCastle || RegionIsRoad || (RegionIsAbbey && !hasAbbotActionMeeple)) ;
            // True when the by-action chance to close is at most 0 or the road is finished (an inn
            // road never counts as finished).
            var regionHasChanceToClose =
                AICanvasProxy.BoardDataByAction.GetChanceToClose(region) <= 0 || roadIsFinished;
            var regionContainsActionMeeple = currentActionHasMeeple && region._Meeples.Contains(action.MeepleData) &&
                                             regionHasChanceToClose;
            var regionHasMoreThan2Players = region.GetRegionPlayersCount() > 1;

            // Reduces to: open, and either not a castle, road or abbey-without-an-abbot-placement,
            // or the flag above is false, or the region holds the action's meeple. For example, an
            // open castle at chance 0.3 counts, while one at chance 0 without the action's meeple
            // does not.
            var result = !IsRegionClosed && (!regionIsNotAbbeyOrCastleRoad || (regionIsNotAbbeyOrCastleRoad && 
                (!regionHasChanceToClose || 
                (regionHasChanceToClose && regionContainsActionMeeple))));
            
            return result;
        }


        //***************************************************************************************************
        protected void SetConfidentialValue() {
            // Scales each non-zero membership into its rule's confidence field, then appends to
            // the current action each confidence whose kind has at least one non-zero membership
            // mapped to it; the Vector4 holds all four values in the order very undesirable,
            // undesirable, desirable, very desirable.
            ApplyRule(LowRule, FuzzyLow);
            ApplyRule(MidRule, FuzzyMid);
            ApplyRule(HighRule, FuzzyHigh);

            // A rule kind fires when any of the three memberships mapped to it is non-zero.
            bool rule1 = (LowRule == EAIFuzzyRuleType.VeryUndesirable && FuzzyLow != 0) ||
                    (MidRule == EAIFuzzyRuleType.VeryUndesirable && FuzzyMid != 0) ||
                    (HighRule == EAIFuzzyRuleType.VeryUndesirable && FuzzyHigh != 0);
            bool rule2 = (LowRule == EAIFuzzyRuleType.Undesirable && FuzzyLow != 0) ||
                    (MidRule == EAIFuzzyRuleType.Undesirable && FuzzyMid != 0) ||
                    (HighRule == EAIFuzzyRuleType.Undesirable && FuzzyHigh != 0);
            bool rule3 = (LowRule == EAIFuzzyRuleType.Desirable && FuzzyLow != 0) ||
                    (MidRule == EAIFuzzyRuleType.Desirable && FuzzyMid != 0) ||
                    (HighRule == EAIFuzzyRuleType.Desirable && FuzzyHigh != 0);
            bool rule4 = (LowRule == EAIFuzzyRuleType.VeryDesirable && FuzzyLow != 0) ||
                    (MidRule == EAIFuzzyRuleType.VeryDesirable && FuzzyMid != 0) ||
                    (HighRule == EAIFuzzyRuleType.VeryDesirable && FuzzyHigh != 0);

            string conf2 = rule2 ? ": Undesirable = " + UndesirableConfidence : ": ";
            string conf3 = rule3 ? " Desirable = " + DesirableConfidence : " ";
            string conf4 = rule4 ? " VeryDesirable = " + VeryDesirableConfidence : string.Empty;
            if (rule1 || rule2 || rule3 || rule4)
            {
                Vector4 rulescore = new Vector4(VeryUndesirableConfidence, UndesirableConfidence, DesirableConfidence,
                    VeryDesirableConfidence);
                AICanvasProxy.CurrentAction.m_AiInfo.AddConfidenceValues(rulescore);
            }
            if (rule1)
                AICanvasProxy.CurrentAction.VeryUndesirableConfidences.Add(VeryUndesirableConfidence);
            if (rule2)
                AICanvasProxy.CurrentAction.UndesirableConfidences.Add(UndesirableConfidence);
            if (rule3)
                AICanvasProxy.CurrentAction.DesirableConfidences.Add(DesirableConfidence);
            if (rule4)
                AICanvasProxy.CurrentAction.VeryDesirableConfidences.Add(VeryDesirableConfidence);
        }

        /// <summary>
        /// Computes triangular memberships: below LowPeak is fully low, between peaks the two
        /// neighbours share the value, and above HighPeak is fully high. Results are stored in the
        /// Fuzzy fields and, when any is non-zero, logged on the action together with the input.
        /// </summary>
        public void Fuzzify(float inputValue) {
            // This mutates the serialized peaks. For example Low=5, Mid=5, High=4 become 5, 5.01
            // and 5.02, which also keeps the denominators below from being zero.
            if (MidPeak <= LowPeak) MidPeak = LowPeak + 0.01f;
            if (HighPeak <= MidPeak) HighPeak = MidPeak + 0.01f;
            // With LowRule None an input below LowPeak falls through to the final branch and
            // yields all zeros; an input above HighPeak with HighRule None does the same.
            if (inputValue < LowPeak && LowRule != EAIFuzzyRuleType.None) {
                FuzzyLow = 1.0f;
                FuzzyMid = 0.0f;
                FuzzyHigh = 0.0f;
            }
            else if (LowPeak <= inputValue && inputValue <= MidPeak) {
                if (LowRule != EAIFuzzyRuleType.None)
                    FuzzyLow = 1.0f - (inputValue - LowPeak) / (MidPeak - LowPeak);
                if (MidRule != EAIFuzzyRuleType.None)
                    FuzzyMid = (inputValue - LowPeak) / (LowPeak - MidPeak);
                FuzzyHigh = 0.0f;
            }
            else if (MidPeak < inputValue && inputValue <= HighPeak) {
                FuzzyLow = 0.0f;
                if (MidRule != EAIFuzzyRuleType.None)
                    FuzzyMid = 1.0f - (inputValue - MidPeak) / (HighPeak - MidPeak);
                if (HighRule != EAIFuzzyRuleType.None)
                    FuzzyHigh = (inputValue - MidPeak) / (MidPeak - HighPeak);
            }
            else if (inputValue > HighPeak && HighRule != EAIFuzzyRuleType.None) {
                FuzzyLow = 0.0f;
                FuzzyMid = 0.0f;
                FuzzyHigh = 1.0f;
            }
            else {
                FuzzyLow = 0.0f;
                FuzzyMid = 0.0f;
                FuzzyHigh = 0.0f;
            }

            // The mid and high rising edges use a negative denominator, so Abs is what makes those
            // memberships positive.
            FuzzyLow = Mathf.Abs(FuzzyLow);
            FuzzyMid = Mathf.Abs(FuzzyMid);
            FuzzyHigh = Mathf.Abs(FuzzyHigh);
            if (FuzzyLow != 0f || FuzzyMid != 0f || FuzzyHigh != 0f)
            {
                Vector4 fuzzyvalue = new Vector4(inputValue, FuzzyLow, FuzzyMid, FuzzyHigh);
                AICanvasProxy.CurrentAction.m_AiInfo.AddFuzzyValues(AIFuzzyNodeType, fuzzyvalue);
            }
        }

        /// <summary>
        /// Ignores zero memberships, scales the rest by customWeight and weight, and keeps the
        /// maximum per confidence kind; for example, 0.6 with weights 0.5 and 2 gives 0.6. Rule
        /// None matches no case and is dropped.
        /// </summary>
        protected void ApplyRule(EAIFuzzyRuleType type, float Value) {
            if (Value == 0.0f) return;
            Value *= customWeight * weight;
            switch (type) {
                case EAIFuzzyRuleType.VeryUndesirable:
                    if (VeryUndesirableConfidence < Value)
                        VeryUndesirableConfidence = Value;
                    break;
                case EAIFuzzyRuleType.Undesirable:
                    if (UndesirableConfidence < Value)
                        UndesirableConfidence = Value;
                    break;

                case EAIFuzzyRuleType.Desirable:
                    if (DesirableConfidence < Value)
                        DesirableConfidence = Value;
                    break;
                case EAIFuzzyRuleType.VeryDesirable:
                    if (VeryDesirableConfidence < Value)
                        VeryDesirableConfidence = Value;
                    break;
            }
        }
        #endregion
    }
}
