/*
 * Once StartTutorial has run, a step moves on in one of two ways: Update polls a step without a
 * button until all its dependencies verify, or a click on the popup advances it. Both paths go
 * through GoToNextStep, which either ends the tutorial and leaves for the main menu or shows the
 * new step. StartTutorial needs Awake to have found a tutorial, because it calls Begin on it
 * directly.
 */
using System.Collections.Generic;
using allalor.screenmanager;
using UnityEngine;

namespace LorvaTor.TutorialModule
{
    /// <summary>
    /// Runs the expansion tutorial of the tutorial scene. Instance exists only while that scene is
    /// loaded, so game code tests it against null to know whether a tutorial is running. The
    /// tutorial played is the one of GameManager.CurrentTutorialGameVersion; each step's text is
    /// shown in m_Popup and the step ends when its dependencies are satisfied or its button is
    /// pressed. After the last step the game goes back to the main menu.
    /// </summary>
    public class LHTutorialManager : MonoBehaviour
    {
        public static LHTutorialManager Instance { get; private set; }

        public List<Tutorial> m_Tutorials = new List<Tutorial>();
        public TutorialPopup m_Popup;

        private Tutorial m_CurrentTutorial;

        public Tutorial CurrentTutorial
        {
            get { return m_CurrentTutorial; }
        }

        private void Awake()
        {
            // Instance is set before the search, so it is non-null even when no tutorial matches;
            // the first non-null match in list order wins.
            Instance = this;
            EGameVersion version = MonoSingleton<GameManager>.Instance.CurrentTutorialGameVersion;
            for (int i = 0; i < m_Tutorials.Count; i++)
            {
                if (m_Tutorials[i] != null && m_Tutorials[i].GameVersion == version)
                {
                    m_CurrentTutorial = m_Tutorials[i];
                    break;
                }
            }
            if (m_CurrentTutorial == null)
            {
                Debug.LogError("LHTutorialManager - no tutorial for " + version);
            }
        }

        private void OnDestroy()
        {
            if (m_Popup != null)
            {
                m_Popup.OnTooltipClicked -= OnStepButton;
            }
            // The guard keeps teardown from creating a ScreenManager, since MonoSingleton.Instance
            // builds one when none exists.
            if (MonoSingleton<ScreenManager>.IsInstantiated)
            {
                MonoSingleton<ScreenManager>.Instance.RemoveScreen(m_Popup);
            }
            // Only cleared if still this object, so a newer manager's Instance is kept.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            if (m_CurrentTutorial == null || !m_CurrentTutorial.TutorialIsOngoing || m_CurrentTutorial.IsPaused)
            {
                return;
            }

            LHTutorialStep step = m_CurrentTutorial.CurrentStep;
            // IsSatisfied returns true on an empty list, so the Count check stops a step with no
            // dependencies from advancing on its first frame; steps with a button wait for the
            // click instead.
            if (step != null && !step.ShowButton && step.Dependencies.Count > 0 && step.IsSatisfied())
            {
                GoToNextStep();
            }
        }

        public void StartTutorial()
        {
            if (m_Popup != null)
            {
                // Removing before adding leaves exactly one subscription if StartTutorial is
                // called twice.
                m_Popup.OnTooltipClicked -= OnStepButton;
                m_Popup.OnTooltipClicked += OnStepButton;
            }
            m_CurrentTutorial.Begin();
            ShowCurrentStep();
        }

        public void EndTutorial()
        {
            if (m_CurrentTutorial != null)
            {
                m_CurrentTutorial.End();
            }
            if (m_Popup != null)
            {
                m_Popup.OnTooltipClicked -= OnStepButton;
                m_Popup.HideToolTip();
            }
        }

        private void OnStepButton()
        {
            if (m_CurrentTutorial != null && m_CurrentTutorial.TutorialIsOngoing && !m_CurrentTutorial.IsPaused)
            {
                GoToNextStep();
            }
        }

        private void GoToNextStep()
        {
            m_CurrentTutorial.GoToNextStep();
            // Once the last step is passed the tutorial is no longer ongoing, and the game leaves
            // for the main menu.
            if (!m_CurrentTutorial.TutorialIsOngoing)
            {
                EndTutorial();
                MonoSingleton<GameManager>.Instance.QuitGame(EScreen.MainMenuScreen);
                return;
            }
            ShowCurrentStep();
        }

        private void ShowCurrentStep()
        {
            LHTutorialStep step = m_CurrentTutorial.CurrentStep;
            if (m_Popup == null || step == null || !m_CurrentTutorial.TutorialIsOngoing)
            {
                return;
            }

            // A tile step leaves only its own spot on the board, or every spot in free play.
            if (step.PlaceATile)
            {
                step.HideAllAvailableTileConnection();
            }

            // A step without a text key shows no popup.
            if (string.IsNullOrEmpty(step.TextKey))
            {
                m_Popup.HideToolTip();
                return;
            }

            m_Popup.ShowText(LocalizationUtil.LocalizeString(ELocalizationSection.Tutorial, step.TextKey), step.ShowButton);
        }
    }
}
