/*
 * Lets a vertical home content page pass its drags to the enclosing ScrollRect. It also uses the
 * end of a swipe to slide the content up by RHomeADControl.height, expanding the scroll view to
 * nearly full screen, or back down. isMove blocks a new transition while a tween is running, and
 * isMoveUp records whether the page is expanded. Start caches the canvas, the menu, the parent
 * scroll and its original size, so drags before Start would find these empty. Menu clicks collapse
 * the page or reset its anchored position.
 */
using BELREDOR.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace BELREDOR.PictureBooks.UI
{
    public class HomeContentTrigger : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public RectMask2D mask;
        public Toggle[] toggleGroup;

        private RHomeListMenu menu;
        private ScrollRect horizontalScroll;
        /// <summary>
        /// 当前页面的scroll
        /// </summary>
        private ScrollRect verticalscroll;
        private RectTransform scrollTrans;
        private Vector3 startPos;
        private Canvas canvas;
        private bool isMoveUp;
        private bool isMove;
        private float posY;
        private Vector2 size;

        private void Start()
        {
            canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
            // Expects an RHomeListMenu on the grandparent transform.
            menu = transform.parent.parent.GetComponent<RHomeListMenu>();
            startPos = transform.localPosition;
            menu.onLittleClick += () =>
            {
                if (isMoveUp)
                {
                    ChangeMoveUp(false);
                }
            };
            menu.onMoreClick += () =>
            {
                //点击其他菜单
                GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            };

            horizontalScroll = GetComponentInParent<ScrollRect>();
            scrollTrans = horizontalScroll.GetComponent<RectTransform>();
            // The original size is kept so collapsing can restore it.
            size = scrollTrans.sizeDelta;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            posY = eventData.pressPosition.y;
            horizontalScroll.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            horizontalScroll.OnDrag(eventData);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            horizontalScroll.OnEndDrag(eventData);
            // Only the last frame's delta decides the direction, so a swipe that ends moving
            // upward expands the panel; a swipe while the panel is still moving does nothing.
            if (eventData.delta.y > 0)
            {
                if (!isMoveUp && !isMove)
                {
                    isMove = true;
                    ChangeMoveUp(true);
                }
            }
            else if (isMoveUp && !isMove && horizontalScroll.verticalNormalizedPosition >= 0.95)
            {
                ChangeMoveUp(false);
                isMove = true;
            }
            posY = 0;
        }

        public void ChangeMoveUp(bool isUp)
        {
            if (isUp)
            {
                // DOMoveY moves in world units, so the canvas-unit height is multiplied by
                // scaleFactor.
                content.DOMoveY(RHomeADControl.height * canvas.scaleFactor, 0.2f).SetRelative().OnComplete(() =>
                {
                    isMove = false;
                    isMoveUp = true;

                    foreach (var item in toggleGroup)
                    {
                        // Tab toggles are locked while expanded, so the tab cannot be switched
                        // mid-expansion.
                        item.interactable = false;
                    }

                    // The expanded height is the screen height minus 120 px, converted to canvas
                    // units. For example, 1080 px at scale 1.5 gives 640. With an original height
                    // of 400, the view then moves down by (640−400)/2 = 120.
                    scrollTrans.sizeDelta = new Vector2(scrollTrans.sizeDelta.x, (Screen.height - 120) / canvas.scaleFactor);
                    scrollTrans.localPosition += Vector3.up * -(((Screen.height - 120) / canvas.scaleFactor) - size.y) / 2f;
                    mask.enabled = false;
                });
            }
            else
            {
                content.DOMoveY(-RHomeADControl.height * canvas.scaleFactor, 0.2f).SetRelative().OnComplete(() =>
                {
                    isMove = false;
                    isMoveUp = false;

                    foreach (var item in toggleGroup)
                    {
                        item.interactable = true;
                    }
                    mask.enabled = true;

                    scrollTrans.sizeDelta = size;
                    // Undoes the same offset, recomputed from the current Screen.height. It
                    // matches only if the screen height has not changed since expanding.
                    scrollTrans.localPosition -= Vector3.up * -(((Screen.height - 120) / canvas.scaleFactor) - size.y) / 2f;
                    transform.localPosition = startPos;
                    // Puts the page back at the top after restoring its size and position.
                    horizontalScroll.verticalNormalizedPosition = 0.999f;
                });
            }
        }
    }
}
