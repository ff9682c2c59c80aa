/*
 * Provides one LanguageAndCulture per supported language, five in all, each pairing a two-letter
 * code with a specific culture created from that same code, as shared read-only values.
 */
using System.Globalization;
using allalor.localization.driver;

public static class ELocalizationLanguages
{
    public static readonly LanguageAndCulture DE = new LanguageAndCulture("de", CultureInfo.CreateSpecificCulture("de"));
    public static readonly LanguageAndCulture EN = new LanguageAndCulture("en", CultureInfo.CreateSpecificCulture("en"));
    public static readonly LanguageAndCulture ES = new LanguageAndCulture("es", CultureInfo.CreateSpecificCulture("es"));
    public static readonly LanguageAndCulture FR = new LanguageAndCulture("fr", CultureInfo.CreateSpecificCulture("fr"));
    public static readonly LanguageAndCulture IT = new LanguageAndCulture("it", CultureInfo.CreateSpecificCulture("it"));
}
