/*
 * Lazily supplies one shared instance of T. The first access reuses a T found in the loaded scene,
 * or else creates a new GameObject named after T and adds T to it, then caches it statically.
 */
using UnityEngine;
namespace BELREDOR.Misc
{
    public abstract class Singleton<T>:MonoBehaviour where T : MonoBehaviour
    {
        private static T m_instance;

        protected Singleton()
        {

        }

        public static T Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = FindObjectOfType(typeof(T)) as T;

                    if (!m_instance)
                    {
                        m_instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return m_instance;
            }
        }
    }
}
