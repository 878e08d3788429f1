using BELREDOR.PB;
using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Copy and delete buttons that pop up beside the current page's thumbnail. Hidden by scale, so
    /// the object stays active and Instance is set from the start.
    /// </summary>
    public class PageCopyOrDeleMenu : PopMenu
    {
        public static PageCopyOrDeleMenu Instance;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// y is the thumbnail's world y.
        /// </summary>
        public void ActiveCopyOrDele(float y)
        {
            Vector3 pos = MRectTransform.position;
            pos.y = y;
            MRectTransform.position = pos;
            MRectTransform.localScale = Vector3.one;
            OnOpenMenu();
        }

        public override void OnCloseMenu()
        {
            MRectTransform.localScale = Vector3.zero;
            base.OnCloseMenu();
        }

        public void OnCopyClick()
        {
            OnCloseMenu();
            LpageCtrl.Instance.CopyPage();
        }

        public void OnDeleClick()
        {
            OnCloseMenu();
            LpageCtrl.Instance.DeletePage();
        }
    }
}
