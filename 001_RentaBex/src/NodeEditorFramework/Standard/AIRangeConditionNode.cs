/*
 * Routes AI flow to one of several outputs by testing a float or int input against a list of
 * intervals. Ranges[i] pairs with Outputs[i + 1]; Outputs[0] is the bottom output made in Create.
 * NodeGUI seeds two fixed ranges on first draw, one from -INFINITY to 0 and one from 0 to
 * INFINITY. It draws them with infinity symbols and without remove buttons, and lets the user add
 * or remove further ranges between them.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace NodeEditorFramework.Standard {

    [System.Serializable]

    [Node(false, "AI/Condition/Range Node")]

    public class AIRangeConditionNode : AIConditionNode {
        /// <summary>
        /// Sentinel bound: a fixed range whose end lies at or beyond it shows an infinity symbol in
        /// place of a number field.
        /// </summary>
        private const float INFINITY = 100000000;

        /// <summary>
        /// Kept in step with the outputs: each range is added or removed together with its output
        /// at index i + 1.
        /// </summary>
        [SerializeField] public List<AIRangeConditionData> Ranges = new List<AIRangeConditionData>() ;

        public NodeInput Input { get { return Inputs[0]; } } 
        public NodeInput FloatInput { get { return Inputs[1]; } }
        public NodeInput IntInput { get { return Inputs[2]; } }


        /// <summary>
        /// The input order here fixes the indices that Input, FloatInput and IntInput read; range
        /// outputs are added later by NodeGUI, after this bottom output.
        /// </summary>
        public override  Node Create (Vector2 pos) {
            AIRangeConditionNode node = new AIRangeConditionNode();
            node.rect = new Rect( pos.x, pos.y, 300, 150);
            node.CreateInput(">Entry", "AIFlow");
            node.CreateInput(">Float Value", "Float");
            node.CreateInput(">Int Value", "Int");
            node.CreateOutput(string.Empty, "AIFlow", NodeSide.Bottom);
            return node;
        }

        public override AIGraphNode EvaluateForNextNode()
        {
            // Stays 0 when neither value input is connected; the float input wins when both are.
            float lValue = 0;

            if (FloatInput.connections.Count != 0)
            {
                lValue = (FloatInput.GetNodeAcrossConnection() as AIFloatVariableNode).GetFloatValue();
            }
            else if (IntInput.connections.Count != 0)
            {
                lValue = (IntInput.GetNodeAcrossConnection() as AIIntVariableNode).GetIntValue();
            }
            
            // The first range in list order that contains the value and has a connected output
            // wins. A matching but unconnected range is skipped, so a later overlapping range can
            // still take the value. With the two default exclusive ranges, 5 fails 5 < 0, matches
            // 0 < 5 < INFINITY and goes to Outputs[2], while 0 matches neither.
            for (int i = 0; i < Ranges.Count; i++)
            {
                // Inclusive ends accept a value equal to the bound. Exclusive ends compare strictly.
                if((Ranges[i].MinInclusive ? lValue >= Ranges[i].Min : lValue > Ranges[i].Min)
                    && (Ranges[i].MaxInclusive ? lValue <= Ranges[i].Max : lValue < Ranges[i].Max))
                {
                    if(Outputs[i+1].connections.Count != 0)
                    {
                        return Outputs[i + 1].GetNodeAcrossConnection() as AIGraphNode;
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            // Reached when no connected range contains the value; callers get null.
            Debug.LogError("ERROR: Range node could not find next node value. ");
            return null;

        }
        

        protected internal override void NodeGUI()
        {
            base.NodeGUI();

            // Guarantees that Ranges[0] and Ranges[1] exist before the display code below indexes
            // them.
            if (Ranges.Count == 0)
            {
                CreateNewRangeOutput(-INFINITY, 0);
            }

            if (Ranges.Count == 1)
            {
                CreateNewRangeOutput(0, INFINITY);
            }
            


            // 25 pixels per range: three ranges give 140 + 75 = 215.
            rect = new Rect(rect.x, rect.y, 300, 140 + Ranges.Count * 25);

            GUILayout.BeginHorizontal(GUI.skin.box); GUILayout.FlexibleSpace(); GUILayout.Label(Name); GUILayout.FlexibleSpace(); GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUI.color = Color.green;
            if (GUILayout.Button("Create new range output")) // Add new Output
            {
                // A new range from 0 to 0 with both ends exclusive matches no value until edited.
                CreateNewRangeOutput(0, 0);
            }
            GUI.color = Color.white;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            Inputs[0].DisplayLayout();
            GUILayout.Label(string.Empty);
            Inputs[1].DisplayLayout();
            Inputs[2].DisplayLayout();
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical();

            // Range 0 is drawn first and range 1 last, with added ranges between them in
            // descending index order; removing a row inside the loop only shifts rows already
            // drawn.
            DisplayRangeOutput(0, Ranges[0], true);
            for(int i = Ranges.Count - 1; i >= 2; i--)
            {
                DisplayRangeOutput(i, Ranges[i]);
            }

            DisplayRangeOutput(1, Ranges[1], true);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            Outputs[0].DisplayLayout();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            // Drawn at a fixed spot 20 pixels above the node's bottom edge.
            GUI.Label(new Rect(25, rect.height - 20, 100, 20), "Level too low");
        }

        /// <summary>
        /// Draws one range row with its output knob; fixed rows (aApplyInfinityRule) have no remove
        /// button and may show infinity in place of an end.
        /// </summary>
        private void DisplayRangeOutput(int aIndex, AIRangeConditionData aRangeOutput, bool aApplyInfinityRule = false)
        {

            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.FlexibleSpace();
            if (!aApplyInfinityRule)
            {
                GUI.color = Color.red;
                if (GUILayout.Button("-"))
                {
                    Ranges.RemoveAt(aIndex);
                    DeleteNodeOutput(Outputs[aIndex + 1]);
                    return;
                }
                GUI.color = Color.white;
                GUILayout.FlexibleSpace();
            }

            GUILayout.BeginHorizontal();

            if(aApplyInfinityRule && aRangeOutput.Min <= -INFINITY)
            {
                GUILayout.Label("-∞");
            }
            else
            {
                // Interval notation: "[" marks an inclusive minimum and "]" an exclusive one; the
                // maximum button below uses the mirror pair.
                if (GUILayout.Button(aRangeOutput.MinInclusive ? "[" : "]"))
                {
                    aRangeOutput.MinInclusive = !aRangeOutput.MinInclusive;
                }
                // Min is clamped to Max, so typing 7 while Max is 5 stores 5; Max below is clamped
                // up to Min, keeping Min <= Max.
                aRangeOutput.Min = Mathf.Min(NodeEditorFramework.Utilities.RTEditorGUI.FloatField(GUIContent.none, aRangeOutput.Min), aRangeOutput.Max);
            }
            GUILayout.Label(":");
            if(aApplyInfinityRule && aRangeOutput.Max >= INFINITY)
            {
                GUILayout.Label("∞");
            }
            else
            {
                aRangeOutput.Max = Mathf.Max(NodeEditorFramework.Utilities.RTEditorGUI.FloatField(GUIContent.none, aRangeOutput.Max), aRangeOutput.Min);
                if (GUILayout.Button(aRangeOutput.MaxInclusive ? "]" : "["))
                {
                    aRangeOutput.MaxInclusive = !aRangeOutput.MaxInclusive;
                }
            }

            if (Outputs[aIndex + 1] != null)
                Outputs[aIndex + 1].DisplayLayout();
            GUILayout.EndHorizontal();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Appends a range and its output in one call so the Ranges[i] to Outputs[i + 1] pairing
        /// holds; both ends default to exclusive.
        /// </summary>
        private void CreateNewRangeOutput(float aMinValue, float aMaxValue, bool aMinInclusive = false, bool aMaxInclusive = false)
        {
            AIRangeConditionData lAIRangeConditionData = new AIRangeConditionData();

            lAIRangeConditionData.Min = aMinValue;
            lAIRangeConditionData.Max = aMaxValue;
            lAIRangeConditionData.MinInclusive = aMinInclusive;
            lAIRangeConditionData.MaxInclusive = aMaxInclusive;

            Ranges.Add(lAIRangeConditionData); 
            CreateOutput(string.Empty, "AIFlow");
        }
    }
}
