/*
 * Runs a reflection-based command console: typed text of the form Class.Method(args) is parsed,
 * the class is resolved with Type.GetType, the method is looked up among public instance and
 * static members, and it is invoked on the first scene object of that type. While typing, the text
 * decides an autocomplete step (class, method, parameter) that drives a suggestion list built from
 * MonoBehaviour types seen in the scene and their public methods, and clicking a suggestion writes
 * it back into the input. Executed commands go into a history walked by PreviousCommand and
 * NextCommand, which save and restore the unfinished line. The result text and the suggestion list
 * are shown alternately.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class ConsolePanel : MonoBehaviour
{
  public InputField  m_Input;
  public GameObject  m_ScrollList;
  public GameObject  m_ScrollListFrame;
  public Text        m_Output;
  public Text        m_AutoCompleteStep;
  public Transform   m_SuggestionParent;
  public GameObject  m_Suggestion;

  /// <summary>
  /// Index into m_LastCommand; a value equal to its Count means the live, unsubmitted line rather
  /// than a history entry.
  /// </summary>
  private int                       m_LastCommandIndex    = 0;
  private List<string>              m_LastCommand         = new List<string>();
  /// <summary>
  /// Line typed before browsing history, saved by PreviousCommand when leaving the end of the
  /// history and restored by NextCommand on returning there.
  /// </summary>
  private string                    m_CurCommand          = string.Empty;
  /// <summary>
  /// Set after executing and on returning to the end, cleared once the line is saved, so repeated
  /// Previous presses don't overwrite the saved line with a history entry.
  /// </summary>
  private bool                      m_CanSaveCurCommand   = false;
  private bool                      m_IgnoreNextValueChange   = false;

  /// <summary>
  /// Values are ordered so NextAutoCompleteStep can add 1 and clamp at Parameter.
  /// </summary>
  private enum AutoCompleteStep
  {
    Class = 0,
    Method,
    Parameter
  }
  AutoCompleteStep m_CurAutoCompleteStep;

  /// <summary>
  /// Grows as new MonoBehaviour types are seen and is never cleared here, so types whose objects
  /// are gone still appear in suggestions.
  /// </summary>
  private List<Type> m_AvailableType = new List<Type>();

  void Awake()
  {
    UpdateSuggestionList();
  }

  private void Update()
  {
    // The step is recomputed from the text every frame, so a step set by NextAutoCompleteStep
    // lasts only until the next Update.
    UpdateAutoCompleteStep();
    m_AutoCompleteStep.text = m_CurAutoCompleteStep.ToString();
  }

  public void OnValueChanged()
  {
    if (m_IgnoreNextValueChange)
    {
      m_IgnoreNextValueChange = false;
      return;
    }
    
    UpdateAutoCompleteStep();
    UpdateSuggestionList();
    // Typing hides the last result and shows the suggestions again.
    ActivateOutput(false);
  }

  public void Execute()
  {
    // The text before the first '(' is split at its last '.', so "A.B(1,2)" gives "A", "B" and
    // ["1", "2"]; a namespaced class keeps its dots and arguments may contain '.' or '('.
    string text = m_Input.text;
    int parenIndex = text.IndexOf('(');
    string head = parenIndex < 0 ? text : text.Substring(0, parenIndex);
    int dotIndex = head.LastIndexOf('.');
    // With no dot the head is taken as the class and the method is null; a null class or method
    // then makes reflection throw in CheckCommand, and the exception text is printed.
    if (dotIndex < 0)
    {
      CheckCommand(head.Length > 0 ? head : null, null, null);
    }
    else
    {
      string method = head.Substring(dotIndex + 1);
      // Without '(' the arguments are null, so CheckCommand builds an empty argument list and a
      // method that takes parameters fails in Invoke.
      CheckCommand(head.Substring(0, dotIndex), method.Length > 0 ? method : null,
                   parenIndex < 0 ? null : SplitArguments(text.Substring(parenIndex + 1)));
    }
    
    ActivateOutput(true);
  }

  /// <summary>
  /// Example: "1,Vector3(2,3,4))" keeps the inner commas because depth is 1 inside the nested call,
  /// the inner ')' brings depth back to 0, and the last ')' at depth 0 ends the scan, giving ["1",
  /// "Vector3(2,3,4)"]. Empty pieces such as in "1,,2" are dropped, and spaces are kept.
  /// </summary>
  private static string[] SplitArguments(string aText)
  {
    // Splits at commas outside nested parentheses and stops at the call's closing ')'.
    var result = new List<string>();
    int depth = 0;
    int start = 0;
    int i = 0;
    for (; i < aText.Length; ++i)
    {
      char c = aText[i];
      if (c == '(')
        ++depth;
      else if (c == ')' && depth-- == 0)
        break;
      else if (c == ',' && depth == 0)
      {
        if (i > start)
          result.Add(aText.Substring(start, i - start));
        start = i + 1;
      }
    }
    if (i > start)
      result.Add(aText.Substring(start, i - start));
    return result.ToArray();
  }

  private void ActivateOutput(bool aActivate)
  {
    // True shows the result and hides the suggestion list; false does the reverse.
    m_ScrollListFrame.SetActive(!aActivate);
    m_ScrollList.SetActive(!aActivate);
    m_Output.gameObject.SetActive(aActivate);
  }

  private void CheckCommand(string aClass, string aMethod, string[] aParameters)
  {
    try
    {
      // Every attempt is recorded before validation, failing ones included, and the index moves to
      // the end of the history.
      m_LastCommand.Add(m_Input.text);
      m_LastCommandIndex = m_LastCommand.Count;
      m_CanSaveCurCommand = true;

      // Without an assembly-qualified name, Type.GetType searches only the calling assembly and
      // the core library.
      Type type = Type.GetType(aClass);
      if (type == null)
      {
        m_Output.text = "Class " + aClass + " does not exist";
        return;
      }
      // Only the first object found is the target; Invoke ignores it for a static method, and a
      // null target with an instance method makes Invoke throw.
      UnityEngine.Object currentObject = UnityEngine.Object.FindObjectOfType(type);

      // An overloaded name makes GetMethod throw an ambiguous-match exception, which ends in the
      // catch below.
      MethodInfo methodInfo = type.GetMethod(aMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
      if (methodInfo == null)
      {
        m_Output.text = "Method " + aMethod + " of class " + aClass + " does not exist";
        return;
      }

      var parameters = methodInfo.GetParameters();
      var input = new List<object>();

      if (aParameters != null)
      {
        // Arguments match parameters by position: extras are ignored and missing ones take the
        // parameter's DefaultValue.
        for (int i = 0; i < parameters.Length; ++i)
        {
          if (i < aParameters.Length)
          {
            if (aParameters[i].Contains("Vector3"))
            {
              // Expects the form "Vector3(x,y,z)" kept whole as one argument.
              var vectorSplit = aParameters[i].Split(new char[] { '(' }, StringSplitOptions.RemoveEmptyEntries);
              vectorSplit = vectorSplit[1].Split(new char[] { ',', ')' }, StringSplitOptions.RemoveEmptyEntries);
              input.Add(new Vector3(float.Parse(vectorSplit[0]), float.Parse(vectorSplit[1]), float.Parse(vectorSplit[2])));
            }
            else
            {
              try
              {
                // Text is converted to the parameter type, e.g. "3" for an int parameter becomes
                // 3; on failure the raw string is passed instead, and Invoke throws if the
                // parameter cannot take a string.
                input.Add(Convert.ChangeType(aParameters[i], parameters[i].ParameterType));
              }
              catch
              {
                input.Add(Convert.ChangeType(aParameters[i], TypeCode.String));
                Debug.Log("Console panel error");
              }
            }
          }
          else
          {
            input.Add(parameters[i].DefaultValue);
          }
        }
      }

      // A void method returns null and so gets the fixed success message below.
      object returnValue = methodInfo.Invoke(currentObject, input.ToArray());

      if (returnValue != null)
      {
        m_Output.text = returnValue.ToString();
      }
      else
      {
        m_Output.text = "Call succeeded with no return value";
      }
    }
    catch (Exception e)
    {
      // Any failure during parsing, lookup or inside the invoked method prints the full exception
      // text.
      m_Output.text = e.ToString();
      Debug.Log("Console panel error");
    }
  }

  private void UpdateSuggestionList()
  {
    ClearSuggestion();
    switch (m_CurAutoCompleteStep)
    {
      case AutoCompleteStep.Class:
      {
        // Rescans the active MonoBehaviours on each call and adds each new type once; the whole
        // input is then matched case-insensitively as a substring of each full type name.
        var instanceInGame = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>();
        for (int i = 0; i < instanceInGame.Length; ++i)
        {
          var currentType = instanceInGame[i].GetType();
          if (!m_AvailableType.Contains(currentType))
          {
            m_AvailableType.Add(currentType);
          }
        }

        for (int i = 0; i < m_AvailableType.Count; ++i)
        {
          var typeStr = m_AvailableType[i].ToString();
          if (typeStr.ToLower().Contains(m_Input.text.ToLower()))
          {
            AddSuggestion(typeStr.ToString());
          }
        }
        UpdateTextColor();
        break;
      }

      case AutoCompleteStep.Method:
      {
        int dotIndex = m_Input.text.LastIndexOf('.');
        // Returning here skips UpdateTextColor, so the text keeps its previous colour while the
        // list is empty.
        if (dotIndex == -1)
          return;

        // The text before the last dot is the class fragment resolved by FindAvailableType, and
        // the text after it is the method filter.
        string className   = m_Input.text.Substring(0, dotIndex);
        string splitInput = m_Input.text.Substring(dotIndex).Remove(0, 1);

        var type = FindAvailableType(className);
        if (type == null)
          return;
        var methodInfo = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);

        string methodName = string.Empty;
        // If '(' is present, the filter is the text after the first '(', e.g. "Bar(ab" filters on
        // "ab".
        if (splitInput.Contains("("))
        {
          string[] tmp = splitInput.Split(new char[] { '(' });
          if (tmp.Length > 1)
          {
            methodName = tmp[1];
          }
        }
        else
        {
          methodName = splitInput;
        }

        for (int i = 0; i < methodInfo.Length; ++i)
        {
          var methodStr = methodInfo[i].ToString();
          // MethodInfo.ToString gives "ReturnType Name(Params)"; generic methods marked "[T]" are
          // skipped, and the return type up to the first space is cut off before suggesting.
          if (methodStr.ToLower().Contains(methodName.ToLower()) && !methodStr.Contains("[T]"))
          {
            AddSuggestion(methodStr.Substring(methodStr.IndexOf(' ') + 1));
          }
        }
        UpdateTextColor();
        break;
      }

      // No suggestions exist for parameters, so the list just stays cleared.
      case AutoCompleteStep.Parameter:
      {
        int parameterIndex = m_Input.text.LastIndexOf('(');
        if (parameterIndex == -1)
          return;

        break; 
      }
    }
  }

  private void UpdateTextColor()
  {
    // Red shows that the current text matches no suggestion.
    if (m_SuggestionParent.childCount == 0)
    {
      m_Input.textComponent.color = Color.red;
    }
    else
    {
      m_Input.textComponent.color = Color.white;
    }
  }

  public void UpdateAutoCompleteStep()
  {
    // Examples: "Foo" gives Class, "Foo.Ba" gives Method, and "Foo.Bar(1" gives Parameter; a '('
    // only counts once some dot is present.
    int indexOfDot = m_Input.text.LastIndexOf('.');
    if (indexOfDot < 0)
    {
      m_CurAutoCompleteStep = AutoCompleteStep.Class;
      return;
    }

    int indexOfParenthesis = m_Input.text.IndexOf('(');
    if (indexOfParenthesis < 0)
    {
      m_CurAutoCompleteStep = AutoCompleteStep.Method;
      return;
    }

    m_CurAutoCompleteStep = AutoCompleteStep.Parameter;
  }

  public void NextAutoCompleteStep()
  {
    // Advances one step, clamps at Parameter, then rebuilds the suggestions for that step.
    m_CurAutoCompleteStep = (AutoCompleteStep)((int)m_CurAutoCompleteStep + 1);
    m_CurAutoCompleteStep = (AutoCompleteStep)Mathf.Min((int)m_CurAutoCompleteStep, (int)AutoCompleteStep.Parameter);
    UpdateSuggestionList();
  }


  private void AddSuggestion(string aSuggestion)
  {
    var suggestion = Instantiate(m_Suggestion);
    suggestion.SetActive(true);

    // SetParent keeps world scale by default, so local scale is reset to 1 afterwards.
    suggestion.transform.SetParent(m_SuggestionParent);
    suggestion.transform.localScale = new Vector3(1, 1, 1);
    suggestion.GetComponentInChildren<Text>().text = aSuggestion;
  }

  public void OnSuggestionClick(GameObject aGameObject)
  {
    switch (m_CurAutoCompleteStep)
    {
      case AutoCompleteStep.Class:
      {
        // A class pick replaces the whole input and appends '.', which moves the step to Method.
        m_Input.text = aGameObject.GetComponentInChildren<Text>().text + ".";
        break;
      }

      case AutoCompleteStep.Method:
      {
        // A method pick keeps the text up to the last dot and replaces the rest, e.g. "Foo.Ba"
        // with "Bar(Int32)" gives "Foo.Bar(Int32)"; in the Parameter step the input is left
        // unchanged.
        m_Input.text = m_Input.text.Substring(0, m_Input.text.LastIndexOf(".")) + "." + aGameObject.GetComponentInChildren<Text>().text;
        break;
      }
    }
    UpdateAutoCompleteStep();
  }

  private void ClearSuggestion()
  {
     for (int i = m_SuggestionParent.childCount - 1; i >= 0; --i)
     {
         // Goes backwards and destroys immediately rather than deferred, so childCount is already
         // zero when UpdateTextColor checks it in the same call.
         UnityEngine.Object.DestroyImmediate(m_SuggestionParent.GetChild(i).gameObject);
     }   
  }

  public void NextCommand()
  {
    // Does nothing when already at the live line. Example with history [a,b]: Previous saves the
    // live line and shows b, Previous shows a, Next shows b, Next restores the live line.
    if (m_LastCommand.Count <= 0 || m_LastCommandIndex == m_LastCommand.Count)
      return;
    
    string input = string.Empty;

    ++m_LastCommandIndex;
    m_LastCommandIndex = Mathf.Clamp(m_LastCommandIndex, 0, m_LastCommand.Count);

    // Stepping past the last entry restores the saved line and allows it to be saved again.
    if (m_LastCommandIndex == m_LastCommand.Count)
    {
      input = m_CurCommand;
      m_CanSaveCurCommand = true;
    }
    else
    {
      input = m_LastCommand[m_LastCommandIndex];
    }

    m_Input.text = input;
  }

  public void PreviousCommand()
  {
    if (m_LastCommand.Count <= 0)
      return;

    // Saves the live line only when first leaving the end of the history.
    if (m_CanSaveCurCommand && m_LastCommandIndex == m_LastCommand.Count)
    {
      m_CurCommand = m_Input.text;
      m_CanSaveCurCommand = false;
    }
    --m_LastCommandIndex;
    // Clamped at 0, so repeated presses stay on the oldest entry.
    m_LastCommandIndex = Mathf.Max(m_LastCommandIndex, 0);
    m_Input.text = m_LastCommand[m_LastCommandIndex];
  }

  private Type FindAvailableType(string aType)
  {
    for (int i = 0; i < m_AvailableType.Count; ++i)
    {
      var fullName = m_AvailableType[i].ToString();
      // With several matches the earliest-added type wins, and an empty fragment matches the first
      // type.
      if (!fullName.Contains(aType))
        continue;

      return m_AvailableType[i];
    }
    return null;
  }
}
