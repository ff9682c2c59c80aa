/*
 * Registers with the InputManager singleton on Start and unregisters on destroy; when the manager
 * forwards a back press, it clicks the attached Button if that button can currently be clicked.
 * Subclasses override OnBackButtonPressed to respond differently.
 */
using UnityEngine;
using UnityEngine.UI;

namespace allalor.carcassonne.input
{
    public class BackButtonHandler : MonoBehaviour
    {
        public Button m_Button;

        protected virtual void Start()
        {
            // register this instance with the input manager
            InputManager.Instance.AddBackButtonHandler(this);
        }

        protected virtual void OnDestroy()
        {
            // Checked first so teardown only touches the manager while it exists.
            if (InputManager.IsInstantiated)
            {
                InputManager.Instance.RemoveBackButtonHandler(this);
            }
        }

        public virtual bool OnBackButtonPressed()
        {
            if (ApplicationManager.useDebugLog) { Debug.Log("BackButtonHandler::OnBackButtonPressed " + name); }

            if (m_Button == null)
            {
                m_Button = gameObject.GetComponent<Button>();
            }

            if (m_Button == null)
            {
                return false;
            }

            if (m_Button.isActiveAndEnabled &&
                m_Button.onClick != null &&
                m_Button.interactable &&
                m_Button.IsInteractable())
            {
                m_Button.onClick.Invoke();
            }

            // Returns true whenever a Button exists, even if it was not clickable, so the press
            // counts as handled; false only when none is found.
            return true;
        }
    }
}
