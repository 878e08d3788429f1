using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Base of the pop-up panels. The subclass slides MRectTransform in and out; the base reports
    /// the panel open or closed to MenuPanelManager under panelType, so a touch elsewhere closes it.
    /// </summary>
    public class PopMenu : MonoBehaviour
    {
        [SerializeField] protected MenuPanelType panelType;
        private RectTransform mRectTransform;

        public RectTransform MRectTransform
        {
            get
            {
                if (mRectTransform == null)
                {
                    mRectTransform = transform as RectTransform;
                }
                return mRectTransform;
            }
        }

        public virtual void OnOpenMenu()
        {
            MenuPanelManager.Opened(panelType, OnCloseMenu);
        }

        public virtual void OnCloseMenu()
        {
            MenuPanelManager.Closed(OnCloseMenu);
        }
    }
}
