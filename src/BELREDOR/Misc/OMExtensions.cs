using UnityEngine;

namespace BELREDOR
{
    /// <summary>
    /// 扩展类
    /// </summary>
    public static class OMExtensions
    {
        /// <summary>
        /// 获取组件，没有则添加
        /// </summary>
        public static T GetComment<T>(this GameObject gameObject) where T : Component
        {
            // Unity's overloaded == also treats a destroyed component as missing, so in that case
            // a fresh one is added.
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }

        /// <summary>
        /// Sets the edges' distances inside the anchors (left, bottom, right, top); zeros make the
        /// rect fill its anchors, e.g. the whole canvas on full-stretch anchors.
        /// </summary>
        public static void SetAnchor(this RectTransform rect, float left, float bottom, float right, float top)
        {
            rect.offsetMin = new Vector2(left, bottom);
            // offsetMax is measured from the upper-right anchor, so right and top are negated to
            // keep positive values pointing inward.
            rect.offsetMax = new Vector2(-right, -top);
        }

        /// <summary>
        /// The edges' distances as (top, left, bottom, right), so SetAnchor(a.y, a.z, a.w, a.x)
        /// puts them back.
        /// </summary>
        public static Vector4 GetAnchor(this RectTransform rect)
        {
            return new Vector4(-rect.offsetMax.y, rect.offsetMin.x, rect.offsetMin.y, -rect.offsetMax.x);
        }
    }
}
