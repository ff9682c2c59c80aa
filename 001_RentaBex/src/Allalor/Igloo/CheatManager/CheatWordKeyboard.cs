/*
 * Drives an on-screen keyboard laid out as a grid of keys: directional input moves a highlight
 * across the grid, and submitting edits a text string. Awake gathers the key components under a
 * child named "Keys" into five rows of 11, 11, 10, 9 and 1 keys. Init resets their colors and
 * highlights the start key. OnMove moves the highlight, OnSubmit acts on the highlighted key's
 * type, and OnCancel forwards to Cancel. The text buffer, caret, colors and case flag are
 * inherited and not declared here.
 */
using UnityEngine;
using Allalor.Igloo.CheatManager.Unity;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Allalor.Igloo.CheatManager
{
	/// <summary>
	/// This class is an on-screen keyboard navigated with directional input.
	/// </summary>
	[AddComponentMenu(MenuTree.ADD_COMPONENT_MENU_IGLOOCHEAT + MenuName)]
	public class CheatWordKeyboard : CheatKeyboard
	{
		/// <summary>
		/// Highlighted position. Despite the names, x is the row index into m_Keys and y is the
		/// column within that row. Both are stored as floats and cast to int when used.
		/// </summary>
		private Vector2 m_Current;
		/// <summary>
		/// Position held before the last move that changed the highlight. Leaving the single-key
		/// bottom row with Up or Down returns to this key's column.
		/// </summary>
		private Vector2 m_PreviousKey;

		/// <summary>
		/// Rows of keys from top to bottom. Their sizes add up to 42, the length of the buffer
		/// filled in Awake.
		/// </summary>
		private readonly CheatKeyboardKey[][] m_Keys =
		{
			new CheatKeyboardKey[11], new CheatKeyboardKey[11], new CheatKeyboardKey[10],
			new CheatKeyboardKey[9], new CheatKeyboardKey[1]
		};

		/// <summary>
		/// Return the keyboard current element.
		/// </summary>
		public CheatKeyboardKey Current
		{
			get
			{
				return (m_Keys[(int) m_Current.x][(int) m_Current.y]);
			}
		}

		/// <summary>
		/// Init this instance.
		/// </summary>
		protected override void Init()
		{
			Current.Color = m_KeyInactiveColor;
			for (int v = 0; v < m_Keys.Length; ++v)
			{
				for (int h = 0; h < m_Keys[v].Length; ++h)
				{
					m_Keys[v][h].Color = m_KeyInactiveColor;
				}
			}
			// Start on the first key of the second row (row 1, column 0).
			m_Current = new Vector2(1, 0);
			Current.Color = m_KeyActiveColor;
		}
		/////////////////////////////////////////////
		// Functions

		/// <summary>
		/// Called on Awake.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			Transform keys = transform.FindChildByNameExt("Keys");
			// Slots are filled by child index, so a child without a CheatKeyboardKey leaves a null
			// slot. The grid layout therefore follows the hierarchy order of the children.
			CheatKeyboardKey[] allButton = new CheatKeyboardKey[42];

			for (int k = 0; k < keys.childCount; ++k)
			{
				CheatKeyboardKey btn = keys.GetChild(k).GetComponent<CheatKeyboardKey>();

				if (btn != null)
				{
					allButton[k] = btn;
				}
			}

			// Hand the buttons out row by row, left to right. Child 0 becomes row 0 column 0,
			// child 11 becomes row 1 column 0, and child 41 is the lone bottom-row key.
			int i = 0;
			for (int y = 0; y < m_Keys.Length; ++y)
			{
				for (int x = 0; x < m_Keys[y].Length; ++x)
				{
					m_Keys[y][x] = allButton[i++];
				}
			}
		}

		/// <summary>
		/// Raises the submit event.
		/// </summary>
		/// <param name="aEventData">A event data.</param>
		public override void OnSubmit(BaseEventData aEventData)
		{
			// Only the highlighted key's type decides the action. A type with no case here changes
			// nothing but still refreshes the display.
			switch (Current.m_Type)
			{
				case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeClassic:
					m_Result.Insert(m_CarretPosition, Current.Key);
					MoveCarret(1);
					break;
				case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeEnter:
					Confirm();
					break;
				case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeBackspace:
					EraseChar();
					break;
				case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeSpace:
					AddSpace();
					break;
				case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeMoveLeft:
					MoveCarret(-1);
					break;
				case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeMoveRight:
					MoveCarret(1);
					break;
				case CheatKeyboardKey.ECheatKeyType.CheatKeyTypeShift:
					ToggleUpperCase();
					break;
			}
			UpdateDisplay();
		}

		/// <summary>
		/// Raises the cancel event.
		/// </summary>
		/// <param name="aEventData">A event data.</param>
		public override void OnCancel(BaseEventData aEventData)
		{
			Cancel();
		}

		/// <summary>
		/// Raises the move event.
		/// </summary>
		/// <param name="aAxisData">A axis data.</param>
		public override void OnMove(AxisEventData aAxisData)
		{
			DetermineMoveOrientation(aAxisData);

			for (int n = 0; n < m_MoveDirectionList.Count; ++n)
			{
				int previousX = (int) m_Current.x;
				int previousY = (int) m_Current.y;

				// Each direction step dims the old key first and lights the resulting key at the
				// end, so one key stays highlighted.
				Current.Color = m_KeyInactiveColor;

				switch (m_MoveDirectionList[n])
				{
					case MoveDirection.Up:
					{
						// From the bottom single-key row, Up goes back to the remembered column on
						// the row above. Arriving from row 3 column 5 and pressing Up returns to
						// (3, 5).
						if (Current.m_Type == CheatKeyboardKey.ECheatKeyType.CheatKeyTypeSpace)
						{
							m_Current = m_PreviousKey;
							m_Current.x = m_Keys.Length - 2;
						}
						else
						{
							m_Current.x--;
						}
						m_Current = CheckForXKeyboardBounds(m_Current, m_Keys);
						// Rows differ in length, so the column is clamped. Moving from row 1
						// column 10 into row 2, which has 10 keys, lands on column 9.
						m_Current.y = Mathf.Min(m_Current.y, m_Keys[(int) m_Current.x].Length - 1);
						break;
					}

					case MoveDirection.Right:
					{
						{
							m_Current.y++;
							m_Current = CheckForYKeyboardBounds(m_Current, m_Keys);
							break;
						}
					}

					case MoveDirection.Down:
					{
						if (Current.m_Type == CheatKeyboardKey.ECheatKeyType.CheatKeyTypeSpace)
						{
							// Down from the bottom row jumps to the top row and keeps the
							// remembered column, so (3, 5) gives (0, 5).
							m_Current = m_PreviousKey;
							m_Current.x = 0;
						}
						else
						{
							m_Current.x++;
						}

						m_Current = CheckForXKeyboardBounds(m_Current, m_Keys);
						m_Current.y = Mathf.Min(m_Current.y, m_Keys[(int) m_Current.x].Length - 1);
						break;
					}

					case MoveDirection.Left:
					{
						m_Current.y--;
						m_Current = CheckForYKeyboardBounds(m_Current, m_Keys);
						break;
					}
				}

				// Record the old position only when the highlight actually moved, so a blocked
				// move does not overwrite the remembered column.
				if (previousX != (int) m_Current.x || previousY != (int) m_Current.y)
				{
					m_PreviousKey = new Vector2(previousX, previousY);
				}

				Current.Color = m_KeyActiveColor;
			}
		}

		/// <summary>
		/// Removes the character before the caret.
		/// </summary>
		protected void EraseChar()
		{
			// Nothing precedes the caret, so nothing is erased and the display is not refreshed.
			if (m_CarretPosition == 0)
			{
				return;
			}

			if (m_Result.Length > 0)
			{
				// Deletes the character just before the caret, then steps the caret back onto that
				// position.
				m_Result.Remove(m_CarretPosition - 1, 1);
				MoveCarret(-1);
			}
			UpdateDisplay();
		}

		/// <summary>
		/// Adds a space character on the current result string.
		/// </summary>
		protected void AddSpace()
		{
			m_Result.Insert(m_CarretPosition, ' ');
			MoveCarret(1);
			UpdateDisplay();
		}

		/// <summary>
		/// Toggles the upper case.
		/// </summary>
		protected void ToggleUpperCase()
		{
			IsUpper = !IsUpper;

			// The loop starts at row 1, so keys in row 0 are not refreshed here. Only letter keys
			// re-read their text.
			for (int y = 1; y < m_Keys.Length; ++y)
			{
				for (int x = 0; x < m_Keys[y].Length; ++x)
				{
					if (m_Keys[y][x].IsLetter)
					{
						m_Keys[y][x].UpdateText();
					}
				}
			}

			UpdateDisplay();
		}
	}
}
