using System;
using System.Collections.Generic;
using allalor.localization.driver;

namespace LorvaTor.Localization
{
    /// <summary>
    /// The current language and the string tables, read by "Section/KEY" paths.
    /// </summary>
    public static class LocalizationInterface
    {
        private static readonly Dictionary<string, LanguageAndCulture> LANGUAGES = new Dictionary<string, LanguageAndCulture>()
        {
            { "English", ELocalizationLanguages.EN },
            { "French", ELocalizationLanguages.FR },
            { "Spanish", ELocalizationLanguages.ES },
            { "German", ELocalizationLanguages.DE },
            { "Italian", ELocalizationLanguages.IT },
        };

        private static readonly LocalizationTableDriver s_Driver = new LocalizationTableDriver(ELocalizationLanguages.EN);
        private static string s_Language = "English";

        /// <summary>
        /// Raised after the language changed, so shown texts can be set again.
        /// </summary>
        public static event Action LanguageChanged;

        public static ILocalizationDriver Driver
        {
            get { return s_Driver; }
        }

        public static LocalizationTableDriver Tables
        {
            get { return s_Driver; }
        }

        /// <summary>
        /// The language by its English name ("English", "French", "Spanish", "German", "Italian").
        /// </summary>
        public static string Language
        {
            get { return s_Language; }
            set
            {
                LanguageAndCulture vLanguage;
                if (value == null || !LANGUAGES.TryGetValue(value, out vLanguage))
                {
                    return;
                }
                s_Language = value;
                s_Driver.Language = vLanguage;
                if (LanguageChanged != null)
                {
                    LanguageChanged();
                }
            }
        }

        /// <summary>
        /// Loads the string tables (Resources/Localization/<language code>.json: section, key, text)
        /// and takes the language saved in the settings (a SettingScreen.ELanguage index).
        /// </summary>
        public static void Initialize()
        {
            foreach (UnityEngine.TextAsset vTable in UnityEngine.Resources.LoadAll<UnityEngine.TextAsset>("Localization"))
            {
                Dictionary<string, Dictionary<string, string>> vSections = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(vTable.text);
                foreach (KeyValuePair<string, Dictionary<string, string>> vSection in vSections)
                {
                    s_Driver.AddStrings(vTable.name, vSection.Key, vSection.Value);
                }
            }
            if (MonoSingleton<IglooSaveGameManager>.IsInstantiated && MonoSingleton<IglooSaveGameManager>.Instance.DataSettings != null)
            {
                int vLanguage = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_Language;
                if (Enum.IsDefined(typeof(SettingScreen.ELanguage), vLanguage))
                {
                    Language = ((SettingScreen.ELanguage)vLanguage).ToString();
                }
            }
        }

        /// <summary>
        /// aPath is "Section/KEY"; a path without a section reads the UI_HUD section.
        /// </summary>
        public static string GetLocalizedText(string aPath)
        {
            if (string.IsNullOrEmpty(aPath))
            {
                return string.Empty;
            }
            int vSeparator = aPath.IndexOf('/');
            if (vSeparator < 0)
            {
                return s_Driver.GetString(ELocalizationSections.ESections.UI_HUD.ToString(), aPath);
            }
            return s_Driver.GetString(aPath.Substring(0, vSeparator), aPath.Substring(vSeparator + 1));
        }
    }
}
