// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject. Messages
// (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy and the
// application messages) are found by reflection, public or not, and sent by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.m_Transform;

        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set
            {
                if (m_GameObject != null)
                {
                    m_GameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();

        internal override void DestroyNow()
        {
            if (m_Destroyed)
            {
                return;
            }
            // Destroying the Transform here destroys its whole GameObject. Unity refuses to
            // destroy a Transform: it logs an error that says to destroy the game object instead,
            // and keeps both.
            if (this is Transform)
            {
                m_GameObject?.DestroyNow();
                return;
            }
            OnDestroying();
            m_Destroyed = true;
            m_GameObject?.m_Components.Remove(this);
        }

        /// <summary>Sends the component's last messages before it is gone.</summary>
        internal virtual void OnDestroying()
        {
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        /// <summary>Whether OnEnable has been sent without an OnDisable after it.</summary>
        internal bool m_OnEnableSent;
        internal bool m_Awoken;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                RefreshEnabledState();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed;

        internal void RefreshEnabledState()
        {
            if (m_Destroyed || m_GameObject == null || m_GameObject.m_Constructing)
            {
                return;
            }
            bool goActive = m_GameObject.activeInHierarchy;
            if (goActive && !m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.Register(this);
                SendLifecycle("Awake");
                if (m_Destroyed)
                {
                    return;
                }
            }
            bool on = goActive && m_Enabled;
            if (on && !m_OnEnableSent)
            {
                m_OnEnableSent = true;
                SendLifecycle("OnEnable");
            }
            else if (!on && m_OnEnableSent)
            {
                m_OnEnableSent = false;
                SendLifecycle("OnDisable");
            }
        }

        internal void SendLifecycle(string message)
        {
            EngineLoop.Send(this, message);
        }

        internal override void OnDestroying()
        {
            if (m_OnEnableSent)
            {
                m_OnEnableSent = false;
                SendLifecycle("OnDisable");
            }
            if (m_Awoken)
            {
                SendLifecycle("OnDestroy");
            }
            EngineLoop.Unregister(this);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            EngineLoop.StartCoroutine(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        /// <summary>
        /// A name that matches no method, or a method that returns no IEnumerator, gives null here
        /// with nothing logged. Unity logs an error that the coroutine couldn't be started.
        /// </summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = EngineLoop.Send(this, methodName, value) as IEnumerator;
            if (routine == null)
            {
                return null;
            }
            Coroutine co = StartCoroutine(routine);
            if (co != null)
            {
                co.m_MethodName = methodName;
            }
            return co;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in m_Coroutines.ToArray())
            {
                if (co.m_MethodName == methodName)
                {
                    co.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in m_Coroutines.ToArray())
            {
                co.Stop();
            }
        }

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time);

        internal override void OnDestroying()
        {
            base.OnDestroying();
            StopAllCoroutines();
            EngineLoop.CancelInvoke(this, null);
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)CloneFields.Create(type);
            EngineLoop.Send(so, "Awake");
            EngineLoop.Send(so, "OnEnable");
            return so;
        }
    }
}
