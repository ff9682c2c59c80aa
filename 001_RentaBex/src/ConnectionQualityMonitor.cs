/*
 * Rates the authenticated server link by its current ping: the thresholds are checked in order,
 * and the first one the ping reaches selects the quality with that index.
 */
using RentaBex.PlayReal.Plugin.Network;

public class ConnectionQualityMonitor
{
	public enum QUALITY
	{
		DOWN = -1,
		LOW = 0,
		MEDIUM = 1,
		HIGH = 2,
		BEST = 3,
	};

	private float[] _qualityThresholds = new float[] { 20, 10, 10 };

	public ConnectionQualityMonitor()
	{

	}

	// warning, ce n'est q'une indication de la quailité de la connection
	public QUALITY GetQuality()
	{
		ServerConnection serverConnection = AsmodeeManager2.Instance?.ConnectionManager?._ServerConnection;
		if (serverConnection == null || serverConnection.ConnectionState != ConnectionState.Authenticated)
		{
			return QUALITY.DOWN;
		}
		
		float currentPingDuration = serverConnection.CurrentPingDuration;
		// With thresholds 20, 10, 10: a ping of 25 gives LOW, 12 gives MEDIUM, and 5 gives BEST.
		for (var qualityIndex = 0; qualityIndex < _qualityThresholds.Length; ++qualityIndex)
		{
			if (currentPingDuration >= _qualityThresholds[qualityIndex])
			{
				return (QUALITY)qualityIndex;
			}
		}
		return QUALITY.BEST;
	}
};
