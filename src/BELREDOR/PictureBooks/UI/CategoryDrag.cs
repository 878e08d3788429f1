using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Watches the drags on the asset grid: a drag that ends pushed up collapses the levels above
    /// to give the grid room, and a drag that ends pulled down with the grid at its top expands
    /// them again.
    /// </summary>
    public class CategoryDrag : MonoBehaviour
    {
        [SerializeField]
        private float minDistance = 30f;
        private UnityAction collapse;
        private UnityAction expand;
        private ScrollRect scrollRect;
        private Vector2 startPosition;
        private bool collapsed;

        public void Init(UnityAction collapse, UnityAction expand, ScrollRect scrollRect)
        {
            this.collapse = collapse;
            this.expand = expand;
            this.scrollRect = scrollRect;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            startPosition = eventData.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            float distance = eventData.position.y - startPosition.y;
            if (distance > minDistance && !collapsed)
            {
                collapsed = true;
                collapse?.Invoke();
            }
            else if (distance < -minDistance && collapsed && scrollRect.verticalNormalizedPosition >= 0.99f)
            {
                collapsed = false;
                expand?.Invoke();
            }
        }
    }
}
