using BELREDOR.Misc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BELREDOR.Draw
{
    /// <summary>
    /// Drawing on the page through the DrawBrushCamera. While drawing is on, a press on the UI
    /// object named "Draw", the drag and the release make a BrushContext stroke, whose stamps come
    /// back here and go to the camera.
    /// </summary>
    public class DrawCamverCtrl : Singleton<DrawCamverCtrl>
    {
        public string tempScreenPixelTextureBytesBase64 = string.Empty;

        private DrawBrushCamera drawCamera;
        private BrushContext stroke;

        private DrawBrushCamera DrawCamera
        {
            get { return drawCamera ? drawCamera : (drawCamera = FindObjectOfType<DrawBrushCamera>()); }
        }

        public void StartDraw()
        {
            LDrawParameter.isDrawIng = true;
        }

        public void StopDraw()
        {
            LDrawParameter.isDrawIng = false;
        }

        public void DrawBegin(Vector2 pos, UnityAction callback)
        {
            DrawCamera.DrawBegin(pos, callback);
        }

        public void Draw(Vector3 pos)
        {
            DrawCamera.Draw(pos);
        }

        /// <summary>The stroke's stamps are in the camera's picture now: the camera stops drawing them again.</summary>
        public void DrawEnd()
        {
            DrawCamera.CommandBuffer.Clear();
        }

        private void Update()
        {
            if (!LDrawParameter.isDrawIng)
            {
                return;
            }
            Vector2 pos = Input.mousePosition;
            if (Input.GetMouseButtonDown(0) && OverDraw(pos))
            {
                stroke = new BrushContext();
                stroke.BeginLine(pos);
            }
            else if (stroke != null && Input.GetMouseButtonUp(0))
            {
                stroke.EndLine(null);
                stroke = null;
            }
            else if (stroke != null && Input.GetMouseButton(0))
            {
                stroke.AddPoint(pos);
            }
        }

        private static bool OverDraw(Vector2 pos)
        {
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = pos }, results);
            return results.Count > 0 && results[0].gameObject.name == "Draw";
        }
    }
}
