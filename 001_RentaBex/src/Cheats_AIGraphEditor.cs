using Allalor.Igloo.CheatManager;
using NodeEditorFramework;
using NodeEditorFramework.Standard;
using UnityEngine;

public class Cheats_AIGraphEditor
{
    /// <summary>
    /// Opens the run-time node editor on the AI graph of a level (Easy, Medium, Hard or Expert), as
    /// Resources/AI&lt;Level&gt;.json holds it.
    /// </summary>
    [Cheat("AI", "Open AI Graph Editor", false, new object[] { "Easy" })]
    public static void OpenAIGraphEditor(string aLevel)
    {
        TextAsset lFile = Resources.Load<TextAsset>("AI" + aLevel);
        if (lFile == null)
        {
            Debug.LogWarning("Cheats_AIGraphEditor - no AI graph for level " + aLevel);
            return;
        }

        RTNodeEditor lEditor = Object.FindObjectOfType<RTNodeEditor>();
        if (lEditor == null)
        {
            lEditor = new GameObject("RTNodeEditor").AddComponent<RTNodeEditor>();
        }
        lEditor.canvas = AiCanvasData.LoadCanvas(lFile.text, "AI" + aLevel);
        lEditor.cache.SetCanvas(lEditor.canvas);
        MonoSingleton<CheatManager>.Instance.HideCheats();
    }
}
