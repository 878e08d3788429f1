/*
 * Turns mouse and touch input into strokes. Each pointer id (the touch fingerId, or 0 for the
 * mouse) maps to one BrushContext in brushDic. BeginLine creates the context and draws the start
 * point, and ContinueLine adds and draws each further position. EndLine adds the final point,
 * draws with islast true, removes the context and records history on the draw rect. Update drives
 * only the mouse path, and only when the topmost UI hit under the cursor is named "Draw".
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
namespace BELREDOR.Draw02
{
    public class LDrawMono : MonoBehaviour
    {
        public LineConfige lineConfige;
        [SerializeField]
        LDrawPiexlRect drawRect;
        public bool IsStartDraw;
        Dictionary<int, BrushContext> brushDic = new Dictionary<int, BrushContext>();

        /// <summary>
        /// A begin for an id whose stroke is still open ends that stroke at this position instead
        /// of starting a new one.
        /// </summary>
        void BeginLine(Vector3 postion, int id = 0)
        {
            if (brushDic.ContainsKey(id))
            {
                EndLine(postion, id);
            }
            else
            {
                BrushContext brushContext = new BrushContext(lineConfige);
                brushDic.Add(id, brushContext);
                brushContext.ResetBrushContext();
                // Marked as the start, so pixel configs lock the fill area and the fill brush acts
                // on it.
                brushContext.AddPoint(postion, true);
                brushContext.BrushDraw(false);
            }

        }
        void ContinueLine(Vector3 postion, int id = 0)
        {
            // Positions for ids with no open stroke are ignored, for example a move after the
            // release.
            if (brushDic.ContainsKey(id))
            {
                BrushContext brushContext = brushDic[id];
                brushContext.AddPoint(postion);
                brushContext.BrushDraw(false);
            }
        }
        void EndLine(Vector3 postion, int id = 0)
        {
            // This guard makes a second end for the same id a no-op, which happens when MousePaint
            // and Update both see the same release.
            if (brushDic.ContainsKey(id))
            {
                BrushContext brushContext = brushDic[id];
                brushContext.AddPoint(postion);
                brushContext.BrushDraw(true);
                brushDic.Remove(id);
                drawRect.AddHistory();
            }
        }
        bool HandleTouch()
        {
            // Returns true whenever any touch is present, whatever its phase.
            if (Input.touchCount > 0)
            {
                foreach (Touch touch in Input.touches)
                {
                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                            BeginLine(touch.position, touch.fingerId);
                            if (GraffitiBasePanel.CurrentBasePanel != null)
                            {
                                GraffitiBasePanel.CurrentBasePanel.CloseUI();
                            }
                            break;
                        // A stationary finger adds its unchanged position every frame, and
                        // RemoveSamePoint then drops that repeat.
                        case TouchPhase.Stationary:
                        case TouchPhase.Moved:
                            ContinueLine(touch.position, touch.fingerId);
                            break;
                        case TouchPhase.Canceled:
                        case TouchPhase.Ended:
                            EndLine(touch.position, touch.fingerId);
                            break;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// EventSystem.RaycastAll sorts its results, and Update treats results[0] as the topmost
        /// hit.
        /// </summary>
        public List<RaycastResult> RaycastOnUI(Vector2 pos)
        {
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.position = pos;
            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(data, raycastResults);
            return raycastResults;
        }


        void Update()
        {
            if (IsStartDraw)
            {
                List<RaycastResult> results = RaycastOnUI(Input.mousePosition);
                // With no UI hit at all nothing is painted.
                if (results != null && results.Count > 0)
                {
                    if (results[0].gameObject.name == "Draw")
                    {
                        MousePaint();
                    }
                }
                // A release over other UI, where MousePaint does not run, still ends the open stroke
                // at the release point.
                if (Input.GetMouseButtonUp(0))
                {
                    EndLine(Input.mousePosition);
                }
            }

        }



        void MousePaint()
        {
            if (Input.GetMouseButtonDown(0))
            {
                BeginLine(Input.mousePosition);
                if (GraffitiBasePanel.CurrentBasePanel != null)
                {
                    GraffitiBasePanel.CurrentBasePanel.CloseUI();
                }
            }
            // GetMouseButton is also true in the frame of the press, so that frame adds the start
            // position twice, and the repeat is trimmed by RemoveSamePoint.
            if (Input.GetMouseButton(0) && IsStartDraw)
            {
                ContinueLine(Input.mousePosition);
            }
            if (Input.GetMouseButtonUp(0) && IsStartDraw)
            {
                EndLine(Input.mousePosition);
            }
        }
    }
}
