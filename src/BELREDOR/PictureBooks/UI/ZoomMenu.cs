using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// The zoomed view opened from the magnifier, with its light button; Active while it shows.
    /// </summary>
    public class ZoomMenu : PopMenu
    {
        public Button lightBtn;

        public bool Active { get; private set; }

        public override void OnOpenMenu()
        {
            base.OnOpenMenu();
            Active = true;
            gameObject.SetActive(true);
        }

        public override void OnCloseMenu()
        {
            base.OnCloseMenu();
            Active = false;
            gameObject.SetActive(false);
        }
    }
}
