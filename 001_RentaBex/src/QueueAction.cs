using System;
using System.Collections.Generic;

/// <summary>
/// Runs queued actions one after another: an action gets its argument and a callback to call when
/// it has ended; UpdateQueue starts the next one once the running one has ended.
/// </summary>
public class QueueAction : IDisposable
{
    private struct QueuedAction
    {
        public Action<object, Action> m_Action;
        public object m_Arg;
    }

    private readonly Queue<QueuedAction> m_Actions = new Queue<QueuedAction>();
    private bool m_IsRunning;
    private int m_RunId;

    public bool IsRunning
    {
        get { return m_IsRunning; }
    }

    public int Count
    {
        get { return m_Actions.Count; }
    }

    public void AddAction(Action<object, Action> aAction, object aArg)
    {
        if (aAction == null)
        {
            return;
        }
        QueuedAction lQueued = new QueuedAction();
        lQueued.m_Action = aAction;
        lQueued.m_Arg = aArg;
        m_Actions.Enqueue(lQueued);
    }

    /// <summary> Starts the next action when none is running; call it once per frame. </summary>
    public void UpdateQueue()
    {
        if (m_IsRunning || m_Actions.Count == 0)
        {
            return;
        }
        QueuedAction lQueued = m_Actions.Dequeue();
        m_IsRunning = true;
        int lRunId = ++m_RunId;
        lQueued.m_Action(lQueued.m_Arg, () =>
        {
            if (lRunId == m_RunId)
            {
                m_IsRunning = false;
            }
        });
    }

    /// <summary> Drops the pending actions; the running one is no longer waited for. </summary>
    public void CleanActions()
    {
        m_Actions.Clear();
        m_IsRunning = false;
        m_RunId++;
    }

    public void Dispose()
    {
        CleanActions();
    }
}
