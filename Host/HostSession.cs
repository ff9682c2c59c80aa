/*
 * Drives the engine from typed lines: Boot adds ApplicationManager and pumps EngineLoop frames
 * until its boot ends, then Execute splits each line into a command and its arguments, Run
 * dispatches it, and SETTLE_SECONDS of frames follow. Most commands reach objects through Resolve,
 * which walks a slash path from an attached screen or a named GameObject through fields, child
 * indices and list indices, while key, tap and gui feed Input and GUIPass and run frames. Any
 * exception from a command is caught in Execute and written as one error line, so the session goes
 * on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using allalor.screenmanager;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The engine's part: the first scene holds ApplicationManager; frames run; typed commands stand
/// in for the pointer and the keyboard on the attached screens.
/// </summary>
public class HostSession
{
    /// <summary>
    /// Combined with DeclaredOnly at each level in FindField, because GetField on a derived type
    /// does not return private fields declared by its bases.
    /// </summary>
    private const BindingFlags ALL_INSTANCE = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Frames run after each command, as the time a person takes before the next one.
    /// </summary>
    private const float SETTLE_SECONDS = 0.25f;

    /// <summary>
    /// Every reply and error line goes here, one per command.
    /// </summary>
    private readonly TextWriter m_Out;

    public HostSession(TextWriter aOut)
    {
        m_Out = aOut;
    }

    public bool HasQuit
    {
        get { return EngineLoop.QuitRequested; }
    }

    /// <summary>
    /// Loads the first scene and runs frames until the boot has ended or the program quits.
    /// </summary>
    public void Boot()
    {
        new GameObject("ApplicationManager").AddComponent<ApplicationManager>();
        // At most 3000 frames, so a boot that never clears IsAppBoot cannot hang; quitting stops
        // the loop sooner.
        for (int i = 0; i < 3000 && !HasQuit && MonoSingleton<ApplicationManager>.Instance.IsAppBoot; i++)
        {
            EngineLoop.RunFrame();
        }
        // ScreenNames copes with a missing ScreenManager, so this line prints even after an early
        // stop.
        m_Out.WriteLine("started: " + string.Join(", ", ScreenNames()));
    }

    public void Execute(string aLine)
    {
        // At most two parts: "click Menu/m_Play" gives "click" and "Menu/m_Play", keeping the rest
        // whole.
        string[] vWords = aLine.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with '#' are skipped with no output and no frames.
        if (vWords.Length == 0 || vWords[0].StartsWith("#"))
        {
            return;
        }
        string vArgs = vWords.Length > 1 ? vWords[1].Trim() : "";
        // A typed command means the player is back at the program (after a page it opened, say).
        Application.ReturnFocus();
        try
        {
            m_Out.WriteLine(Run(vWords[0], vArgs));
            // Skipped when Run throws, so a failed command runs no frames.
            EngineLoop.RunSeconds(SETTLE_SECONDS);
        }
        catch (Exception e)
        {
            // Reflection wraps whatever an invoked method throws; unwrapping reports that method's
            // own message.
            Exception vInner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            m_Out.WriteLine("error: " + vInner.Message);
        }
    }

    private string Run(string aCommand, string aArgs)
    {
        switch (aCommand)
        {
            case "screens":
                return "screens: " + string.Join(", ", ScreenNames());
            case "click":
                Button vButton = Resolve<Button>(aArgs);
                // Read before the click, and the click happens either way; only the reply differs.
                bool vUsable = vButton.IsActive() && vButton.IsInteractable();
                vButton.OnPointerClick(null);
                return (vUsable ? "clicked " : "not active or not interactable: ") + aArgs;
            case "call":
                return Call(aArgs);
            case "set":
                return Set(aArgs);
            case "show":
                return "show " + aArgs + ": " + Show(aArgs);
            case "key":
                return "key " + PressKeys(aArgs);
            case "gui":
                return Gui(aArgs);
            case "tap":
                return Tap(aArgs);
            case "taps":
                // Names of the active, enabled ClickDetector objects, which tap can then find by
                // name.
                return "taps: " + string.Join(" | ", Array.ConvertAll(Array.FindAll(UnityEngine.Object.FindObjectsOfType<allalor.carcassonne.input.ClickDetector>(), d => d.isActiveAndEnabled), d => d.name));
            case "wait":
                // Invariant culture, so "1.5" means 1.5 seconds whatever the locale.
                EngineLoop.RunSeconds(float.Parse(aArgs, CultureInfo.InvariantCulture));
                return "waited " + aArgs + " s";
            case "quit":
                Application.Quit();
                EngineLoop.RunFrame();
                return "quit";
            default:
                // Not an exception: the reply names the command and the settle frames still run.
                return "unknown command: " + aCommand;
        }
    }

    private List<string> ScreenNames()
    {
        List<string> vNames = new List<string>();
        if (MonoSingleton<ScreenManager>.IsInstantiated)
        {
            foreach (BaseScreen vScreen in MonoSingleton<ScreenManager>.Instance.AttachedScreens)
            {
                vNames.Add(vScreen.Screen.ToString());
            }
        }
        return vNames;
    }

    /// <summary>
    /// The attached screen named by its class or its EScreen id, top first, else the active object of that name.
    /// </summary>
    private object FindScreen(string aName)
    {
        foreach (BaseScreen vScreen in MonoSingleton<ScreenManager>.Instance.AttachedScreens)
        {
            // Matches the class name or the Screen id; the first match in AttachedScreens wins.
            if (vScreen.GetType().Name == aName || vScreen.Screen.ToString() == aName)
            {
                return vScreen;
            }
        }
        GameObject vObject = GameObject.Find(aName);
        if (vObject == null)
        {
            throw new ArgumentException("no screen " + aName);
        }
        return vObject;
    }

    /// <summary>
    /// Keys joined by '+': the last one is pressed for one frame while the others are held.
    /// </summary>
    private static string PressKeys(string aArgs)
    {
        // Names are case-insensitive: "leftshift+a" holds LeftShift and presses A; an unknown name
        // makes Enum.Parse throw.
        KeyCode[] vKeys = Array.ConvertAll(aArgs.Split('+'), k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true));
        for (int i = 0; i < vKeys.Length - 1; i++)
        {
            Input.SetKeyDown(vKeys[i]);
        }
        Input.PressKey(vKeys[vKeys.Length - 1]);
        // With modifiers, one frame runs while they are held before they are released; a single
        // key gets no frame here, only the settle frames.
        if (vKeys.Length > 1)
        {
            EngineLoop.RunFrame();
            for (int i = 0; i < vKeys.Length - 1; i++)
            {
                Input.SetKeyUp(vKeys[i]);
            }
        }
        return string.Join("+", vKeys);
    }

    /// <summary>
    /// The texts the immediate-mode GUI drew last; "gui <text>[=v1,v2]" presses the first button at or
    /// after that text, the fields between taking the values.
    /// </summary>
    private static string Gui(string aArgs)
    {
        if (aArgs.Length > 0)
        {
            // Only the first '=' splits, and the values are split on ',', so no value can hold a
            // comma.
            string[] vParts = aArgs.Split(new[] { '=' }, 2);
            GUIPass.Press(vParts[0].Trim(), vParts.Length > 1 ? vParts[1].Split(',') : new string[0]);
            // The press only happens while the GUI draws, so a frame must run before Pressed is
            // checked.
            EngineLoop.RunFrame();
            if (!GUIPass.Pressed)
            {
                throw new ArgumentException("no button at " + vParts[0].Trim());
            }
            return "pressed " + aArgs;
        }
        return "gui: " + string.Join(" | ", GUIPass.Texts);
    }

    /// <summary>
    /// A screen, then field names (on a GameObject, the field of one of its components), child
    /// indices of a GameObject or indices of a list.
    /// </summary>
    private object Resolve(string aPath)
    {
        // For example "MainMenu/m_Panel/0/m_Items/2" gives screen MainMenu, its field m_Panel,
        // child 0 of that object, a field m_Items on it or on one of its components, then element
        // 2.
        string[] vParts = aPath.Split('/');
        object vTarget = FindScreen(vParts[0]);
        for (int i = 1; i < vParts.Length; i++)
        {
            int vIndex;
            GameObject vObject = vTarget is Component ? ((Component)vTarget).gameObject : vTarget as GameObject;
            if (int.TryParse(vParts[i], out vIndex))
            {
                // A numeric segment is always an index, into a list or else a child of the
                // GameObject, so a field named by digits cannot be reached.
                vTarget = vTarget is System.Collections.IList ? ((System.Collections.IList)vTarget)[vIndex] : vObject.transform.GetChild(vIndex).gameObject;
                continue;
            }
            // The target's own field comes first; failing that, the first component on its
            // GameObject that declares the field is used.
            object vOwner = FindField(vTarget.GetType(), vParts[i]) != null || vObject == null ? vTarget : Array.Find(vObject.GetComponents<Component>(), c => FindField(c.GetType(), vParts[i]) != null);
            if (vOwner == null)
            {
                throw new ArgumentException("no field " + vParts[i] + " on " + vTarget);
            }
            vTarget = FindField(vOwner.GetType(), vParts[i]).GetValue(vOwner);
        }
        return vTarget;
    }

    private T Resolve<T>(string aPath) where T : Component
    {
        object vTarget = Resolve(aPath);
        // A GameObject yields its component of type T; anything else must itself be a T.
        T vResult = vTarget is GameObject ? ((GameObject)vTarget).GetComponent<T>() : vTarget as T;
        if (vResult == null)
        {
            throw new ArgumentException(aPath + " is not a " + typeof(T).Name);
        }
        return vResult;
    }

    private static FieldInfo FindField(Type aType, string aName)
    {
        // The most derived declaration wins, so a field that hides a base field of the same name
        // is the one found.
        for (Type vType = aType; vType != null; vType = vType.BaseType)
        {
            FieldInfo vField = vType.GetField(aName, ALL_INSTANCE | BindingFlags.DeclaredOnly);
            if (vField != null)
            {
                return vField;
            }
        }
        return null;
    }

    private string Call(string aArgs)
    {
        string[] vWords = aArgs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // The last dot splits the path from the method: "Menu/m_Panel.Show 2" resolves
        // Menu/m_Panel and calls Show with "2"; arguments cannot hold spaces.
        int vDot = vWords[0].LastIndexOf('.');
        object vTarget = Resolve(vWords[0].Substring(0, vDot));
        string vName = vWords[0].Substring(vDot + 1);
        // On a GameObject, each component is tried in order.
        object[] vOwners = vTarget is GameObject ? ((GameObject)vTarget).GetComponents<Component>() : new[] { vTarget };
        foreach (object vOwner in vOwners)
        {
            foreach (MethodInfo vMethod in vOwner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] vParams = vMethod.GetParameters();
                // Public instance methods only, matched by name and argument count; the first
                // match is invoked even if its parameter types cannot take the words, and Convert
                // then throws.
                if (vMethod.Name != vName || vParams.Length != vWords.Length - 1)
                {
                    continue;
                }
                object[] vValues = new object[vParams.Length];
                for (int i = 0; i < vParams.Length; i++)
                {
                    vValues[i] = Convert(vWords[i + 1], vParams[i].ParameterType);
                }
                object vResult = vMethod.Invoke(vOwner, vValues);
                // An IEnumerator result is not printed; if the method is an iterator, its body
                // does not run until it is enumerated, and nothing here enumerates it.
                return "called " + aArgs + (vResult != null && !(vResult is System.Collections.IEnumerator) ? " -> " + vResult : "");
            }
        }
        throw new ArgumentException("no method " + aArgs);
    }

    private string Set(string aArgs)
    {
        // One split only, so the value may contain spaces; with no value given it is empty.
        string[] vWords = aArgs.Split(new[] { ' ' }, 2);
        string vValue = vWords.Length > 1 ? vWords[1] : "";
        object vTarget = Resolve(vWords[0]);
        if (vTarget is GameObject)
        {
            vTarget = ((GameObject)vTarget).GetComponent<Selectable>();
        }
        if (vTarget is Toggle)
        {
            ((Toggle)vTarget).isOn = bool.Parse(vValue);
        }
        else if (vTarget is Slider)
        {
            ((Slider)vTarget).value = float.Parse(vValue, CultureInfo.InvariantCulture);
        }
        else if (vTarget is TextInputField)
        {
            // Typed into the field, which is then left: its change and end-of-edit events run.
            ((TextInputField)vTarget).ActivateInputField();
            ((TextInputField)vTarget).text = vValue;
            ((TextInputField)vTarget).DeactivateInputField();
        }
        else
        {
            throw new ArgumentException(vWords[0] + " is not an input");
        }
        return "set " + vWords[0] + " = " + vValue;
    }

    /// <summary>
    /// The texts shown under a screen or one of its fields, in order.
    /// </summary>
    private string Show(string aPath)
    {
        object vTarget = Resolve(aPath);
        // The resolved target must be a component or a GameObject; any other object fails the
        // cast.
        GameObject vObject = vTarget is Component ? ((Component)vTarget).gameObject : (GameObject)vTarget;
        List<string> vTexts = new List<string>();
        // Includes the object itself, in hierarchy order; GetComponentsInChildren without
        // arguments skips inactive children, and empty texts are dropped.
        foreach (Component vText in vObject.GetComponentsInChildren<Component>())
        {
            if (vText is TMPro.TMP_Text && !string.IsNullOrEmpty(((TMPro.TMP_Text)vText).text))
            {
                vTexts.Add(((TMPro.TMP_Text)vText).text);
            }
            else if (vText is Text && !string.IsNullOrEmpty(((Text)vText).text))
            {
                vTexts.Add(((Text)vText).text);
            }
        }
        return string.Join(" | ", vTexts);
    }

    private string Tap(string aName)
    {
        GameObject vObject = GameObject.Find(aName);
        if (vObject == null)
        {
            throw new ArgumentException("no object " + aName);
        }
        // The pointer is aimed at the object, then the left button is held down for one frame and
        // released; the settle frames follow.
        Input.pointerTarget = vObject;
        Input.SetKeyDown(KeyCode.Mouse0);
        EngineLoop.RunFrame();
        Input.SetKeyUp(KeyCode.Mouse0);
        return "tapped " + aName;
    }

    private static object Convert(string aValue, Type aType)
    {
        // Enums parse by name, ignoring case; other types go through ChangeType in invariant
        // culture, so "0.5" becomes the float 0.5.
        if (aType.IsEnum)
        {
            return Enum.Parse(aType, aValue, true);
        }
        return System.Convert.ChangeType(aValue, aType, CultureInfo.InvariantCulture);
    }
}
