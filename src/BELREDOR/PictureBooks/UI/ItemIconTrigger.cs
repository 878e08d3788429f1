/*
 * Turns a drag on an item icon inside a scroll view into either a scroll or a drag of a floating
 * copy of the icon, and reports drops and taps through a callback. The first drag events only add
 * up movement. On the third one the gesture is classified, and from then on events either go to
 * the ScrollRect or move the copy. The copy is a pooled RawImage held in a static field, so all
 * icons share it, and OnEndDrag returns it to the pool and resets the state for the next gesture.
 */
namespace BELREDOR.PictureBooks.UI
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
    using BELREDOR.Misc;
    using BELREDOR.Net;
    using DG.Tweening;
    using UnityEngine.UI;

    public class ItemIconTrigger : UITouchBase, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Shared by every instance, so at most one floating copy is held at a time; OnEndDrag
        /// releases it and sets this back to null.
        /// </summary>
        public static RectTransform target;
        public static RawImage targetImage;
        
        protected bool isDraging = false;
        private  DragType dragType = DragType.None;
        private ScrollRect scrollRect;
        private UnityAction<Vector3, Texture> onSelected;
        private RawImage rawImage;
        private Vector2 totalDelta = Vector2.zero;
        private int checkTimes;

        public ItemIconTrigger() : base() { } 
        
        /// <summary>
        /// Must run before any drag event, because the drag handlers call scrollRect without a null
        /// check. A null onSelected keeps any callback set earlier.
        /// </summary>
        public void Intialize(ScrollRect scroll, UnityAction<Vector3, Texture> onSelected= null)
        {
            scrollRect = scroll;
            if (onSelected != null)
            {
                this.onSelected = onSelected;
            }
        }
        
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Forwarded first so the ScrollRect is ready if the gesture turns out to be a scroll.
            scrollRect.OnBeginDrag(eventData);
            if (PB.MiddleManage.Instance.Current_Asset_Collect != null)
            {
                PB.MiddleManage.Instance.Current_Asset_Collect.HideUI();
                PB.MiddleManage.Instance.Current_Asset_Collect = null;
            }
            isDraging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 delta = eventData.delta;
            switch (dragType)
            {
                case DragType.Item:
                    target.position = eventData.position;
                    break;
                case DragType.Scroll:
                    scrollRect.OnDrag(eventData);
                    break;
                case DragType.None:
                    // Absolute values are summed so back-and-forth motion still counts. On the
                    // third undecided event, horizontal movement greater than vertical movement
                    // times DRAG_W_H_RATIO makes a scroll, and anything else picks the item up.
                    totalDelta += new Vector2(Mathf.Abs(delta.x), Mathf.Abs(delta.y));
                    checkTimes++;
                    if (checkTimes > 2)
                    {
                        if (totalDelta.x > totalDelta.y * ConstValues.DRAG_W_H_RATIO)
                        {
                            dragType = DragType.Scroll;
                        }
                        else
                        {
                            dragType = DragType.Item;
                            // An existing copy is reused rather than taking another one from the
                            // pool.
                            if (target == null)
                                target = CreatGame();
                            target.position = eventData.position;
                            target.sizeDelta = GetComponent<RectTransform>().sizeDelta;
                        }

                    }
                    
                    break;
            }
        }

        private RectTransform CreatGame()
        {
            if (rawImage == null)
                rawImage = GetComponent<RawImage>();
            GameObject go = PB.LGameobjectPool.Instance.Get(PB.ObjectType.TempRawImage);
            go.transform.SetParent(Bottom.Instance.transform);
            go.GetComment<RawImage>().texture = rawImage.texture;
            go.GetComment<RawImage>().color = rawImage.color;
            return go.GetComment<RectTransform>();
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            isDraging = false;
            totalDelta = Vector2.zero;
            scrollRect.OnEndDrag(eventData);
            // Only an item drag reports the drop point and texture; a scroll ends without a
            // callback.
            if (dragType == DragType.Item && onSelected !=null)
            {
                onSelected(eventData.position, GetComponent<RawImage>().texture);
            }
            dragType = DragType.None;
            if (target != null)
            {
                PB.LGameobjectPool.Instance.Release(PB.ObjectType.TempRawImage, target.gameObject);
                target = null;
            }
            checkTimes = 0;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isDraging == true)
            {
                return;
            }
            OnTouchDetect(this.compatiblePanel);

            // A tap places the item at a random point within 100 pixels of screen centre. The
            // integer Random.Range excludes its upper bound, so a screen 1080 wide gives x from
            // 440 to 639.
            var x = Random.Range(Screen.width / 2 - 100, Screen.width / 2 + 100);
            var y = Random.Range(Screen.height / 2 - 100, Screen.height / 2 + 100);
            var pos = new Vector2(x, y);
            if (this.onSelected != null)
            {
                this.onSelected(pos, GetComponent<RawImage>().texture);
            }
        }
    }

}
