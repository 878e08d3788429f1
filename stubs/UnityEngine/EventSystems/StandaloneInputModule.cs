// Stand-in for UnityEngine.EventSystems.StandaloneInputModule: each frame it reads the touches
// from Input, or the mouse's left button when no finger is down, raycasts through the EventSystem
// and sends pointer enter/exit, down, up, click, potential drag, begin drag (past the drag
// threshold), drag and end drag to the objects under the pointer, as the engine's module does.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : BaseInputModule
    {
        private const float k_DoubleClickTime = 0.3f;
        private const int k_MouseId = -1;

        private readonly Dictionary<int, PointerEventData> m_Pointers = new Dictionary<int, PointerEventData>();
        private readonly List<RaycastResult> m_Hits = new List<RaycastResult>();

        public override void Process()
        {
            if (Input.touchCount > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    bool pressed = touch.phase == TouchPhase.Began;
                    bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
                    PointerEventData data = Pointer(touch.fingerId, touch.position);
                    ProcessPointer(data, pressed, released, true);
                    if (released)
                    {
                        m_Pointers.Remove(touch.fingerId);
                    }
                }
                return;
            }
            PointerEventData mouse = Pointer(k_MouseId, Input.mousePosition);
            // Only the left mouse button is read. Unity's module also sends update-selected
            // events, scroll, right and middle buttons, and move, submit and cancel navigation to
            // the selected object, none of which this stub sends.
            ProcessPointer(mouse, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0), false);
        }

        private PointerEventData Pointer(int id, Vector2 position)
        {
            if (!m_Pointers.TryGetValue(id, out PointerEventData data))
            {
                data = new PointerEventData(eventSystem) { position = position };
                m_Pointers[id] = data;
            }
            data.delta = position - data.position;
            data.position = position;
            data.button = PointerEventData.InputButton.Left;
            eventSystem.RaycastAll(data, m_Hits);
            data.pointerCurrentRaycast = m_Hits.Count > 0 ? m_Hits[0] : default;
            m_Hits.Clear();
            return data;
        }

        private void ProcessPointer(PointerEventData data, bool pressed, bool released, bool touch)
        {
            GameObject over = data.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                Press(data, over, touch);
            }
            if (released)
            {
                Release(data, over, touch);
            }
            if (!(touch && released))
            {
                EnterAndExit(data, over);
                Drag(data);
            }
        }

        private void Press(PointerEventData data, GameObject over, bool touch)
        {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, data);
            }
            if (touch)
            {
                EnterAndExit(data, over);
            }
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            float now = Time.unscaledTime;
            data.clickCount = pressed == data.lastPress && now - data.clickTime < k_DoubleClickTime ? data.clickCount + 1 : 1;
            data.clickTime = now;
            data.pointerPress = pressed;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            if (data.pointerDrag != null)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }
        }

        private void Release(PointerEventData data, GameObject over, bool touch)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            bool dragged = data.pointerDrag != null && data.dragging;
            if (data.eligibleForClick && data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            }
            data.eligibleForClick = false;
            data.pointerPress = null;
            // A drag that ends sends no drop event to the object under the pointer. Unity's module
            // sends one through the hierarchy when no click fired.
            if (dragged)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            }
            data.dragging = false;
            data.pointerDrag = null;
            if (touch)
            {
                EnterAndExit(data, null);
            }
        }

        private void Drag(PointerEventData data)
        {
            if (data.pointerDrag == null || !data.IsPointerMoving())
            {
                return;
            }
            if (!data.dragging)
            {
                float threshold = eventSystem.pixelDragThreshold;
                if (data.useDragThreshold && (data.pressPosition - data.position).sqrMagnitude < threshold * threshold)
                {
                    return;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        /// <summary>Sends exit to the hovered objects that are no longer above the target, and enter to the new ones.</summary>
        private static void EnterAndExit(PointerEventData data, GameObject target)
        {
            // This stub tracks hover only through data.hovered and never sets data.pointerEnter.
            // Unity's exit-and-enter handling does set pointerEnter.
            var chain = new List<GameObject>();
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            foreach (GameObject go in data.hovered.ToArray())
            {
                if (!chain.Exists(c => ReferenceEquals(c, go)))
                {
                    ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.RemoveAll(h => ReferenceEquals(h, go));
                }
            }
            foreach (GameObject go in chain)
            {
                if (!data.hovered.Exists(h => ReferenceEquals(h, go)))
                {
                    ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
                    data.hovered.Add(go);
                }
            }
        }
    }
}
