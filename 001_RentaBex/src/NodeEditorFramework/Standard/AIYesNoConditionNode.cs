/*
 * Condition node that sends AI flow to its True or False output depending on whether the canvas's
 * current action places a meeple in the region chosen by FuzzyNodeType. Create fixes the output
 * order True, False, Level Too Low, which TrueOutput, FalseOutput and NotMeetRequiredLevelOutput
 * index by position. NodeGUI draws the knobs, the chosen condition's name and a popup that writes
 * its selection back into FuzzyNodeType on each redraw. EvaluateForNextNode dispatches on that
 * value to a per-region check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace NodeEditorFramework.Standard
{
    [System.Serializable]
    [Node(false, "AI/Condition/Yes-No Node")]
    public class AIYesNoConditionNode : AIConditionNode
    {
        /// <summary>
        /// Created once and shared by all instances of this node type; it is separate from the
        /// variable node's static texture.
        /// </summary>
        private static Texture2D s_BoxHoverTexture;

        public enum AIYesNoFuzzyConditionType
        {
            /// <summary>
            /// None matches no case in IsConditionSatisfied, so a node left on it always follows
            /// the False output.
            /// </summary>
            None = 0,
            PutMeepleOnCastle,
            PutMeepleOnRoad,
            PutMeepleOnField,
            PutMeepleOnAbbey
        }

        public AIYesNoFuzzyConditionType FuzzyNodeType;

        [SerializeField] private NodeEditorPopup m_NodeEditorPopup_NodeType;
        /// <summary>
        /// Popup for FuzzyNodeType; while it is open it also enlarges the node rect.
        /// </summary>
        [SerializeField] private NodeEditorPopup m_NodeEditorPopup_FuzzyNodeType;

        public NodeInput Input
        {
            get
            {
                return Inputs[0];
            }
        }

        public NodeOutput TrueOutput
        {
            get { return Outputs[0]; }
        }

        public NodeOutput FalseOutput
        {
            get
            {
                return Outputs[1];
            }
        }

        /// <summary>
        /// Index 2 is the bottom output that Create adds last.
        /// </summary>
        public override NodeOutput NotMeetRequiredLevelOutput()
        {
            return Outputs[2];
        }



        public override Node Create(Vector2 pos)
        {
            // NodeGUI dereferences m_NodeEditorPopup_FuzzyNodeType, so it needs a node built here
            // or one restored with that field serialized.
            AIYesNoConditionNode node = new AIYesNoConditionNode();
            node.rect = new Rect(pos.x, pos.y, 400, 125);
            node.CreateInput("Entry", "AIFlow");
            node.CreateOutput("True", "AIFlow");
            node.CreateOutput("False", "AIFlow");
            node.CreateOutput("Level Too Low", "AIFlow", NodeSide.Bottom);

            node.m_NodeEditorPopup_NodeType = new NodeEditorPopup();
            node.m_NodeEditorPopup_FuzzyNodeType = new NodeEditorPopup();
            return node;
        }

        protected internal override void NodeGUI()
        {
            base.NodeGUI();

            // Values and names share the same order, so a popup index maps back to a value.
            List<int> lFuzzyNodeType = Enum.GetValues(typeof(AIYesNoFuzzyConditionType)).Cast<int>().ToList();
            List<string> lFuzzyNodeName = Enum.GetNames(typeof(AIYesNoFuzzyConditionType)).ToList();

            int additionalHeight = 0;
            // With the enum's five entries, an open popup adds 110 pixels, giving a height of 175
            // + 110 = 285.
            if (m_NodeEditorPopup_FuzzyNodeType.isClickedComboButton)
            {
                additionalHeight = lFuzzyNodeType.Count * 22;
            }


            rect = new Rect(rect.x, rect.y, 400, 175 + (additionalHeight));
            GUILayout.BeginHorizontal(GUI.skin.box); GUILayout.FlexibleSpace(); GUILayout.Label(Name); GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
            
            GUILayout.BeginHorizontal();
            
            GUILayout.BeginVertical();
            Inputs[0].DisplayLayout();
            GUILayout.EndVertical();

            GUILayout.BeginVertical();
            Outputs[0].DisplayLayout();
            Outputs[1].DisplayLayout();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();


            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUI.color = Color.cyan;
            // Spacing before capitals plus the prefix gives, for PutMeepleOnRoad, "Fuzzy  Put
            // Meeple On Road" with two spaces after Fuzzy.
            GUILayout.Label("Fuzzy " + FuzzyNodeType.ToString().Select(x => char.IsUpper(x) ? " " + x : x.ToString()).Aggregate((i, j) => i + j));
            GUI.color = Color.white;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Label(string.Empty);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            Outputs[2].DisplayLayout();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            // Code necessary to display our dropdown box
            GUIStyle s_backgroundBigBlueOnHover = new GUIStyle();
            s_backgroundBigBlueOnHover.normal.textColor = Color.white;
            if (s_BoxHoverTexture == null)
                s_BoxHoverTexture = new Texture2D(2, 2);
            s_backgroundBigBlueOnHover.hover.background = s_backgroundBigBlueOnHover.onHover.background = s_BoxHoverTexture;
            s_backgroundBigBlueOnHover.padding.left = s_backgroundBigBlueOnHover.padding.right = s_backgroundBigBlueOnHover.padding.top = s_backgroundBigBlueOnHover.padding.bottom = 4;
            
            // Computed here but replaced by the popup's result below.
            int lEnumIndex = lFuzzyNodeType.IndexOf((int)FuzzyNodeType);
            
            GUIContent[] comboBoxList = new GUIContent[lFuzzyNodeName.Count];
            for (int i = 0; i < lFuzzyNodeName.Count; i++)
            {
                comboBoxList[i] = new GUIContent(lFuzzyNodeName[i]);
            }
            
            // The returned index becomes the new selection once it is checked below.
            lEnumIndex = m_NodeEditorPopup_FuzzyNodeType.List(
                new Rect(200, 108, 150, 20),
                "Change fuzzy Condition",
                comboBoxList,
                s_backgroundBigBlueOnHover);
            
            // An index at or past the end of the list leaves FuzzyNodeType unchanged.
            if (lFuzzyNodeType != null && lEnumIndex < lFuzzyNodeType.Count)
            {
                FuzzyNodeType = (AIYesNoFuzzyConditionType)lFuzzyNodeType[lEnumIndex];
            }

            

            GUI.Label(new Rect(25, rect.height - 20, 100, 20), "Level too low");
        }

        /// <summary>
        /// Only the True or False output is returned here; this evaluation never chooses Level Too
        /// Low.
        /// </summary>
        public override AIGraphNode EvaluateForNextNode()
        {
            return EvaluateYesNoConditionForOutputNode();
        }

        private AIGraphNode EvaluateYesNoConditionForOutputNode()
        {
            // The as casts give null when the connected node isn't an AIGraphNode.
            if (IsConditionSatisfied())
            {
                return (TrueOutput.GetNodeAcrossConnection() as AIGraphNode);
            }

            return (FalseOutput.GetNodeAcrossConnection() as AIGraphNode);
        }

        private bool IsConditionSatisfied()
        {
            // Any value without a case, None included, reads as not satisfied.
            switch (FuzzyNodeType)
            {
                case AIYesNoFuzzyConditionType.PutMeepleOnCastle:
                    return PutMeepleOnCastle();
                case AIYesNoFuzzyConditionType.PutMeepleOnRoad:
                    return PutMeepleOnRoad();
                case AIYesNoFuzzyConditionType.PutMeepleOnField:
                    return PutMeepleOnField();
                case AIYesNoFuzzyConditionType.PutMeepleOnAbbey:
                    return PutMeepleOnAbbey();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each region check returns false when the current action has no meeple slot; otherwise it
        /// converts the slot type to a region type and compares it.
        /// </summary>
        private bool PutMeepleOnCastle()
        {
            if(AICanvasProxy.CurrentAction.MeepleSlot == null)
            {
                return false;
            }

            ERegion lRegionType = Converter.ConvertMeepleSlotTypeToRegionType(AICanvasProxy.CurrentAction.MeepleSlot.MeepleSlotType);

            return lRegionType == ERegion.Castle;
        }
        private bool PutMeepleOnRoad()
        {
            if(AICanvasProxy.CurrentAction.MeepleSlot == null)
            {
                return false;
            }

            ERegion lRegionType = Converter.ConvertMeepleSlotTypeToRegionType(AICanvasProxy.CurrentAction.MeepleSlot.MeepleSlotType);

            return lRegionType == ERegion.Road;
        }
        private bool PutMeepleOnField()
        {
            if (AICanvasProxy.CurrentAction.MeepleSlot == null)
            {
                return false;
            }

            ERegion lRegionType = Converter.ConvertMeepleSlotTypeToRegionType(AICanvasProxy.CurrentAction.MeepleSlot.MeepleSlotType);

            return lRegionType == ERegion.Field;
        }
        /// <summary>
        /// Unlike the other checks, this one accepts two regions: a slot that converts to Garden
        /// also counts as true.
        /// </summary>
        private bool PutMeepleOnAbbey()
        {
            if (AICanvasProxy.CurrentAction.MeepleSlot == null)
            {
                return false;
            }

            ERegion lRegionType = Converter.ConvertMeepleSlotTypeToRegionType(AICanvasProxy.CurrentAction.MeepleSlot.MeepleSlotType);

            bool lMeepleSlotOnAbbey = lRegionType == ERegion.Abbey;
            bool lMeepleSlotOnGarden = lRegionType == ERegion.Garden;

            return lMeepleSlotOnAbbey || lMeepleSlotOnGarden;
        }
    }
}
