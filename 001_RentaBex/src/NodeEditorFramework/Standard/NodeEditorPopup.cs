using UnityEngine;

namespace NodeEditorFramework.Standard
{
    /// <summary>
    /// A drop-down list drawn inside a node: a button that opens the list, then one button per
    /// entry. The chosen index is kept with the node.
    /// </summary>
    [System.Serializable]
    public class NodeEditorPopup
    {
        public bool isClickedComboButton;
        public int selectedItemIndex;

        /// <summary>
        /// Draws the list at rect and returns the chosen index, while closed the index of buttonText
        /// (the value shown); choosing an entry closes the list.
        /// </summary>
        public int List(Rect rect, string buttonText, GUIContent[] listContent, GUIStyle listStyle)
        {
            if (!isClickedComboButton)
            {
                int lShown = System.Array.FindIndex(listContent, c => c.text == buttonText);
                selectedItemIndex = lShown >= 0 ? lShown : selectedItemIndex;
            }
            int lOpenRows = isClickedComboButton ? listContent.Length : 0;
            GUILayout.BeginArea(new Rect(rect.x, rect.y, rect.width, rect.height * (1 + lOpenRows)));
            if (GUILayout.Button(new GUIContent(buttonText)))
            {
                isClickedComboButton = !isClickedComboButton;
            }
            else if (isClickedComboButton)
            {
                for (int i = 0; i < listContent.Length; i++)
                {
                    if (GUILayout.Button(listContent[i]))
                    {
                        selectedItemIndex = i;
                        isClickedComboButton = false;
                        break;
                    }
                }
            }
            GUILayout.EndArea();
            if (selectedItemIndex < 0 || selectedItemIndex >= listContent.Length)
            {
                selectedItemIndex = 0;
            }
            return selectedItemIndex;
        }
    }
}
