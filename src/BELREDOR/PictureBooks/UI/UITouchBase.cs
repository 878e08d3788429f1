using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Base for UI that reports which menu panels stay compatible on touch. OnTouchDetect is called
    /// without a null check, so it must be assigned first.
    /// </summary>
    public class UITouchBase : MonoBehaviour
    {
        public static UnityAction<List<MenuPanelType>> OnTouchDetect;
        public List<MenuPanelType> compatiblePanel = new List<MenuPanelType>();
    }
}
