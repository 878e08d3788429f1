using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Bottom menu of the page's screen recordings. deleteGamgbject is the one delete button that
    /// may show, set by a long press on a recording; closing the menu hides it.
    /// </summary>
    public class YRecordMenu : BottomMenuBase
    {
        public Text text;
        public GameObject deleteGamgbject;

        public override void OpenMenu()
        {
            base.OpenMenu();
            RightToolsMenu.Instance.ActiveSelectBg(true, text.transform.parent.localPosition.y);
            text.color = Color.white;
        }

        public override void CloseMenu()
        {
            base.CloseMenu();
            RightToolsMenu.Instance.ActiveSelectBg(false, 0f);
            text.color = RightToolsMenu.Instance.unSelectColor;
            if (deleteGamgbject != null)
            {
                deleteGamgbject.SetActive(false);
            }
        }
    }
}
