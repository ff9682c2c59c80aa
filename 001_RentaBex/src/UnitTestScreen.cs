/*
 * Collects options for a test game into a UnitTest_GameConfiguration and passes it to
 * UnitTestManager when confirmed. Each toggle and dropdown handler writes one field of the
 * configuration. The player buttons cycle a slot's AI level and update its icon. Start creates the
 * configuration with seven empty slots, so no handler may run before Start.
 */
using allalor.screenmanager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitTestScreen : BaseScreen
{
    #region Inspector
    /// <summary>
    /// One image per player button, indexed the same way as the AI slots.
    /// </summary>
    public List<Image> m_ObjPlayers;
    /// <summary>
    /// Icons 0 to 3 are Easy, Medium, Hard and Expert, and icon 4 marks an empty slot, so at least
    /// five entries are required.
    /// </summary>
    public List<Sprite> m_IcoPlayerType;
    public GameObject m_PnlGameOptions;
    public GameObject m_PnlOnline;
    #endregion

    UnitTest_GameConfiguration m_GameConfig = null;

    void Start()
    {
        m_GameConfig = new UnitTest_GameConfiguration();
        // Seven slots start as None, although the player buttons only reach slots 0 to 5.
        for (int i = 0; i < 7; ++i)
        {
            m_GameConfig.m_AIs.Add(ECreatePlayerType.None);
        }

        // The screen opens on the game options panel.
        OnGameOptionsClick();
    }

    public void OnValideClick()
    {
        // The screen is removed first, and then the test run is started with the collected
        // configuration.
        MonoSingleton<ScreenManager>.Instance.RemoveScreen( this );
        MonoSingleton<UnitTestManager>.Instance.UnitTest_Init(m_GameConfig);
    }

    public void OnBackClick()
    {
        MonoSingleton<ScreenManager>.Instance.RemoveScreen( this );
    }

    public void OnRandomAiPlayerClick( bool aValue )
    {
        m_GameConfig.m_RandomAI = aValue;
    }
    public void OnRandomNbPlayerClick(bool aValue)
    {
        m_GameConfig.m_RandomNbPlayer = aValue;
    }
    public void OnRandomExpansionClick( bool aValue )
    {
        m_GameConfig.m_RandomExpansion = aValue;
    }
    public void OnExpansionAbbotClick(bool aValue)
    {
        m_GameConfig.m_UseAbbotExpansion = aValue;
    }
    public void OnExpansionRiverClick(bool aValue)
    {
        m_GameConfig.m_UseRiverExpansion = aValue;
    }
    public void OnExpansionInnsNCathClick(bool aValue)
    {
        m_GameConfig.m_UseInnsNCathExpansion = aValue;
    }
    public void OnIsOnlineClick( bool aValue )
    {
        m_GameConfig.m_IsOnline = aValue;
		Debug.Log("UnitTestScreen::OnIsOnlineClick desactivé pour le moment");
    }

    public void OnLoopGameClick(bool aValue)
    {
        m_GameConfig.m_LoopGame = aValue;
    }

    public void OnSkipResultClick(bool aValue)
    {
        m_GameConfig.m_SkipResult = aValue;
    }

    public void OnDisplayFieldsClick(bool aValue)
    {
        m_GameConfig.m_DisplayFields = aValue;
    }

    public void OnDisplayBirdViewClick(bool aValue)
    {
        m_GameConfig.m_DisplayBirdView = aValue;
    }
    
    public void OnPlayer_01Click()
    {
        UpdateAI(0);
    }
    public void OnPlayer_02Click()
    {
        UpdateAI(1);
    }
    public void OnPlayer_03Click()
    {
        UpdateAI(2);
    }
    public void OnPlayer_04Click()
    {
        UpdateAI(3);
    }
    public void OnPlayer_05Click()
    {
        UpdateAI(4);
    }
    public void OnPlayer_06Click()
    {
        UpdateAI(5);
    }

    public void OnGameOptionsClick()
    {
        m_PnlGameOptions.SetActive( true );
        m_PnlOnline.SetActive( false );
    }

    public void OnOnlineOptionsClick()
    {
        // Online options only show the game options panel again.
        OnGameOptionsClick();
		if (ApplicationManager.useDebugLog)
			Debug.Log("UnitTestScreen::OnOnlineOptionsClick desactivé pour le moment");
    }

    public void OnChangeFilter(int aValue)
    {
        // The dropdown index is cast directly, so the option order must match the values of
        // EUnitTestOnlineFilter.
        m_GameConfig.m_Filter = (EUnitTestOnlineFilter)aValue;
    }

    public void OnChangeActionMatchMaking(int aValue)
    {
        m_GameConfig.m_ActionMatchMaking = (EUnitTestOnlineActionMatchMaking)aValue;
    }

    /// <summary>
    /// Cycles None, AIEasy, AIMedium, AIHard, AIExpert and back to None. Any other value, such as
    /// Human, also resets to None. For example, a slot at AIHard becomes AIExpert and shows icon 3.
    /// </summary>
    void UpdateAI(int index)
    {
        if (m_GameConfig.m_AIs[index] == ECreatePlayerType.None)
        {
            m_GameConfig.m_AIs[index] = ECreatePlayerType.AIEasy;

        }
        else if (m_GameConfig.m_AIs[index] == ECreatePlayerType.AIEasy)
        {
            m_GameConfig.m_AIs[index] = ECreatePlayerType.AIMedium;
        }
        else if (m_GameConfig.m_AIs[index] == ECreatePlayerType.AIMedium)
        {
            m_GameConfig.m_AIs[index] = ECreatePlayerType.AIHard;
        }
        else if( m_GameConfig.m_AIs[ index ] == ECreatePlayerType.AIHard )
        {
            m_GameConfig.m_AIs[index] = ECreatePlayerType.AIExpert;
        }
        else
        {
            m_GameConfig.m_AIs[index] = ECreatePlayerType.None;
        }

        UpdatePlayerIcon( index, m_GameConfig.m_AIs[ index ] );
    }

    /// <summary>
    /// Maps the slot's type to its icon; None and any non-AI type use icon 4.
    /// </summary>
    void UpdatePlayerIcon(int aIndex, ECreatePlayerType aType)
    {
        switch( aType )
        {
            case ECreatePlayerType.AIEasy:
                m_ObjPlayers[aIndex].sprite = m_IcoPlayerType[0];
                break;
            case ECreatePlayerType.AIMedium:
                m_ObjPlayers[aIndex].sprite = m_IcoPlayerType[1];
                break;
            case ECreatePlayerType.AIHard:
                m_ObjPlayers[aIndex].sprite = m_IcoPlayerType[2];
                break;
            case ECreatePlayerType.AIExpert:
                m_ObjPlayers[aIndex].sprite = m_IcoPlayerType[3];
                break;
            default:
                m_ObjPlayers[aIndex].sprite = m_IcoPlayerType[4];
                break;
        }
    }
}
