using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Base of the menus that share the bottom bar, of which one shows at a time: opening one
    /// closes the open one, and a closed menu becomes previousOpenMenu, which RelateAssetMenu
    /// reopens when it leaves the bar. The base reports the menu open or closed to
    /// MenuPanelManager under panelType, so a touch elsewhere closes it. While a recording runs a
    /// menu is made invalid: dimmed, and its tiles take no touches.
    /// </summary>
    public abstract class BottomMenuBase : MonoBehaviour
    {
        public static BottomMenuBase currentOpenMenu;
        public static BottomMenuBase previousOpenMenu;
        [SerializeField] protected MenuPanelType panelType;

        public virtual void OpenMenu()
        {
            if (currentOpenMenu != null && currentOpenMenu != this)
            {
                currentOpenMenu.CloseMenu();
            }
            currentOpenMenu = this;
            gameObject.SetActive(true);
            MenuPanelManager.Opened(panelType, CloseMenu);
        }

        public virtual void CloseMenu()
        {
            if (currentOpenMenu == this)
            {
                previousOpenMenu = this;
                currentOpenMenu = null;
            }
            gameObject.SetActive(false);
            MenuPanelManager.Closed(CloseMenu);
        }

        public void Valid()
        {
            SetValid(true);
        }

        public void InValid()
        {
            SetValid(false);
        }

        private void SetValid(bool valid)
        {
            CanvasGroup group = gameObject.GetComment<CanvasGroup>();
            group.interactable = valid;
            group.blocksRaycasts = valid;
            group.alpha = valid ? 1f : 0.5f;
        }
    }
}
