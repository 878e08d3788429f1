using BELREDOR.Misc;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Page buttons above the thumbnail strip. The add button opens the theme panel to pick the new
    /// page's background, and is disabled once the book has the most pages allowed.
    /// </summary>
    public class LeftPageMenu : MonoBehaviour
    {
        public static LeftPageMenu Instance;
        [SerializeField] Button addBtn;

        void Awake()
        {
            Instance = this;
        }

        public void UnableAddBtn()
        {
            addBtn.interactable = LeftPageLayoutMenu.Instance.ChildList.Count < ConstValues.MaxPageCount;
        }

        public void OnAddBtnClick()
        {
            YThemeManager themeManager = FindObjectOfType<YThemeManager>();
            themeManager.operate = ThemeOperate.AddThemeBg;
            if (!themeManager.isOpen)
            {
                themeManager.OnOpenMenu();
            }
        }
    }
}
