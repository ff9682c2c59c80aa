using System;
using System.Collections.Generic;
using UnityEngine;

namespace allalor.screenmanager
{
	/// <summary>
	/// Attaches screens by id, keeps the list of those attached and removes them. A screen is the
	/// class named after its EScreen id, or the one named in SCREEN_CLASSES.
	/// </summary>
	public class ScreenManager : MonoSingleton<ScreenManager>, IScreenManager
	{
		/// <summary>
		/// Ids whose class has another name. Ids that only name a backdrop use the plain BaseScreen.
		/// </summary>
		private static readonly Dictionary<EScreen, Type> SCREEN_CLASSES = new Dictionary<EScreen, Type>()
		{
			{ EScreen.BackGround, typeof(BaseScreen) },
			{ EScreen.InitialScreen, typeof(BaseScreen) },
			{ EScreen.DefaultTransition, typeof(BaseScreen) },
			{ EScreen.WaitingScreen, typeof(BaseScreen) },
			{ EScreen.CheatConsole, typeof(BaseScreen) },
			{ EScreen.TutrorialScreen, typeof(BaseScreen) },
			{ EScreen.MainMenuScreenOld, typeof(MainMenuScreen) },
			{ EScreen.ChatInMenu, typeof(MatchmakingLobbyScreen) },
			{ EScreen.InvitePopup, typeof(InvitationPopup) },
			{ EScreen.TooltipPopup, typeof(TooltipScreen) },
			{ EScreen.VictoryPopup, typeof(VictoryScreen) },
			{ EScreen.TiePopup, typeof(TieScreen) },
			{ EScreen.AchievementUnlockedPopup, typeof(AchievementUnlockedScreen) },
			{ EScreen.AchievementUnlockedNotificationPopup, typeof(AchievementUnlockedNotification) },
			{ EScreen.CreateMatchPopup, typeof(CreateGamePopup) },
			{ EScreen.OnlineGameplayOptionsScreen, typeof(GameOverviewScreen) },
			{ EScreen.CreateGameTypeOfPlayerPopup, typeof(CreateGameTypeOfPlayer) },
			{ EScreen.LeaderBoard, typeof(LeaderboardScreen) },
			{ EScreen.ExpansionInformationPopup, typeof(ExpansionInfoPopup) },
			{ EScreen.CheatTileSelector, typeof(CheatTileSelectorScreen) },
			{ EScreen.CheatUnitTest, typeof(UnitTestScreen) },
		};

		/// <summary>
		/// Layers of the ids that are not on EScreenLayer.Main.
		/// </summary>
		private static readonly Dictionary<EScreen, EScreenLayer> SCREEN_LAYERS = new Dictionary<EScreen, EScreenLayer>()
		{
			{ EScreen.BackGround, EScreenLayer.Background },
			{ EScreen.HUDScreen, EScreenLayer.Hud },
			{ EScreen.PauseScreen, EScreenLayer.HudPopup },
			{ EScreen.ResultScreen, EScreenLayer.HudPopup },
			{ EScreen.ScoreboardScreen, EScreenLayer.HudPopup },
			{ EScreen.VictoryPopup, EScreenLayer.HudPopup },
			{ EScreen.TiePopup, EScreenLayer.HudPopup },
			{ EScreen.AchievementUnlockedPopup, EScreenLayer.HudPopup },
			{ EScreen.GenericPopup, EScreenLayer.Dialog },
			{ EScreen.LoginPopup, EScreenLayer.Dialog },
			{ EScreen.RegisterPopup, EScreenLayer.Dialog },
			{ EScreen.InvitePopup, EScreenLayer.Dialog },
			{ EScreen.TooltipPopup, EScreenLayer.Dialog },
			{ EScreen.CreateMatchPopup, EScreenLayer.Dialog },
			{ EScreen.CreateGameTypeOfPlayerPopup, EScreenLayer.Dialog },
			{ EScreen.TutorialPopup, EScreenLayer.Dialog },
			{ EScreen.CountdownPopup, EScreenLayer.Dialog },
			{ EScreen.Popup_FieldExplanation, EScreenLayer.Dialog },
			{ EScreen.ExpansionInformationPopup, EScreenLayer.Dialog },
			{ EScreen.RateUsPopup, EScreenLayer.Dialog },
			{ EScreen.LoadingScreen, EScreenLayer.Transition },
			{ EScreen.DefaultTransition, EScreenLayer.Transition },
			{ EScreen.WaitingScreen, EScreenLayer.Transition },
			{ EScreen.AchievementUnlockedNotificationPopup, EScreenLayer.Foreground },
			{ EScreen.ConnectivityDrawer, EScreenLayer.Foreground },
			{ EScreen.CheatConsole, EScreenLayer.Foreground },
			{ EScreen.CheatTileSelector, EScreenLayer.Foreground },
			{ EScreen.CheatUnitTest, EScreenLayer.Foreground },
		};

