/*
 * Opens a panel by activating its GameObject, and closes it by playing an out-animation whose
 * animation event later deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;


public class PanelController : MonoBehaviour 
{
    [SerializeField]
    private Animator m_PanelAnimation;
    [SerializeField]
    private string m_OutAnimation;

    public void ClosePanel()
    {
        // If the animator is missing or not initialized, nothing happens and the panel stays open.
        if (m_PanelAnimation != null && m_PanelAnimation.isInitialized)
        {
            m_PanelAnimation.SetTrigger(m_OutAnimation);
        }
    }

    /// <summary>
    /// Called from the out-animation's event; this is the only place the panel is hidden.
    /// </summary>
    public void OnPanelClosedAnimationEvent()
    {
        gameObject.SetActive(false);
    }

    public void OpenPanel()
    {
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A panel that is still playing its close animation counts as open.
    /// </summary>
    public bool IsOpen()
    {
        return gameObject.activeInHierarchy;
    }
}
