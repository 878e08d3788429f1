using BELREDOR.Misc;
using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Menu of the element last tapped. An animated figure (its trigger one level down, not in a
    /// group) is held under the menu while it is active, in the figure's own place and pose, so
    /// moving, turning or scaling the menu carries the figure and the menu's pose is the figure's.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ActiveItemMenu : Singleton<ActiveItemMenu>
    {
        private RectTransform figure;

        public bool Isactive
        {
            get { return figure != null && figure.parent == transform; }
        }

        /// <summary>
        /// The element is found from its trigger the way the trigger itself moves it: one level up
        /// for a figure, one more for a group.
        /// </summary>
        public void ActiveItem(AssetItemTrigger trigger, bool isGroup, bool isSub)
        {
            Release();
            Transform item = isSub ? trigger.transform.parent : trigger.transform;
            if (isGroup)
            {
                item = item.parent;
            }
            if (isSub && !isGroup)
            {
                figure = (RectTransform)item;
                RectTransform menu = (RectTransform)transform;
                menu.SetParent(item.parent, false);
                menu.SetSiblingIndex(item.GetSiblingIndex());
                menu.sizeDelta = figure.sizeDelta;
                menu.localPosition = item.localPosition;
                menu.localRotation = item.localRotation;
                menu.localScale = item.localScale;
                figure.SetParent(menu, true);
            }
            else
            {
                transform.position = item.position;
            }
        }

        /// <summary>
        /// Puts a held figure back in the menu's place, unless it has already left the menu (put
        /// in a group or destroyed).
        /// </summary>
        private void Release()
        {
            if (Isactive)
            {
                figure.SetParent(transform.parent, true);
                figure.SetSiblingIndex(transform.GetSiblingIndex());
            }
            figure = null;
            transform.SetParent(null, true);
        }
    }
}