		/// <summary>
		/// Attached screens, oldest first.
		/// </summary>
		private readonly List<BaseScreen> m_Screens = new List<BaseScreen>();

		/// <summary>
		/// The screen each removed screen id went back to, so that a screen a back brings again keeps its way back.
		/// </summary>
		private readonly Dictionary<EScreen, EScreen> m_RemovedLastScreens = new Dictionary<EScreen, EScreen>();

		/// <summary>
		/// Attached screens, top first: highest layer first, then the latest attached.
		/// </summary>
		public List<BaseScreen> AttachedScreens
		{
			get
			{
				List<BaseScreen> vScreens = new List<BaseScreen>();
				for (int i = m_Screens.Count - 1; i >= 0; i--)
				{
					if (m_Screens[i] != null)
					{
						vScreens.Add(m_Screens[i]);
					}
				}
				// A stable sort keeps the latest first within a layer.
				List<BaseScreen> vSorted = new List<BaseScreen>();
				for (int vLayer = byte.MaxValue; vLayer >= 0; vLayer--)
				{
					for (int i = 0; i < vScreens.Count; i++)
					{
						if ((int)vScreens[i].m_Layer == vLayer)
						{
							vSorted.Add(vScreens[i]);
						}
					}
				}
				return vSorted;
			}
		}

		public static Type GetScreenClass(EScreen aScreen)
		{
			Type vType;
			if (SCREEN_CLASSES.TryGetValue(aScreen, out vType))
			{
				return vType;
			}
			vType = typeof(ScreenManager).Assembly.GetType(aScreen.ToString());
			if (vType != null && typeof(BaseScreen).IsAssignableFrom(vType) && !vType.IsAbstract)
			{
				return vType;
			}
			return null;
		}

		public static EScreenLayer GetScreenLayer(EScreen aScreen)
		{
			EScreenLayer vLayer;
			if (SCREEN_LAYERS.TryGetValue(aScreen, out vLayer))
			{
				return vLayer;
			}
			return EScreenLayer.Main;
		}

		/// <summary>
		/// Creates the screen aScreen, hands it aInfos and returns it. aLastScreen is where it goes
		/// back to. With isAdditive false a screen of the same id already attached is reused
		/// instead of stacking a second one.
		/// </summary>
		public BaseScreen AttachScreen(EScreen aScreen, EScreen aLastScreen = EScreen.None, object aInfos = null, bool isAdditive = true)
		{
			if (aScreen == EScreen.None)
			{
				return null;
			}

			if (!isAdditive)
			{
				BaseScreen vExisting = GetScreen(aScreen);
				if (vExisting != null)
				{
					vExisting.SetLastScreen(aLastScreen);
					vExisting.SetInfos(aInfos);
					return vExisting;
				}
			}

			Type vType = GetScreenClass(aScreen);
			if (vType == null)
			{
				Debug.LogError("ScreenManager::AttachScreen no screen class for " + aScreen);
				return null;
			}

			if (ApplicationManager.useDebugLog)
				Debug.Log("ScreenManager::AttachScreen " + aScreen + " (" + vType.Name + ")");

			GameObject vObject = new GameObject(aScreen.ToString());
			vObject.transform.SetParent(transform, false);
			BaseScreen vScreen = vObject.AddComponent(vType) as BaseScreen;
			vScreen.Screen = aScreen;
			vScreen.m_Layer = GetScreenLayer(aScreen);
			vScreen.SetLastScreen(aLastScreen);
			m_Screens.Add(vScreen);

			vScreen.SetInfos(aInfos);
			return vScreen;
		}

