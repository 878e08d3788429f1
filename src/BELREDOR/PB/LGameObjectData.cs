using System.Collections.Generic;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// 游戏对象列表
    /// </summary>
    [CreateAssetMenu(menuName = "Creat/Object")]
    public class LGameObjectData : ScriptableObject
    {
        /// <summary>
        /// The pool takes the first entry whose prefabType matches, so each type needs one entry.
        /// </summary>
        public List<LGameObjectDataItem> prefabList;
    }

    /// <summary>
    /// 游戏对象列表元素
    /// </summary>
    [System.Serializable]
    public class LGameObjectDataItem
    {
        /// <summary>
        /// 预设
        /// </summary>
        public GameObject prefab;
        /// <summary>
        /// 预设类型
        /// </summary>
        public ObjectType prefabType;
        
    }
}
