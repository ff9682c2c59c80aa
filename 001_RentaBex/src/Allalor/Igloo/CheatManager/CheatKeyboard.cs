using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Allalor.Igloo.CheatManager
{
    /// <summary>
    /// Base of the on-screen cheat keyboards driven by directional input: the text being typed
    /// (m_Result) with its caret, key highlight colours, and confirm / cancel callbacks.
    /// </summary>
    public abstract class CheatKeyboard : MonoBehaviour, ISubmitHandler, ICancelHandler, IMoveHandler
    {
        protected const string MenuName = "Keyboard";

        public Color m_KeyActiveColor = Color.white;
        public Color m_KeyInactiveColor = Color.gray;
        public Text m_ResultText;

        protected StringBuilder m_Result = new StringBuilder();
        protected int m_CarretPosition;
        protected readonly List<MoveDirection> m_MoveDirectionList = new List<MoveDirection>();

        private Action<string> m_OnConfirm;
        private Action m_OnCancelled;

        public bool AllowFloatingPoint { get; set; }

        public bool IsUpper { get; protected set; }

        public string Result
        {
            get { return m_Result.ToString(); }
        }

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Puts the highlight back on the start key; called each time the keyboard opens.
        /// </summary>
        protected abstract void Init();

        public abstract void OnSubmit(BaseEventData aEventData);

        public abstract void OnCancel(BaseEventData aEventData);

        public abstract void OnMove(AxisEventData aAxisData);

        /// <summary>
        /// Opens the keyboard on aText with the caret at its end.
        /// </summary>
        public void Open(string aText, Action<string> aOnConfirm, Action aOnCancelled = null)
        {
            m_OnConfirm = aOnConfirm;
            m_OnCancelled = aOnCancelled;
            m_Result.Length = 0;
            m_Result.Append(aText ?? string.Empty);
            m_CarretPosition = m_Result.Length;
            gameObject.SetActive(true);
            Init();
            m_CarretPosition = m_Result.Length;
            UpdateDisplay();
        }

        protected void MoveCarret(int aOffset)
        {
            m_CarretPosition = Mathf.Clamp(m_CarretPosition + aOffset, 0, m_Result.Length);
        }

        protected void Confirm()
        {
            Action<string> onConfirm = m_OnConfirm;
            Close();
            if (onConfirm != null)
            {
                onConfirm(m_Result.ToString());
            }
        }

        protected void Cancel()
        {
            Action onCancelled = m_OnCancelled;
            Close();
            if (onCancelled != null)
            {
                onCancelled();
            }
        }

        protected void Close()
        {
            m_OnConfirm = null;
            m_OnCancelled = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the text with a bar at the caret.
        /// </summary>
        protected void UpdateDisplay()
        {
            if (m_ResultText != null)
            {
                m_ResultText.text = m_Result.ToString().Insert(m_CarretPosition, "|");
            }
        }

        protected void DetermineMoveOrientation(AxisEventData aAxisData)
        {
            m_MoveDirectionList.Clear();
            if (aAxisData != null && aAxisData.moveDir != MoveDirection.None)
            {
                m_MoveDirectionList.Add(aAxisData.moveDir);
            }
        }

        /// <summary>
        /// Wraps the row index: above the first row is the last one and below the last the first.
        /// </summary>
        protected Vector2 CheckForXKeyboardBounds(Vector2 aCurrent, CheatKeyboardKey[][] aKeys)
        {
            if (aCurrent.x < 0)
            {
                aCurrent.x = aKeys.Length - 1;
            }
            else if (aCurrent.x >= aKeys.Length)
            {
                aCurrent.x = 0;
            }
            return aCurrent;
        }

        /// <summary>
        /// Wraps the key index inside the current row.
        /// </summary>
        protected Vector2 CheckForYKeyboardBounds(Vector2 aCurrent, CheatKeyboardKey[][] aKeys)
        {
            int rowLength = aKeys[(int)aCurrent.x].Length;
            if (aCurrent.y < 0)
            {
                aCurrent.y = rowLength - 1;
            }
            else if (aCurrent.y >= rowLength)
            {
                aCurrent.y = 0;
            }
            return aCurrent;
        }
    }
}
