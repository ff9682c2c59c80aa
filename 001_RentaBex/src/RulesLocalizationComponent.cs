using allalor.localization;
using UnityEngine;

/// <summary>
/// GUI 'Text' localization component.
/// </summary>
public class RulesLocalizationComponent : UnityGuiLocalizationComponentTMP
{
    /// <summary>
    /// Localization key to use.
    /// </summary>
    [Tooltip("Localization key to use.")]
    public ELocalizationSections.Rules LocalizationKey;

    /// <summary>
    /// Gets localized text.
    /// </summary>
    /// <value>Localized text.</value>
    protected override string Text
    {
        // Looked up on every read and not cached here.
        get { return ELocalizationSections.GetString(Driver, LocalizationKey); }
    }

    /// <summary>
    /// Gets localization section name. Where to find a key.
    /// </summary>
    /// <value>The name of the localization section.</value>
    protected override string SectionName
    {
        // Must match the section in the localization data that holds the Rules keys.
        get { return "Rules"; }
    }
}
