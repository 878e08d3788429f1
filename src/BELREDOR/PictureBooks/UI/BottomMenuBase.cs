using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Base of the menus in the bottom bar, of which one is open at a time: opening one closes the
    /// open one, and a closed menu becomes previousOpenMenu (RelateAssetMenu reopens it when it
    /// goes). The menu's object stays active while closed, since FilterMenu.Instance is read at
    /// every page open.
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
            MenuPanelManager.Opened(panelType, CloseMenu);
        }

        public virtual void CloseMenu()
        {
            if (currentOpenMenu == this)
            {
                previousOpenMenu = this;
                currentOpenMenu = null;
            }
            MenuPanelManager.Closed(CloseMenu);
        }
    }
}
