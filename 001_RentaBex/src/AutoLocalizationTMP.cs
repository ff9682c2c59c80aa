using TMPro;
using UnityEngine;

/// <summary>
/// Shows the text of a localisation key (with optional format parameters) on the TextMeshPro
/// text of its GameObject, and sets it again when the language changes.
/// </summary>
public class AutoLocalizationTMP : MonoBehaviour
{
    public string m_Key;
    public ELocalizationSections.ESections m_Section = ELocalizationSections.ESections.UI_HUD;
    public TextMeshProUGUI m_Text;

    private object[] m_Params;

    /// <summary>
    /// The text shown now.
    /// </summary>
    public string Text { get; private set; }

    private void Awake()
    {
        if (m_Text == null)
        {
            m_Text = GetComponent<TextMeshProUGUI>();
        }
    }

    private void OnEnable()
    {
        LorvaTor.Localization.LocalizationInterface.LanguageChanged += Refresh;
        Refresh();
    }

    private void OnDisable()
    {
        LorvaTor.Localization.LocalizationInterface.LanguageChanged -= Refresh;
    }

    public void SetNewKey(string aKey)
    {
        SetNewKey(aKey, null, m_Section);
    }

    public void SetNewKey(string aKey, ELocalizationSections.ESections aSection)
    {
        SetNewKey(aKey, null, aSection);
    }

    public void SetNewKey(string aKey, object[] aParams)
    {
        SetNewKey(aKey, aParams, m_Section);
    }

    public void SetNewKey(string aKey, object[] aParams, ELocalizationSections.ESections aSection)
    {
        m_Key = aKey;
        m_Params = aParams;
        m_Section = aSection;
        Refresh();
    }

    /// <summary>
    /// An empty key shows nothing.
    /// </summary>
    public void Refresh()
    {
        string vText = string.IsNullOrEmpty(m_Key) ? string.Empty : LocalizationUtil.LocalizeString(m_Section, m_Key, m_Params);
        Text = vText;
        if (m_Text == null)
        {
            m_Text = GetComponent<TextMeshProUGUI>();
        }
        if (m_Text != null)
        {
            m_Text.text = vText;
        }
    }
}
