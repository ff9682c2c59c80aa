/*
 * Edits the game-list filter held in GameManager.m_CurrentGameFilter, reusing the expansion
 * toggles and karma controls inherited from CreateGameScreen2. SetInfo stores the calling
 * GameListScreen and two copies of the passed filter. Back reapplies the initial copy, while the
 * option buttons cycle the current copy and Done applies it. UpdateFilterVisual redraws every
 * label and expansion toggle from the current filter after each change. Buy passes the shop the
 * selected expansion together with the list screen and current filter.
 */
using TMPro;
using System.Collections.Generic;

public class GameFilterScreen : CreateGameScreen2
{
	public TextMeshProUGUI m_MaxPlayerCountText;
	public TextMeshProUGUI m_RobotHotSwapText;
	public TextMeshProUGUI m_RankedGameText;
	public ELocalizationSection m_LocSection;
	public string m_AnyKey;
	public string m_YesKey;
	public string m_NoKey;

	public override void SetInfos(object aInfos)
	{
		// aInfos must be an object array holding the GameListScreen then the GameFilter; SetInfo
		// runs before the base call.
		if (aInfos != null)
		{
			object[] lInfos = (object[])aInfos;
			SetInfo((GameListScreen)lInfos[0], (GameFilter)lInfos[1]);
		}		
		base.SetInfos(aInfos);
	}

