using UnityEngine;

namespace BELREDOR.Misc
{
    /// <summary>
    /// 扩展类
    /// </summary>
    public static class OMExtensions
    {
        public static T GetComponentExtension<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }
    }
}