		BaseScreen IScreenManager.AttachScreen(EScreen aReferenceIdentifier, EScreen aLastScreen, object aInfosForScreen, bool aCanScreenStack)
		{
			return AttachScreen(aReferenceIdentifier, aLastScreen, aInfosForScreen, aCanScreenStack);
		}

		public void RemoveScreen(BaseScreen aScreen)
		{
			if (aScreen == null)
			{
				return;
			}
			if (ApplicationManager.useDebugLog)
				Debug.Log("ScreenManager::RemoveScreen " + aScreen.Screen);

			m_Screens.Remove(aScreen);
			m_RemovedLastScreens[aScreen.Screen] = aScreen.GetLastScreen();
			aScreen.NotifyDetached();
			Destroy(aScreen.gameObject);
		}

		/// <summary>
		/// Removes every attached screen with this id.
		/// </summary>
		public void RemoveScreen(EScreen aScreen)
		{
			List<BaseScreen> vScreens = GetScreens(aScreen);
			for (int i = 0; i < vScreens.Count; i++)
			{
				RemoveScreen(vScreens[i]);
			}
		}

		/// <summary>
		/// Removes every attached screen whose id is not in aKeep; message and invitation popups stay.
		/// </summary>
		public void RemoveAllScreen(List<EScreen> aKeep = null)
		{
			List<BaseScreen> vScreens = new List<BaseScreen>(m_Screens);
			for (int i = 0; i < vScreens.Count; i++)
			{
				if (vScreens[i] == null)
				{
					continue;
				}
				// Message popups and invitations (or their called-off notice) stand above the screens and are
				// not cleaned with them: the player answers them.
				if ((aKeep == null || !aKeep.Contains(vScreens[i].Screen)) && vScreens[i].Screen != EScreen.GenericPopup && vScreens[i].Screen != EScreen.InvitePopup)
				{
					RemoveScreen(vScreens[i]);
				}
			}
		}

		/// <summary>
		/// Removes every screen on the layer named aLayerName (an EScreenLayer name).
		/// </summary>
		public void RemoveAllScreenOnLayer(string aLayerName)
		{
			EScreenLayer vLayer;
			if (!Enum.TryParse(aLayerName, true, out vLayer))
			{
				Debug.LogError("ScreenManager::RemoveAllScreenOnLayer unknown layer " + aLayerName);
				return;
			}
			List<BaseScreen> vScreens = new List<BaseScreen>(m_Screens);
			for (int i = 0; i < vScreens.Count; i++)
			{
				if (vScreens[i] != null && vScreens[i].m_Layer == vLayer)
				{
					RemoveScreen(vScreens[i]);
				}
			}
		}

		public bool ScreenExist(EScreen aScreen)
		{
			return GetScreen(aScreen) != null;
		}

		/// <summary>
		/// The latest attached screen with this id, or null.
		/// </summary>
		public BaseScreen GetScreen(EScreen aScreen)
		{
			for (int i = m_Screens.Count - 1; i >= 0; i--)
			{
				if (m_Screens[i] != null && m_Screens[i].Screen == aScreen)
				{
					return m_Screens[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The screen that the last removed screen with this id went back to, or EScreen.None.
		/// </summary>
		public EScreen GetRemovedLastScreen(EScreen aScreen)
		{
			EScreen vLastScreen;
			return m_RemovedLastScreens.TryGetValue(aScreen, out vLastScreen) ? vLastScreen : EScreen.None;
		}

		public List<BaseScreen> GetScreens(EScreen aScreen)
		{
			List<BaseScreen> vScreens = new List<BaseScreen>();
			for (int i = 0; i < m_Screens.Count; i++)
			{
				if (m_Screens[i] != null && m_Screens[i].Screen == aScreen)
				{
					vScreens.Add(m_Screens[i]);
				}
			}
			return vScreens;
		}

		/// <summary>
		/// Called by a screen that is destroyed without going through RemoveScreen.
		/// </summary>
		internal void ForgetScreen(BaseScreen aScreen)
		{
			m_Screens.Remove(aScreen);
		}
	}
}
