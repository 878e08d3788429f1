/*
 * Splits a drag on one of the user's asset tiles into either a scroll of the enclosing ScrollRect
 * or a drag of a pooled floating copy of the tile's texture, and reports drops, taps and long
 * presses through callbacks set in Intialize. Undecided drag events add up movement until the
 * third one, which fixes the mode for the rest of the gesture. OnEndDrag reports an item drop,
 * releases the copy and clears the state. The copy lives in a static field shared by all
 * instances.
 */
namespace BELREDOR.PictureBooks.UI
{
    using BELREDOR.Net;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class MyAssetsItemTrigger : UITouchBase, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, ILongPressHandler
    {
        public static RectTransform target;
        public static RawImage targetImage;
        public PB.EnumAssetType assetType;
        
        protected bool isDraging = false;
        private  DragType dragType = DragType.None;
        private ScrollRect scrollRect;
        private UnityAction<Vector3,Texture> onSelected;
        private UnityAction onLongClick;
        private RawImage rawImage;
        private Vector2 totalDelta = Vector2.zero;
        private int checkTimes;

        public MyAssetsItemTrigger() : base() { } 
        
        /// <summary>
        /// Must run before any drag event, because scrollRect is used unchecked. Null arguments
        /// keep any callbacks set earlier.
        /// </summary>
        public void Intialize(ScrollRect scroll,UnityAction<Vector3,Texture> onSelected = null, UnityAction onLongClick = null)
        {
            scrollRect = scroll;
            if (onSelected != null)
            {
                this.onSelected = onSelected;
            }
            if (onLongClick != null)
            {
                this.onLongClick = onLongClick;
            }
        }
        
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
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
                    // The null check lets the drag continue if the shared copy has already been
                    // released.
                    if (target != null)
                    {
                        target.position = eventData.position;
                    }
                    break;
                case DragType.Scroll:
                    scrollRect.OnDrag(eventData);
                    break;
                case DragType.None:
                    totalDelta += new Vector2(Mathf.Abs(delta.x), Mathf.Abs(delta.y));
                    checkTimes++;
                    if (checkTimes > 2)
                    {
                        // Here vertical dominance means scroll. With summed movement x 10 and y
                        // 15, 12.3 <= 15, so the drag scrolls. With x 10 and y 12, 12.3 > 12, so
                        // the tile is picked up.
                        if (totalDelta.x * 1.23f <= totalDelta.y)
                        {
                            dragType = DragType.Scroll;
                        }
                        else
                        {
                            dragType = DragType.Item;
                            // A fresh copy is taken from the pool on every pick-up and parented
                            // under the MiddleManage object; the next drag event sets its
                            // position.
                            target = CreatGame();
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
            go.transform.SetParent(PB.MiddleManage.Instance.transform);
            go.GetComment<RawImage>().texture = rawImage.texture;
            return go.GetComment<RectTransform>();
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            isDraging = false;
            totalDelta = Vector2.zero;
            scrollRect.OnEndDrag(eventData);
            // Only an item drag reports the drop point and texture.
            if (dragType == DragType.Item && onSelected!=null)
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

        /// <summary>
        /// Fires only the long-press callback and leaves the drag state untouched.
        /// </summary>
        public void OnLongPress(PointerEventData eventData)
        {
            if (this.onLongClick != null)
            {
                this.onLongClick();
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isDraging == true)
            {
                return;
            }
            OnTouchDetect(this.compatiblePanel);
            // A tap reports Vector3.zero as its position, unlike a drop, which reports the pointer
            // position.
            if (this.onSelected != null)
            {
                this.onSelected(Vector3.zero, GetComponent<RawImage>().texture);
            }
        }
    }
}
