using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs automated local games between AIs with the settings of the unit test screen.
/// UnitTestStarted tells the game code that a test run is on (no waits, no result screens).
/// </summary>
public class UnitTestManager : MonoSingleton<UnitTestManager>
{
    private static readonly ECreatePlayerType[] AI_TYPES =
    {
        ECreatePlayerType.AIEasy, ECreatePlayerType.AIMedium, ECreatePlayerType.AIHard, ECreatePlayerType.AIExpert
    };

    private const int MIN_PLAYERS = 2;
    private const int MAX_PLAYERS = 6;

    private UnitTest_GameConfiguration m_Configuration;
    private int m_GameCount;

    public bool UnitTestStarted { get; private set; }

    public UnitTest_GameConfiguration Configuration
    {
        get { return m_Configuration; }
    }

    public int GameCount
    {
        get { return m_GameCount; }
    }

    public void UnitTest_Init(UnitTest_GameConfiguration aConfiguration)
    {
        m_Configuration = aConfiguration;
        m_GameCount = 0;
        UnitTestStarted = true;
        UnitTest_StartGame();
    }

    /// <summary>
    /// Sets up a local game with the configured AI seats and expansions and loads it. Fewer than two
    /// seats stops the run. Only owned expansions are added: AddExpansion lets any in while a tutorial is loaded.
    /// </summary>
    public void UnitTest_StartGame()
    {
        List<ECreatePlayerType> players = MakePlayerList();
        if (players.Count < MIN_PLAYERS)
        {
            Debug.LogWarning("UnitTestManager - at least two AI players are needed");
            UnitTest_DirtyStop();
            return;
        }

        CarcGameInfo gameInfo = MonoSingleton<GameManager>.Instance.GameInfo;
        gameInfo.Reset("UnitTestManager");
        gameInfo.IsOnline = false;

        for (int i = 0; i < players.Count; i++)
        {
            gameInfo.AddPlayer(players[i], "AI " + (i + 1) + " (" + players[i] + ")", i, i, i);
        }

        bool random = m_Configuration.m_RandomExpansion;
        List<EGameVersion> owned = MonoSingleton<GameManager>.Instance.GetGameVersionsOwned();
        if ((random ? Random.Range(0, 2) == 1 : m_Configuration.m_UseAbbotExpansion) && owned.Contains(EGameVersion.Abbot))
        {
            gameInfo.AddExpansion(EGameVersion.Abbot);
        }
        if ((random ? Random.Range(0, 2) == 1 : m_Configuration.m_UseRiverExpansion) && owned.Contains(EGameVersion.River))
        {
            gameInfo.AddExpansion(EGameVersion.River);
        }
        if ((random ? Random.Range(0, 2) == 1 : m_Configuration.m_UseInnsNCathExpansion) && owned.Contains(EGameVersion.InnsAndCathedrals))
        {
            gameInfo.AddExpansion(EGameVersion.InnsAndCathedrals);
        }

        gameInfo.CarcGameState.MakeEventVersion();
        gameInfo.CarcGameState.StartColorAssignment();
        gameInfo.CarcGameState.SendStartGame(false);
        MonoSingleton<GameManager>.Instance.LoadGame();
    }

    private List<ECreatePlayerType> MakePlayerList()
    {
        var players = new List<ECreatePlayerType>();
        if (m_Configuration.m_RandomNbPlayer)
        {
            int count = Random.Range(MIN_PLAYERS, MAX_PLAYERS + 1);
            for (int i = 0; i < count; i++)
            {
                players.Add(AI_TYPES[Random.Range(0, AI_TYPES.Length)]);
            }
            return players;
        }

        for (int i = 0; i < m_Configuration.m_AIs.Count && players.Count < MAX_PLAYERS; i++)
        {
            ECreatePlayerType type = m_Configuration.m_AIs[i];
            if (type == ECreatePlayerType.None)
            {
                continue;
            }
            players.Add(m_Configuration.m_RandomAI ? AI_TYPES[Random.Range(0, AI_TYPES.Length)] : type);
        }
        return players;
    }

    /// <summary>
    /// Called by the game flow when a test game has been scored. A looping run that skips the
    /// results starts its next game at once; otherwise the end screens follow.
    /// </summary>
    public void UnitTest_EndGame()
    {
        m_GameCount++;
        Debug.Log("UnitTestManager - game " + m_GameCount + " over");
        if (m_Configuration.m_SkipResult && m_Configuration.m_LoopGame)
        {
            UnitTest_StartGame();
        }
        else
        {
            MonoSingleton<GameManager>.Instance.Game.StartEndOfGameSequence();
        }
    }

    /// <summary>
    /// Called when the end-of-game screens of a test game are done: a looping run starts its next
    /// game, otherwise the run ends.
    /// </summary>
    public void EndOfGameSequenceFinished()
    {
        if (m_Configuration != null && m_Configuration.m_LoopGame)
        {
            UnitTest_StartGame();
        }
        else
        {
            UnitTest_DirtyStop();
        }
    }

    /// <summary>
    /// Ends the run at once, leaving the current game as it is.
    /// </summary>
    public void UnitTest_DirtyStop()
    {
        UnitTestStarted = false;
        m_Configuration = null;
    }
}
