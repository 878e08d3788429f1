using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Tool column on the right: a highlight bar sits behind the tool whose menu is open.
    /// </summary>
    public class RightToolsMenu : MonoBehaviour
    {
        public static RightToolsMenu Instance;
        public Color unSelectColor;
        [SerializeField] RectTransform selectBg;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// y is the local y of the tool's button, a sibling of the bar.
        /// </summary>
        public void ActiveSelectBg(bool active, float y = 0)
        {
            selectBg.gameObject.SetActive(active);
            if (active)
            {
                Vector3 pos = selectBg.localPosition;
                pos.y = y;
                selectBg.localPosition = pos;
            }
        }
    }
}
