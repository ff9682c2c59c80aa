namespace allalor.localization.driver
{
    /// <summary>
    /// Gives the text of a key of a section in the current language.
    /// </summary>
    public interface ILocalizationDriver
    {
        LanguageAndCulture Language { get; }

        string GetString(string aSection, string aKey);

        bool HasString(string aSection, string aKey);
    }
}
