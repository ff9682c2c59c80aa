/*
 * Maps each localization section to a string spelled exactly like its enum member name.
 */
using System;

public static class ELocalizationSectionExtension
{
    public static string ToSectionString(this ELocalizationSection aSection)
    {
        switch (aSection)
        {
            case ELocalizationSection.Tutorial:
                return "Tutorial";
            case ELocalizationSection.UI_HUD:
                return "UI_HUD";
            case ELocalizationSection.Error_msg:
                return "Error_msg";
            case ELocalizationSection.Rules:
                return "Rules";
            case ELocalizationSection.Legal_Credits:
                return "Legal_Credits";
            default:
                // Any unlisted value, such as a cast integer or a newly added section, throws
                // instead of returning a default name.
                throw new ArgumentOutOfRangeException("aSection", aSection, null);
        }
    }
}
