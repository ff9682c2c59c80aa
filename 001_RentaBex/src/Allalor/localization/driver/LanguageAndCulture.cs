using System.Globalization;

namespace allalor.localization.driver
{
    /// <summary>
    /// A language code of the string tables with the culture used to format numbers and dates.
    /// </summary>
    public class LanguageAndCulture
    {
        public string Code { get; private set; }
        public CultureInfo Culture { get; private set; }

        public LanguageAndCulture(string aCode, CultureInfo aCulture)
        {
            Code = aCode;
            Culture = aCulture;
        }

        public override string ToString()
        {
            return Code;
        }
    }
}
