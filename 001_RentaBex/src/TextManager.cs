/// <summary>
/// Language indices stored in the settings file (SettingsData.m_Language); the order matches the
/// language buttons of the settings screen.
/// </summary>
public static class TextManager
{
    public enum ELanguage
    {
        ENGLISH = 0,
        FRENCH = 1,
        ITALIAN = 2,
        GERMAN = 3,
        SPANISH = 4,
    }
}
