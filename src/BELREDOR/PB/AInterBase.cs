using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// 元素交互组件的基类：元素类型、资源标识与属性
    /// </summary>
    public abstract class AInterBase : MonoBehaviour
    {
        /// <summary>
        /// 元素类型，页面按它找到元素列表
        /// </summary>
        public abstract ElementType MInterType { get; }

        /// <summary>
        /// Unique per live component, copies included, so it can key one element.
        /// </summary>
        public int ResourceId
        {
            get { return GetInstanceID(); }
        }

        public abstract Properties Properties();
    }
}
