/*
 * Recycles GameObjects by ObjectType. The first use of Instance loads the prefab list from a
 * Resources asset and makes a persistent holder object. Get pops an idle object of the type and
 * reactivates it, or instantiates the type's prefab when none is waiting. Release pushes an object
 * back, deactivates it and resets it under the holder. Clear destroys every idle object and leaves
 * objects currently handed out alone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// 游戏对象池
    /// </summary>
    public class LGameobjectPool
    {
        private static GameObject tempParent;
        #region 单例
        private static LGameobjectPool _instance;

        private LGameobjectPool()
        {
            // Needs an LGameObjectData asset at Page/GameObjectData inside a Resources folder.
            PrefabList = Resources.Load<LGameObjectData>("Page/GameObjectData").prefabList;
            tempParent = new GameObject("GameobjectPool");
            GameObject.DontDestroyOnLoad(tempParent);
        }
        #endregion

        private List<LGameObjectDataItem> PrefabList;
        // 以ObjectType为key，GameObject栈为value的字典
        private readonly Dictionary<ObjectType, Stack<GameObject>> m_Stack = new Dictionary<ObjectType, Stack<GameObject>>();

        /// <summary>
        /// 获取游戏对象
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public GameObject Get(ObjectType type)
        {
            GameObject result;
            // No stack means nothing of this type has been released since its stack was last
            // dropped, so a new instance is made.
            if (!m_Stack.ContainsKey(type))
            {
                result = Creat(type);
            }
            else
            {
                result = Pop(type);
            }
            //添加一个默认名称
            result.name = "element";
            return result;
        }

        /// <summary>
        /// 获取游戏对象
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private GameObject Pop(ObjectType type)
        {
            GameObject result = null;
            if (m_Stack[type].Count > 0)
            {
                result = m_Stack[type].Pop();
            }
            else
            {
                //如果栈中GameObject的数量为零，则抛弃该栈。
                m_Stack.Remove(type);
                result = Creat(type);
            }
            if (null != result)
            {
                // Pooled objects were deactivated by Release, so they are switched back on here.
                result.SetActive(true);
            }
            return result;
        }

        /// <summary>
        /// 推入游戏对象
        /// </summary>
        /// <param name="type"></param>
        /// <param name="go"></param>
        private void Push(ObjectType type, GameObject go)
        {
            // There is no check for an object already in the stack, so releasing the same object
            // twice stores it twice.
            if (m_Stack.ContainsKey(type))
            {
                m_Stack[type].Push(go);
            }
            else
            {
                Stack<GameObject> s = new Stack<GameObject>();
                s.Push(go);
                m_Stack.Add(type, s);
            }
        }

        /// <summary>
        /// 释放对象池
        /// </summary>
        /// <param name="type"></param>
        /// <param name="go"></param>
        public void Release(ObjectType type, GameObject go)
        {
            Push(type, go);
            go.SetActive(false);
            go.transform.SetParent(tempParent.transform);
            // The position is reset after reparenting, so the object ends up at the world origin
            // with unit scale and no local rotation.
            go.transform.position = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// 获取实例
        /// </summary>
        public static LGameobjectPool Instance
        {
            get
            {
                // Created lazily without a lock, unlike SingletonNotMono.
                if (_instance == null)
                {
                    _instance = new LGameobjectPool();
                }

                return _instance;
            }
        }

        /// <summary>
        /// 创建游戏对象
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        GameObject Creat(ObjectType type)
        {
            // List.Find returns the first entry whose type matches, so later entries for the same
            // type are never used.
            LGameObjectDataItem data = PrefabList.Find(x => x.prefabType.Equals(type));
            if(data == null)
            {
                Debug.LogError("预制件不存在！"+type.ToString());
                return null;
            }
            // New objects start under the holder; callers such as LFram reparent them.
            return GameObject.Instantiate(data.prefab, tempParent.transform);
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            foreach (KeyValuePair<ObjectType, Stack<GameObject>> item in m_Stack)
            {
                foreach (GameObject pooled in item.Value)
                {
                    GameObject.DestroyImmediate(pooled);
                }
            }
            // Once the map is empty, the next Get of any type instantiates a new object.
            m_Stack.Clear();
        }
    }
}
