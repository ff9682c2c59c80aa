// Stand-in for the Unity engine: UnityEventBase and UnityEvent with 0 to 4 arguments (runtime listeners, and the persistent ones a scene's data names).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> m_Listeners = new List<Delegate>();

        [NonSerialized]
        private List<KeyValuePair<object, MethodInfo>> m_Persistent;

        private List<Delegate> Listeners { get { return m_Listeners ?? (m_Listeners = new List<Delegate>()); } }

        /// <summary>A listener the scene or prefab wires (from Resources data): the method gets as many of the event's arguments as it takes.</summary>
        internal void AddPersistentListener(object target, MethodInfo method)
        {
            (m_Persistent ?? (m_Persistent = new List<KeyValuePair<object, MethodInfo>>())).Add(new KeyValuePair<object, MethodInfo>(target, method));
        }

        /// <summary>Persistent listeners run first, as the engine's do.</summary>
        protected void InvokePersistent(params object[] args)
        {
            if (m_Persistent == null)
            {
                return;
            }
            foreach (KeyValuePair<object, MethodInfo> call in m_Persistent.ToArray())
            {
                object[] taken = new object[Math.Min(args.Length, call.Value.GetParameters().Length)];
                Array.Copy(args, taken, taken.Length);
                try
                {
                    call.Value.Invoke(call.Key, taken);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        protected void AddDelegate(Delegate call)
        {
            if (call != null)
            {
                Listeners.Add(call);
            }
        }

        protected void RemoveDelegate(Delegate call)
        {
            int i = Listeners.LastIndexOf(call);
            if (i >= 0)
            {
                Listeners.RemoveAt(i);
            }
        }


        protected void ForEach<T>(Action<T> call) where T : class
        {
            foreach (Delegate d in Listeners.ToArray())
            {
                call(d as T);
            }
        }

        public void RemoveAllListeners() { Listeners.Clear(); }

        /// <summary>
        /// This always returns 0, even though listeners added through AddPersistentListener do run
        /// on Invoke; Unity counts persistent listeners here, and the name and target getters below
        /// likewise return empty values whatever the index.
        /// </summary>
        public int GetPersistentEventCount() { return 0; }

        public string GetPersistentMethodName(int index) { return string.Empty; }

        public Object GetPersistentTarget(int index) { return null; }

        /// <summary>
        /// The index and state are ignored, so a persistent listener cannot be turned off as it can
        /// in Unity; every one added is still invoked.
        /// </summary>
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }

        /// <summary>Number of runtime listeners (our own, for tests and the host).</summary>
        public int ListenerCount { get { return Listeners.Count; } }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }

        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke() { InvokePersistent(); ForEach<UnityAction>(a => a()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }

        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0) { InvokePersistent(arg0); ForEach<UnityAction<T0>>(a => a(arg0)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddDelegate(call); }

        public void RemoveListener(UnityAction<T0, T1> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); ForEach<UnityAction<T0, T1>>(a => a(arg0, arg1)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddDelegate(call); }

        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokePersistent(arg0, arg1, arg2); ForEach<UnityAction<T0, T1, T2>>(a => a(arg0, arg1, arg2)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddDelegate(call); }

        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { InvokePersistent(arg0, arg1, arg2, arg3); ForEach<UnityAction<T0, T1, T2, T3>>(a => a(arg0, arg1, arg2, arg3)); }
    }

    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    public enum PersistentListenerMode
    {
        EventDefined = 0,
        Void = 1,
        Object = 2,
        Int = 3,
        Float = 4,
        String = 5,
        Bool = 6
    }
}
