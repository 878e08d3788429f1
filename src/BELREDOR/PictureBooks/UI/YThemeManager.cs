using DG.Tweening;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Theme panel. operate tells a picked background whether it starts a new page or replaces the
    /// current page's background. It hangs above the screen and drops in by its height.
    /// </summary>
    public class YThemeManager : PopMenu
    {
        public ThemeOperate operate;
        public bool isOpen;

        public override void OnOpenMenu()
        {
            base.OnOpenMenu();
            isOpen = true;
            MRectTransform.DOAnchorPosY(-MRectTransform.rect.height, 0.4f);
        }

        public override void OnCloseMenu()
        {
            base.OnCloseMenu();
            isOpen = false;
            MRectTransform.DOAnchorPosY(0, 0.4f);
        }
    }
}
