using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// Raises the gestures of CustomExecuteEvents from the pointer (the first finger, else the
    /// mouse). A press held LongPressTime without moving past the drag threshold is a long press; a
    /// release before that is a single click, or a double click when it follows a click on the same
    /// double-click handler within DoubleClickTime. Each goes to the first handler from the pressed
    /// object up. Create makes it at start, on an object kept across scenes.
    /// </summary>
    public class GestureDispatcher : MonoBehaviour
    {
        public const float LongPressTime = 0.8f;
        public const float DoubleClickTime = 0.5f;

        readonly List<RaycastResult> hits = new List<RaycastResult>();
        PointerEventData pointer;
        GameObject pressed;
        float pressTime;
        bool longPressed;
        GameObject lastClicked;
        float lastClickTime;

        [RuntimeInitializeOnLoadMethod]
        public static void Create()
        {
            DontDestroyOnLoad(new GameObject("GestureDispatcher", typeof(GestureDispatcher)));
        }

        void Update()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return;
            }
            Vector2 position = Input.mousePosition;
            bool down = Input.GetMouseButtonDown(0), up = Input.GetMouseButtonUp(0);
            if (Input.touchCount > 0)
            {
                Touch touch = Input.touches[0];
                position = touch.position;
                down = touch.phase == TouchPhase.Began;
                up = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
            }
            if (down)
            {
                pointer = new PointerEventData(eventSystem) { position = position, pressPosition = position };
                eventSystem.RaycastAll(pointer, hits);
                pressed = hits.Count > 0 ? hits[0].gameObject : null;
                hits.Clear();
                pressTime = Time.unscaledTime;
                longPressed = false;
            }
            if (pressed == null)
            {
                return;
            }
            pointer.position = position;
            if ((position - pointer.pressPosition).sqrMagnitude > eventSystem.pixelDragThreshold * eventSystem.pixelDragThreshold)
            {
                // A drag, which the drag handlers take.
                pressed = null;
                return;
            }
            if (!longPressed && Time.unscaledTime - pressTime >= LongPressTime)
            {
                longPressed = true;
                ExecuteEvents.ExecuteHierarchy(pressed, pointer, CustomExecuteEvents.longPressHander);
            }
            if (up)
            {
                if (!longPressed)
                {
                    Click();
                }
                pressed = null;
            }
        }

        void Click()
        {
            GameObject handler = ExecuteEvents.GetEventHandler<IDoubleClickHandler>(pressed);
            if (handler != null && handler == lastClicked && Time.unscaledTime - lastClickTime < DoubleClickTime)
            {
                lastClicked = null;
                ExecuteEvents.Execute(handler, pointer, CustomExecuteEvents.doubleClickHander);
                return;
            }
            lastClicked = handler;
            lastClickTime = Time.unscaledTime;
            ExecuteEvents.ExecuteHierarchy(pressed, pointer, CustomExecuteEvents.singleClickHander);
        }
    }
}
