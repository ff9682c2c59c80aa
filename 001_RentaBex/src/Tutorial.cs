using System.Collections.Generic;
using LorvaTor.TutorialModule;
using UnityEngine;

/// <summary>
/// An expansion tutorial: the game it starts from (an event log, as in saved games, plus the tiles
/// already laid) and its steps, run in order by LHTutorialManager.
/// </summary>
public class Tutorial : ScriptableObject
{
    public EGameVersion GameVersion;
    public string InitialState;
    public List<InitialTileSetup> InitialTilesSetupList = new List<InitialTileSetup>();
    public List<LHTutorialStep> Steps = new List<LHTutorialStep>();

    private int m_CurrentStepIndex = -1;

    public bool IsPaused { get; set; }

    public bool TutorialIsOngoing { get; private set; }

    public int CurrentStepIndex
    {
        get { return m_CurrentStepIndex; }
    }

    public LHTutorialStep CurrentStep
    {
        get { return GetStep(m_CurrentStepIndex); }
    }

    public LHTutorialStep NextStep
    {
        get { return GetStep(m_CurrentStepIndex + 1); }
    }

    public string GetInitialState()
    {
        return InitialState;
    }

    public void Begin()
    {
        IsPaused = false;
        TutorialIsOngoing = true;
        m_CurrentStepIndex = -1;
        GoToNextStep();
    }

    /// <summary>
    /// Ends the current step and starts the next one; past the last step the tutorial is over.
    /// </summary>
    public void GoToNextStep()
    {
        if (CurrentStep != null)
        {
            CurrentStep.End();
        }

        if (m_CurrentStepIndex + 1 >= Steps.Count)
        {
            TutorialIsOngoing = false;
            return;
        }

        m_CurrentStepIndex++;
        CurrentStep.Begin();
    }

    public void End()
    {
        if (TutorialIsOngoing && CurrentStep != null)
        {
            CurrentStep.End();
        }
        TutorialIsOngoing = false;
        IsPaused = false;
    }

    private LHTutorialStep GetStep(int aIndex)
    {
        if (aIndex < 0 || aIndex >= Steps.Count)
        {
            return null;
        }
        return Steps[aIndex];
    }
}
