using System.Collections.Generic;

namespace BELREDOR.Misc
{
    /// <summary>
    /// Lists lent out and taken back, so code that runs every frame does not allocate.
    /// </summary>
    public static class ListPool<T>
    {
        static readonly Stack<List<T>> pool = new Stack<List<T>>();

        public static List<T> Get()
        {
            return pool.Count > 0 ? pool.Pop() : new List<T>();
        }

        public static void Release(List<T> list)
        {
            list.Clear();
            pool.Push(list);
        }
    }
}
