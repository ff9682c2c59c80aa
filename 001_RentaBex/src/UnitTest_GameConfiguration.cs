using System.Collections.Generic;

/// <summary>
/// Settings of an automated test run chosen on the unit test screen: the AI seats, the
/// expansions, the online options and how games are shown and chained.
/// </summary>
public class UnitTest_GameConfiguration
{
    public List<ECreatePlayerType> m_AIs = new List<ECreatePlayerType>();
    public bool m_RandomAI;
    public bool m_RandomNbPlayer;
    public bool m_RandomExpansion;
    public bool m_UseAbbotExpansion;
    public bool m_UseRiverExpansion;
    public bool m_UseInnsNCathExpansion;
    public bool m_IsOnline;
    public bool m_LoopGame;
    public bool m_SkipResult;
    public bool m_DisplayFields;
    public bool m_DisplayBirdView;
    public EUnitTestOnlineFilter m_Filter = EUnitTestOnlineFilter.None;
    public EUnitTestOnlineActionMatchMaking m_ActionMatchMaking = EUnitTestOnlineActionMatchMaking.None;
}
