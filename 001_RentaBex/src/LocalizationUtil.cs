using LorvaTor.Localization;

/// <summary>
/// Shortcuts to the text of a key in a section, in the current language.
/// </summary>
public static class LocalizationUtil
{
    public static string LocalizeString(ELocalizationSection aSection, string aKey)
    {
        return LocalizationInterface.Driver.GetString(aSection.ToSectionString(), aKey);
    }

    public static string LocalizeString(ELocalizationSections.ESections aSection, string aKey)
    {
        return LocalizationInterface.Driver.GetString(aSection.ToString(), aKey);
    }

    /// <summary>
    /// The text of aKey with {0}, {1}... replaced by aParams.
    /// </summary>
    public static string LocalizeString(ELocalizationSections.ESections aSection, string aKey, params object[] aParams)
    {
        string vText = LocalizeString(aSection, aKey);
        if (aParams == null || aParams.Length == 0)
        {
            return vText;
        }
        try
        {
            return string.Format(LocalizationInterface.Driver.Language.Culture, vText, aParams);
        }
        catch (System.FormatException)
        {
            return vText;
        }
    }
}
