using UnityEngine;

/// <summary>
/// Runs the base game tutorial of the tutorial scene, a fixed sequence of ETutorialStep. Instance
/// exists only while that scene is loaded, so game code tests it against null to know whether the
/// tutorial is running. The tutorial game starts from InitialState, an event log in the saved game
/// format.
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

    public ETutorialStep TutorialStep
    {
        get { return m_TutorialStep; }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public string GetInitialState()
    {
        return m_InitialState;
    }

    /// <summary>
    /// Ends the current step and shows the next one.
    /// </summary>
    public void NextStep()
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// The player put the meeple asked for by STEP_PLACEMEEPLE.
    /// </summary>
    public void ConfirmPlaceMeeple()
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// The player put (or, with false, took back) the meeple of STEP_PLACEMEEPLE2.
    /// </summary>
    public void OnMeeplePlaced2(bool aPlaced)
    {
        throw new System.NotImplementedException();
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
}
