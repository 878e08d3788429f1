using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Base for UI that reports which menu panels stay compatible on touch. OnTouchDetect is
    /// MenuPanelManager.CloseIncompatible, which closes the open panels not in the list.
    /// </summary>
    public class UITouchBase : MonoBehaviour
    {
        public static UnityAction<List<MenuPanelType>> OnTouchDetect = MenuPanelManager.CloseIncompatible;
        public List<MenuPanelType> compatiblePanel = new List<MenuPanelType>();
    }
}
