using System.Collections.Generic;
using BELREDOR.Service;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// Keeps track of the floating drag icons taken from the shared pool so ClearAll can return any
    /// still out when the panel closes.
    /// </summary>
    public class IconPool : SingletonNotMono<IconPool>
    {
        public List<GameObject> IconList = new List<GameObject>();
        public GameObject Get()
        {
            GameObject go = LGameobjectPool.Instance.Get(ObjectType.TempRawImage);
            IconList.Add(go);
            return go;
        }

        public void Release(GameObject target)
        {
            // Only an icon still out goes back to the pool: one that ClearAll has already returned
            // is not returned twice.
            if (IconList.Contains(target))
            {
                LGameobjectPool.Instance.Release(ObjectType.TempRawImage, target);
                IconList.Remove(target);
            }
        }
        public void ClearAll()
        {
            foreach (GameObject item in IconList)
            {
                LGameobjectPool.Instance.Release(ObjectType.TempRawImage, item);
            }
            IconList.Clear();
        }
    }
}
