/*
 * Toggles the cheat screen with the O key through the shared CheatManager singleton and tracks its
 * visibility in IsScreenShowed. Hiding destroys the instantiated screen, so each show builds a
 * fresh one.
 */
using UnityEngine;
using Allalor.Igloo.CheatManager;

public class CarcCheatManager : CheatManager
{

	public bool IsShortGame { get; set; }
	public int ShortGame { get; set; }

	public bool IsScreenShowed { get; private set; }

	public override void ShowCheats()
	{
		FetchCheatsProject(!CheatsSearched);
		ShowCheatsScreen();
		IsScreenShowed = true;
	}

	public override void HideCheats()
	{
		if (m_Display != null)
		{
			m_Display.HideContent();
			m_Display = null;
			GameObject.Destroy(m_ScreenInstantiate);
		}
		IsScreenShowed = false;
	}

	[CheatKeyCode("Cheat", "Console", KeyCode.O)]
	static public void OpenCheatScreen()
	{
		// The cast requires the registered singleton to be this subclass.
		if (((CarcCheatManager)MonoSingleton<CheatManager>.Instance).IsScreenShowed)
		{
			MonoSingleton<CheatManager>.Instance.HideCheats();
		}
		else
		{
			MonoSingleton<CheatManager>.Instance.ShowCheats();
		}
	}
}
