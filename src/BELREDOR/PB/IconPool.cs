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
            LGameobjectPool.Instance.Release(ObjectType.TempRawImage, target);
            // The Contains check allows Release for an object that ClearAll has already forgotten.
            if (IconList.Contains(target))
            {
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
