// Stand-in for UnityEngine.GameObject: components, active self and in hierarchy, layer, tag,
// Find by name or path. Activation calls Awake/OnEnable/OnDisable as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        /// <summary>Set while Instantiate builds a copy: no message is sent until it is done.</summary>
        internal bool m_Constructing;
        /// <summary>Whether the last activation pass saw this object active in the hierarchy.</summary>
        internal bool m_WasActive;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool constructing)
        {
            this.name = name;
            m_Constructing = constructing;
            var t = new Transform();
            Attach(t);
            m_Transform = t;
            s_All.Add(this);
            m_WasActive = !constructing;
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        /// <summary>
        /// Any value is stored here. Unity accepts only layers 0 to 31 and logs an error otherwise.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted. Unity throws when the tag is not defined in the project's tag
        /// list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_Destroyed)
                {
                    return false;
                }
                Transform p = m_Transform.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            RefreshActiveState();
        }

        /// <summary>Sends Awake/OnEnable or OnDisable to every behaviour whose state changed.</summary>
        internal void RefreshActiveState()
        {
            if (m_Constructing || m_Destroyed)
            {
                return;
            }
            bool active = activeInHierarchy;
            bool changed = active != m_WasActive;
            m_WasActive = active;
            if (changed || active)
            {
                foreach (Component c in m_Components.ToArray())
                {
                    if (c is Behaviour b)
                    {
                        b.RefreshEnabledState();
                    }
                }
            }
            if (!active)
            {
                foreach (Component c in m_Components.ToArray())
                {
                    (c as MonoBehaviour)?.StopAllCoroutines();
                }
            }
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                child.gameObject.RefreshActiveState();
            }
        }

        // ---------------------------------------------------------------- components

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        /// <summary>Swaps the plain Transform for a RectTransform, as adding a UI component does.</summary>
        internal void ReplaceTransform(RectTransform rt)
        {
            Transform old = m_Transform;
            rt.m_GameObject = this;
            rt.CopyLocalState(old);
            Transform parent = old.m_Parent;
            if (parent != null)
            {
                int index = parent.m_Children.IndexOf(old);
                parent.m_Children[index] = rt;
                rt.m_Parent = parent;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            old.m_Children.Clear();
            m_Components[m_Components.IndexOf(old)] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1 })
                {
                    if (t != null && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                return m_Transform;
            }
            var c = (Component)CloneFields.Create(componentType);
            Attach(c);
            if (c is Behaviour b && !m_Constructing)
            {
                b.RefreshEnabledState();
            }
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) =>
            m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && IsAlive(c));

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

        public Component[] GetComponents(Type type) =>
            m_Components.Where(c => type.IsInstanceOfType(c) && IsAlive(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        private void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(GetComponents(type));
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                child.gameObject.CollectInChildren(type, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

        public Component GetComponentInParent(Type type) => GetComponentsInParent(type, false).FirstOrDefault();

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) =>
            GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    found.AddRange(t.gameObject.GetComponents(type));
                }
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    EngineLoop.Send(mb, methodName, value);
                }
            }
        }

        // ---------------------------------------------------------------- find

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (GameObject root in SceneRoots())
                {
                    if (root.name == parts[0] && root.activeInHierarchy)
                    {
                        Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                }
                // Without a leading '/' the path may also start below a root, as in the engine.
                return name.StartsWith("/") ? null : s_All.FirstOrDefault(g => IsAlive(g) && g.activeInHierarchy && EndsWithPath(g.transform, parts));
            }
            return s_All.FirstOrDefault(g => IsAlive(g) && g.name == name && g.activeInHierarchy);
        }

        private static bool EndsWithPath(Transform t, string[] parts)
        {
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
            {
                if (t == null || t.name != parts[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Takes the hierarchy out of the scene as a prefab asset: it gets no messages and is not found.</summary>
        internal void MakeAsset()
        {
            m_Transform.Detach();
            MakeAssetPart();
        }

        private void MakeAssetPart()
        {
            m_Constructing = true;
            s_All.Remove(this);
            foreach (Component c in m_Components)
            {
                if (c is Behaviour b)
                {
                    EngineLoop.Unregister(b);
                }
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                child.gameObject.MakeAssetPart();
            }
        }

        internal static IEnumerable<GameObject> SceneRoots() =>
            s_All.Where(g => IsAlive(g) && g.m_Transform.m_Parent == null).ToArray();

        // ---------------------------------------------------------------- destroy

        internal override void DestroyNow()
        {
            if (m_Destroyed)
            {
                return;
            }
            SetActive(false);
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in m_Components.ToArray())
            {
                if (!(c is Transform))
                {
                    c.DestroyNow();
                }
            }
            m_Transform.Detach();
            m_Transform.m_Destroyed = true;
            m_Destroyed = true;
            s_All.Remove(this);
        }
    }
}
