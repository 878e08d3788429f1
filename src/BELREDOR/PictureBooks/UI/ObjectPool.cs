using System.Collections.Generic;
using BELREDOR.Misc;
using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Pool of copies of a prefab, handed out as one of their components. A new copy is scaled to
    /// the screen by ConstValues.ZoomRatio as the ResizeType says (All: with its children;
    /// Children: its children only); a released copy is hidden and kept for the next Get.
    /// </summary>
    public class ObjectPool<T> where T : Component
    {
        private readonly GameObject prefab;
        private readonly ResizeType resizeType;
        private readonly Stack<T> pool = new Stack<T>();

        public ObjectPool(GameObject prefab, ResizeType resizeType)
        {
            this.prefab = prefab;
            this.resizeType = resizeType;
        }

        public T Get()
        {
            while (pool.Count > 0)
            {
                T item = pool.Pop();
                if (item != null)
                {
                    item.gameObject.SetActive(true);
                    return item;
                }
            }
            GameObject copy = Object.Instantiate(prefab);
            if (copy.transform is RectTransform rect)
            {
                if (resizeType == ResizeType.All)
                {
                    rect.ResetAll(ConstValues.ZoomRatio);
                }
                else if (resizeType == ResizeType.Children)
                {
                    rect.ResetChildren(ConstValues.ZoomRatio);
                }
            }
            return copy.GetComponent<T>();
        }

        public void Release(T item)
        {
            item.gameObject.SetActive(false);
            pool.Push(item);
        }
    }
}
