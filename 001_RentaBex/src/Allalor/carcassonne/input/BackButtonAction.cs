/*
 * Lets a back-button press run an inspector-assigned UnityEvent instead of clicking a button,
 * registering with the input manager through the base Start and answering the manager's back-press
 * calls.
 */
using UnityEngine;
using UnityEngine.Events;

namespace allalor.carcassonne.input
{
    public class BackButtonAction : BackButtonHandler
    {
        public UnityEvent m_Action;

        protected override void Start()
        {
            if (ApplicationManager.useDebugLog) { Debug.Log("BackButtonAction::Start " + name); }
            base.Start();

            // After Start this is non-null, so a back press invokes the event and reports it
            // handled.
            if (m_Action == null)
            {
                m_Action = new UnityEvent();
            }
        }

        public override bool OnBackButtonPressed()
        {
            if (ApplicationManager.useDebugLog) { Debug.Log("BackButtonAction::OnBackButtonPressed " + name); }

            if (m_Action != null)
            {
                m_Action.Invoke();
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
