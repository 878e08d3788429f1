using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Shows and hides the theme panel from the theme tab.
    /// </summary>
    public class YThemeClick : MonoBehaviour
    {
        [SerializeField]
        private GameObject themePanel;

        public void ThemeOpenOrClose()
        {
            themePanel.SetActive(!themePanel.activeSelf);
        }

        public void ThemeClose()
        {
            themePanel.SetActive(false);
        }
    }
}
