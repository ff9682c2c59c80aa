using allalor.screenmanager;
using UnityEngine;

/// <summary>
/// Runs the base game tutorial of the tutorial scene, a fixed sequence of ETutorialStep. Instance
/// exists only while that scene is loaded, so game code tests it against null to know whether the
/// tutorial is running. The tutorial game starts from InitialState, an event log in the saved game
/// format. Each step shows the text CARC_TUTO_&lt;step&gt; of the Tutorial section; the steps with a
/// button end when it is pressed, the others when the player has done what they ask.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public enum ETutorialStep
    {
        STEP_NONE,
        STEP_INTRO,
        STEP_PLACETILE,
        STEP_ROTATETILE,
        STEP_CONFIRMTILE,
        STEP_PLACEMEEPLE,
        STEP_CONFIRMMEEPLE,
        STEP_SCORING,
        STEP_PLACEMEEPLE2,
        STEP_FREEPLAY,
        STEP_END,
    }

    public static TutorialManager Instance { get; private set; }

    public TutorialPopup m_Popup;
    public string m_InitialState;

    private ETutorialStep m_TutorialStep = ETutorialStep.STEP_NONE;

    private bool m_Started;

    public ETutorialStep TutorialStep
    {
        get { return m_TutorialStep; }
    }

    private void Awake()
    {
        Instance = this;
        MonoSingleton<GenericEventManager>.Instance.AddListener<GAMEFLOW_STATE>(EGlobalEvent.GameFlowStepDone, OnGameFlowStepDone);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnTutorialRotateTile, OnRotateTile);
    }

    private void OnDestroy()
    {
        if (MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<GAMEFLOW_STATE>(EGlobalEvent.GameFlowStepDone, OnGameFlowStepDone);
            MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnTutorialRotateTile, OnRotateTile);
        }
        if (MonoSingleton<ScreenManager>.IsInstantiated)
        {
            MonoSingleton<ScreenManager>.Instance.RemoveScreen(m_Popup);
        }
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// The first step shows once the tutorial game has started; free play ends with the game.
    /// </summary>
    private void Update()
    {
        GameInstance lGame = MonoSingleton<GameManager>.Instance.Game;
        if (lGame == null)
        {
            return;
        }
        if (!m_Started && lGame.GameStarted)
        {
            m_Started = true;
            NextStep();
        }
        else if (m_TutorialStep == ETutorialStep.STEP_FREEPLAY && lGame.EndGameSequenceStarted)
        {
            NextStep();
        }
    }

    public string GetInitialState()
    {
        return m_InitialState;
    }

    /// <summary>
    /// Ends the current step and shows the next one; after the last one the game goes back to the
    /// main menu.
    /// </summary>
    public void NextStep()
    {
        if (m_TutorialStep == ETutorialStep.STEP_END)
        {
            Quit();
            MonoSingleton<GameManager>.Instance.QuitGame(EScreen.MainMenuScreen);
            return;
        }
        ShowStep(m_TutorialStep + 1);
    }

    /// <summary>
    /// The player put the meeple asked for by STEP_PLACEMEEPLE.
    /// </summary>
    public void ConfirmPlaceMeeple()
    {
        if (m_TutorialStep == ETutorialStep.STEP_PLACEMEEPLE)
        {
            NextStep();
        }
    }

    /// <summary>
    /// The player put (or, with false, took back) the meeple of STEP_PLACEMEEPLE2.
    /// </summary>
    public void OnMeeplePlaced2(bool aPlaced)
    {
        ShowText(aPlaced ? ETutorialStep.STEP_CONFIRMMEEPLE : ETutorialStep.STEP_PLACEMEEPLE2, false);
    }

    /// <summary>
    /// Stops the tutorial when the game is left early; nothing of it is kept.
    /// </summary>
    public void Quit()
    {
        m_TutorialStep = ETutorialStep.STEP_NONE;
        if (m_Popup != null)
        {
            m_Popup.HideToolTip();
        }
    }

    /// <summary>
    /// A tap on a spot puts the tile there and opens the meeple choice (ROTATETILE done); cancel
    /// goes back to turning it and confirming it opens the meeple choice again.
    /// </summary>
    private void OnGameFlowStepDone(GAMEFLOW_STATE aState)
    {
        if (aState == GAMEFLOW_STATE.ROTATETILE && (m_TutorialStep == ETutorialStep.STEP_PLACETILE || m_TutorialStep == ETutorialStep.STEP_CONFIRMTILE))
        {
            NextStep();
        }
        else if (aState == GAMEFLOW_STATE.CONFIRMTURN && m_TutorialStep > ETutorialStep.STEP_INTRO && m_TutorialStep < ETutorialStep.STEP_SCORING)
        {
            ShowStep(ETutorialStep.STEP_SCORING);
        }
        else if (aState == GAMEFLOW_STATE.CONFIRMTURN && m_TutorialStep == ETutorialStep.STEP_PLACEMEEPLE2)
        {
            ShowStep(ETutorialStep.STEP_FREEPLAY);
        }
    }

    private void OnRotateTile()
    {
        if (m_TutorialStep == ETutorialStep.STEP_ROTATETILE)
        {
            NextStep();
        }
    }

    private void ShowStep(ETutorialStep aStep)
    {
        m_TutorialStep = aStep;
        ShowText(aStep, aStep == ETutorialStep.STEP_INTRO || aStep == ETutorialStep.STEP_SCORING || aStep == ETutorialStep.STEP_END);
    }

    private void ShowText(ETutorialStep aStep, bool aShowButton)
    {
        if (m_Popup != null)
        {
            m_Popup.ShowText(LocalizationUtil.LocalizeString(ELocalizationSection.Tutorial, "CARC_TUTO_" + aStep.ToString().Substring(5)), aShowButton);
        }
    }
}
