/*
 * Runs the player selection step of game creation, between the main menu and expansion selection.
 * It listens to the PlayerSelection count so Next is enabled only for two or more players. Leaving
 * in either direction clears the players in GameInfo, and going forward then re-adds the selected
 * ones, so GameInfo holds exactly the current selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerSelectionScreen : GameCreationBaseScreen 
{
    [SerializeField]
    private PlayerSelection m_PlayerSelection;

    [SerializeField]
    private Button m_NextButton;

    #region MonoBehaviour METHODS
    protected override void Awake()
    {
        base.Awake();
        
        m_PreviousScreen = EScreen.MainMenuScreen;
        m_NextScreen = EScreen.ExpansionSelectionScreen;

        // Subscribed in Awake, before Start initializes the selection, so a count change raised
        // during Initialize would already reach the Next button. OnDestroy removes the
        // subscription.
        m_PlayerSelection.OnPlayerCountChange += OnPlayerCountChange;
    }

    protected override void Start()
    {
        base.Start();

        m_PlayerSelection.Initialize(m_InitInfo.IsOnlineGame, m_InitInfo.IsPrivateGame, true);
    }
    #endregion

    #region IDisposable
    protected override void OnDestroy()
    {
        if (m_PlayerSelection != null)
        {
            m_PlayerSelection.OnPlayerCountChange -= OnPlayerCountChange;
        }

        base.OnDestroy();
    }
    #endregion

    protected override void OnNavigatePreviousScreen()
    {
        base.OnNavigatePreviousScreen();
        // Going back discards any players already written to GameInfo.
        MonoSingleton<GameManager>.Instance.GameInfo.RemoveAllPlayer();
    }

    protected override void OnNavigateNextScreen()
    {
        base.OnNavigateNextScreen();
        // Clearing before adding keeps entries from an earlier pass from being duplicated.
        MonoSingleton<GameManager>.Instance.GameInfo.RemoveAllPlayer();
        m_PlayerSelection.AddPlayersToGameInfo();
    }

    private void OnPlayerCountChange(int aPlayerCount)
    {
        // For example, a count of 1 disables Next and 2 enables it.
        m_NextButton.interactable = aPlayerCount >= 2;
    }

    protected override void SaveGamePrefs()
    {
        base.SaveGamePrefs();
        m_PlayerSelection.SaveGamePrefs();
    }
}
