/*
 * Logs that the cross-promotion screen opened, then waits frame by frame until the view's REST
 * connection reports Connected before showing the more-games popup.
 */
using System.Collections;
using RentaBex.CrossPromo.Plugin.View;
using RentaBex.CrossPromo.Plugin.Logic;

public class CrossPromoScreen : allalor.screenmanager.BaseScreen
{
	// public members
	public CrossPromoView m_CrossPromoView;

	private IEnumerator Start()
	{
		MonoSingleton<AmplitudeManager>.Instance.CrossPromoOpened();

		while (m_CrossPromoView.CrossPromoLogic.ConnectionStatus != CrossPromoLogic.RestAPIConnectionStatus.Connected)
		{
			yield return null;
		}	
		m_CrossPromoView.ShowMoreGamesPopup();
	}
}
