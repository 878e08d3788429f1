using DG.Tweening;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Panel of animated assets, toggled from the top bar. It hangs above the screen and drops in by
    /// its height.
    /// </summary>
    public class DyAssetPanelManager : PopMenu
    {
        public static DyAssetPanelManager Instance;
        public bool isOpen;

        void Awake()
        {
            Instance = this;
        }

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
