/*
 * Maps a Unity system language to the two-letter code sent to the account service, by looking up
 * the enum member's name in a fixed table.
 */
using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>Language codes for the account service.</summary>
    public static class LanguageHelper
    {
        /// <summary>
        /// Keys are enum member names as ToString gives them; Chinese, ChineseSimplified and
        /// ChineseTraditional all map to the same "zh".
        /// </summary>
        private static readonly Dictionary<string, string> s_IsoCodes = new Dictionary<string, string>
        {
            { "Afrikaans", "af" }, { "Arabic", "ar" }, { "Basque", "eu" }, { "Belarusian", "be" },
            { "Bulgarian", "bg" }, { "Catalan", "ca" }, { "Chinese", "zh" }, { "ChineseSimplified", "zh" },
            { "ChineseTraditional", "zh" }, { "Czech", "cs" }, { "Danish", "da" }, { "Dutch", "nl" },
            { "English", "en" }, { "Estonian", "et" }, { "Faroese", "fo" }, { "Finnish", "fi" },
            { "French", "fr" }, { "German", "de" }, { "Greek", "el" }, { "Hebrew", "he" },
            { "Hungarian", "hu" }, { "Icelandic", "is" }, { "Indonesian", "id" }, { "Italian", "it" },
            { "Japanese", "ja" }, { "Korean", "ko" }, { "Latvian", "lv" }, { "Lithuanian", "lt" },
            { "Norwegian", "no" }, { "Polish", "pl" }, { "Portuguese", "pt" }, { "Romanian", "ro" },
            { "Russian", "ru" }, { "SerboCroatian", "sh" }, { "Slovak", "sk" }, { "Slovenian", "sl" },
            { "Spanish", "es" }, { "Swedish", "sv" }, { "Thai", "th" }, { "Turkish", "tr" },
            { "Ukrainian", "uk" }, { "Vietnamese", "vi" },
        };

        /// <summary>The two-letter ISO 639-1 code of the language; English for any other.</summary>
        public static string Get2LetterISOCodeFromSystemLanguage(UnityEngine.SystemLanguage language)
        {
            string code;
            // Example: SystemLanguage.German looks up "German" and returns "de"; a member missing
            // from the table, such as Unknown, returns "en".
            return s_IsoCodes.TryGetValue(language.ToString(), out code) ? code : "en";
        }
    }
}
