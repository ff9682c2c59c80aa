/*
 * Exposes a target screen and a current screen as inspector fields; its Start and OnDestroy take
 * no action.
 */
using allalor.screenmanager;
using UnityEngine;

public class InternetStatusBehaviour : MonoBehaviour
{
    [SerializeField]
    private EScreen m_TargetScreen;

    [SerializeField]
    private BaseScreen m_CurrentScreen;

    public void Start()
    {
    }

    public void OnDestroy()
    {
    }
}
