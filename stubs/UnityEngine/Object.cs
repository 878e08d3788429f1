// Stand-in for UnityEngine.Object: names, instance ids, Destroy at frame end, DestroyImmediate,
// the engine's "== null after destroy", DontDestroyOnLoad, Instantiate as a deep copy of a
// hierarchy, and FindObjectOfType over the live scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Liveness is one flag that DestroyNow sets, and ==, the bool conversion and Equals all treat
    /// a destroyed object as equal to null. Instantiate of a GameObject or component works in two
    /// passes over the hierarchy. CloneHierarchy first builds every object and fills a map from
    /// each source object to its copy. CopySerialized then copies serialized fields, using that map
    /// to swap references to objects inside the hierarchy for their copies. An asset instead gets a
    /// flat copy of its fields.
    /// </summary>
    public class Object
    {
        private static int s_NextId;
        private readonly int m_InstanceID = Interlocked.Decrement(ref s_NextId);
        private string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value ?? "";
        }

        public int GetInstanceID() => m_InstanceID;

        /// <summary>Does the engine's part of destroying this object; subclasses free their own state.</summary>
        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        public static implicit operator bool(Object o) => IsAlive(o);

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive || !yAlive)
            {
                return xAlive == yAlive;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && !IsAlive(this);
        }

        public override int GetHashCode() => m_InstanceID;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // ---------------------------------------------------------------- destroy

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored, so an asset is destroyed like any scene object; Unity
        /// instead refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsAlive(obj))
            {
                obj.DestroyNow();
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsAlive(go))
            {
                go.transform.root.gameObject.m_DontDestroyOnLoad = true;
            }
        }

        // ---------------------------------------------------------------- find

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!IsAlive(go) || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c) && IsAlive(c))
                    {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }

        // ---------------------------------------------------------------- instantiate

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Clone(original, parent, worldPositionStays);

        public static Object Instantiate(Object original) => Clone(original, null, true);

        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false);

        private static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // An asset (texture, scriptable object ...): a field-by-field copy.
                var copy = (Object)CloneFields.Create(original.GetType());
                // CopyAll copies every instance field below Object, serialized or not, and shares
                // referenced objects instead of copying them; Unity's Instantiate of an asset
                // copies only its serialized data.
                CloneFields.CopyAll(original, copy);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneHierarchy(sourceGo, map);
            clone.name = sourceGo.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    CloneFields.CopySerialized(src, pair.Value, map);
                }
            }
            if (parent != null)
            {
                clone.transform.SetParent(parent, worldPositionStays);
            }
            foreach (GameObject go in map.Values.OfType<GameObject>())
            {
                go.m_Constructing = false;
            }
            clone.RefreshActiveState();
            return map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, true);
            go.m_ActiveSelf = source.activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            if (source.transform is RectTransform)
            {
                go.ReplaceTransform(new RectTransform());
            }
            go.transform.CopyLocalState(source.transform);
            map[source.transform] = go.transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var copy = (Component)CloneFields.Create(c.GetType());
                go.Attach(copy);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                }
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.AttachTo(go.transform);
            }
            return go;
        }
    }

    /// <summary>The engine's serialisation rules, as far as Instantiate and JsonUtility need them.</summary>
    internal static class CloneFields
    {
        public static object Create(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        public static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    {
                        yield return f;
                    }
                }
            }
        }

        public static void CopyAll(object src, object dst)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(dst, f.GetValue(src));
                }
            }
        }

        public static void CopySerialized(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
            {
                object value = f.GetValue(src);
                if (TryCopyValue(f.FieldType, value, map, out object copy))
                {
                    f.SetValue(dst, copy);
                }
            }
        }

        public static bool IsUserSerializable(Type t) =>
            t.IsSerializable && !t.IsPrimitive && t != typeof(string) && !t.IsEnum &&
            (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal)) && !t.IsAbstract && !t.IsInterface;

        private static bool TryCopyValue(Type declared, object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            if (value == null || declared.IsValueType || value is string)
            {
                return true;
            }
            if (value is Object o)
            {
                copy = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            // An event field gets a new, empty event of the same type, so listeners set on the
            // source are not carried over; Unity's Instantiate copies an event's persistent
            // listeners.
            if (value is Events.UnityEventBase)
            {
                copy = Create(value.GetType());
                return true;
            }
            Type vt = value.GetType();
            if (vt.IsArray)
            {
                var arr = (Array)value;
                var result = Array.CreateInstance(vt.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    TryCopyValue(vt.GetElementType(), arr.GetValue(i), map, out object e);
                    result.SetValue(e, i);
                }
                copy = result;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = vt.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value)
                {
                    TryCopyValue(et, item, map, out object e);
                    list.Add(e);
                }
                copy = list;
                return true;
            }
            if (IsUserSerializable(vt))
            {
                object inner = Create(vt);
                CopySerialized(value, inner, map);
                copy = inner;
                return true;
            }
            return false;
        }
    }
}
