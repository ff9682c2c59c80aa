/*
 * Key component placed under a CheatKeyboard in the hierarchy. Key gives the text to insert, Color
 * drives the highlight image and UpdateText copies Key onto the label. A key with no CheatKeyboard
 * above it returns m_Key as written.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Allalor.Igloo.CheatManager
{
    /// <summary>
    /// One key of an on-screen cheat keyboard: its kind, the character it types and its highlight
    /// colour. Letter keys follow the keyboard's upper-case state.
    /// </summary>
    public class CheatKeyboardKey : MonoBehaviour
    {
        public enum ECheatKeyType
        {
            CheatKeyTypeClassic,
            CheatKeyTypeEnter,
            CheatKeyTypeBackspace,
            CheatKeyTypeSpace,
            CheatKeyTypeMoveLeft,
            CheatKeyTypeMoveRight,
            CheatKeyTypeShift,
            CheatKeyTypePoint,
            CheatKeyTypeMinus,
        }

        public ECheatKeyType m_Type = ECheatKeyType.CheatKeyTypeClassic;
        public string m_Key = string.Empty;
        public Image m_Image;
        public Text m_Text;

        private CheatKeyboard m_Keyboard;

        private CheatKeyboard Keyboard
        {
            get
            {
                // The keyboard is cached after the first search. Unity's null check also treats a
                // destroyed keyboard as null, so the search then runs again.
                if (m_Keyboard == null)
                {
                    m_Keyboard = GetComponentInParent<CheatKeyboard>();
                }
                return m_Keyboard;
            }
        }

        public bool IsLetter
        {
            // Only classic keys holding exactly one letter change case. Shift, Space and the other
            // special keys stay as they are even when m_Key is a letter.
            get { return m_Type == ECheatKeyType.CheatKeyTypeClassic && m_Key.Length == 1 && char.IsLetter(m_Key[0]); }
        }

        /// <summary>
        /// The text this key types: letters in the keyboard's current case.
        /// </summary>
        public string Key
        {
            get
            {
                if (IsLetter && Keyboard != null)
                {
                    return Keyboard.IsUpper ? m_Key.ToUpperInvariant() : m_Key.ToLowerInvariant();
                }
                return m_Key;
            }
        }

        public Color Color
        {
            get { return m_Image != null ? m_Image.color : Color.white; }
            set
            {
                if (m_Image != null)
                {
                    m_Image.color = value;
                }
            }
        }

        /// <summary>
        /// The label does not refresh on its own. After IsUpper changes, this has to run again for
        /// the shown letter to match Key.
        /// </summary>
        public void UpdateText()
        {
            if (m_Text != null)
            {
                m_Text.text = Key;
            }
        }
    }
}
