// The frame driver of the Unity stand-in (the engine's player loop): one main thread runs frames;
// each frame runs work queued from other threads, Start, FixedUpdate, Update, coroutines and
// Invoke, LateUpdate, end-of-frame work and the destroys that are due. Also Time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public float Time;
        }

        private static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        private static readonly List<Behaviour> s_StartPending = new List<Behaviour>();
        private static readonly HashSet<Behaviour> s_Started = new HashSet<Behaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        private static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        private static int s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
        private static bool s_QuitSent;
        private static bool s_InFrame;

        /// <summary>Raised at the start of each frame, before queued work (devices latch their state).</summary>
        public static event Action FrameStarting;

        /// <summary>Raised each frame after the behaviours' Update (plug-ins that tick per frame).</summary>
        public static event Action Updating;

        /// <summary>Raised each frame after LateUpdate.</summary>
        public static event Action LateUpdating;

        /// <summary>Raised by Reset, so that stand-ins drop their own state.</summary>
        public static event Action ResetRequested;

        /// <summary>Set by Application.Quit; OnApplicationQuit is sent at the end of that frame.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The least wall time between frames when RunUntil or RunFor drive them.</summary>
        public static float FrameInterval { get; set; } = 0.002f;

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == s_MainThreadId;

        /// <summary>The frameCount of the frame running now, or of the last one between frames.</summary>
        internal static int CurrentFrame => s_InFrame ? Time.frameCount : Time.frameCount - 1;

        /// <summary>Queues work for the main thread; it runs at the start of the next frame.</summary>
        public static void Post(Action action)
        {
            s_Queue.Enqueue(action);
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
            }
        }

        /// <summary>Runs frames until the condition holds or the time is up; tells which.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > timeoutSeconds)
                {
                    return false;
                }
                RunFrame();
                Pace();
            }
            return true;
        }

        /// <summary>Runs frames for the given time, or until the application quits.</summary>
        public static void RunFor(float seconds)
        {
            var clock = Stopwatch.StartNew();
            while (!s_QuitSent && clock.Elapsed.TotalSeconds < seconds)
            {
                RunFrame();
                Pace();
            }
        }

        private static void Pace()
        {
            if (FrameInterval > 0f)
            {
                Thread.Sleep(TimeSpan.FromSeconds(FrameInterval));
            }
        }

        public static void RunFrame()
        {
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            Time.BeginFrame();
            s_InFrame = true;
            Guard(FrameStarting);
            while (s_Queue.TryDequeue(out Action action))
            {
                Guard(action);
            }
            RunStarts();
            // FixedUpdate is sent exactly once a frame, just before Update, with no fixed
            // timestep. Unity runs it zero or more times a frame, as the elapsed time and
            // fixedDeltaTime require.
            SendToActive("FixedUpdate");
            SendToActive("Update");
            Guard(Updating);
            RunInvokes();
            RunCoroutines(false);
            SendToActive("LateUpdate");
            Guard(LateUpdating);
            RunCoroutines(true);
            RunDestroys();
            if (QuitRequested && !s_QuitSent)
            {
                s_QuitSent = true;
                SendToAll("OnApplicationQuit", null);
            }
            s_InFrame = false;
            Time.EndFrame();
        }

        /// <summary>Destroys every object and clears the queues (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject root in GameObject.SceneRoots())
            {
                try
                {
                    root.DestroyNow();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            GameObject.s_All.Clear();
            s_Behaviours.Clear();
            s_StartPending.Clear();
            s_Started.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            while (s_Queue.TryDequeue(out _))
            {
            }
            QuitRequested = false;
            s_QuitSent = false;
            Guard(ResetRequested);
        }

        /// <summary>Sends an application message (OnApplicationFocus, OnApplicationPause, OnApplicationQuit) to every behaviour.</summary>
        public static void SendToAll(string message, object argument)
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
            {
                if (Object.IsAlive(b))
                {
                    Send(b, message, argument);
                }
            }
        }

        // ---------------------------------------------------------------- behaviours

        internal static void Register(Behaviour b)
        {
            s_Behaviours.Add(b);
            s_StartPending.Add(b);
        }

        internal static void Unregister(Behaviour b)
        {
            s_Behaviours.Remove(b);
            s_StartPending.Remove(b);
            s_Started.Remove(b);
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 4 && s_StartPending.Count > 0; pass++)
            {
                foreach (Behaviour b in s_StartPending.ToArray())
                {
                    if (!b.isActiveAndEnabled)
                    {
                        continue;
                    }
                    s_StartPending.Remove(b);
                    s_Started.Add(b);
                    object result = Send(b, "Start", null);
                    if (result is IEnumerator routine && b is MonoBehaviour mb && Object.IsAlive(mb))
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        private static void SendToActive(string message)
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
            {
                if (s_Started.Contains(b) && b.isActiveAndEnabled)
                {
                    Send(b, message, null);
                }
            }
        }

        internal static object Send(Object target, string message, object argument = null)
        {
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m == null)
            {
                return null;
            }
            return Call(target, m, m.GetParameters().Length == 1 ? new[] { argument } : null);
        }


        private static MethodInfo FindMessage(Type type, string message)
        {
            lock (s_Messages)
            {
                if (s_Messages.TryGetValue((type, message), out MethodInfo found))
                {
                    return found;
                }
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length <= 1 && !x.IsAbstract);
                    if (found != null)
                    {
                        break;
                    }
                }
                s_Messages[(type, message)] = found;
                return found;
            }
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static void Guard(Action action)
        {
            if (action == null)
            {
                return;
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // ---------------------------------------------------------------- coroutines

        internal static void StartCoroutine(Coroutine co)
        {
            s_Coroutines.Add(co);
            Step(co);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    s_Coroutines.Remove(co);
                    continue;
                }
                if ((co.m_Wait is WaitForEndOfFrame) == endOfFrame && Ready(co))
                {
                    Step(co);
                    // The engine queues each yield: a coroutine resumes after those that yielded
                    // before it, such as one it started.
                    if (!co.m_Done && s_Coroutines.Remove(co))
                    {
                        s_Coroutines.Add(co);
                    }
                }
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.m_Wait)
            {
                case WaitForEndOfFrame _:
                    return true;
                case WaitForSeconds _:
                    return Time.time >= co.m_WaitUntilTime && Time.frameCount > co.m_WaitFrame;
                case Coroutine other:
                    return other.m_Done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    // yield null and WaitForFixedUpdate both land here, so both resume in the pass
                    // after Update of any later frame. Unity resumes WaitForFixedUpdate right
                    // after a physics step instead.
                    return Time.frameCount > co.m_WaitFrame;
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (!Object.IsAlive(co.m_Owner) || !co.m_Owner.gameObject.activeInHierarchy)
                {
                    co.Stop();
                    return;
                }
                IEnumerator top = co.m_Stack[co.m_Stack.Count - 1];
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.Stop();
                    return;
                }
                if (co.m_Done)
                {
                    return;
                }
                if (!more)
                {
                    co.m_Stack.RemoveAt(co.m_Stack.Count - 1);
                    if (co.m_Stack.Count == 0)
                    {
                        co.Stop();
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.m_Stack.Add(nested);
                    continue;
                }
                co.m_Wait = current;
                co.m_WaitFrame = Time.frameCount;
                if (current is WaitForSeconds w)
                {
                    co.m_WaitUntilTime = Time.time + w.m_Seconds;
                }
                return;
            }
        }

        // ---------------------------------------------------------------- invoke and destroy

        internal static void AddInvoke(MonoBehaviour target, string method, float time)
        {
            s_Invokes.Add(new InvokeEntry { Target = target, Method = method, Time = Time.time + time });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            s_Invokes.RemoveAll(e => e.Target == (object)target && (method == null || e.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!Object.IsAlive(e.Target))
                {
                    s_Invokes.Remove(e);
                    continue;
                }
                if (Time.time < e.Time || !s_Invokes.Contains(e))
                {
                    continue;
                }
                s_Invokes.Remove(e);
                // A name with no matching method is dropped here with nothing logged. Unity logs
                // that the invoked method couldn't be called.
                Send(e.Target, e.Method);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray())
            {
                if (d.Value <= Time.time)
                {
                    s_Destroys.Remove(d);
                    if (Object.IsAlive(d.Key))
                    {
                        try
                        {
                            d.Key.DestroyNow();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }
    }

    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_LastFrame;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void BeginFrame()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            float dt = (float)(now - s_LastFrame);
            s_LastFrame = now;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // deltaTime is the raw wall time since the last BeginFrame, times timeScale, with no
            // cap; Unity limits it by maximumDeltaTime. The first frame measures from when this
            // class started its stopwatch, and a long pause between RunFrame calls all lands in
            // one frame's deltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void EndFrame()
        {
            frameCount++;
        }
    }
}
