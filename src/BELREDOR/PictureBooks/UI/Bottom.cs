using DG.Tweening;
using UnityEngine;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// The bottom bar. TurnOut slides it down out of view, TurnNewOut puts it there at once (before
    /// the editor's opening animation) and TurnIn slides it back to where it started.
    /// </summary>
    public class Bottom : MonoBehaviour
    {
        public static Bottom Instance;
        RectTransform rect;
        float inY;

        void Awake()
        {
            Instance = this;
            rect = transform as RectTransform;
            inY = rect.anchoredPosition.y;
        }

        public void TurnOut()
        {
            rect.DOAnchorPosY(inY - rect.rect.height, 0.2f);
        }

        public void TurnNewOut()
        {
            rect.DOKill();
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, inY - rect.rect.height);
        }

        public void TurnIn()
        {
            rect.DOAnchorPosY(inY, 0.4f);
        }
    }
}
