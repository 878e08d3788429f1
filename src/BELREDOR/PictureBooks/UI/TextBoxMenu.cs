using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Bottom menu of text-box styles; textsOpen while it is open. While a recording runs it is
    /// made invalid: dimmed, and its tiles take no touches.
    /// </summary>
    public class TextBoxMenu : BottomMenuBase
    {
        public bool textsOpen;

        public override void OpenMenu()
        {
            base.OpenMenu();
            textsOpen = true;
        }

        public override void CloseMenu()
        {
            base.CloseMenu();
            textsOpen = false;
        }
    }
}
