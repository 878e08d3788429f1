using BELREDOR.Net.Json;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// A teaching guide on a review page: shown as in the editor, and not editable.
    /// </summary>
    public class LReviewEduGuideGameObject : LEduGuideGameObject
    {
        public LReviewEduGuideGameObject(Transform parent) : base(parent)
        {
        }

        public new void Recover(EduGuideModel model, int index)
        {
            base.Recover(model, index);
            inputField.interactable = false;
        }
    }
}
