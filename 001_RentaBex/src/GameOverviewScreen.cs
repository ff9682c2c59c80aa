/*
 * Last step of game creation: it summarises the chosen expansions and gameplay options and, for
 * online games, the autoplay, duration, karma and rank settings loaded from saved preferences. The
 * Go button either starts and loads a local game with a new save, or creates an online game
 * through a public or invitation workflow. For online creation, lobby event listeners are
 * registered first. A created lobby moves on to the matchmaking lobby screen, an error only drops
 * the listeners, and OnDestroy drops them too. m_CurrentKarmaLevel and m_CurrentRankLevel are
 * indices set by LoadGamePrefs and read by OnGoClick to look up GameManager's threshold arrays.
 * The edit buttons send an analytics event and return to an earlier creation screen.
 */
using allalor.screenmanager;
using com.zenmerix.async;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameOverviewScreen : GameCreationBaseScreen
{
	[Header("Player Selection")]
	[SerializeField]
	private PlayerSelection m_PlayerSelection;

	[Header("Expansions")]
	[SerializeField]
	private GameObject m_ExpansionLayoutGroup;

	[SerializeField]
	private ExpansionIcon m_PrefabExpansionIcon;

	[Header("Gameplay Options")]
	[SerializeField]
	private Color m_ActiveOptionColor;

	[SerializeField]
	private Color m_InactiveOptionColor;

	[SerializeField]
	private Image m_WithFieldsImage;

	[SerializeField]
	private Image m_DeadTilesImage;

	[SerializeField]
	private Image m_RemainingTilesImage;

	[Header("Online Gameplay Options")]
	[SerializeField]
	private GameObject m_OnlineGameplayOptionsPanel;

	[SerializeField]
	private Image m_AutoPlayImage;

	[SerializeField]
	private TextMeshProUGUI m_DurationText;

	[SerializeField]
	private GameObject[] m_KarmaLevelObj;

	[SerializeField]
	private AutoLocalizationTMP m_RankText;

	/// <summary>
	/// Loaded from the online autoplay preference; selects AUTOPLAY or NORMAL game mode when an
	/// online game is created.
	/// </summary>
	private bool m_IsAutoPlayActivated;

	/// <summary>
	/// Game duration in seconds, as shown by TimeSpan.FromSeconds in LoadGamePrefs.
	/// </summary>
	private int m_GameDuration;

	/// <summary>
	/// Index into GameManager.m_KarmaLevel, not the karma threshold itself.
	/// </summary>
	private int m_CurrentKarmaLevel;

	/// <summary>
	/// Index into GameManager.m_RankLevel; 0 and 1 have special labels in SetRankLevel.
	/// </summary>
	private int m_CurrentRankLevel;

	protected override void Start()
	{
		base.Start();
		// Going back leads to the online options screen for online games and to the gameplay
		// options screen otherwise.
		m_PreviousScreen = ((!m_InitInfo.IsOnlineGame) ? EScreen.GameplayOptionsScreen : EScreen.OnlineGameplayOptionsScreen);
		Array values = Enum.GetValues(typeof(EGameVersion));
		foreach (EGameVersion item in values)
		{
			// One icon is created under the layout group for each expansion flag set in the shared
			// GameInfo.
			if (GameManager.Instance.GameInfo.GameVersions.HasFlag((int)item))
			{
				ExpansionIcon expansionIcon = UnityEngine.Object.Instantiate<ExpansionIcon>(m_PrefabExpansionIcon, m_ExpansionLayoutGroup.transform);
				expansionIcon.SetExpansion(item);
			}
		}
		((Graphic)m_WithFieldsImage).color = ((!GameManager.Instance.GameInfo.IsOptionEnabled(EGameOption.Fields)) ? m_InactiveOptionColor : m_ActiveOptionColor);
		((Graphic)m_DeadTilesImage).color = ((!GameManager.Instance.GameInfo.IsOptionEnabled(EGameOption.DeadTile)) ? m_InactiveOptionColor : m_ActiveOptionColor);
		((Graphic)m_RemainingTilesImage).color = ((!GameManager.Instance.GameInfo.IsOptionEnabled(EGameOption.TileRemainingList)) ? m_InactiveOptionColor : m_ActiveOptionColor);
		// The online options summary is visible only for online games.
		m_OnlineGameplayOptionsPanel.SetActive(m_InitInfo.IsOnlineGame);
		m_PlayerSelection.Initialize(m_InitInfo.IsOnlineGame, m_InitInfo.IsPrivateGame, false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Removes the lobby listeners in case the screen closes before any lobby result arrives.
		UnregisterLobbyEvents();
	}

	public void OnGoClick()
	{
		OnSecureClick(delegate
		{
			MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.LoadingScreen, AmplitudeScreen.LoadingLocalGame, AmplitudeNavAction.ok, AmplitudeOtherAction.not_applicable);
			if (m_InitInfo.IsOnlineGame)
			{
				GameConfiguration.GameMode aGameMode = (m_IsAutoPlayActivated ? GameConfiguration.GameMode.AUTOPLAY : GameConfiguration.GameMode.NORMAL);
				MonoSingleton<GameManager>.Instance.GameInfo.IsOnline = true;
				MonoSingleton<GameManager>.Instance.GameInfo.IsPrivate = m_InitInfo.IsPrivateGame;
				// Listeners are added before the create request so the lobby-created or error
				// event is not missed.
				RegisterLobbyEvents();
				if (m_InitInfo.IsPrivateGame)
				{
					// Private games prepare colours, first player and start events locally before
					// the invitation is created.
					MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.MakeEventVersion();
					int num = MonoSingleton<IglooSaveGameManager>.Instance.DataProfile.m_FavoriteColor;
					int num2 = -1;
					// Candidate colours 0 to 5. The local player's favourite colour is removed so
					// the other players can't take it. Example: favourite 2 leaves {0,1,3,4,5},
					// and players 2, 3 and so on each draw one of these and remove it, so all
					// colours stay distinct. Six colours cover at most six players.
					List<int> list = new List<int>
					{
						0,
						1,
						2,
						3,
						4,
						5
					};
					list.Remove(num);
					list.ShuffleWithSeed(-1);
					for (int i = 0; i < MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount; i++)
					{
						AsmodeePlayer playerAtIndex = MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerAtIndex(i);
						// Local player IDs are 1-based in list order, and player 1 is the one
						// given the favourite colour.
						playerAtIndex.LocalPlayerID = i + 1;
						com.zenmerix.Player dOWPlayer = MonoSingleton<GameManager>.Instance.GameInfo.GetPlayerAtIndex(i).DOWPlayer;
						if (playerAtIndex.LocalPlayerID == 1)
						{
							num2 = num;
						}
						else
						{
							num2 = list[UnityEngine.Random.Range(0, list.Count)];
							list.Remove(num2);
						}
						MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.AddPickColorEvent(playerAtIndex.LocalPlayerID, num2);
					}
					(MonoSingleton<GameManager>.Instance.GameInfo.GameState as CarcGameState).AddFirstPlayerEvent(1);
					MonoSingleton<GameManager>.Instance.GameInfo.GameState.NextPlayers = MonoSingleton<GameManager>.Instance.GameInfo.GetLocalPlayerIdList();
					MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.SendStartGame(false);
					MonoSingleton<AmplitudeManager>.Instance.FriendManagement(AmplitudeFriendAction.invite);
					// The karma and rank indices are turned into thresholds here through
					// GameManager's level arrays.
					MonoSingleton<AsmodeeManager2>.Instance.OnlineInvitationWorkflow.CreateInvitationGame(MonoSingleton<GameManager>.Instance.GameInfo.GetInvitePlayerList(), aGameMode, MonoSingleton<GameManager>.Instance.m_KarmaLevel[m_CurrentKarmaLevel], MonoSingleton<GameManager>.Instance.m_RankLevel[m_CurrentRankLevel], m_GameDuration, MonoSingleton<GameManager>.Instance.GameInfo);
				}
				else
				{
					// Public games pass only the player count plus the same mode, thresholds and
					// duration.
					MonoSingleton<AsmodeeManager2>.Instance.OnlinePublicGameWorkflow.Create(MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount, aGameMode, MonoSingleton<GameManager>.Instance.m_KarmaLevel[m_CurrentKarmaLevel], MonoSingleton<GameManager>.Instance.m_RankLevel[m_CurrentRankLevel], m_GameDuration, MonoSingleton<GameManager>.Instance.GameInfo);
				}
			}
			else
			{
				// The local path builds the game state and save first, then loads the game, then
				// removes this screen.
				StartGame();
				MonoSingleton<GameManager>.Instance.LoadGame();
				MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(this);
			}
		});
	}

	public void OnPlayerSelectionClick()
	{
		OnSecureClick(delegate
		{
			GoToPreviousStep(EScreen.PlayerSelectionScreen);
		});
	}

	public void OnExpansionSelectionClick()
	{
		OnSecureClick(delegate
		{
			GoToPreviousStep(EScreen.ExpansionSelectionScreen);
		});
	}

	public void OnGameplayOptionClick()
	{
		OnSecureClick(delegate
		{
			GoToPreviousStep(EScreen.GameplayOptionsScreen);
		});
	}

	public void OnOnlineGameplayOptionClick()
	{
		OnSecureClick(delegate
		{
			GoToPreviousStep(EScreen.OnlineGameplayOptionsScreen);
		});
	}

	protected override void LoadGamePrefs()
	{
		base.LoadGamePrefs();
		// The saved online preferences fill both the fields and the summary widgets; the two
		// setters also store the current indices.
		m_IsAutoPlayActivated = MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_OnlineAutoPlayActivated;
		m_GameDuration = MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_OnlineGameDuration;
		SetKarmaLevel(MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_OnlineKarmaLevel);
		SetRankLevel(MonoSingleton<IglooSaveGameManager>.Instance.DataGamePrefs.m_OnlineRankLevel);
		((Graphic)m_AutoPlayImage).color = (m_IsAutoPlayActivated ? m_ActiveOptionColor : m_InactiveOptionColor);
		m_DurationText.text = TimeSpanUtil.GetTimeText(TimeSpan.FromSeconds(m_GameDuration), EPlayerClockTimeFormat.HighestDivisibleMaxIsDays);
	}

	private void StartGame()
	{
		// Local game info is reset before the event version, colour assignment and start events
		// are added.
		MonoSingleton<GameManager>.Instance.ResetLocalGameInfo();
		MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.MakeEventVersion();
		MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.StartColorAssignment();
		MonoSingleton<GameManager>.Instance.GameInfo.CarcGameState.SendStartGame(false);
		int playerCount = MonoSingleton<GameManager>.Instance.GameInfo.PlayerCount;
		string saveGameName = string.Empty;
		// The save name stays empty without an AsmodeeManager2 instance with an online account.
		// With one, it uses the connected player's name when logged in, and otherwise the
		// localized human-slot tag formatted with 1.
		if (MonoSingleton<AsmodeeManager2>.IsInstantiated && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
		{
			saveGameName = string.Format(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_LOBBY_BROWSER_GAME_NAME"), new object[1]
			{
				(!MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn) ? string.Format(LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, "CARC_UI_CREATE_ONLINE_GAME_PLAYER_SLOT_NAME_TAG_HUMAN"), 1) : MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount.ConnectedPlayer.name
			});
		}
		MonoSingleton<IglooSaveGameManager>.Instance.CreateSaveGame(playerCount, saveGameName);
	}

	/// <summary>
	/// Shows icons 0 through aLevel in the colour for that level, e.g. aLevel 2 shows the first
	/// three. With no icon array, the index is not stored either.
	/// </summary>
	private void SetKarmaLevel(int aLevel)
	{
		if (m_KarmaLevelObj != null)
		{
			Color colorByKarmaLevel = KarmaUtil.GetColorByKarmaLevel(aLevel);
			for (int i = 0; i < m_KarmaLevelObj.Length; i++)
			{
				m_KarmaLevelObj[i].SetActive(i <= aLevel);
				((Graphic)m_KarmaLevelObj[i].GetComponent<Image>()).color = colorByKarmaLevel;
			}
			m_CurrentKarmaLevel = aLevel;
		}
	}

	/// <summary>
	/// Level 0 shows the unranked label and level 1 the no-restriction label. Higher levels combine
	/// the localized setting label, a space and the threshold from m_RankLevel[aLevel]. Returns
	/// whether the level is nonzero.
	/// </summary>
	private bool SetRankLevel(int aLevel)
	{
		if (aLevel == 0)
		{
			m_RankText.SetNewKey(ELocalizationSections.UI_HUD.CARC_UI_CREATE_ONLINE_GAME_OPTIONS_MIN_RANK_UNRANKED.ToString());
		}
		else if (aLevel == 1)
		{
			m_RankText.SetNewKey(ELocalizationSections.UI_HUD.CARC_UI_CREATE_ONLINE_GAME_OPTIONS_MIN_RANK_NO_RESTRICT.ToString());
		}
		else
		{
			string text = LocalizationUtil.LocalizeString(ELocalizationSections.ESections.UI_HUD, ELocalizationSections.UI_HUD.CARC_UI_CREATE_ONLINE_GAME_OPTIONS_MIN_RANK_SETTING.ToString());
			text += " ";
			text += GameManager.Instance.m_RankLevel[aLevel];
			m_RankText.SetNewKey(text);
		}
		m_CurrentRankLevel = aLevel;
		return m_CurrentRankLevel != 0;
	}

	private void RegisterLobbyEvents()
	{
		MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnLobbyCreated, OnLobbyCreated);
		MonoSingleton<GenericEventManager>.Instance.AddListener<EErrorAsmodee>(EGlobalEvent.OnNordadexError, OnLobbyCreationError);
	}

	private void UnregisterLobbyEvents()
	{
		if (MonoSingleton<GenericEventManager>.IsInstantiated)
		{
			MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnLobbyCreated, OnLobbyCreated);
			MonoSingleton<GenericEventManager>.Instance.RemoveListener<EErrorAsmodee>(EGlobalEvent.OnNordadexError, OnLobbyCreationError);
		}
	}

	/// <summary>
	/// Sends analytics, drops the listeners so later lobby events no longer reach this screen, then
	/// replaces it with the matchmaking lobby.
	/// </summary>
	private void OnLobbyCreated()
	{
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, Screen, EScreen.MatchmakingLobbyScreen, AmplitudeNavAction.ok, AmplitudeOtherAction.not_applicable);
		UnregisterLobbyEvents();
		ShowScreenAndCloseCurrent(EScreen.MatchmakingLobbyScreen, false, null, true);
	}

	/// <summary>
	/// Only removes the listeners; the screen stays open and the error code is not used here.
	/// </summary>
	private void OnLobbyCreationError(EErrorAsmodee aErrorCode)
	{
		UnregisterLobbyEvents();
	}

	/// <summary>
	/// Maps the target creation screen to its analytics navigation action; any other screen logs
	/// not_applicable. Then opens that screen and closes this one.
	/// </summary>
	private void GoToPreviousStep(EScreen aGameCreationScreen)
	{
		AmplitudeNavAction val;
		switch (aGameCreationScreen)
		{
		case EScreen.PlayerSelectionScreen:
			val = AmplitudeNavAction.create_game_player_selection;
			break;
		case EScreen.ExpansionSelectionScreen:
			val = AmplitudeNavAction.create_game_expansion_selection;
			break;
		case EScreen.GameplayOptionsScreen:
			val = AmplitudeNavAction.create_game_gameplay_options;
			break;
		case EScreen.OnlineGameplayOptionsScreen:
			val = AmplitudeNavAction.create_game_online_gameplay_options;
			break;
		default:
			val = AmplitudeNavAction.not_applicable;
			break;
		}
		AmplitudeNavAction val2 = val;
		MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, Screen, aGameCreationScreen, val2, AmplitudeOtherAction.not_applicable);
		ShowScreenAndCloseCurrent(aGameCreationScreen, false, null, false);
	}
}
