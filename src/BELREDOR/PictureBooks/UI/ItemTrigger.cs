using UnityEngine;
using UnityEngine.EventSystems;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Base of the item triggers that take drags and clicks; draging is true from the start of a
    /// drag to its end, so a subclass can drop the click that ends a drag.
    /// </summary>
    public class ItemTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        protected bool draging;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            draging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            draging = false;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
