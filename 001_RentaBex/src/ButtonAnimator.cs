using UnityEngine;

/// <summary>
/// A button with a selected state (language, colour choices); the state drives its animator.
/// </summary>
public class ButtonAnimator : MonoBehaviour
{
    private const string SELECTED_PARAMETER = "Selected";

    private bool m_Selected;

    public bool Selected
    {
        get { return m_Selected; }
        set
        {
            m_Selected = value;
            Animator vAnimator = GetComponent<Animator>();
            if (vAnimator != null)
            {
                vAnimator.SetBool(SELECTED_PARAMETER, value);
            }
        }
    }
}
