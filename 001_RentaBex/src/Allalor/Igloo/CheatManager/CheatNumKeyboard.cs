/*
 * Implements a 4×4 on-screen numeric keypad for typing a cheat value with directional navigation
 * and submit. Awake collects the CheatKeyboardKey components under the child named "Keys" and lays
 * them out row by row into m_Keys. Init resets the key colours, shows the decimal key only when
 * floating point is allowed, seeds an empty result with 0, derives HasPoint and HasMinus from the
 * text and highlights row 1, column 1. OnSubmit edits m_Result at the caret according to the
 * highlighted key's type and refreshes the display, while OnMove steps the highlight and routes
 * around the hidden decimal key.
 */
using System;
using System.Collections.Generic;
using Allalor.Igloo.CheatManager.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Allalor.Igloo.CheatManager
{
    public class CheatNumKeyboard : CheatKeyboard
    {
        public CheatKeyboardKey Current
        {
            get
            {
                // m_Current.x is the row and m_Current.y the column, stored as floats and
                // truncated to indices here.
                return m_Keys[(int)m_Current.x][(int)m_Current.y];
            }
        }
        private Vector2                    m_Current;
        /// <summary>
        /// Four rows of four keys, filled by Awake.
        /// </summary>
        private readonly CheatKeyboardKey[][] m_Keys = new CheatKeyboardKey[4][] { new CheatKeyboardKey[4], new CheatKeyboardKey[4], new CheatKeyboardKey[4], new CheatKeyboardKey[4] };
        public bool HasPoint
        {
            get; private set;
        }
        public bool HasMinus
        {
            get; private set;
        }

        protected override void Awake()
        {
            base.Awake();
            Transform myNumKeypad = transform.FindChildByNameExt("Keys");
            // Slot i matches child i, so a child without a CheatKeyboardKey leaves a null gap at
            // its position.
            var vAllKeys = new CheatKeyboardKey[16];
            for (int i = 0; i < myNumKeypad.childCount; i++)
            {
                CheatKeyboardKey lCheatKeyboardKey = myNumKeypad.GetChild(i).GetComponent<CheatKeyboardKey>();
                if (lCheatKeyboardKey != null)
                {
                    vAllKeys[i] = lCheatKeyboardKey;
                }
            }
            // Fills the grid row by row: children 0–3 form row 0, 4–7 row 1, and so on, so the
            // thirteenth child becomes m_Keys[3][0].
            int lNumKey = 0;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < m_Keys[i].Length; j++)
                {
                    m_Keys[i][j] = vAllKeys[lNumKey++];
                }
            }
        }

        protected override void Init()
        {
            Current.Color = m_KeyInactiveColor;
            for (int i = 0; i < m_Keys.Length; i++)
            {
                for (int j = 0; j < m_Keys[i].Length; j++)
                {
                    m_Keys[i][j].Color = m_KeyInactiveColor;
                }
            }

            m_Keys[3][0].gameObject.SetActive(AllowFloatingPoint); // Only works with a keypad organized like this

            // An empty result is shown as "0".
            if (m_Result.Length == 0)
            {
                m_Result.Append(0);
            }
            HasPoint = m_Result.ToString().Contains(".");
            // Needs more than one character, so a lone "-" does not count as a minus sign; "-5"
            // sets HasMinus.
            HasMinus = m_Result.Length > 1 && m_Result[0] == '-';

            // The highlight always starts on row 1, column 1, the sixth child.
            m_Current = new Vector2(1, 1);
            Current.Color = m_KeyActiveColor;
        }

        public override void OnSubmit(BaseEventData aEventData)
        {
            switch (Current.m_Type)
            {
                case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeClassic:
                    {
                        // Replaces the placeholder: with the result "0", pressing 7 removes the 0,
                        // moves the caret back and inserts 7, giving "7".
                        if (m_Result.ToString() == "0")
                        {
                            m_Result.Remove(0, 1);
                            MoveCarret(-1);
                        }
                        m_Result.Insert(m_CarretPosition, Current.Key);
                        MoveCarret(1);
                        break;
                    }
                case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeEnter:
                    {
                        Confirm();
                        break;
                    }
                case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeBackspace:
                    {
                        EraseChar();
                        break;
                    }
                case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeMoveLeft:
                    {
                        MoveCarret(-1);
                        break;
                    }
                case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeMoveRight:
                    {
                        MoveCarret(1);
                        break;
                    }
                case CheatKeyboardKey.ECheatKeyType.CheatKeyTypePoint:
                    {
                        // At most one decimal point; if the result was emptied by backspace, "0."
                        // is inserted and the caret moves past both characters.
                        if (AllowFloatingPoint && !HasPoint)
                        {
                            if (m_Result.Length == 0)
                            {
                                m_Result.Append("0.");
                                MoveCarret(2);
                            }
                            else
                            {
                                m_Result.Insert(m_CarretPosition, '.');
                                MoveCarret(1);
                            }
                            HasPoint = true;
                        }
                        break;
                    }
                case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeMinus:
                    {
                        ToggleMinus();
                        break;
                    }
            }
            // Runs after every key type, Enter included.
            UpdateDisplay();
        }

        public override void OnCancel(BaseEventData aEventData)
        {
            Cancel();
        }

        public override void OnMove(AxisEventData aAxisData)
        {
            DetermineMoveOrientation(aAxisData);

            // Each collected direction moves one step and re-highlights, so a diagonal input moves
            // twice.
            for (int i = 0; i < m_MoveDirectionList.Count; i++)
            {
                Current.Color = m_KeyInactiveColor;
                switch (m_MoveDirectionList[i])
                {
                    case MoveDirection.Up:
                        {
                            // Without floating point, m_Keys[3][0] is hidden, and the four special
                            // cases step around it: Up from [0][0] goes to [2][0], Right from
                            // [3][3] goes to [3][1], Down from [2][0] goes to [0][0], and Left
                            // from [3][1] goes to [3][3].
                            if (!AllowFloatingPoint && m_Current.x == 0 && m_Current.y == 0)
                            {
                                m_Current.x = 2;
                            }
                            else
                            {
                                m_Current.x--;
                            }
                            break;
                        }
                    case MoveDirection.Right:
                        {
                            if (!AllowFloatingPoint && m_Current.x == 3 && m_Current.y == 3)
                            {
                                m_Current.y = 1;
                            }
                            else
                            {
                                m_Current.y++;
                            }
                            break;
                        }
                    case MoveDirection.Down:
                        {
                            if (!AllowFloatingPoint && m_Current.x == 2 && m_Current.y == 0)
                            {
                                m_Current.x = 0;
                            }
                            else
                            {
                                m_Current.x++;
                            }
                            break;
                        }
                    case MoveDirection.Left:
                        {
                            if (!AllowFloatingPoint && m_Current.x == 3 && m_Current.y == 1)
                            {
                                m_Current.y = 3;
                            }
                            else
                            {
                                m_Current.y--;
                            }
                            break;
                        }
                }
                // The base class's bound checks are applied after each step.
                m_Current = CheckForXKeyboardBounds(m_Current, m_Keys);
                m_Current = CheckForYKeyboardBounds(m_Current, m_Keys);
                Current.Color = m_KeyActiveColor;
            }
        }

        protected void EraseChar()
        {
            // Nothing lies left of the caret at position 0.
            if (m_CarretPosition == 0)
            {
                return;
            }

            if (m_Result.Length > 0)
            {
                // Erasing the point or the minus sign clears its flag, so the matching key works
                // again.
                if (AllowFloatingPoint && m_Result[m_CarretPosition - 1] == '.')
                {
                    HasPoint = false;
                }
                else if (m_Result[m_CarretPosition - 1] == '-')
                {
                    HasMinus = false;
                }
                m_Result.Remove(m_CarretPosition - 1, 1);
                MoveCarret(-1);
            }
            UpdateDisplay();
        }

        protected void ToggleMinus()
        {
            // The minus sign always sits at index 0 whatever the caret position; the caret shifts
            // by one so it stays beside the same digit, for example "12" with the caret at 2
            // becomes "-12" with the caret at 3.
            HasMinus = !HasMinus;
            if (HasMinus)
            {
                m_Result.Insert(0, '-');
            }
            else
            {
                m_Result.Remove(0, 1);
            }
            MoveCarret((HasMinus ? 1 : -1));
        }
    }
}
