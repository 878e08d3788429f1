using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// The home page's list menu. Its buttons call LittleClick (back to the small list) and
    /// MoreClick (another menu), which tell the content panels below it.
    /// </summary>
    public class RHomeListMenu : MonoBehaviour
    {
        public UnityAction onLittleClick;
        public UnityAction onMoreClick;

        public void LittleClick()
        {
            onLittleClick?.Invoke();
        }

        public void MoreClick()
        {
            onMoreClick?.Invoke();
        }
    }
}
