// Stand-in for UnityEngine.Events: the UnityAction delegates and UnityEvent with its runtime
// listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>Listeners in the order they were added; Invoke calls a snapshot of them.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void Add(Delegate d)
        {
            if (d != null)
            {
                m_Listeners.Add(d);
            }
        }

        protected void Remove(Delegate d)
        {
            // Only the last matching listener is removed. Unity removes every runtime listener
            // with the same target and method.
            int i = m_Listeners.LastIndexOf(d);
            if (i >= 0)
            {
                m_Listeners.RemoveAt(i);
            }
        }

        protected Delegate[] Listeners => m_Listeners.ToArray();

        public void RemoveAllListeners() => m_Listeners.Clear();

        /// <summary>The number of listeners added at run time.</summary>
        public int ListenerCount => m_Listeners.Count;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (Delegate d in Listeners)
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Listeners)
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
