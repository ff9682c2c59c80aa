/*
 * Plays a bounce animation on registered meeples one at a time, driven by a StateMachineGame
 * updated every frame. In IDLE it waits DelayStartBounce seconds. It then bounces each entry of
 * the sorted m_MeeplesToBounce in order, waiting IntervalBounce between entries. After the last
 * entry it returns to IDLE, and the delay starts over. Bird-view changes arrive through a global
 * event and reset the cycle. When the m_MeepleBounce setting is off, the machine goes to
 * NOT_ACTIVE instead. EndGame cancels all bounces and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeepleAnimManager : MonoBehaviour
{
    /// <summary>
    /// On-board meeples, kept without duplicates by the add and remove methods below.
    /// </summary>
    private List<MeepleBounce> m_MeeplesActiveOnBoard = new List<MeepleBounce>();
    /// <summary>
    /// Meeples taking part in the bounce loop. The list holds no duplicates and is re-sorted with
    /// MeepleBounceComparer after every add or remove.
    /// </summary>
    private List<MeepleBounce> m_MeeplesToBounce = new List<MeepleBounce>();

    // StateMachine for Meeple Bounce
    public enum MEEPLE_BOUNCE_STATE
    {
        IDLE,
        START_BOUNCE_LOOP,
        MEEPLE_BOUNCE,
        WAIT_NEXT_BOUNCE,
        END_GAME,
        /// <summary>
        /// Entered instead of IDLE when the bounce setting is off. It has no update handler, so it
        /// stays put until ResetBounce moves it.
        /// </summary>
        NOT_ACTIVE
    }

    private StateMachineGame m_StateMachineBounce;
    /// <summary>
    /// Position in m_MeeplesToBounce of the next meeple to bounce. It is -1 until the first loop
    /// starts.
    /// </summary>
    private int m_IndexMeepleToBounce = -1;

    /// <summary>
    /// Passed to StartBounce and SetBounceIdle, so bounces follow the current camera view.
    /// </summary>
    bool m_IsBirdView;
    private float m_TimerStartBounceLoop;
    private float m_TimerIntervalBounce;

    void Start()
    {
        // Registered in Start and removed in OnDestroy, so bird-view clicks reach SetBirdView
        // while this component lives.
        MonoSingleton<GenericEventManager>.Instance.AddListener<bool>(EGlobalEvent.OnBirdViewClick, SetBirdView);

        m_StateMachineBounce = new StateMachineGame();
        m_StateMachineBounce.LogActive = ApplicationManager.useDebugLog && MonoSingleton<ApplicationManager>.Instance.Configuration.UseDebugLogStateMachine;
        // Every handler is registered before the first SetState. Only IDLE and WAIT_NEXT_BOUNCE
        // have Update handlers; the other states act on entry only.
        m_StateMachineBounce.AddState(MEEPLE_BOUNCE_STATE.IDLE, StateMachineGame.TypeActionState.OnEnter, this.EnterIdle);
        m_StateMachineBounce.AddState(MEEPLE_BOUNCE_STATE.IDLE, StateMachineGame.TypeActionState.Update, this.UpdateIdle);
        m_StateMachineBounce.AddState(MEEPLE_BOUNCE_STATE.IDLE, StateMachineGame.TypeActionState.OnExit, this.ExitIdle);
        m_StateMachineBounce.AddState(MEEPLE_BOUNCE_STATE.START_BOUNCE_LOOP, StateMachineGame.TypeActionState.OnEnter, this.EnterStartBounceLoop);
        m_StateMachineBounce.AddState(MEEPLE_BOUNCE_STATE.MEEPLE_BOUNCE, StateMachineGame.TypeActionState.OnEnter, this.EnterMeepleBounce);
        m_StateMachineBounce.AddState(MEEPLE_BOUNCE_STATE.WAIT_NEXT_BOUNCE, StateMachineGame.TypeActionState.OnEnter, this.EnterWaitNextBounce);
        m_StateMachineBounce.AddState(MEEPLE_BOUNCE_STATE.WAIT_NEXT_BOUNCE, StateMachineGame.TypeActionState.Update, this.UpdateWaitNextBounce);
        m_StateMachineBounce.AddState(MEEPLE_BOUNCE_STATE.WAIT_NEXT_BOUNCE, StateMachineGame.TypeActionState.OnExit, this.ExitWaitNextBounce);
        m_StateMachineBounce.AddState(MEEPLE_BOUNCE_STATE.END_GAME, StateMachineGame.TypeActionState.OnEnter, this.EnterEndGame);
        m_StateMachineBounce.AddState(MEEPLE_BOUNCE_STATE.NOT_ACTIVE, StateMachineGame.TypeActionState.OnEnter, this.EnterNotActive);

        // The initial state follows the saved bounce setting.
        if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_MeepleBounce)
        {
            m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.IDLE);
        }
        else
        {
            m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.NOT_ACTIVE);
        }
    }

    void OnDestroy()
    {
        if (MonoSingleton<GenericEventManager>.IsInstantiated)
        {
            MonoSingleton<GenericEventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnBirdViewClick, SetBirdView);
        }
    }

    void Update()
    {
        // Guarded because the machine is only created in Start.
        if (m_StateMachineBounce != null)
        {
            m_StateMachineBounce.SMUpdate();
        }
    }

    #region StateMachine Meeple Bounce

    void EnterIdle()
    {
        m_TimerStartBounceLoop = 0f;
    }

    void UpdateIdle()
    {
        // Accumulates frame time. The first frame where the total exceeds DelayStartBounce starts
        // the loop.
        m_TimerStartBounceLoop += Time.deltaTime;

        if (m_TimerStartBounceLoop > MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.DelayStartBounce)
        {
            m_TimerStartBounceLoop = 0f;
            m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.START_BOUNCE_LOOP);
        }
    }

    void ExitIdle()
    {
        m_TimerStartBounceLoop = 0f;
    }

    void EnterStartBounceLoop()
    {
        // An empty list sends the machine straight back to IDLE, whose entry resets the delay
        // timer.
        if (m_MeeplesToBounce.Count <= 0)
        {
            m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.IDLE);
        }
        else
        {
            m_IndexMeepleToBounce = 0;
            m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.MEEPLE_BOUNCE);
        }
    }

    void EnterMeepleBounce()
    {
        if (m_MeeplesToBounce.Count <= 0)
        {
            m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.IDLE);
            return;
        }

        // The list can shrink while waiting, so the index is clamped into range. For example,
        // index 4 with three entries becomes 2. The empty check above keeps Count - 1 at least 0.
        m_IndexMeepleToBounce = Mathf.Max(m_IndexMeepleToBounce, 0);
        m_IndexMeepleToBounce = Mathf.Min(m_IndexMeepleToBounce, m_MeeplesToBounce.Count - 1);

        if (m_MeeplesToBounce[m_IndexMeepleToBounce] != null)
        {
            m_MeeplesToBounce[m_IndexMeepleToBounce].StartBounce(m_IsBirdView);
        }
        else
        {
            m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.IDLE);

            if (ApplicationManager.useDebugLog)
            {
                Debug.LogError("MeepleAnimManager::EnterMeepleBounce index " + m_IndexMeepleToBounce + " of m_MeeplesToBounce is null");
            }
        }        
        
        // With three meeples the order is: bounce 0, wait, bounce 1, wait, bounce 2. The index
        // then reaches 3, equal to Count, so the machine returns to IDLE.
        m_IndexMeepleToBounce++;

        if (m_MeeplesToBounce.Count <= m_IndexMeepleToBounce)
        {
            m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.IDLE);
        }
        else
        {
            m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.WAIT_NEXT_BOUNCE);
        }
    }

    void EnterWaitNextBounce()
    {
        m_TimerIntervalBounce = 0f;
    }

    void UpdateWaitNextBounce()
    {
        m_TimerIntervalBounce += Time.deltaTime;

        // Waits longer than IntervalBounce before bouncing the next meeple.
        if (m_TimerIntervalBounce > MonoSingleton<ApplicationManager>.Instance.Configuration.MeepleAnimationConfig.IntervalBounce)
        {
            m_TimerIntervalBounce = 0f;
            m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.MEEPLE_BOUNCE);
        }
    }

    void ExitWaitNextBounce()
    {
        m_TimerIntervalBounce = 0f;
    }

    void EnterEndGame()
    {
        // Cancelled before clearing, so every meeple still in the list receives CancelBounce.
        CancelAllBounce();
        CleanMeepleToBounceList();
    }

    void EnterNotActive()
    {
        m_TimerStartBounceLoop = 0f;
    }

    void SortMeepleBounceList()
    {
        MeepleBounceComparer myMeepleBounceComparer = new MeepleBounceComparer();
        // Sorted across the whole list. Order follows the comparer, not insertion, so adding or
        // removing during a loop can change which meeple the current index points to.
        m_MeeplesToBounce.Sort(0, m_MeeplesToBounce.Count, myMeepleBounceComparer);
    }

    #endregion

    #region External methods

    public void SetBirdView(bool aIsBirdView)
    {
        // Only a real change of view resets the bounce cycle.
        if (aIsBirdView != m_IsBirdView)
        {
            m_IsBirdView = aIsBirdView;
            ResetBounce();
        }
    }

    public void ResetBounce()
    {
        // Outside IDLE, all bounces are cancelled and the machine restarts from IDLE or
        // NOT_ACTIVE, re-reading the setting. This also moves it out of END_GAME or NOT_ACTIVE.
        // Inside IDLE, only the delay timer restarts.
        if ((MEEPLE_BOUNCE_STATE)m_StateMachineBounce.CurrentState != MEEPLE_BOUNCE_STATE.IDLE)
        {
            CancelAllBounce();

            if (MonoSingleton<IglooSaveGameManager>.Instance.DataSettings.m_MeepleBounce)
            {
                m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.IDLE);
            }
            else
            {
                m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.NOT_ACTIVE);
            }     
        }
        else
        {
            m_TimerStartBounceLoop = 0f;
        }
    }

    void CancelAllBounce()
    {
        for (int i = 0; i < m_MeeplesToBounce.Count; ++i)
        {
            // Null entries are skipped, and they are logged only when debug logging is on.
            if (m_MeeplesToBounce[i] != null)
            {
                m_MeeplesToBounce[i].CancelBounce();
            }
            else if (ApplicationManager.useDebugLog)
            {
                Debug.LogError("MeepleAnimManager::CancelAllBounce index " + i + " of m_MeeplesToBounce is null");
            }
        }
    }

    public void AddMeepleOnBoard(MeepleBounce aMeeple)
    {
        // Contains is a linear scan, so each add or remove costs time in proportion to the list
        // size.
        if (!m_MeeplesActiveOnBoard.Contains(aMeeple))
        {
            m_MeeplesActiveOnBoard.Add(aMeeple);
        }
        else if (ApplicationManager.useDebugLog)
        {
            Debug.Log("MeepleAnimManager::AddMeepleOnBoard already contain " + aMeeple.name);
        }
    }

    public void RemoveMeepleOnBoard(MeepleBounce aMeeple)
    {
        if (m_MeeplesActiveOnBoard.Contains(aMeeple))
        {
            m_MeeplesActiveOnBoard.Remove(aMeeple);
        }
        else if (ApplicationManager.useDebugLog)
        {
            Debug.Log("MeepleAnimManager::RemoveMeepleOnBoard no contain " + aMeeple.name);
        }
    }

    /// <summary>
    /// Empties only the on-board list; the bounce list is untouched.
    /// </summary>
    public void CleanMeepleToOnBoardt()
    {
        m_MeeplesActiveOnBoard.Clear();
    }

    /// <summary>
    /// A new entry triggers a full re-sort. A duplicate is only logged and reads aMeeple.name.
    /// </summary>
    public void AddMeepleToBounceList(MeepleBounce aMeeple)
    {
        if (!m_MeeplesToBounce.Contains(aMeeple))
        {
            m_MeeplesToBounce.Add(aMeeple);
            SortMeepleBounceList();
        }
        else if (ApplicationManager.useDebugLog)
        {
            Debug.Log("MeepleAnimManager::AddMeepleToBounceList already contain " + aMeeple.name);
        }
    }

    public void RemoveMeepleToBounceList(MeepleBounce aMeeple)
    {
        if (m_MeeplesToBounce.Contains(aMeeple))
        {
            // The list is re-sorted after removal so index order stays consistent with the
            // comparer.
            m_MeeplesToBounce.Remove(aMeeple);
            SortMeepleBounceList();
        }
        else if (ApplicationManager.useDebugLog)
        {
            Debug.Log("MeepleAnimManager::RemoveMeepleToBounceList no contain " + aMeeple.name);
        }
    }

    public void CleanMeepleToBounceList()
    {
        m_MeeplesToBounce.Clear();
    }

    public void EndGame()
    {
        // END_GAME has no update handler. The machine stays there until ResetBounce, for example
        // from a bird-view change, restarts it with an empty list.
        m_StateMachineBounce.SetState(MEEPLE_BOUNCE_STATE.END_GAME);
    }

    public void SetActiveAnimator(MeepleBounce aMeeple, bool aActive)
    {
        // Does nothing for a meeple without an Animator component.
        if (aMeeple.GetComponent<Animator>() != null)
        {
            aMeeple.GetComponent<Animator>().enabled = aActive;
        }
    }

    public void SetBounceIdle(MeepleBounce aMeeple, bool aActive)
    {
        if (aMeeple.GetComponent<Animator>() != null)
        {
            // Forwarded with the current bird-view flag, but only when the meeple has an Animator.
            aMeeple.SetBounceIdle(m_IsBirdView, aActive);
        }
    }

    #endregion
}
