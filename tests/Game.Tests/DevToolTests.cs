using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

public class DevToolTests
{
    [Fact]
    public void TheAIGraphEditorOpensTheGraphOfALevelWithItsSettings()
    {
        using (GameHost vGame = GameHost.Start())
        {
            vGame.Run("key LeftShift+A+C");
            vGame.Run("gui Open AI Graph Editor=Hard");
            string vEditor = vGame.Run("gui");

            Assert.Contains("| Node Editor (AIHard) |", vEditor);
            JArray vNodes = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "AIHard.json")))["Nodes"];
            foreach (JToken vNode in vNodes.Where(n => (string)n["Type"] == "AIFuzzyNode"))
            {
                Assert.Contains("| LowPeak | " + vNode["LowPeak"] + " | " + vNode["LowRule"] + " |", vEditor);
                Assert.Contains("| weight of that node: | " + vNode["weight"] + " | " + vNode["AIFuzzyNodeType"] + " |", vEditor);
            }
        }
    }
}
