/*
 * A float-variable node for AI graphs that exposes one Float output and lets the editor pick which
 * EAIAgentVariable it reports. Create builds the output and the popup. NodeGUI draws the output
 * knob, the selected variable's spaced name and its current GetFloatValue result, then writes the
 * popup's choice back into VariableType on every redraw. NodeGUI reads the popup field, so it
 * needs a node made by Create or one restored with that field serialized.
 */
using UnityEngine;
using System;
using System.Linq;

namespace NodeEditorFramework.Standard
{
    [System.Serializable]
    [NodeAttribute(false, "AI/Variables/AI Variable", false, new Type[] { }, new Type[] { typeof(AICanvas) })]
    public class AIAgentFloatVariableNode : AIFloatVariableNode
    {
        [SerializeField] private NodeEditorPopup m_NodeEditorPopup_NodeType;

        private static Texture2D s_BoxHoverTexture;

        [SerializeField] public EAIAgentVariable VariableType;

        public NodeOutput Output
        {
            get
            {
                // Create adds a single output, so index 0 is the Float output.
                return Outputs[0];
            }
        }

        public override Node Create(Vector2 pos)
        {
            AIAgentFloatVariableNode node = new AIAgentFloatVariableNode();
            node.name = "AI Variable";
            node.rect = new Rect(pos.x, pos.y, 125, 30);
            node.CreateOutput(string.Empty, "Float");

            node.m_NodeEditorPopup_NodeType = new NodeEditorPopup();

            return node;
        }

        protected internal override void NodeGUI()
        {
            // Values and names come back in the same order, so an index into one list matches the
            // other.
            var lEnums = Enum.GetValues(typeof(EAIAgentVariable)).Cast<int>().ToList();
            var lEnumNames = Enum.GetNames(typeof(EAIAgentVariable)).ToList();

            // An open popup adds 22 pixels per enum entry so the list fits inside the node; with 5
            // entries open the height is 105 + 110 = 215.
            rect = new Rect(rect.x, rect.y, 200, 105 + (!m_NodeEditorPopup_NodeType.isClickedComboButton ? 0 : lEnums.Count * 22));

            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            Outputs[0].DisplayLayout();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUI.color = Color.cyan;
            // Puts a space before each uppercase letter, so a name like TurnCount shows as " Turn
            // Count" with a leading space.
            GUILayout.Label(VariableType.ToString().Select(x => char.IsUpper(x) ? " " + x : x.ToString()).Aggregate((i, j) => i + j));
            GUI.color = Color.white;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label("Value: " + GetFloatValue());
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.Label(string.Empty);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            int lEnumIndex = lEnums.IndexOf((int)VariableType);

            GUIContent[] comboBoxList = new GUIContent[lEnumNames.Count];
            for (int i = 0; i < lEnumNames.Count; i++)
            {
                comboBoxList[i] = new GUIContent(lEnumNames[i]);
            }

            var boxStyle = new GUIStyle();
            boxStyle.normal.textColor = Color.white;
            // The hover texture is created once and shared by every instance through the static
            // field.
            if (s_BoxHoverTexture == null)
                s_BoxHoverTexture = new Texture2D(2, 2);
            boxStyle.hover.background = boxStyle.onHover.background = s_BoxHoverTexture;
            boxStyle.padding.left = boxStyle.padding.right = boxStyle.padding.top = boxStyle.padding.bottom = 4;
            lEnumIndex = m_NodeEditorPopup_NodeType.List(
                new Rect(25, 60, 150, 20),
                "Change Variable", 
                comboBoxList, 
                boxStyle);

            // Maps the popup's index back to an enum value; the index must lie within the enum
            // list or the lookup throws.
            VariableType = (EAIAgentVariable) lEnums[lEnumIndex];
        }

    }
}
