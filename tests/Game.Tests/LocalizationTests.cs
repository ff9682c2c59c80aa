/*
 * Checks localization in two ways. In the running game, choosing a language in the settings must
 * change shown texts at once and still hold after a restart. In the files, every key named in the
 * source must exist in the English table, and each other table must have the same keys and
 * placeholders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

public class LocalizationTests
{
    [Fact]
    public void ChoosingALanguageInTheSettingsChangesTheShownTextsAtOnceAndAfterARestart()
    {
        // Not in a using block: Restart disposes this host and returns a new one, which the using
        // below owns.
        GameHost vGame = GameHost.Start();
        vGame.Run("call MainMenuScreen.OnOptionClick");
        vGame.Run("call OptionScreen.OnSettingsClick");
        Assert.Contains("| Language |", vGame.Run("show SettingScreen"));
        // Index 1 gives the French label and index 3 the German one, as the asserts show.
        vGame.Run("call SettingScreen.OnSelectLanguage 1");
        Assert.Contains("| Langue |", vGame.Run("show SettingScreen"));
        vGame.Run("call SettingScreen.OnSelectLanguage 3");
        Assert.Contains("| Sprache |", vGame.Run("show SettingScreen"));
        vGame.Run("call SettingScreen.OnBackClick");
        // The option screen reached by going back is also in German, so the change applies beyond
        // the settings screen.
        Assert.Equal("show OptionScreen: Optionen | Einstellungen | Rechtliches und Mitwirkende | Regeln und Tutorials | Zurück", vGame.Run("show OptionScreen"));

        // Restarts in the same data folder, so German must persist through saved settings.
        using (vGame = vGame.Restart())
        {
            Assert.StartsWith("show MainMenuScreen: Fortsetzen | Lokales Spiel |", vGame.Run("show MainMenuScreen"));
            vGame.Run("call MainMenuScreen.OnQuitClick");
            Assert.Equal("show GenericPopup: Beenden | Willst du das Spiel wirklich beenden?", vGame.Run("show GenericPopup"));
        }
    }

    /// <summary>
    /// Every key the code names literally (a key string outside comments, or a member of the key enums of
    /// ELocalizationSections) has an English text in its section; every other table has the same keys and
    /// placeholders.
    /// </summary>
    [Fact]
    public void EveryKeyTheCodeNamesHasAnEnglishTextAndEveryTableTheSameKeys()
    {
        string vTables = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization");
        Dictionary<string, Dictionary<string, string>> vEnglish = Read(Path.Combine(vTables, "en.json"));
        List<string> vMissing = new List<string>();
        foreach (string vFolder in new[] { "001_RentaBex/src", "002_comzenmerix/src" })
        {
            // Source folders are located relative to the test output directory.
            foreach (string vFile in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "../../../../..", vFolder), "*.cs", SearchOption.AllDirectories))
            {
                // Line comments are removed first, so keys quoted only in comments are not
                // counted.
                string vCode = Regex.Replace(File.ReadAllText(vFile), "//.*", string.Empty);
                // Group 1 is an optional section before "/", group 2 the key, group 3 its prefix.
                // Example: "Rules/RULE_X" goes to section Rules, while a bare "CARC_ERROR_X" goes
                // to Error_msg. CARC and CREDITS keys fall to UI_HUD.
                foreach (Match vKey in Regex.Matches(vCode, "\"(?:(\\w+)/)?((CARC_ERROR|CARC_TUTO|RULE|CARC|CREDITS)[A-Z0-9_]*[A-Z0-9])\""))
                {
                    string vSection = vKey.Groups[1].Success ? vKey.Groups[1].Value
                        : vKey.Groups[3].Value == "CARC_ERROR" ? "Error_msg" : vKey.Groups[3].Value == "CARC_TUTO" ? "Tutorial" : vKey.Groups[3].Value == "RULE" ? "Rules" : "UI_HUD";
                    vMissing.Add(vSection + "/" + vKey.Groups[2].Value);
                }
            }
        }
        // Each nested enum except ESections names a section, and its members are that section's
        // keys.
        foreach (Type vKeys in typeof(ELocalizationSections).GetNestedTypes().Where(t => t.IsEnum && t.Name != "ESections"))
        {
            vMissing.AddRange(Enum.GetNames(vKeys).Select(k => vKeys.Name + "/" + k));
        }
        // Keys found in English are removed, leaving only missing ones; Distinct lists each
        // repeated key once in the failure.
        vMissing.RemoveAll(k => vEnglish.ContainsKey(k.Split('/')[0]) && vEnglish[k.Split('/')[0]].ContainsKey(k.Split('/')[1]));
        Assert.Empty(vMissing.Distinct());

        foreach (string vLanguage in new[] { "fr", "it", "de", "es" })
        {
            Dictionary<string, Dictionary<string, string>> vTable = Read(Path.Combine(vTables, vLanguage + ".json"));
            // A table with a missing or extra key, or a different placeholder set, produces a
            // different string and fails.
            Assert.Equal(Keys(vEnglish), Keys(vTable));
        }
    }

    private static Dictionary<string, Dictionary<string, string>> Read(string aPath)
    {
        return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(aPath));
    }

    /// <summary>
    /// Section/KEY and the placeholders of its text, one a line.
    /// </summary>
    private static string Keys(Dictionary<string, Dictionary<string, string>> aTable)
    {
        // Placeholders {0} to {9} are sorted within each key, and lines are sorted ordinally, so
        // neither text order nor file order matters. Example: "Hi {1} {0}" under UI_HUD/KEY
        // becomes "UI_HUD/KEY {0}{1}".
        return string.Join("\n", aTable.SelectMany(s => s.Value.Select(k => s.Key + "/" + k.Key + " " + string.Concat(Regex.Matches(k.Value, "\\{\\d\\}").Select(m => m.Value).OrderBy(m => m)))).OrderBy(k => k, StringComparer.Ordinal));
    }
}
