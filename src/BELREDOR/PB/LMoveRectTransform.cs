using DG.Tweening;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// Moves one RectTransform by tweens, a new move replacing the one still running.
    /// </summary>
    public class LMoveRectTransform
    {
        private readonly RectTransform rectTransform;
        private Tweener tweener;

        public LMoveRectTransform(RectTransform rectTransform)
        {
            this.rectTransform = rectTransform;
        }

        public Tweener DOAnchorPosY(float y, float duration)
        {
            if (tweener != null)
            {
                tweener.Kill();
            }
            tweener = rectTransform.DOAnchorPosY(y, duration);
            return tweener;
        }
    }
}
