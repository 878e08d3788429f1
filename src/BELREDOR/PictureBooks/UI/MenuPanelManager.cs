using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Keeps the menu panels that are open, each with its close method. UITouchBase.OnTouchDetect
    /// is CloseIncompatible: a touch closes every open panel that is not in the toucher's
    /// compatible list; a list holding All closes none.
    /// </summary>
    public static class MenuPanelManager
    {
        static readonly Dictionary<UnityAction, MenuPanelType> openPanels = new Dictionary<UnityAction, MenuPanelType>();

        public static void Opened(MenuPanelType type, UnityAction close)
        {
            openPanels[close] = type;
        }

        public static void Closed(UnityAction close)
        {
            openPanels.Remove(close);
        }

        public static void CloseIncompatible(List<MenuPanelType> compatible)
        {
            if (compatible.Contains(MenuPanelType.All))
            {
                return;
            }
            foreach (KeyValuePair<UnityAction, MenuPanelType> panel in new List<KeyValuePair<UnityAction, MenuPanelType>>(openPanels))
            {
                if (compatible.Contains(panel.Value))
                {
                    continue;
                }
                openPanels.Remove(panel.Key);
                // A panel destroyed with its scene is only forgotten.
                if (panel.Key.Target as Object != null)
                {
                    panel.Key();
                }
            }
        }
    }
}
