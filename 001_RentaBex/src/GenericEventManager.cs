/*
 * Keeps a list of listener delegates for each event and calls them by reflection. Each loosely
 * typed argument is converted to the type of the listener's parameter. DispatchAsync puts the
 * event in a queue under m_PendingLock, and Update empties that queue on the main thread, sending
 * each entry through the same Dispatch path. When one listener throws, the exception is logged and
 * the listeners after it still run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Application-wide events keyed by EGlobalEvent. Listeners take 0, 1 or 2 arguments; Dispatch
/// calls them at once, DispatchAsync (safe from any thread) on the next frame.
/// </summary>
public class GenericEventManager : MonoSingleton<GenericEventManager>
{
    /// <summary>
    /// One queued dispatch: the event and the argument array exactly as passed, held until Update
    /// hands them to Dispatch.
    /// </summary>
    private struct PendingEvent
    {
        public EGlobalEvent m_Event;
        public object[] m_Args;
    }

    /// <summary>
    /// A list is created on the first AddListener for an event and stays after its last listener is
    /// removed. A delegate added twice is held twice and called twice.
    /// </summary>
    private readonly Dictionary<EGlobalEvent, List<Delegate>> m_Listeners = new Dictionary<EGlobalEvent, List<Delegate>>();
    private readonly Queue<PendingEvent> m_PendingEvents = new Queue<PendingEvent>();
    /// <summary>
    /// This lock guards only m_PendingEvents; m_Listeners is used without it.
    /// </summary>
    private readonly object m_PendingLock = new object();

    public bool HasPendingAsyncEvents
    {
        get
        {
            lock (m_PendingLock)
            {
                return m_PendingEvents.Count > 0;
            }
        }
    }

    #region Listeners

    public void AddListener(EGlobalEvent aEvent, Action aListener)
    {
        AddDelegate(aEvent, aListener);
    }

    public void AddListener<T>(EGlobalEvent aEvent, Action<T> aListener)
    {
        AddDelegate(aEvent, aListener);
    }

    public void AddListener<T1, T2>(EGlobalEvent aEvent, Action<T1, T2> aListener)
    {
        AddDelegate(aEvent, aListener);
    }

    public void RemoveListener(EGlobalEvent aEvent, Action aListener)
    {
        RemoveDelegate(aEvent, aListener);
    }

    public void RemoveListener<T>(EGlobalEvent aEvent, Action<T> aListener)
    {
        RemoveDelegate(aEvent, aListener);
    }

    public void RemoveListener<T1, T2>(EGlobalEvent aEvent, Action<T1, T2> aListener)
    {
        RemoveDelegate(aEvent, aListener);
    }

    private void AddDelegate(EGlobalEvent aEvent, Delegate aListener)
    {
        if (aListener == null)
        {
            return;
        }
        List<Delegate> vList;
        if (!m_Listeners.TryGetValue(aEvent, out vList))
        {
            vList = new List<Delegate>();
            m_Listeners.Add(aEvent, vList);
        }
        vList.Add(aListener);
    }

    private void RemoveDelegate(EGlobalEvent aEvent, Delegate aListener)
    {
        List<Delegate> vList;
        if (aListener != null && m_Listeners.TryGetValue(aEvent, out vList))
        {
            // List.Remove drops only the first equal delegate, so a listener added twice must be
            // removed twice.
            vList.Remove(aListener);
        }
    }

    #endregion

    #region Dispatch

    /// <summary>
    /// Calls every listener of aEvent now, in the order they were added.
    /// </summary>
    public void Dispatch(EGlobalEvent aEvent, params object[] aArgs)
    {
        List<Delegate> vList;
        if (!m_Listeners.TryGetValue(aEvent, out vList) || vList.Count == 0)
        {
            return;
        }

        // Because the loop runs over a copy, listeners added or removed during the loop are only
        // seen by the next Dispatch.
        Delegate[] vListeners = vList.ToArray();
        for (int i = 0; i < vListeners.Length; i++)
        {
            try
            {
                Invoke(vListeners[i], aArgs);
            }
            catch (TargetInvocationException vException)
            {
                // DynamicInvoke wraps a listener's exception in TargetInvocationException. The
                // inner exception is logged and the loop goes on to the next listener.
                Debug.LogException(vException.InnerException ?? vException);
            }
        }
    }

    /// <summary>
    /// Queues aEvent; it is dispatched on the main thread on the next Update.
    /// </summary>
    public void DispatchAsync(EGlobalEvent aEvent, params object[] aArgs)
    {
        lock (m_PendingLock)
        {
            m_PendingEvents.Enqueue(new PendingEvent() { m_Event = aEvent, m_Args = aArgs });
        }
    }

    private void Update()
    {
        // The lock is held only while dequeuing, so a listener may call DispatchAsync. Events
        // queued during this loop still run in this same Update, because the loop stops only once
        // the queue is empty.
        while (true)
        {
            PendingEvent vEvent;
            lock (m_PendingLock)
            {
                if (m_PendingEvents.Count == 0)
                {
                    break;
                }
                vEvent = m_PendingEvents.Dequeue();
            }
            Dispatch(vEvent.m_Event, vEvent.m_Args);
        }
    }

    private static void Invoke(Delegate aListener, object[] aArgs)
    {
        // The parameters of the delegate type's Invoke method give the arity. For example,
        // Action<int, string> has two parameters.
        ParameterInfo[] vParameters = aListener.GetType().GetMethod("Invoke").GetParameters();
        object[] vArgs = new object[vParameters.Length];
        for (int i = 0; i < vParameters.Length; i++)
        {
            // A missing argument becomes null, and extra arguments are ignored. For example,
            // Dispatch(e) to an Action<int> passes null here, which ConvertArgument turns into 0.
            object vArg = (aArgs != null && i < aArgs.Length) ? aArgs[i] : null;
            vArgs[i] = ConvertArgument(vArg, vParameters[i].ParameterType);
        }
        aListener.DynamicInvoke(vArgs);
    }

    private static object ConvertArgument(object aArg, Type aType)
    {
        if (aArg == null)
        {
            // For a value-type parameter, null becomes its default value: 0, false, or the enum
            // value 0.
            return aType.IsValueType ? Activator.CreateInstance(aType) : null;
        }
        if (aType.IsInstanceOfType(aArg))
        {
            return aArg;
        }
        if (aType.IsEnum)
        {
            // This takes an integral value. For example, 2 for an enum parameter becomes the
            // member whose value is 2.
            return Enum.ToObject(aType, aArg);
        }
        if (aArg is IConvertible && typeof(IConvertible).IsAssignableFrom(aType))
        {
            // Convert rounds rather than truncates, so 3.7f for an int parameter becomes 4.
            return Convert.ChangeType(aArg, aType);
        }
        // The argument is passed as it is. If it doesn't fit, DynamicInvoke throws
        // ArgumentException, which the catch in Dispatch does not take.
        return aArg;
    }

    #endregion
}
