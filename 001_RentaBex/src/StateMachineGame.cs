using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A small state machine keyed by the int value of any enum. Each state may have an OnEnter, an
/// Update (run by SMUpdate) and an OnExit action. SetState changes state at once: the OnExit of the
/// current state runs, then the OnEnter of the new one.
/// </summary>
public class StateMachineGame
{
    public enum TypeActionState
    {
        OnEnter,
        Update,
        OnExit,
    }

    private class StateActions
    {
        public Action OnEnter;
        public Action Update;
        public Action OnExit;
    }

    public const int NO_STATE = -1;

    private readonly Dictionary<int, StateActions> m_States = new Dictionary<int, StateActions>();
    private int m_CurrentState = NO_STATE;

    public bool LogActive { get; set; }

    public int CurrentState
    {
        get { return m_CurrentState; }
    }

    public void AddState(Enum aState)
    {
        GetOrCreate(Convert.ToInt32(aState));
    }

    public void AddState(Enum aState, TypeActionState aType, Action aAction)
    {
        StateActions lActions = GetOrCreate(Convert.ToInt32(aState));
        switch (aType)
        {
            case TypeActionState.OnEnter:
                lActions.OnEnter += aAction;
                break;
            case TypeActionState.Update:
                lActions.Update += aAction;
                break;
            case TypeActionState.OnExit:
                lActions.OnExit += aAction;
                break;
        }
    }

    public bool CompareState(Enum aState)
    {
        return m_CurrentState == Convert.ToInt32(aState);
    }

    public void SetState(Enum aState)
    {
        SetState(Convert.ToInt32(aState), false);
    }

    /// <summary>
    /// Leaves the current state and enters aState. Setting the state the machine is already in
    /// does nothing unless aForce is true.
    /// </summary>
    public void SetState(int aState, bool aForce = false)
    {
        if (aState == m_CurrentState && !aForce)
        {
            return;
        }

        StateActions lActions;
        if (m_CurrentState != NO_STATE && m_States.TryGetValue(m_CurrentState, out lActions) && lActions.OnExit != null)
        {
            lActions.OnExit();
        }

        if (LogActive)
        {
            Debug.Log("StateMachineGame: " + m_CurrentState + " -> " + aState);
        }

        m_CurrentState = aState;
        if (m_States.TryGetValue(aState, out lActions) && lActions.OnEnter != null)
        {
            lActions.OnEnter();
        }
    }

    public void SMUpdate()
    {
        StateActions lActions;
        if (m_CurrentState != NO_STATE && m_States.TryGetValue(m_CurrentState, out lActions) && lActions.Update != null)
        {
            lActions.Update();
        }
    }

    private StateActions GetOrCreate(int aState)
    {
        StateActions lActions;
        if (!m_States.TryGetValue(aState, out lActions))
        {
            lActions = new StateActions();
            m_States.Add(aState, lActions);
        }
        return lActions;
    }
}
