/*
 * Keeps the texts of each language code in one flat dictionary keyed by section and key joined
 * with a slash. AddStrings fills or overwrites entries. GetString looks in the current language,
 * then in "en", then returns the key itself, while HasString checks a single language and never
 * falls back.
 */
using System.Collections.Generic;

namespace allalor.localization.driver
{
    /// <summary>
    /// String tables by language, section and key. A key with no text in the current language
    /// falls back to English, then to the key itself.
    /// </summary>
    public class LocalizationTableDriver : ILocalizationDriver
    {
        private const string FALLBACK_LANGUAGE = "en";

        /// <summary>
        /// Language code to a table whose keys are MakeKey results.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> m_Tables = new Dictionary<string, Dictionary<string, string>>();

        public LanguageAndCulture Language { get; set; }

        public LocalizationTableDriver(LanguageAndCulture aLanguage)
        {
            Language = aLanguage;
        }

        /// <summary>
        /// Section "menu" and key "play" give "menu/play".
        /// </summary>
        private static string MakeKey(string aSection, string aKey)
        {
            return aSection + "/" + aKey;
        }

        /// <summary>
        /// Adds or replaces the texts of a section for a language code.
        /// </summary>
        public void AddStrings(string aLanguageCode, string aSection, IDictionary<string, string> aStrings)
        {
            Dictionary<string, string> vTable;
            if (!m_Tables.TryGetValue(aLanguageCode, out vTable))
            {
                vTable = new Dictionary<string, string>();
                m_Tables.Add(aLanguageCode, vTable);
            }
            foreach (KeyValuePair<string, string> vPair in aStrings)
            {
                // The indexer replaces an existing text, so the later call wins for the same
                // section and key.
                vTable[MakeKey(aSection, vPair.Key)] = vPair.Value;
            }
        }

        public bool HasString(string aSection, string aKey)
        {
            string vText;
            // With no Language set it checks "en"; otherwise only the current language, so it can
            // be false while GetString still returns the English text.
            return TryGet(Language != null ? Language.Code : FALLBACK_LANGUAGE, aSection, aKey, out vText);
        }

        public string GetString(string aSection, string aKey)
        {
            // A null or empty key gives an empty string before any lookup.
            if (string.IsNullOrEmpty(aKey))
            {
                return string.Empty;
            }
            string vText;
            if (Language != null && TryGet(Language.Code, aSection, aKey, out vText))
            {
                return vText;
            }
            if (TryGet(FALLBACK_LANGUAGE, aSection, aKey, out vText))
            {
                return vText;
            }
            // The bare key, without its section.
            return aKey;
        }

        private bool TryGet(string aLanguageCode, string aSection, string aKey, out string aText)
        {
            Dictionary<string, string> vTable;
            aText = null;
            // aText stays null when the language has no table, since the && skips the second
            // lookup.
            return m_Tables.TryGetValue(aLanguageCode, out vTable) && vTable.TryGetValue(MakeKey(aSection, aKey), out aText);
        }
    }
}
