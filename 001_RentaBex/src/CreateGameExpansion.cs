/*
 * Drives one expansion entry on a game-creation or filter screen. SetScreenInfo fills in its name
 * and icon, links its info toggle to a shared group, and sets the activation slider from the
 * purchase state and the game's current versions. The slider drives selection: its value listener
 * calls OnSelectClick, which updates the animator and either tells a GameFilterScreen parent or
 * adds or removes the expansion in the game info. Game-info events for this expansion move the
 * slider back through SetSelectClick, which ignores values the slider already holds. Awake
 * subscribes to those events, and OnDestroy unsubscribes while the game manager is still
 * instantiated.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using allalor.screenmanager;

public class CreateGameExpansion : MonoBehaviour
{
	public TextMeshProUGUI m_ExpNameText;
	public Image m_ShieldImage;
	/// <summary>
	/// Holds the last slider-driven selection; RefreshActiveStatus replays it to the animator.
	/// </summary>
	private bool m_Selected;

	private EGameVersion m_GameVersion;
	private CreateGameScreen2 m_ParentScreen2;

    [Header("ExpansionInfo")]
    [SerializeField] private Toggle m_InfoToggle;

    [Header("ExpansionActivation")]
    [SerializeField] private Slider m_ActivationSlider;
    [SerializeField] private Animator m_ActivationAnimator;

	void Awake()
    {
        MonoSingleton<GameManager>.Instance.GameInfo.OnGameVersionAdded += OnGameVersionAdded;
        MonoSingleton<GameManager>.Instance.GameInfo.OnGameVersionRemoved += OnGameVersionRemoved;
        // The listener discards the value; the parameterless OnSelectClick reads it back from the
        // slider.
        m_ActivationSlider.onValueChanged.AddListener(aValue => OnSelectClick());
    }

    void OnDestroy()
    {
        // Instance is only touched while the manager is still instantiated.
        if(MonoSingleton<GameManager>.IsInstantiated)
        {
            MonoSingleton<GameManager>.Instance.GameInfo.OnGameVersionAdded -= OnGameVersionAdded;
            MonoSingleton<GameManager>.Instance.GameInfo.OnGameVersionRemoved -= OnGameVersionRemoved;
        }
    }

    public EGameVersion Expansion
    {
        get
        {
            return m_GameVersion;
        }
    }

	public void SetScreenInfo(CreateGameScreen2 aParent, EGameVersion aExpansion, ToggleGroup aToggleGroup)
	{
		m_ParentScreen2 = aParent;
		m_GameVersion = aExpansion;
		ExpansionData expansionData = MonoSingleton<GameManager>.Instance.ExpansionDataMap.GetExpansionData(m_GameVersion);
		m_ExpNameText.text = LorvaTor.Localization.LocalizationInterface.GetLocalizedText(expansionData.ExpansionNameKey);
		m_ShieldImage.sprite = expansionData.Icon;
        // Only the flag is reset here; the slider keeps its value until SetSelectClick moves it.
        m_Selected = false;  

        IAPStoreData storeData = MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore;
        StoreItem item = MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(m_GameVersion);
        m_InfoToggle.group = aToggleGroup;

        //Desactivate when the dlc is not buyed
        if (!storeData.IsBuy(item.Item))
        {
            // A locked entry cannot be toggled by the user, and its slider value is left
            // unchanged.
            m_ActivationSlider.interactable = false;
            m_ActivationAnimator.SetBool("Locked", true);
        }
        //Set select when the dlc is buyed and not in filter mode
        else if (!(aParent is GameFilterScreen) && MonoSingleton<GameManager>.Instance.GameInfo.GameVersions.HasFlag((int)m_GameVersion))
        {
            // Pre-selects an expansion already in the game's versions, except on a filter screen;
            // setting the slider fires its listener, so OnSelectClick runs, plays the click sound
            // and writes the selection back to the game info.
            SetSelectClick(true);
        }
       
        // Switches on the info toggle for the expansion the parent has selected; in a toggle group
        // this turns the others off.
        if (aParent != null && m_GameVersion == aParent.m_ExpansionSelected)
        {
            m_InfoToggle.isOn = true;
        }
    }

    public void SetSelectClick(bool aSelected)
    {
        float activationValue = (aSelected) ? 1.0f : 0.0f; 

        // Skipping an unchanged value means an event for a state the slider already shows does not
        // run OnSelectClick again.
        if (activationValue == m_ActivationSlider.value)
            return;

        m_ActivationSlider.value = activationValue;
    }

    private void OnSelectClick()
    {
        // Only exactly 1.0 counts as selected; any other slider value deselects.
        OnSelectClick(m_ActivationSlider.value == 1.0f);
    }

    private void OnSelectClick(bool aSelected)
	{
		m_Selected = aSelected;
		MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.Click, null);
        // A GameFilterScreen parent only records the choice, while any other parent, or none,
        // changes the game info directly.
        GameFilterScreen filterScreen = m_ParentScreen2 as GameFilterScreen;

		if (!aSelected)
		{
            m_ActivationAnimator.SetBool("Active", false);
            
            //Filter screen
            if (filterScreen!=null)
            {
                filterScreen.OnSelectExpansion(m_GameVersion, false);
            }
            else
            {
                MonoSingleton<GameManager>.Instance.GameInfo.RemoveExpansion(m_GameVersion);
            }
		}
		else
		{
            m_ActivationAnimator.SetBool("Active", true);

            //Filter screen
            if (filterScreen != null)
            {
                filterScreen.OnSelectExpansion(m_GameVersion, true);
            }
            else
            {
                MonoSingleton<GameManager>.Instance.GameInfo.AddExpansion(m_GameVersion);
            }
		}
	}

	public void OnInfoClick(bool aValue)
	{
        // With a parent, the parent shows the info for each toggle change; without one, only
        // switching the toggle on opens a standalone info popup and logs an analytics screen
        // event.
        if (m_ParentScreen2 != null)
        {
            m_ParentScreen2.OnSelectExpansionInfo(m_GameVersion);
        }

        if (m_ParentScreen2 == null && aValue)
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.ExpansionSelectionScreen, AmplitudeNavAction.create_game_display_expansion_info, AmplitudeOtherAction.not_applicable);

            ExpansionInfoPopupInfos infoPopupInfo = new ExpansionInfoPopupInfos();
            infoPopupInfo.Expansion = m_GameVersion;
            MonoSingleton<ScreenManager>.Instance.AttachScreen(EScreen.ExpansionInformationPopup, EScreen.None, infoPopupInfo, true);
        }
            
       
		// The click sound plays whether the toggle went on or off.
		MonoSingleton<SoundManager>.Instance.PlaySound(ESFXs.Click, null);
	}
    
    public void RefreshActiveStatus()
    {
        m_ActivationAnimator.SetBool("Active", m_Selected);
    }

    public void ResetStatus()
    {
        m_Selected = false;
        RefreshActiveStatus();
    }

    #region ExpansionCombinaison
    public void OnGameVersionAdded(EGameVersion aVersion)
    {
        // Events arrive for every expansion, so each entry reacts only to its own version.
        if (aVersion != m_GameVersion)
            return;

        SetSelectClick(true);     
    }

    public void OnGameVersionRemoved(EGameVersion aVersion)
    {
        if (aVersion != m_GameVersion)
            return;

        SetSelectClick(false);
    }
    #endregion
}
