/*
 * Draws the cheat list with Unity's immediate-mode GUI and lets the user edit arguments and run
 * each cheat. SetContent groups cheats by category and sorts them. Once ShowContent is called,
 * each OnGUI pass creates the shared styles on demand, then draws a Close button and one row per
 * cheat under its category label. A row shows either a key-combination cheat's shortcut, or an
 * input widget for each parameter or the property value plus an OK button. That button invokes the
 * setter or method through reflection. Edited values are stored back into each cheat's
 * m_ParameterValue so they persist between passes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Allalor.Igloo.CheatManager.GUI;
using UnityEngine;

namespace Allalor.Igloo.CheatManager
{
	public class DisplayOnGui : MonoBehaviour, IDisplayCheat
	{
		/// <summary>
		/// The sizes below are pixel counts at this reference density divided by it, which gives
		/// inches. Multiplying by Screen.dpi turns them back into device pixels: a 12 px font on a
		/// 192 dpi screen becomes 24.
		/// </summary>
		private static readonly float DPI_REF = 96;

		//Pixel Styles
		private static readonly Vector2 BUTTON_PHYSICAL_SIZE = new Vector2(30.0f / DPI_REF, 20.0f / DPI_REF);
		private static readonly Vector2 DEFAULT_INPUT_AREA_SIZE = new Vector2(200.0f / DPI_REF, 20.0f / DPI_REF);
		private static readonly float CHECKBOX_PHYSICAL_SIZE = 20.0f / DPI_REF;
		private static readonly Vector2 SLIDER_PHYSICAL_SIZE = new Vector2(DEFAULT_INPUT_AREA_SIZE.x, 15.0f / DPI_REF);
		private static readonly Vector2 SLIDER_THUMB_PHYSICAL_SIZE = new Vector2(15.0f / DPI_REF, 15.0f / DPI_REF);
		//GUIStyle
		private static GUIStyle DefaultLabelStyle;
		private static GUIStyle HeaderLabelStyle;
		private static GUIStyle MethodLabelStyle;
		private static GUIStyle MethodButtonStyle;
		private static GUIStyle CloseButtonStyle;
		private static GUIStyle CheckBoxStyle;
		private static GUIStyle SliderStyle;
		private static GUIStyle SliderThumbStyle;
		private static GUIStyle TextFieldStyle;

		/// <summary>
		/// Category names in display order. m_CatMethods holds the cheats for each name.
		/// </summary>
		private readonly List<string> m_Category = new List<string>();
		private readonly Dictionary<string, List<CheatManager.MethodCheat>> m_CatMethods = new Dictionary<string, List<CheatManager.MethodCheat>>();
		private bool m_ScreenShow;

		/// <summary>
		/// Set the cheat on this screen.
		/// </summary>
		/// <param name="aMethods"> All cheats</param>
		public void SetContent(List<CheatManager.MethodCheat> aMethods)
		{
			string category = string.Empty;

			//Fill the Dictionary.
			foreach (CheatManager.MethodCheat each in aMethods)
			{
				category = each.m_Cheat.Category;
				// Categories are added in the order first seen and sorted afterwards. Each cheat
				// is appended to its own category's list.
				if (!m_Category.Contains(category))
				{
					m_Category.Add(category);
				}

				if (!m_CatMethods.ContainsKey(category))
				{
					m_CatMethods.Add(category, new List<CheatManager.MethodCheat>());
				}

				m_CatMethods[category].Add(each);
			}

			//Sort each Category.
			m_Category.Sort();

			//Sort each cheats on each Category.
			foreach (var each in m_CatMethods.Values)
			{
				// Within a category, cheats are ordered by CompareMethod: first by Order, then by
				// Title.
				each.Sort(CompareMethod);
			}
		}

		public void SetCategories(List<CheatManager.CategoryCheat> aCategories)
		{
		}

		/// <summary>
		/// Hide the cheat displayer.
		/// </summary>
		public void HideContent()
		{
			m_ScreenShow = false;
		}

		/// <summary>
		/// Show the cheat displayer.
		/// </summary>
		public void ShowContent()
		{
			m_ScreenShow = true;
		}

		private void OnGUI()
		{
			// Nothing is drawn until ShowContent sets the flag.
			if (!m_ScreenShow)
			{
				return;
			}

			// Styles are built here rather than earlier because GUI.skin may only be used during
			// OnGUI.
			InitGUIStyles();
			if (GUILayout.Button("Close", CloseButtonStyle))
			{
				// Closing goes through the CheatManager singleton rather than only clearing
				// m_ScreenShow.
				MonoSingleton<CheatManager>.Instance.HideCheats();
			}
			foreach (string category in m_Category)
			{
				GUILayout.Label(category, DefaultLabelStyle);
				MethodsContentDisplay(category, m_CatMethods);
			}
		}

		/// <summary>
		/// Each style is created only while its static field is null, so later passes reuse it.
		/// Because the fields are static, all instances share styles built from the skin and
		/// Screen.dpi of the first pass.
		/// </summary>
		private void InitGUIStyles()
		{
			if (DefaultLabelStyle == null)
			{
				DefaultLabelStyle = new GUIStyle(UnityEngine.GUI.skin.label)
				{
					fontSize = (int) (12.0f / DPI_REF * Screen.dpi)
				};
			}
			if (HeaderLabelStyle == null)
			{
				// Same size as the default label but with gray text. Used for key-combination
				// rows.
				HeaderLabelStyle = new GUIStyle(DefaultLabelStyle)
				{
					normal =
						new GUIStyleState
						{
							textColor =Color.gray
						}
				};
			}
			if (MethodLabelStyle == null)
			{
				MethodLabelStyle = new GUIStyle(DefaultLabelStyle);
			}
			if (MethodButtonStyle == null)
			{
				MethodButtonStyle = new GUIStyle(UnityEngine.GUI.skin.button)
				{
					fontSize = (int) (12.0f / DPI_REF * Screen.dpi),
					fixedHeight = BUTTON_PHYSICAL_SIZE.y * Screen.dpi,
					padding = new RectOffset(5, 5, 5, 5)
				};
			}
			if (CloseButtonStyle == null)
			{
				CloseButtonStyle = new GUIStyle(MethodButtonStyle);
			}
			if (CheckBoxStyle == null)
			{
				// An image-only toggle with a fixed square size taken from CHECKBOX_PHYSICAL_SIZE.
				// Border and overflow are zeroed so nothing draws outside that square.
				CheckBoxStyle = new GUIStyle(UnityEngine.GUI.skin.toggle)
				{
					border = new RectOffset(0, 0, 0, 0),
					overflow = new RectOffset(0, 0, 0, 0),
					imagePosition = ImagePosition.ImageOnly,
					//Set a Left Padding to make the SECOND Element appear to the Right of the Checkbox.
					padding = new RectOffset((int) (CHECKBOX_PHYSICAL_SIZE * Screen.dpi), 0, (int) (CHECKBOX_PHYSICAL_SIZE * Screen.dpi), 0),
					fixedWidth = CHECKBOX_PHYSICAL_SIZE * Screen.dpi,
					fixedHeight = CHECKBOX_PHYSICAL_SIZE * Screen.dpi
				};
			}
			if (SliderStyle == null)
			{
				SliderStyle = new GUIStyle(UnityEngine.GUI.skin.horizontalSlider)
				{
					fixedWidth = SLIDER_PHYSICAL_SIZE.x * Screen.dpi,
					fixedHeight = SLIDER_PHYSICAL_SIZE.y * Screen.dpi
				};
			}
			if (SliderThumbStyle == null)
			{
				SliderThumbStyle = new GUIStyle(UnityEngine.GUI.skin.horizontalSliderThumb)
				{
					fixedWidth = SLIDER_THUMB_PHYSICAL_SIZE.x * Screen.dpi,
					fixedHeight = SLIDER_THUMB_PHYSICAL_SIZE.y * Screen.dpi
				};
			}
			if (TextFieldStyle == null)
			{
				TextFieldStyle = new GUIStyle(UnityEngine.GUI.skin.textField)
				{
					fontSize = (int) (12.0f / DPI_REF * Screen.dpi),
					fixedWidth = DEFAULT_INPUT_AREA_SIZE.x * Screen.dpi,
					fixedHeight = DEFAULT_INPUT_AREA_SIZE.y * Screen.dpi
				};
			}
		}

		private void MethodsContentDisplay(string aCategory, Dictionary<string, List<CheatManager.MethodCheat>> aMethods)
		{
			if (!aMethods.ContainsKey(aCategory))
			{
				return;
			}

			List<CheatManager.MethodCheat> methods = aMethods[aCategory];

			for (int each = 0; each < methods.Count; ++each)
			{
				CheatManager.MethodCheat methodCheat = methods[each];
				// Drawing a row returns its current values. Storing the element back keeps the
				// edits for the next pass; key-combination rows store null.
				methodCheat.m_ParameterValue = MethodDisplay(methodCheat);
				methods[each] = methodCheat;
			}
		}

		/// <summary>
		/// Resize the specified aStyle aContent.
		/// </summary>
		/// <returns>The resize.</returns>
		/// <param name="aStyle">A style.</param>
		/// <param name="aContent">A content.</param>
		public static GUIStyle ResizeExt(GUIStyle aStyle, string aContent)
		{
			// Changes and returns the same style object. Because the styles are shared statics,
			// this height stays until the next call sets it for other content.
			aStyle.fixedHeight = aStyle.CalcSize(new GUIContent(aContent)).y;
			return aStyle;
		}

		private object[] MethodDisplay(CheatManager.MethodCheat aMethodCheat)
		{
			using (AllalorGUILayout.Horizontal())
			{
				// This is an exact type match, so a subclass of CheatKeyCodeAttribute gets the
				// button row instead.
				if (aMethodCheat.m_Cheat.GetType() == typeof(CheatKeyCodeAttribute))
				{
					MethodKeyCodeCallback(aMethodCheat);
					return null;
				}
				return MethodButtonCallback(aMethodCheat);
			}
		}

		private void MethodKeyCodeCallback(CheatManager.MethodCheat aMethodCheat)
		{
			GUILayout.Label(aMethodCheat.m_Cheat.Title, ResizeExt(HeaderLabelStyle, aMethodCheat.m_Cheat.Title));
			GUILayout.FlexibleSpace();

			var content = new StringBuilder();
			// The box text joins the manager's m_FirstKey, m_SecondKey and the cheat's own Key
			// with " + " separators.
			content.Append(MonoSingleton<CheatManager>.Instance.m_FirstKey);
			content.Append(" + ");
			content.Append(MonoSingleton<CheatManager>.Instance.m_SecondKey);
			content.Append(" + ");
			content.Append(((CheatKeyCodeAttribute) aMethodCheat.m_Cheat).Key);
			GUILayout.Box(content.ToString(), ResizeExt(HeaderLabelStyle, content.ToString()));
		}

		private object[] MethodButtonCallback(CheatManager.MethodCheat aMethodCheat)
		{
			GUILayout.Label(aMethodCheat.m_Cheat.Title, ResizeExt(MethodLabelStyle,aMethodCheat.m_Cheat.Title));
			GUILayout.FlexibleSpace();

			// Property cheats have no parameter list; their single value comes from the getter.
			ParameterInfo[] parameters = aMethodCheat.IsPropertyCheat ? null : aMethodCheat.m_Set.GetParameters();
			object[] res = aMethodCheat.m_ParameterValue;

			if (aMethodCheat.IsPropertyCheat && res == null)
			{
				// With no stored value yet, a property cheat starts from the getter's current
				// result, invoked as a static member.
				res = new object[] { aMethodCheat.m_Get.Invoke(null, null) };
			}
			// For method cheats, res must already hold one slot per parameter. Each slot is drawn
			// and replaced with the widget's value.
			if ((parameters != null) && parameters.Length > 0 && !aMethodCheat.IsPropertyCheat)
			{
				using (AllalorGUILayout.Vertical())
				{
					for (int eachParam = 0; eachParam < parameters.Length; eachParam++)
					{
						res[eachParam] = DisplayParam(aMethodCheat, res[eachParam], parameters[eachParam].ParameterType);
					}
				}
			}
			else if (aMethodCheat.IsPropertyCheat)
			{
				res[0] = DisplayParam(aMethodCheat, res[0], aMethodCheat.m_Get.ReturnType);
			}

			if (GUILayout.Button("OK", ResizeExt(MethodButtonStyle, "OK")))
			{
				// Calls the static setter or method with the edited values. For a property, res
				// has one element, the new value. A parameterless method may get a null res, which
				// Invoke accepts for a method with no parameters.
				aMethodCheat.m_Set.Invoke(null, res);
			}

			return res;
		}

		private static object DisplayParam(CheatManager.MethodCheat aMethodCheat, object aResValue, Type aType)
		{
			object resConverted = aResValue;
			resConverted = Convert.ChangeType(resConverted, typeof(object));

			// Parameter types not listed here get no widget and keep their value unchanged.
			if (aType == typeof(bool))
			{
				resConverted = DisplayBool(aMethodCheat, resConverted);
			}
			else if (aType == typeof(short) || aType == typeof(int) || aType == typeof(long))
			{
				int shown = (int) DisplayInt(aMethodCheat, resConverted == null ? null : (object) Convert.ToInt32(resConverted));
				// The widget works on int, so the result is cast back to the declared type. A long
				// 5 is shown as 5 and, if edited to 7, is returned as a long 7.
				resConverted = aType == typeof(short) ? (object) (short) shown : aType == typeof(long) ? (object) (long) shown : shown;
			}
			else if (aType == typeof(float))
			{
				resConverted = DisplayFloat(aMethodCheat, resConverted);
			}
			else if (aType == typeof(string))
			{
				resConverted = DisplayString(aMethodCheat, resConverted);
			}

			resConverted = Convert.ChangeType(resConverted, typeof(object));
			return resConverted;
		}

		private static object DisplayBool(CheatManager.MethodCheat aMethodCheat, object aParam)
		{
			// An unset flag shows as unchecked.
			object param = aParam ?? (object) false;

			return GUILayout.Toggle((bool) param, string.Empty, CheckBoxStyle);
		}

		private static object DisplayInt(CheatManager.MethodCheat aMethodCheat, object aParam)
		{
			object param = aParam;

			// Exact type check: only CheatSliderAttribute cheats get a slider bounded by MinSlider
			// and MaxSlider.
			if (aMethodCheat.m_Cheat.GetType() == typeof(CheatSliderAttribute))
			{
				var cheat = (CheatSliderAttribute) aMethodCheat.m_Cheat;

				if (param == null)
				{
					param = (int)cheat.DefaultValue;
				}

				// The slider returns a float, which is truncated to int, so dragging to 3.7 yields
				// 3.
				param = (int) GUILayout.HorizontalSlider((int) param, cheat.MinSlider, cheat.MaxSlider, SliderStyle, SliderThumbStyle, GUILayout.Width(DEFAULT_INPUT_AREA_SIZE.x * Screen.dpi));
			}
			else
			{
				if (param == null)
				{
					param = 0;
				}

				// The field is redrawn from param on every pass, so text that fails to parse is
				// dropped. Typing a letter after 12 leaves 12, and clearing the field brings 12
				// back.
				string parse = GUILayout.TextField(param.ToString(), TextFieldStyle);

				int val;
				if (int.TryParse(parse, out val))
				{
					param = val;
				}
			}
			return param;
		}

		private static object DisplayFloat(CheatManager.MethodCheat aMethodCheat, object aParam)
		{
			object param = aParam;

			if (aMethodCheat.m_Cheat.GetType() == typeof(CheatSliderAttribute))
			{
				var cheat = (CheatSliderAttribute) aMethodCheat.m_Cheat;

				if (param == null)
				{
					param = cheat.DefaultValue;
				}

				param = GUILayout.HorizontalSlider((float) param, cheat.MinSlider, cheat.MaxSlider, SliderStyle, SliderThumbStyle, GUILayout.Width(DEFAULT_INPUT_AREA_SIZE.x * Screen.dpi));
			}
			else
			{
				if (param == null)
				{
					param = 0.0f;
				}

				// As with integers, text that does not parse as a float keeps the previous value,
				// and the field reverts to it.
				string parse = GUILayout.TextField(param.ToString(), TextFieldStyle);

				float val;
				if (float.TryParse(parse, out val))
				{
					param = val;
				}
			}
			return param;
		}

		private static object DisplayString(CheatManager.MethodCheat aMethodCheat, object aParam)
		{
			// A null value shows as an empty field.
			object param = aParam ?? string.Empty;

			return GUILayout.TextField(param.ToString(), TextFieldStyle);
		}

		private static int CompareMethod(CheatManager.MethodCheat x, CheatManager.MethodCheat y)
		{
			int start = x.m_Cheat.Order.CompareTo(y.m_Cheat.Order);
			// Ties on Order fall back to an ordinal, case-sensitive title comparison. With equal
			// Order, "Zoom" sorts before "add" because uppercase letters have lower codes.
			return (start == 0 ? String.Compare(x.m_Cheat.Title, y.m_Cheat.Title, StringComparison.Ordinal) : start);
		}
	}
}
