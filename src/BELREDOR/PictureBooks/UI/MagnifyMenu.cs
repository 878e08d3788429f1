using DG.Tweening;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Magnifier tool bar; active while it is open. Closing it also hides the zoom view's light
    /// button, which RReplayManager shows again when a recording pauses or stops with the zoom view
    /// still on.
    /// </summary>
    public class MagnifyMenu : PopMenu
    {
        public static MagnifyMenu Instace;
        public bool active;
        public ZoomMenu zoomMenu;

        void Awake()
        {
            Instace = this;
        }

        public override void OnOpenMenu()
        {
            base.OnOpenMenu();
            active = true;
            MRectTransform.DOAnchorPosY(0, 0.2f);
        }

        public override void OnCloseMenu()
        {
            base.OnCloseMenu();
            active = false;
            zoomMenu.lightBtn.gameObject.SetActive(false);
            MRectTransform.DOAnchorPosY(-MRectTransform.rect.height, 0.2f);
        }
    }
}
