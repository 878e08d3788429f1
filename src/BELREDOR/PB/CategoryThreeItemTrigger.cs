/*
 * Sorts pointer input on one tile into scrolling, dragging the item out, a click and a long press.
 * The first drag events only add up movement; on the third OnDrag the drag is fixed either as a
 * scroll, whose drags go on to the ScrollRect, or as an item drag, which follows the pointer with
 * an icon taken from IconPool. Ending an item drag reports the drop point and the tile's texture
 * through the select callback, then returns the icon and resets the state for the next drag. A
 * click reports a random point near the screen centre the same way. Begin drag, click and long
 * press each hide MiddleManage's open collect popup first.
 */
using System;
using DG.Tweening;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PictureBooks.UI;
using BELREDOR.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    public class CategoryThreeItemTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, ISingleClickHander, ILongPressHandler
    {
        /// <summary>
        /// Stays None until the direction check chooses, and is reset in OnEndDrag.
        /// </summary>
        DragType dragType = DragType.None;
        Vector2 totalDelta = Vector2.zero;
        RectTransform target;
        int checkTimes;

        ScrollRect scrollRect;

        private UnityAction<Vector3, Texture> onSelected;


        private RawImage rawImage;
        public UnityAction OnClick;

        public UnityAction OnLongCkick;
        CategoryDrag categoryDrag;

        public void Intialize(ScrollRect scroll, UnityAction<Vector3, Texture> Select, UnityAction OnLongCkick, CategoryDrag categoryDrag = null)
        {
            scrollRect = scroll;
            onSelected = Select;
            this.OnLongCkick = OnLongCkick;
            this.categoryDrag = categoryDrag;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (MiddleManage.Instance.Current_Asset_Collect != null)
            {
                MiddleManage.Instance.Current_Asset_Collect.HideUI();
            }
            // Begin and end are always passed to the ScrollRect, but its drags only once the drag
            // has been judged a scroll.
            scrollRect.OnBeginDrag(eventData);
            if (categoryDrag != null)
            {
                categoryDrag.OnBeginDrag(eventData);
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 delta = eventData.delta;

            switch (dragType)
            {
                case DragType.Item:
                    if (target)
                    {
                        target.position = eventData.position;
                    }
                    break;
                case DragType.Scroll:
                    scrollRect.OnDrag(eventData);
                    break;
                case DragType.None:
                    // Absolute values, so a drag back and forth still counts as movement on that
                    // axis.
                    totalDelta += new Vector2(Mathf.Abs(delta.x), Mathf.Abs(delta.y));
                    checkTimes++;
                    if (checkTimes > 2)
                    {
                        // A scroll needs the vertical total to be at least 1.23 times the
                        // horizontal one: x 10 and y 15 gives 12.3 <= 15, a scroll; x 10 and y 12
                        // gives an item drag.
                        if (totalDelta.x * 1.23f <= totalDelta.y)
                            dragType = DragType.Scroll;
                        else
                        {
                            dragType = DragType.Item;
                            target = CreatGame();
                            target.position = eventData.position;
                            // The icon takes the tile's own size.
                            target.sizeDelta = GetComponent<RectTransform>().sizeDelta;
                        }
                    }
                    break;
                default:
                    break;
            }
            if (categoryDrag != null)
            {
                categoryDrag.OnDrag(eventData);
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            totalDelta = Vector2.zero;
            scrollRect.OnEndDrag(eventData);
            if (dragType == DragType.Item)
            {
                if (null != onSelected)
                    onSelected(eventData.position, GetComponent<RawImage>().texture);
            }
            dragType = DragType.None;
            if (target)
            {

                // Goes through IconPool, which skips an icon that ClearAll has already returned.
                SingletonNotMono<IconPool>.Instance.Release(target.gameObject);
                target = null;

            }
            checkTimes = 0;
            
            if (categoryDrag != null)
            {
                categoryDrag.OnEndDrag(eventData);
            }
        }


        public void OnLongPress(PointerEventData eventData)
        {
            if (MiddleManage.Instance.Current_Asset_Collect != null)
            {
                MiddleManage.Instance.Current_Asset_Collect.HideUI();
            }
            if (OnLongCkick != null)
                OnLongCkick();
        }
        public void OnSingleClick(PointerEventData eventData)
        {
            if (MiddleManage.Instance.Current_Asset_Collect != null)
            {
                MiddleManage.Instance.Current_Asset_Collect.HideUI();
            }
            // Integer bounds pick the int overload, whose top bound is excluded: on a
            // 1920-pixel-wide screen x falls in 860 to 1059.
            float x = UnityEngine.Random.Range(Screen.width / 2 - 100, Screen.width / 2 + 100);
            float y = UnityEngine.Random.Range(Screen.height / 2 - 100, Screen.height / 2 + 100);
            Vector2 vector = new Vector2(x, y);
            if (null != onSelected)
                onSelected(vector, GetComponent<RawImage>().texture);
        }

        RectTransform CreatGame()
        {
            if (null == rawImage)
                rawImage = GetComponent<RawImage>();
            GameObject go = SingletonNotMono<IconPool>.Instance.Get();
            // Drag icons are parented under the MiddleManage panel.
            go.transform.SetParent(MiddleManage.Instance.transform);
            LUtil.GetComment<RawImage>(go).texture = rawImage.texture;
            return LUtil.GetComment<RectTransform>(go);

        }
    }
}