	public void OnMaxPlayerClick()
	{
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.GameFilterScreen, AmplitudeNavAction.filter_max_player, AmplitudeOtherAction.not_applicable);
		// Cycles 1 to 5: from 5 the modulo gives 0, which is raised to 1, and from 1 it gives 2.
		MonoSingleton<GameManager>.Instance.m_CurrentGameFilter.m_MaxPlayerCount = (MonoSingleton<GameManager>.Instance.m_CurrentGameFilter.m_MaxPlayerCount + 1) % 6;
		if (MonoSingleton<GameManager>.Instance.m_CurrentGameFilter.m_MaxPlayerCount == 0)
		{
			MonoSingleton<GameManager>.Instance.m_CurrentGameFilter.m_MaxPlayerCount = 1;
		}
		UpdateFilterVisual();
	}

	public void OnBotHotSwapClick()
	{
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.GameFilterScreen, AmplitudeNavAction.filter_hotbot_swap, AmplitudeOtherAction.not_applicable);
		// Cycles 0, 1, 2, which SetTextValue shows as the any, yes and no keys.
		MonoSingleton<GameManager>.Instance.m_CurrentGameFilter.m_RobotHotSwap = (MonoSingleton<GameManager>.Instance.m_CurrentGameFilter.m_RobotHotSwap + 1) % 3;
		UpdateFilterVisual();
	}

	public void OnMinimumKarmaClick()
	{
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.GameFilterScreen, AmplitudeNavAction.filter_minimum_karma, AmplitudeOtherAction.not_applicable);
		// Takes the karma level chosen through the inherited karma controls instead of cycling a
		// value.
		MonoSingleton<GameManager>.Instance.m_CurrentGameFilter.m_MinimumKarma = m_CurrentKarmaLevel;
		UpdateFilterVisual();
	}

	public void OnRankedGameClick()
	{
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.GameFilterScreen, AmplitudeNavAction.filter_ranked_game, AmplitudeOtherAction.not_applicable);
		MonoSingleton<GameManager>.Instance.m_CurrentGameFilter.m_RankedGame = (MonoSingleton<GameManager>.Instance.m_CurrentGameFilter.m_RankedGame + 1) % 3;
		UpdateFilterVisual();
	}

	public void OnBackClick()
	{
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameFilterScreen, EScreen.GameListScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
		// Back drops the edits by showing the list with the initial filter, while Done uses the
		// current one.
		MonoSingleton<GameManager>.Instance.m_GameListScreen.Show(MonoSingleton<GameManager>.Instance.m_InitialGameFilter);
		MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(this);
	}
		
	public void OnDoneClick()
	{
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.GameFilterScreen, EScreen.GameListScreen, AmplitudeNavAction.done, AmplitudeOtherAction.not_applicable);
		MonoSingleton<GameManager>.Instance.m_GameListScreen.Show(MonoSingleton<GameManager>.Instance.m_CurrentGameFilter);
		MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(this);
	}

	public void OnResetAllFilterClick()
	{
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.GameFilterScreen, AmplitudeNavAction.filter_default, AmplitudeOtherAction.not_applicable);
		// A fresh default filter: max players 1, shown as any, and the other integer options 0.
		MonoSingleton<GameManager>.Instance.m_CurrentGameFilter = new GameFilter();
		UpdateFilterVisual();
	}

	public void OnBuyOverrideClick()
	{
		OnSecureClick(delegate
		{
			// Package infos for redirection
			object[] lInfos = new object[2]
			{
				m_ExpansionSelected,
				new object[2] {
						MonoSingleton<GameManager>.Instance.m_GameListScreen,
						MonoSingleton<GameManager>.Instance.m_CurrentGameFilter
					}
			};

			ShowScreenAndCloseCurrent(EScreen.ShopScreen, true, lInfos);
		});
	}

	public void SetInfo(GameListScreen aGameListScreen, GameFilter aGameFilter)
	{
		com.zenmerix.Player lPlayer = MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer;
		m_KarmaLevel = new List<int>(MonoSingleton<GameManager>.Instance.m_KarmaLevel);
		// Walks the karma thresholds from the highest down, removing each one above the player's
		// karma and selecting the first one met; for thresholds [0, 50, 100] and karma 70, 100 is
		// removed and index 1 is selected.
		for (int i = m_KarmaLevel.Count - 1; i >= 0; --i)
		{
			if (lPlayer.karma >= m_KarmaLevel[i])
			{
				SetKarmaLevel(i);
				break;
			}
			m_KarmaLevel.RemoveAt(i);
		}

		MonoSingleton<GameManager>.Instance.m_GameListScreen = aGameListScreen;
		// With a null filter, the filters already in GameManager are kept.
		if (aGameFilter != null)
		{
			// Two separate copies, so editing the current filter leaves the initial one intact for
			// Back.
			MonoSingleton<GameManager>.Instance.m_InitialGameFilter = new GameFilter(aGameFilter);
			MonoSingleton<GameManager>.Instance.m_CurrentGameFilter = new GameFilter(aGameFilter);
		}

		UpdateFilterVisual();
	}

	public override void OnSelectExpansion(EGameVersion aExpansion, bool aSelected)
	{
		GameFilter lFilter = MonoSingleton<GameManager>.Instance.m_CurrentGameFilter;
		if (lFilter == null)
			return;
		
		// The expansion's enum value is used as its flag position in the mask.
		int lShift = (int)aExpansion;
		if (aSelected)
		{
			lFilter.m_GameExpansion.AddFlag(lShift);
		}
		else
		{
			lFilter.m_GameExpansion.RemoveFlag(lShift);
		}

		base.OnSelectExpansion(aExpansion, aSelected);
	}

	private void UpdateFilterVisual()
	{
		GameFilter lFilter = MonoSingleton<GameManager>.Instance.m_CurrentGameFilter;
		// A max player count of 1 is displayed as the any key instead of the number.
		m_MaxPlayerCountText.text = (lFilter.m_MaxPlayerCount == 1 ? LocalizationUtil.LocalizeString(m_LocSection, m_AnyKey) : lFilter.m_MaxPlayerCount.ToString());
		SetKarmaLevel(lFilter.m_MinimumKarma);
		SetTextValue(lFilter.m_RobotHotSwap, m_RobotHotSwapText);
		SetTextValue(lFilter.m_RankedGame, m_RankedGameText);
		// Toggles whose expansion is not in the mask are reset; those in it are marked selected.
		for(int i = 0; i < m_ExpansionScript.Count; i++)
		{
			if(!lFilter.m_GameExpansion.HasFlag((int)m_ExpansionScript[i].Expansion))
			{
				m_ExpansionScript[i].ResetStatus();
			}
			else
			{
				m_ExpansionScript[i].SetSelectClick(true);
			}
		}
	}

	private void SetTextValue(int aValue, TextMeshProUGUI aText)
	{
		string lKey = string.Empty;
		// Values 0, 1 and 2 map to the any, yes and no keys; any other value leaves the key empty.
		switch (aValue)
		{
			case 0:
				lKey = m_AnyKey;
				break;
			case 1:
				lKey = m_YesKey;
				break;
			case 2:
				lKey = m_NoKey;
				break;
		}
		aText.text = LocalizationUtil.LocalizeString(m_LocSection, lKey);
	}
}
