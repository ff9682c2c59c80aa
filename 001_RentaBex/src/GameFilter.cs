/// <summary>
/// Holds the settings that filter the game list, as integer option values plus an expansion mask.
/// The copy constructor builds a new MaskFlag with the same FlagValue rather than sharing the
/// source's MaskFlag object.
/// </summary>
public class GameFilter
{
	public int m_MaxPlayerCount;
	public int m_RobotHotSwap;
	public int m_MinimumKarma;
	public int m_RankedGame;
	public MaskFlag m_GameExpansion;

	public GameFilter()
	{
		m_MaxPlayerCount = 1;
		m_RobotHotSwap = 0;
		m_MinimumKarma = 0;
		m_RankedGame = 0;
		m_GameExpansion = new MaskFlag();
	}

	public GameFilter(GameFilter aGameFilter)
	{
		m_MaxPlayerCount = aGameFilter.m_MaxPlayerCount;
		m_RobotHotSwap = aGameFilter.m_RobotHotSwap;
		m_MinimumKarma = aGameFilter.m_MinimumKarma;
		m_RankedGame = aGameFilter.m_RankedGame;
		m_GameExpansion = new MaskFlag();
		m_GameExpansion.FlagValue = aGameFilter.m_GameExpansion.FlagValue;
	}
}
