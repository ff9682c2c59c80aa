// Stand-in for the Unity engine: the frame loop (our own API, driven by the host program and the tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Runs the engine's frames: Start, Update, Invoke, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, pending Destroy.</summary>
    public static class EngineLoop
    {
        /// <summary>
        /// Each frame advances game time by this fixed step, while in Unity Time.deltaTime follows
        /// the measured length of the previous frame.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_LastFrame;
        private static int s_PendingIO;

        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<KeyValuePair<Object, float>> s_PendingDestroys = new List<KeyValuePair<Object, float>>();
        private static bool s_QuitSent;

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        /// <summary>True once Application.Quit has been called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Runs one frame of Time.deltaTime = FrameTime (times Time.timeScale).</summary>
        public static void RunFrame()
        {
            if (Volatile.Read(ref s_PendingIO) > 0)
            {
                double wait = s_LastFrame + FrameTime - s_Clock.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
            }
            s_LastFrame = s_Clock.Elapsed.TotalSeconds;
            Time.Advance(FrameTime);
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Awoken && !mb.m_Started && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    ObjectRuntime.CallMessage(mb, "Start");
                }
            }
            // No FixedUpdate pass runs in this loop, while Unity calls FixedUpdate on its fixed
            // timestep, zero or more times, before Update.
            CallOnActive("Update");
            RunInvokes();
            global::LeanTween.Update();
            StepCoroutines(false);
            CallOnActive("LateUpdate");
            GUIPass.Begin();
            // OnGUI is called once per frame here, while Unity calls it once for each GUI event,
            // usually several times a frame (layout, repaint and input events).
            CallOnActive("OnGUI");
            GUIPass.End();
            StepCoroutines(true);
            ProcessDestroys();
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
            Input.EndFrame();
            if (QuitRequested && !s_QuitSent)
            {
                s_QuitSent = true;
                SendApplicationEvent("OnApplicationQuit");
            }
        }

        /// <summary>
        /// Network I/O in flight (WWW, HTTP, sockets): while any is, frames keep to real time as the engine's do,
        /// so timeouts counted in frames are real ones. Each BeginIO is matched by one EndIO, from any thread.
        /// </summary>
        public static void BeginIO() { Interlocked.Increment(ref s_PendingIO); }

        public static void EndIO() { Interlocked.Decrement(ref s_PendingIO); }

        /// <summary>Runs frames until the given game time has passed (or the game quits).</summary>
        public static void RunSeconds(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - FrameTime * 0.5f && !QuitRequested)
            {
                RunFrame();
            }
        }

        /// <summary>Sends OnApplicationFocus(bool), OnApplicationPause(bool) or OnApplicationQuit() to every active behaviour.</summary>
        public static void SendApplicationEvent(string message, params object[] args)
        {
            object arg = args != null && args.Length > 0 ? args[0] : null;
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Awoken && mb.isActiveAndEnabled)
                {
                    ObjectRuntime.CallMessage(mb, message, arg);
                }
            }
        }

        /// <summary>The GameObjects without a parent, in creation order.</summary>
        public static GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in ObjectRuntime.AllGameObjects())
            {
                if (go.transform.parent == null && !go.m_Destroyed)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        /// <summary>True if DontDestroyOnLoad was called on this object's root.</summary>
        public static bool IsKeptOnLoad(GameObject go) { return go != null && go.transform.root.gameObject.m_DontDestroyOnLoad; }

        /// <summary>Destroys every object and clears the loop, the time, the input and the quit state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GetRootGameObjects())
            {
                ObjectRuntime.DestroyNow(go);
            }
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroys.Clear();
            global::LeanTween.cancelAll();
            QuitRequested = false;
            s_QuitSent = false;
            Time.Reset();
            Input.Reset();
            Application.ResetDataPath();
            PlayerPrefs.Unload();
        }

        internal static void Register(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        private static void CallOnActive(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Started && mb.isActiveAndEnabled)
                {
                    ObjectRuntime.CallMessage(mb, message);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Mathf.Max(0f, delay)));
        }

        private static void ProcessDestroys()
        {
            List<KeyValuePair<Object, float>> due = s_PendingDestroys.FindAll(p => p.Value <= Time.time);
            s_PendingDestroys.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> pending in due)
            {
                ObjectRuntime.DestroyNow(pending.Key);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(e => e.Owner == owner && (method == null || e.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_Invokes.Exists(e => e.Owner == owner && (method == null || e.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.Owner.m_Destroyed)
                {
                    s_Invokes.Remove(e);
                    continue;
                }
                if (e.Time > Time.time || !s_Invokes.Contains(e))
                {
                    continue;
                }
                if (e.Repeat > 0f)
                {
                    e.Time += e.Repeat;
                }
                else
                {
                    s_Invokes.Remove(e);
                }
                ObjectRuntime.CallMessage(e.Owner, e.Method);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine, methodName);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Owner == owner && match(c))
                {
                    c.m_Done = true;
                    s_Coroutines.Remove(c);
                }
            }
        }

        private static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    c.m_Stack.Clear();
                    c.m_Stack.Push(top);
                }
                if (c.m_Done)
                {
                    return;
                }
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        c.m_Done = true;
                        s_Coroutines.Remove(c);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null && !(current is CustomYieldInstruction))
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_Waiting = current;
                c.m_WaitFrame = Time.frameCount;
                c.m_WaitedInEndOfFrame = s_InEndOfFrame;
                WaitForSeconds seconds = current as WaitForSeconds;
                if (seconds != null)
                {
                    c.m_ResumeTime = Time.time + seconds.m_Seconds;
                }
                WaitForSecondsRealtime realtime = current as WaitForSecondsRealtime;
                if (realtime != null)
                {
                    c.m_ResumeTime = Time.realtimeSinceStartup + realtime.waitTime;
                }
                return;
            }
        }

        private static bool s_InEndOfFrame;

        private static bool IsReady(Coroutine c, bool endOfFrame)
        {
            object w = c.m_Waiting;
            if (w is WaitForEndOfFrame)
            {
                return endOfFrame && (Time.frameCount > c.m_WaitFrame || !c.m_WaitedInEndOfFrame);
            }
            if (endOfFrame || Time.frameCount <= c.m_WaitFrame)
            {
                return false;
            }
            if (w is WaitForSeconds)
            {
                return Time.time >= c.m_ResumeTime - 0.0001f;
            }
            if (w is WaitForSecondsRealtime)
            {
                return Time.realtimeSinceStartup >= c.m_ResumeTime - 0.0001f;
            }
            CustomYieldInstruction custom = w as CustomYieldInstruction;
            if (custom != null)
            {
                return !custom.keepWaiting;
            }
            Coroutine other = w as Coroutine;
            if (other != null)
            {
                return other.m_Done;
            }
            AsyncOperation op = w as AsyncOperation;
            if (op != null)
            {
                return op.isDone;
            }
            // Any other yielded value, including null and WaitForFixedUpdate, resumes on a later
            // frame after Update. In Unity, WaitForFixedUpdate resumes after the next fixed step
            // instead.
            return true;
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            s_InEndOfFrame = endOfFrame;
            try
            {
                foreach (Coroutine c in s_Coroutines.ToArray())
                {
                    if (c.m_Done)
                    {
                        continue;
                    }
                    if (c.m_Owner.m_Destroyed)
                    {
                        c.m_Done = true;
                        s_Coroutines.Remove(c);
                        continue;
                    }
                    if (IsReady(c, endOfFrame))
                    {
                        Advance(c);
                    }
                }
            }
            finally
            {
                s_InEndOfFrame = false;
            }
        }
    }
}
