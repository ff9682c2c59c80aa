/*
 * Drives a panel animator and a row of progress elements that show dragon movement.
 * m_ActiveElementIndex marks the last activated element. IncrementProgress and SetProgress move it
 * forward, Reset rewinds it, and TriggerDragonCannotMove disables every element after it. Each
 * public action starts a coroutine that waits a fixed cached delay and then invokes the optional
 * callback, so callers chain steps through aOnComplete.
 */
using System.Collections;
using UnityEngine;

public class HudDragonProgress : MonoBehaviour
{
    private const string FLOAT_ANIM_SPEED = "FloatAnimationSpeed";

    private const string BOOL_ANIM_DRAGON_MOVEMENT_PROGRESS = "Bool_Anim_DragonMovementProgress";
    private const string TRIGGER_ANIM_DRAGON_CANNOT_MOVE = "Trigger_Anim_DragonCannotMove";

    [SerializeField]
    private Animator m_ProgressAnimator;

    [SerializeField]
    private HudDragonProgressElement[] m_ProgressElements;

    public bool IsPanelShowing { get; private set; }

    /// <summary>
    /// Each duration is wrapped once in Awake, and the WaitForSeconds objects are reused by every
    /// coroutine run.
    /// </summary>
    private const float m_SecondsToWaitUntilProgressElementsDisable = 2f;
    private WaitForSeconds m_WaitUntilProgressElementsDisable;
    private const float m_SecondsToWaitUntilPanelHiddenOrShown = 1f;
    private WaitForSeconds m_WaitUntilProgressHiddenOrShown;
    private const float m_SecondsToWaitUntilProgressElementActive = 0.25f;
    private WaitForSeconds m_WaitUntilProgressElementActive;

    /// <summary>
    /// -1 means no element is active yet, so the next increment activates element 0.
    /// </summary>
    private int m_ActiveElementIndex = -1;

    public void Awake()
    {
        m_WaitUntilProgressElementsDisable = new WaitForSeconds(m_SecondsToWaitUntilProgressElementsDisable);
        m_WaitUntilProgressHiddenOrShown = new WaitForSeconds(m_SecondsToWaitUntilPanelHiddenOrShown);
        m_WaitUntilProgressElementActive = new WaitForSeconds(m_SecondsToWaitUntilProgressElementActive);
    }

    public void Reset()
    {
        m_ActiveElementIndex = -1;
        foreach (HudDragonProgressElement element in m_ProgressElements)
        {
            element.TriggerInactive();
        }
    }

    public void OnEnable()
    {
        // The animation speed from the save settings is re-applied each time the panel is enabled.
        m_ProgressAnimator.SetFloat(FLOAT_ANIM_SPEED, MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.AnimationSpeedFactor);
    }

    public void ShowDragonMovementProgress(bool aShow, System.Action aOnComplete = null)
    {
        // Set at once, before the show or hide animation finishes. The callback comes one second
        // later in either direction.
        IsPanelShowing = aShow;

        m_ProgressAnimator.SetBool(BOOL_ANIM_DRAGON_MOVEMENT_PROGRESS, aShow);
        StartCoroutine(ShowDragonMovementProgressCoroutine(aOnComplete));
    }

    private IEnumerator ShowDragonMovementProgressCoroutine(System.Action aOnComplete = null)
    {
        yield return m_WaitUntilProgressHiddenOrShown;

        aOnComplete.SafeInvoke();
    }

    public void TriggerDragonCannotMove(System.Action aOnComplete = null)
    {
        StartCoroutine(DragonCannotMoveCoroutine(aOnComplete));
    }

    private IEnumerator DragonCannotMoveCoroutine(System.Action aOnComplete = null)
    {
        // Disables every element after the active index, or all of them when the index is -1. It
        // then waits two seconds, fires the trigger, and waits one more second before the
        // callback.
        for (int i = m_ActiveElementIndex + 1; i < m_ProgressElements.Length; i++)
        {
            m_ProgressElements[i].TriggerDisabled();
        }

        yield return m_WaitUntilProgressElementsDisable;

        m_ProgressAnimator.SetTrigger(TRIGGER_ANIM_DRAGON_CANNOT_MOVE);

        yield return m_WaitUntilProgressHiddenOrShown;

        aOnComplete.SafeInvoke();
    }

    public void IncrementProgress(System.Action aOnComplete = null)
    {
        // Pre-increments, so the number of calls since Reset must stay below the element count to
        // keep the index inside the array.
        ++m_ActiveElementIndex;

        m_ProgressElements[m_ActiveElementIndex].TriggerActive();

        StartCoroutine(IncrementProgressCoroutine(aOnComplete));
    }

    private IEnumerator IncrementProgressCoroutine(System.Action aOnComplete = null)
    {
        yield return m_WaitUntilProgressElementActive;

        aOnComplete.SafeInvoke();
    }

    public void SetProgress(int aTurnCount)
    {
        // Catches up to element aTurnCount inclusive and never moves backward. Example: with index
        // 1 and aTurnCount 3, elements 2 and 3 are activated, each with no callback.
        for (int i = m_ActiveElementIndex + 1; i <= aTurnCount; i++)
        {
            IncrementProgress();
        }
    }

    public void SetGlowOnCurrentProgressElement(bool aCurrent)
    {
        // Requires at least one element to be active, meaning an index of 0 or more.
        m_ProgressElements[m_ActiveElementIndex].SetCurrent(aCurrent);
    }
}
