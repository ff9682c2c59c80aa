/*
 * Game-creation step for three gameplay options (fields, dead tiles, remaining-tile list), each
 * shown as a slider where value 1 means on. Slider callbacks add or remove the option in
 * GameManager's shared GameInfo and log an analytics action. The info buttons open an explanation
 * popup or a tooltip anchored to the slider. LoadGamePrefs sets each slider to 1 only when the
 * option is already enabled in GameInfo and its saved preference is also true. SaveGamePrefs
 * writes the three enabled states back. Back always leads to expansion selection, and next leads
 * to online options or the overview depending on whether the game is online.
 */
using allalor.screenmanager;
using UnityEngine;
using UnityEngine.UI;

public class GameplayOptionsScreen : GameCreationBaseScreen
{
	[SerializeField]
	private Slider m_WithFieldOptionSlider;

	[SerializeField]
	private Slider m_DeadTileOptionSlider;

	[SerializeField]
	private Slider m_RemainingTilesOptionSlider;

	/// <summary>
	/// Offset applied to each tooltip relative to the slider it is anchored to.
	/// </summary>
	[SerializeField]
	private Vector3 m_ToolTipOffset;

	protected override void Start()
	{
		base.Start();
		m_PreviousScreen = EScreen.ExpansionSelectionScreen;
		m_NextScreen = (m_InitInfo.IsOnlineGame ? EScreen.OnlineGameplayOptionsScreen : EScreen.GameOverviewScreen);
	}

	public void OnWithFieldOptionValueChanged(float aValue)
	{
		SetAmplitude(AmplitudeNavAction.create_game_option_no_field);
		// Only exactly 1 enables the option; any other slider value removes it. The first time
		// fields are turned on, the explanation popup opens by itself.
		if (aValue == 1f)
		{
			MonoSingleton<GameManager>.Instance.GameInfo.AddOption(EGameOption.Fields);
			if (!MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_HasSeenPlayWithFieldPopupOnce)
			{
				OnWithFieldInfoClick();
			}
		}
		else
		{
			MonoSingleton<GameManager>.Instance.GameInfo.RemoveOption(EGameOption.Fields);
		}
	}

	public void OnWithFieldInfoClick()
	{
		SetAmplitude(AmplitudeNavAction.create_game_option_no_field_info);
		MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.Popup_FieldExplanation, EScreen.None, null, true);
		// Setting the seen flag stops the popup from reopening automatically. SaveGamePrefs then
		// saves the flag together with the current option states.
		MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_HasSeenPlayWithFieldPopupOnce = true;
		SaveGamePrefs();
	}

	public void OnDeadTileOptionValueChanged(float aValue)
	{
		SetAmplitude(AmplitudeNavAction.create_game_option_no_dead_tile);
		if (aValue == 1f)
		{
			MonoSingleton<GameManager>.Instance.GameInfo.AddOption(EGameOption.DeadTile);
		}
		else
		{
			MonoSingleton<GameManager>.Instance.GameInfo.RemoveOption(EGameOption.DeadTile);
		}
	}

	public void OnDeadTileInfoClick()
	{
		SetAmplitude(AmplitudeNavAction.create_game_option_no_dead_tile_info);
		// The attached screen is cast to TooltipScreen and positioned at the dead-tile slider with
		// m_ToolTipOffset.
		TooltipScreen tooltipScreen = MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.TooltipPopup, EScreen.None, null, true) as TooltipScreen;
		tooltipScreen.SetInfo(this, ((Component)m_DeadTileOptionSlider).transform, m_ToolTipOffset, LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_HUD_CREATE_GAME_GAMEPLAY_OPTIONS_DEAD_TILES"), LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_HUD_CREATE_GAME_GAMEPLAY_OPTIONS_DEAD_TILES_MESSAGE"));
	}

	public void OnRemaningTileOptionValueChanged(float aValue)
	{
		SetAmplitude(AmplitudeNavAction.create_game_option_remaning_tile);
		if (aValue == 1f)
		{
			MonoSingleton<GameManager>.Instance.GameInfo.AddOption(EGameOption.TileRemainingList);
		}
		else
		{
			MonoSingleton<GameManager>.Instance.GameInfo.RemoveOption(EGameOption.TileRemainingList);
		}
	}

	public void OnRemaningTileInfoClick()
	{
		SetAmplitude(AmplitudeNavAction.create_game_option_remaning_tile_info);
		TooltipScreen tooltipScreen = MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.AttachScreen(EScreen.TooltipPopup, EScreen.None, null, true) as TooltipScreen;
		tooltipScreen.SetInfo(this, ((Component)m_RemainingTilesOptionSlider).transform, m_ToolTipOffset, LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_HUD_CREATE_GAME_GAMEPLAY_OPTIONS_REMAINING_TILES_LIST"), LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_HUD_CREATE_GAME_GAMEPLAY_OPTIONS_REMAINING_TILES_MESSAGE"));
	}

	protected override void LoadGamePrefs()
	{
		base.LoadGamePrefs();
		// Both conditions must hold, so a saved preference alone does not turn on an option that
		// GameInfo has disabled.
		m_WithFieldOptionSlider.value = ((GameManager.Instance.GameInfo.IsOptionEnabled(EGameOption.Fields) && MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_FieldsActivated) ? 1 : 0);
		m_DeadTileOptionSlider.value = ((GameManager.Instance.GameInfo.IsOptionEnabled(EGameOption.DeadTile) && MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_DeadTileActivated) ? 1 : 0);
		m_RemainingTilesOptionSlider.value = ((GameManager.Instance.GameInfo.IsOptionEnabled(EGameOption.TileRemainingList) && MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_RemainingTileListActivated) ? 1 : 0);
	}

	protected override void SaveGamePrefs()
	{
		base.SaveGamePrefs();
		// Saving is skipped when the save manager has no instance.
		if (MonoSingleton<IglooSaveGameManager>.IsInstantiated)
		{
			MonoSingleton<IglooSaveGameManager>.Instance.SaveGameOptionPrefs(GameManager.Instance.GameInfo.IsOptionEnabled(EGameOption.DeadTile), GameManager.Instance.GameInfo.IsOptionEnabled(EGameOption.Fields), GameManager.Instance.GameInfo.IsOptionEnabled(EGameOption.TileRemainingList));
		}
	}
}
