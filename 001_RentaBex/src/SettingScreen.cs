/*
 * Runs a settings menu screen. Start loads saved values from IglooSaveGameManager into private
 * fields and pushes them onto the sliders, language buttons and quality label. Each UI handler
 * then updates only its field, playing a click sound when the value really changes. OnBackClick
 * sends all fields to analytics and the save manager, then returns to the option screen. Music and
 * SFX volumes go straight to SoundManager as they change, and quality is applied at once by a
 * coroutine that cycles QualitySettings levels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using allalor.screenmanager;

public class SettingScreen : BaseScreen
{
	public enum ELanguage
	{
		English,
		French,
		Italian,
		German,
		Spanish
	}

    /// <summary>
    /// Values are not contiguous (MAX is 4), so the code tells a slider position (index 0 to 3)
    /// apart from the stored enum value (0, 1, 2 or 4).
    /// </summary>
    public enum EAnimationSpeed
	{
		SKIP = 0, // Skips animations
		NORMAL = 1, // Regular Animation Speed 
		MEDIUM = 2,
		MAX = 4
    }

    public enum EMeepleOutline
    {
        DISABLED = 0,
		NORMAL = 1,
        LARGE = 2,
    }

    public enum EQuality
    { 
        LOW = 0, 
		MEDIUM = 1, 
		HIGH = 2, 
	}

	public GameObject m_NotifTooltipObj;
	public GameObject m_AnimSpeedTooltipObj;
	public GameObject m_AutoZoomTooltipObj;
	public GameObject m_MeepleOutlineTooltipObj;
	public GameObject m_MeepleBounceTooltipObj;
	public GameObject m_QualityButton;


	public Vector3 m_NotifOffset;
	public Vector3 m_AutoZoomOffset;
	public Vector3 m_MeepleBounceOffset;
	public Vector3 m_MeepleOutlineOffset;
	public Vector3 m_AnimSpeedAnimOffset;

	public Slider m_AnimSpeedSlider;
	public Slider m_InGameAutoZoomSlider;
	public Slider m_MeepleBounceSlider;
	public Slider m_MeepleOutlineSlider;
	public Slider m_MusicSlider;
	public Slider m_SFXSlider;

	public ButtonAnimator[] m_LanguageAnimator;
	public ButtonAnimator[] m_LanguageAnimatorMobile;

	public AutoLocalizationTMP m_QualityTextBtn;

	public GameObject m_LanguagesPC;
	public GameObject m_LanguagesMobiles;

	UISoundTrigger m_clickSoundTrigger;
    UISliderValueHighlighter m_AnimSpeedSliderValueHighlighter;
    UISliderValueHighlighter m_MeepleOutlineSliderValueHighlighter;

    float m_MusicVolume;
    float m_SFXVolume;

    int m_Language;
    bool m_Notification;
    int m_AnimationSpeed;
    int m_Quality;
    /// <summary>
    /// Stays false while Start writes saved values onto the sliders, so change handlers called
    /// during loading return early instead of flipping fields or playing sounds.
    /// </summary>
    bool m_IsInit;
    bool m_MeepleBounce;
    bool m_InGameAutoZoom;
    int m_MeepleOutline;


    /// <summary>
    /// Assigned true both here and in Start, so the PC language row is shown and the mobile row
    /// hidden.
    /// </summary>
    bool m_ShowQualitySettingButton = true;
	/// <summary>
	/// True while DoChangeQuality runs; OnBackClick ignores clicks meanwhile so the screen is not
	/// closed and saved mid-change.
	/// </summary>
	bool m_IsChangingQuality;
	
	void Start()
	{
        m_ShowQualitySettingButton = true;
		m_clickSoundTrigger = GetComponent<UISoundTrigger>();
        m_AnimSpeedSliderValueHighlighter = m_AnimSpeedSlider.GetComponent<UISliderValueHighlighter>();
        m_MeepleOutlineSliderValueHighlighter = m_MeepleOutlineSlider.GetComponent<UISliderValueHighlighter>();

		// The two language rows are exclusive: one is shown and the other hidden, based on the
		// same flag OnSelectLanguage checks.
		m_LanguagesPC.SetActive(m_ShowQualitySettingButton);
		m_LanguagesMobiles.SetActive(!m_ShowQualitySettingButton);

        m_IsInit = false;
        m_MusicVolume = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_MusicVolume;
        m_SFXVolume = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_SFXVolume;
        m_Language = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_Language;
        m_Notification = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_Notification;

        m_AnimationSpeed = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_AnimationSpeed;
        m_InGameAutoZoom = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_InGameAutoZoom;

        m_MeepleBounce = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_MeepleBounce;
        m_MeepleOutline = MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_MeepleOutline;
        // Quality comes from the live engine setting rather than the save data, so the label
        // matches the level actually in use.
        m_Quality = QualitySettings.GetQualityLevel();
     
        OnSelectLanguage(m_Language);

        // Volumes are stored as fractions from 0 to 1; they are turned into whole percents here,
        // so a saved 0.537 becomes 54 and the slider gets 0.54.
        SetVolume(m_MusicSlider, Mathf.RoundToInt(m_MusicVolume * 100), true);
        SetVolume(m_SFXSlider, Mathf.RoundToInt(m_SFXVolume * 100), false);
        // The saved enum value is turned into a slider position: a saved 4 (MAX) maps to index 3.
        m_AnimSpeedSliderValueHighlighter.SetToIndex(EnumExtension.Index<EAnimationSpeed>((EAnimationSpeed)m_AnimationSpeed));

		m_InGameAutoZoomSlider.value = m_InGameAutoZoom ? 1: 0;
        m_MeepleBounceSlider.value = m_MeepleBounce ? 1 : 0;
        m_MeepleOutlineSliderValueHighlighter.SetToIndex((int)MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_MeepleOutline);
        SetQualityText();
        // Set last, so later slider changes count as user input.
        m_IsInit = true;
    }

    public void OnBackClick()
    {
	    if(m_IsChangingQuality)
		    return;

	    // Order matters: analytics and SaveSettings read the current fields and sliders before
	    // ShowScreenAndCloseCurrent leaves this screen.
	    OnSecureClick(() =>
			          {
				          AmplitudeManager.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.SettingScreen, EScreen.OptionScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
						  AmplitudeManager.Instance.SettingChange(m_MusicSlider.value, m_SFXSlider.value, m_AnimationSpeed, m_Notification, m_Language, m_Quality, m_MeepleBounce, m_InGameAutoZoom, m_MeepleOutline);
                          MonoSingleton<IglooSaveGameManager>.Instance.SaveSettings(m_MusicSlider.value, m_SFXSlider.value, m_AnimationSpeed, m_Notification, m_Language, m_Quality, m_MeepleBounce, m_InGameAutoZoom, m_MeepleOutline);
                          ShowScreenAndCloseCurrent(EScreen.OptionScreen);});
    }

    public void OnSelectLanguage(int aLanguage)
    {
	    // The button index must match the language number (0 English to 4 Spanish), so only the
	    // matching button is marked selected.
	    if(m_ShowQualitySettingButton)
		{
			for (int i = 0; i < m_LanguageAnimator.Length; i++)
				m_LanguageAnimator[i].Selected = (aLanguage == i);
		}
		else
		{
			for (int i = 0; i < m_LanguageAnimatorMobile.Length; i++)
				m_LanguageAnimatorMobile[i].Selected = (aLanguage == i);
		}
		
        string language = string.Empty;

        switch (aLanguage)
        {
			case 0:
				language = "English";
                break;
			case 1:
                language = "French";
				break;
			case 2:
                language = "Italian";
				break;
			case 3:
                language = "German";
				break;
			case 4:
				language = "Spanish";
                break;
		}
        // Changes the active localization language at once, not only when the screen is closed.
        LorvaTor.Localization.LocalizationInterface.Language = language;
        m_Language = aLanguage;
	}

    public void OnMusicVolumePlusClick()
    {
        // Nudges the slider by 10 percent; Unity clamps the value to the slider range, and the
        // change handler below applies it if it is wired to the slider.
        m_MusicSlider.value += 0.1f;
    }

    public void OnMusicVolumeMinusClick()
    {
        m_MusicSlider.value -= 0.1f;
    }

    public void OnMusicVolumeSliderChanged()
    {
		// Snaps the slider to a whole percent and sends it to SoundManager: 0.537 becomes 54, so
		// 0.54 is stored.
		SetVolume(m_MusicSlider, Mathf.RoundToInt(Mathf.RoundToInt(m_MusicSlider.value * 100)), true);
    }

    public void OnSFXVolumePlusClick()
    {
        m_SFXSlider.value += 0.1f;
    }

    public void OnSFXVolumeMinusClick()
    {
        m_SFXSlider.value -= 0.1f;
    }

    public void OnSFXVolumeSliderChanged()
    {
        SetVolume(m_SFXSlider, Mathf.RoundToInt(Mathf.RoundToInt(m_SFXSlider.value * 100)), false);
    }

	/// <summary>
	/// Inverts the stored flag instead of reading a slider value, so each call after init switches
	/// notifications on or off.
	/// </summary>
	public void OnNotifSliderChanged()
	{
		if(!m_IsInit)return;

        m_Notification = !m_Notification;
    }

    public void OnAnimationToggle()
    {
        // Enum.GetValues returns SKIP, NORMAL, MEDIUM, MAX in value order, so list position equals
        // slider index.
        Array enumValues = Enum.GetValues(typeof(EAnimationSpeed));
        // Moves to the next speed and wraps around: from index 3 (MAX), (3 + 1) % 4 gives 0
        // (SKIP).
        int newIndex = (Mathf.RoundToInt(m_AnimSpeedSliderValueHighlighter.GetIndex()) + 1) % enumValues.Length;
        m_AnimSpeedSliderValueHighlighter.SetToIndex(newIndex);
        m_AnimationSpeed = (int)enumValues.GetValue(newIndex);
        m_clickSoundTrigger.TriggerSound();
    }

    public void OnSpeedChanged()
    {
        if (!m_IsInit)return;

        Array enumValues = Enum.GetValues(typeof(EAnimationSpeed));

        // The slider index is looked up in the enum list, so index 3 stores 4, not 3.
        int newValue = (int)enumValues.GetValue(Mathf.RoundToInt(m_AnimSpeedSliderValueHighlighter.GetIndex()));

        if (m_AnimationSpeed != newValue)
            m_clickSoundTrigger.TriggerSound();

        m_AnimationSpeed = newValue;
    }

    public void OnNotifTooltipClick()
    {
	    // All tooltip handlers follow this pattern: attach the shared tooltip popup, anchor it to
	    // the info object's transform plus a serialized offset, and fill in a localized title and
	    // message.
	    TooltipScreen tooltipScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.TooltipPopup) as TooltipScreen;

		tooltipScreen.SetInfo(
			this, m_NotifTooltipObj.transform, 
			m_NotifOffset, 
			LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_OPTIONS_SCREEN_NOTIFICATION_LABEL"), 
			LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_OPTIONS_SCREEN_NOTIFICATION_MESSAGE"));
    }

    public void OnInGameAutoZoomSliderChanged ()
	{
		if (!m_IsInit)return;

		// The slider acts as a two-state switch: a position rounding to 1 means on, anything else
		// means off.
		bool newValue = (Mathf.RoundToInt (m_InGameAutoZoomSlider.value) == 1);

		if (m_InGameAutoZoom != newValue)
			m_clickSoundTrigger.TriggerSound ();

		m_InGameAutoZoom = newValue;
    }

    public void OnMeepleBounceSliderChanged()
    {
        if (!m_IsInit)return;

        bool newValue = (Mathf.RoundToInt(m_MeepleBounceSlider.value) == 1);

        if (m_MeepleBounce != newValue)
            m_clickSoundTrigger.TriggerSound();

        m_MeepleBounce = newValue;


    }

    public void OnMeepleOutlineSliderChanged ()
	{
		if (!m_IsInit)return;

		// The outline slider index is stored as-is, because EMeepleOutline values 0 to 2 match
		// positions.
		int newValue = m_MeepleOutlineSliderValueHighlighter.GetIndex ();

		if (m_MeepleOutline != newValue)
			m_clickSoundTrigger.TriggerSound ();


		m_MeepleOutline = newValue;
    
	}


    public void OnAutoZoomTooltipClick ()
	{
		TooltipScreen tooltipScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen (EScreen.TooltipPopup) as TooltipScreen;

		tooltipScreen.SetInfo (
            this, m_AutoZoomTooltipObj.transform,
            m_AutoZoomOffset,
            LocalizationUtil.LocalizeString (ELocalizationSection.UI_HUD, "CARC_UI_OPTION_SCREEN_AUTOZOOM_TITLE"),
            LocalizationUtil.LocalizeString (ELocalizationSection.UI_HUD, "CARC_UI_OPTION_SCREEN_AUTOZOOM_DESC"));
    }

    public void OnMeepleBounceTooltipClick ()
	{
		TooltipScreen tooltipScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen (EScreen.TooltipPopup) as TooltipScreen;

		tooltipScreen.SetInfo (
            this, m_MeepleBounceTooltipObj.transform,
            m_MeepleBounceOffset,
            LocalizationUtil.LocalizeString (ELocalizationSection.UI_HUD, "CARC_UI_OPTION_SCREEN_MEEPLE_HIGHLIGHT_TITLE"),
            LocalizationUtil.LocalizeString (ELocalizationSection.UI_HUD, "CARC_UI_OPTION_SCREEN_MEEPLE_HIGHLIGHT_DESC"));
    }

    public void OnMeepleOutlineTooltipClick ()
	{
		TooltipScreen tooltipScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen (EScreen.TooltipPopup) as TooltipScreen;

		tooltipScreen.SetInfo (
            this, m_MeepleOutlineTooltipObj.transform,
            m_MeepleOutlineOffset,
            LocalizationUtil.LocalizeString (ELocalizationSection.UI_HUD, "CARC_UI_OPTION_SCREEN_MEEPLE_OUTLINE_TITLE"),
            LocalizationUtil.LocalizeString (ELocalizationSection.UI_HUD, "CARC_UI_OPTION_SCREEN_MEEPLE_OUTLINE_DESC"));
    }		


    public void OnAnimSpeedTooltipClick()
    {
	    TooltipScreen tooltipScreen = MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.TooltipPopup) as TooltipScreen;

		tooltipScreen.SetInfo(
			this, m_AnimSpeedTooltipObj.transform,
			m_AnimSpeedAnimOffset,
			LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_OPTIONS_SCREEN_ANIMATIONSPEED_LABEL"),
			LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_OPTIONS_ANIMATIONSPSEED_MESSAGE"));
    }

    /// <summary>
    /// Sets the busy flag that OnBackClick checks before starting the quality cycle.
    /// </summary>
    public void OnQualityClick()
    {
	    if(!m_IsChangingQuality)
			m_IsChangingQuality = true;
		
		StartCoroutine (DoChangeQuality ());
    }

	private System.Collections.IEnumerator DoChangeQuality ()
	{
        // The button stays disabled until the coroutine ends, so taps cannot stack level changes
        // while one is being applied.
        m_QualityButton.GetComponent<Button>().interactable = false;
        yield return null;
        int quality = QualitySettings.GetQualityLevel();
        quality++;

        // Levels cycle from 0 up to the platform maximum and wrap: on desktop, level 2 goes to 3,
        // which is above 2, so 0 is used; on mobile it is 0, 1, 0.
        int maxQualityLevel = Application.isMobilePlatform ? 1 : 2;
        if (quality > maxQualityLevel)
        {
            quality = 0;
        }

        yield return null;
        m_Quality = quality;
        // m_Quality is updated first so a later save records the new level.
        QualitySettings.SetQualityLevel(quality);

		yield return new WaitForSeconds(0.5f);
        
        if (Application.isMobilePlatform)
        {
            // SetQualityLevel applies that level's own settings, so anti-aliasing and vSync are
            // turned off again after the switch on mobile.
            QualitySettings.antiAliasing = 0;
            QualitySettings.vSyncCount = 0;

            yield return new WaitForSeconds(0.5f);
        }
        SetQualityText();

		m_IsChangingQuality = false;
        m_QualityButton.GetComponent<Button>().interactable = true;
    }

    private void SetQualityText()
    {
        // Mobile only uses levels 0 and 1, so it is shifted up one to show them as MEDIUM and HIGH
        // labels; on desktop, 0 to 2 map straight to LOW, MEDIUM, HIGH.
        int quality = QualitySettings.GetQualityLevel();
	    if (Application.isMobilePlatform)
			quality++;

        switch (quality)
        {
            case (int)EQuality.LOW:
                m_QualityTextBtn.SetNewKey(ELocalizationSections.UI_HUD.CARC_UI_OPTIONS_SCREEN_QUALITY_LOW.ToString());
                break;
            case (int)EQuality.MEDIUM:
                m_QualityTextBtn.SetNewKey(ELocalizationSections.UI_HUD.CARC_UI_OPTIONS_SCREEN_NORMAL.ToString());
                break;
            // Any level at or above HIGH gets the high label.
            default:
                m_QualityTextBtn.SetNewKey(ELocalizationSections.UI_HUD.CARC_UI_OPTIONS_SCREEN_QUALITY_HIGH.ToString());
                break;
        }
    }
    
	/// <summary>
	/// aVolume is a whole percent. The slider gets the fraction, and SoundManager reads it back
	/// from the slider, so any clamping by the slider also applies to the sound level.
	/// </summary>
	void SetVolume(Slider aSlider, int aVolume, bool aMusic)
	{
		aSlider.value = aVolume / 100.0f;

		if (aMusic)
			MonoSingleton<SoundManager>.Instance.SetMusicVolume(aSlider.value);
		else
			MonoSingleton<SoundManager>.Instance.SetSoundVolume(aSlider.value);
	}
}
