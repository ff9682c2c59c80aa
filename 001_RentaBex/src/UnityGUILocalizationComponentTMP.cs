using allalor.localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base class for localization components for the old Unity GUI (are. UnityGUI).
/// </summary>
public abstract class UnityGuiLocalizationComponentTMP : LocalizationComponentBase
{
    /// <summary>
    /// 'Text' instance to set the text on.
    /// </summary>
    [Tooltip("'Text' instance to set the text on.")]
    public TextMeshProUGUI m_TextMeshPro;

    /// <summary>
    /// Sets the text.
    /// </summary>
    /// <param name="text">Text to set.</param>
    protected override void SetText(string text)
    {
        // The shown string comes from the subclass's Text property, which resolves its
        // LocalizationKey. m_TextMeshPro must be assigned.
        m_TextMeshPro.text = Text;
    }
}
