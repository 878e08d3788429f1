// Stand-in for Unity's coroutine types: YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction and AsyncOperation. EngineLoop
// resumes them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        /// <summary>Index 0 is the routine that was started; nested routines follow.</summary>
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitUntilTime;
        internal bool m_Done;
        internal string m_MethodName;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Add(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>Work that ends later: a coroutine waits on it until isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool m_IsDone;

        public bool isDone => m_IsDone;

        /// <summary>Marks the work done.</summary>
        internal void Complete()
        {
            m_IsDone = true;
        }

        internal static AsyncOperation Done()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
