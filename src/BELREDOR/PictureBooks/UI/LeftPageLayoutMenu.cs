using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// The left strip of page thumbnails. ChildList holds them in page order, the same order as the
    /// children of content.
    /// </summary>
    public class LeftPageLayoutMenu : MonoBehaviour
    {
        public static LeftPageLayoutMenu Instance;
        public List<Transform> ChildList = new List<Transform>();
        [SerializeField] RectTransform content;
        [SerializeField] ScrollRect scrollRect;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Puts a thumbnail into the strip at index. A page added by the user (isRecover false) is
        /// scrolled into view; the thumbnails of a book being opened are not.
        /// </summary>
        public void AddChild(Transform child, int index, bool isRecover)
        {
            index = Mathf.Clamp(index, 0, ChildList.Count);
            child.SetParent(content, false);
            child.SetSiblingIndex(index);
            ChildList.Insert(index, child);
            if (!isRecover && ChildList.Count > 1)
            {
                scrollRect.verticalNormalizedPosition = 1f - (float)index / (ChildList.Count - 1);
            }
        }

        /// <summary>
        /// Takes the thumbnail at siblingIndex out of the list and then calls back, before
        /// returning; the callback destroys it.
        /// </summary>
        public void DeleChild(int siblingIndex, UnityAction callback)
        {
            ChildList.Remove(content.GetChild(siblingIndex));
            callback();
        }
    }
}
