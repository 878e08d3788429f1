using System;
namespace BELREDOR.PB
{
    /// <summary>
    /// T needs a public parameterless constructor. The base constructor runs Init when the instance
    /// is created.
    /// </summary>
    public class SingletonNotMono<T> where T : class,new()
    {
        protected static T _instance = null;
        protected SingletonNotMono() { this.Init(); }
        private static object m_objectLock = new object();
        public static T Instance
        {
            get
            {
                // Created lazily on first access; checked again under the lock, so a thread that
                // waited there takes the instance the first one made.
                if (_instance == null)
                {
                    lock (m_objectLock)
                    {
                        if (_instance == null)
                        {
                            _instance = Activator.CreateInstance(typeof(T)) as T;
                        }
                    }
                }
                return _instance;
            }
        }

        public virtual void Init()
        {

        }
    }
}
