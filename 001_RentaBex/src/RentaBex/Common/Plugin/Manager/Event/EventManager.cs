using System;
using System.Collections.Concurrent;

namespace RentaBex.Common.Plugin.Manager.Event
{
    /// <summary>
    /// Callbacks queued from any thread and run, in order, on the main thread by Update; the
    /// one instance is CoreApplication's, which runs it each frame.
    /// </summary>
    public class EventManager
    {
        public static EventManager Instance
        {
            get { return NordadexNet.Foundation.CoreApplication.Instance.EventManager; }
        }

        private readonly ConcurrentQueue<Action> m_Queue = new ConcurrentQueue<Action>();

        public bool HasQueuedEvents
        {
            get { return !m_Queue.IsEmpty; }
        }

        /// <summary>A null action is ignored.</summary>
        public void QueueEvent(Action action)
        {
            if (action != null)
            {
                m_Queue.Enqueue(action);
            }
        }

        /// <summary>The action is read when queued: handlers added later don't get this event.</summary>
        public void QueueEvent<T>(Action<T> action, T argument)
        {
            if (action != null)
            {
                m_Queue.Enqueue(() => action(argument));
            }
        }

        public void Update()
        {
            Action action;
            while (m_Queue.TryDequeue(out action))
            {
                action();
            }
        }
    }
}
