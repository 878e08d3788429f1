// Stand-in for More Effective Coroutines (MEC): Timing runs IEnumerator<float> coroutines on
// EngineLoop.Updating. A yielded float is the Time.time at which to go on (0 = next frame);
// WaitUntilDone yields NaN and leaves the condition to wait for.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        internal readonly int m_Id;

        internal CoroutineHandle(int id)
        {
            m_Id = id;
        }

        public bool Equals(CoroutineHandle other) => m_Id == other.m_Id;

        public override bool Equals(object obj) => obj is CoroutineHandle h && Equals(h);

        public override int GetHashCode() => m_Id;
    }

    /// <summary>
    /// Unlike MEC's Timing, which is a MonoBehaviour and runs its coroutines from its own Update,
    /// this one is a plain class driven by EngineLoop.Updating, and Instance is a single object
    /// made when the class is first used.
    /// </summary>
    public sealed class Timing
    {
        private sealed class Routine
        {
            public IEnumerator<float> Body;
            public float ResumeAt;
            public Func<bool> Until;
            public bool Paused;
            public bool Done;
            public int Frame = -1;
        }

        private static readonly Dictionary<int, Routine> s_Routines = new Dictionary<int, Routine>();
        private static readonly Timing s_Instance = new Timing();
        private static int s_NextId;
        /// <summary>The condition set by WaitUntilDone during the step that yields its NaN.</summary>
        private static Func<bool> s_Until;

        static Timing()
        {
            EngineLoop.Updating += UpdateAll;
            EngineLoop.ResetRequested += () => s_Routines.Clear();
        }

        private Timing()
        {
        }

        public static Timing Instance => s_Instance;

        public CoroutineHandle RunCoroutineOnInstance(IEnumerator<float> coroutine) => RunCoroutine(coroutine);

        /// <summary>Runs the coroutine up to its first yield now, then at most once a frame when its wait is over.</summary>
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            if (coroutine == null)
            {
                return default;
            }
            var r = new Routine { Body = coroutine };
            int id = ++s_NextId;
            s_Routines[id] = r;
            Step(id, r);
            return new CoroutineHandle(id);
        }

        public static float WaitForSeconds(float waitTime) => Time.time + waitTime;

        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            s_Until = () => !s_Routines.ContainsKey(otherCoroutine.m_Id);
            return float.NaN;
        }

        /// <summary>Starts the coroutine and waits until it ends.</summary>
        public static float WaitUntilDone(IEnumerator<float> newCoroutine)
        {
            CoroutineHandle h = RunCoroutine(newCoroutine);
            return WaitUntilDone(h);
        }

        public static float WaitUntilDone(AsyncOperation operation)
        {
            s_Until = () => operation == null || operation.isDone;
            return float.NaN;
        }

        public static float WaitUntilDone(CustomYieldInstruction operation)
        {
            s_Until = () => operation == null || !operation.keepWaiting;
            return float.NaN;
        }

        public static void KillCoroutines(CoroutineHandle handle)
        {
            if (s_Routines.Remove(handle.m_Id, out Routine r))
            {
                r.Done = true;
            }
        }

        public static void PauseCoroutines(CoroutineHandle handle)
        {
            if (s_Routines.TryGetValue(handle.m_Id, out Routine r))
            {
                r.Paused = true;
            }
        }

        public static void ResumeCoroutines(CoroutineHandle handle)
        {
            if (s_Routines.TryGetValue(handle.m_Id, out Routine r))
            {
                r.Paused = false;
            }
        }

        private static void UpdateAll()
        {
            foreach (KeyValuePair<int, Routine> e in new List<KeyValuePair<int, Routine>>(s_Routines))
            {
                Routine r = e.Value;
                if (r.Done || r.Paused || r.Frame == Time.frameCount || Time.time < r.ResumeAt || (r.Until != null && !r.Until()))
                {
                    continue;
                }
                Step(e.Key, r);
            }
        }

        private static void Step(int id, Routine r)
        {
            r.Frame = EngineLoop.CurrentFrame;
            s_Until = null;
            bool more;
            try
            {
                more = r.Body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || r.Done)
            {
                r.Done = true;
                s_Routines.Remove(id);
                return;
            }
            float next = r.Body.Current;
            r.Until = float.IsNaN(next) ? s_Until : null;
            r.ResumeAt = float.IsNaN(next) ? 0f : next;
            s_Until = null;
        }
    }
}
