/*
 * Lets the user trace a loop over a RawImage and keep the enclosed area, as the LCutAddNoose
 * behind Open, Close and Save. Open allocates a transparent ARGB32 mask sized to drawRectTransform
 * and binds it as _MaskTex on both materials. While open, Update checks whether the pointer is
 * over the UI object named "Draw". If so, MousePaint converts the pointer to texture pixels and
 * stamps circles into the byte buffer, and Apply uploads that buffer. Screen positions gathered in
 * allPos go to FindPath through SaveNosses. FindPath flood-fills the loop, captures its bounding
 * rect from RenderCamera's target at end of frame into drawRawImage.texture, then resets the mask.
 * ClipperAddNooseManage shows and hides the save button around each stroke.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BELREDOR.Draw02;
using UnityEngine.EventSystems;
using BELREDOR.Misc;
using UniRx;
using UnityEngine.Events;

namespace BELREDOR.UI
{
    public class LNosse : LCutAddNoose
    {
        [SerializeField] RectTransform drawRectTransform;
        [SerializeField] Camera RenderCamera;
        [SerializeField] Color drawColor;
        /// <summary>
        /// Brush radius in pixels, passed to LDrawTool.DrawCircle for each stamp.
        /// </summary>
        [SerializeField] int radius;
        /// <summary>
        /// Minimum distance in pixels, after dividing by ConstValues.ScaleFactor, before a
        /// connecting line is drawn. Cast to int, it is also the step value given to
        /// LDrawTool.DrawLine.
        /// </summary>
        [SerializeField] float offset;
        [SerializeField] RawImage drawRawImage;
        [SerializeField] Material NormalMaterial, AbnormalMaterial;

        /// <summary>
        /// Looked up in Start if not assigned. MousePaint, SaveNosses and Clear call it
        /// unconditionally, so the scene must contain one.
        /// </summary>
        ClipperAddNooseManage manage;
        /// <summary>
        /// Only the IsNeedApply setter takes this lock. The getter and the direct writes to
        /// isNeedApply do not.
        /// </summary>
        object locker = new object();

        private int width;
        private int height;

        private bool isNeedApply;
        public bool IsNeedApply
        {
            get { return isNeedApply; }
            set
            {
                lock (locker)
                {
                    isNeedApply = value;
                }
            }
        }

        private Texture2D Transparent;//画布
        /// <summary>
        /// CPU-side mask pixels, width*height*4 bytes in ARGB32 order. Drawing routines write here,
        /// and Apply copies it into Transparent. A freshly allocated array is all zeros, which
        /// gives a fully transparent mask.
        /// </summary>
        private byte[] TransparentBytes;//重置画布

        /// <summary>
        /// Gates Update and makes a repeated Open a no-op, so the existing mask is kept until Close
        /// clears this flag.
        /// </summary>
        private bool isRun;//是否显示
        private Vector2 preUV, newUV, startUV, endUV;//UV坐标
        /// <summary>
        /// Holds screen-space pointer positions, not UVs, for the current stroke. FindPath uses
        /// them for its bounding box and the capture rect.
        /// </summary>
        private List<Vector2> allPos = new List<Vector2>();
        private Vector3 originalanchoredPosition;//LRawIMage移动

        private bool isDrag;//防止拖拽时产生涂鸦

        void Start()
        {
            if (manage == null)
            {
                manage = FindObjectOfType<ClipperAddNooseManage>();
            }
        }

        /// <summary>
        /// 显示界面时，初始化参数
        /// </summary>
        public override void Open()
        {
            if (!isRun)
            {
                // For an 800×600 rect, the buffer is 800*600*4 = 1,920,000 bytes. This exactly
                // matches an ARGB32 texture without mipmaps, as LoadRawTextureData requires.
                width = (int)drawRectTransform.rect.width;
                height = (int)drawRectTransform.rect.height;
                Transparent = new Texture2D(width, height, TextureFormat.ARGB32, false);
                TransparentBytes = new byte[width * height * 4];
                Transparent.LoadRawTextureData(TransparentBytes);
                Transparent.Apply(false);
                // Both materials sample the same mask texture, so swapping materials in FindPath
                // keeps the drawn mask visible.
                AbnormalMaterial.SetTexture("_MaskTex", Transparent);
                NormalMaterial.SetTexture("_MaskTex", Transparent);
                drawRawImage.material = NormalMaterial;
                isRun = true;
            }
        }

        public override void Close()
        {
            // The mask texture is kept. The next Open allocates a new one because isRun is now
            // false.
            isRun = false;
            drawRawImage.material = null;
            allPos.Clear();
        }

        public void FindPath(List<Vector2> pos)
        {
            if (pos != null && pos.Count > 0)
            {
                // Computes the bounding box of the stroke's screen points.
                float minX = 0, maxX = 0, minY = 0, maxY = 0;
                minX = maxX = pos[0].x;
                minY = maxY = pos[0].y;
                foreach (var p in pos)
                {
                    if (p.x < minX)
                    {
                        minX = p.x;
                    }
                    if (p.x > maxX)
                    {
                        maxX = p.x;
                    }
                    if (p.y < minY)
                    {
                        minY = p.y;
                    }
                    if (p.y > maxY)
                    {
                        maxY = p.y;
                    }
                }
                //取外包矩形中点，判断是否在画线上
                Vector2 mid = (new Vector2(minX, minY) + new Vector2(maxX, maxY)) / 2.0f;
                // If the box centre equals the midpoint of the first and last points, the stroke
                // is treated as no loop and the canvas is reset. A square through
                // (0,0),(10,0),(10,10),(0,10) gives centre (5,5) against (0,5), so the distance is
                // 5 and it fills. A straight stroke from (0,0) to (10,0) gives (5,0) against
                // (5,0), so the distance is 0 and it resets.
                float distance = Vector2.Distance(mid, (pos[0] + pos[pos.Count - 1]) / 2.0f);
                if (distance > 0.0f)
                {
                    Vector2 pixelUv;
                    GetTextureUV(mid, out pixelUv);
                    IsNeedApply = false;
                    // The fill is seeded at the box centre converted to pixel coordinates, and
                    // runs and uploads on this thread.
                    FloodFill((int)pixelUv.x, (int)pixelUv.y);
                    //更换材质球
                    drawRawImage.material = AbnormalMaterial;
                    Rect rect;
                    // On Windows the capture rect's y is flipped against the screen height. With a
                    // height of 1080 and maxY 700, y becomes 380. Other platforms use minY as is.
                    if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                    {
                        Vector3 localPosition = new Vector2(minX, Screen.height - maxY);
                        rect = new Rect(localPosition.x, localPosition.y, Mathf.Abs(maxX - minX), Mathf.Abs(maxY - minY));
                    }
                    else
                    {
                        Vector3 localPosition = new Vector2(minX, minY);
                        rect = new Rect(localPosition.x, localPosition.y, Mathf.Abs(maxX - minX), Mathf.Abs(maxY - minY));
                    }
                    // The coroutine runs through UniRx's MainThreadDispatcher. AbnormalMaterial is
                    // still applied when the frame is read back.
                    MainThreadDispatcher.StartCoroutine(CaptureScreenshot(rect, (t) =>
                    {
                        drawRawImage.texture = t;
                        // After the capture, the mask is cleared and uploaded, and only then is
                        // NormalMaterial restored.
                        TransparentBytes = new byte[width * height * 4];
                        isNeedApply = true;
                        Apply();
                        
                        drawRawImage.material = NormalMaterial; //需在获得图像Bitmap后进行材质还原

                        //清空并隐藏
                        allPos.Clear();
                    }));
                }
                else
                {
                    //重置画布
                    TransparentBytes = new byte[width * height * 4];
                    IsNeedApply = true;
                    Apply();
                }
            }
        }

        private void GetTextureUV(Vector2 pos, out Vector2 pixelUV)
        {
            LDrawTool.GetTextureUV(pos, out pixelUV, RenderCamera, width, height, drawRectTransform);
        }

        public void DrawCircleRadius(int x, int y)
        {
            // The stamp writes into TransparentBytes on a thread-pool thread through
            // Observable.Start. IsNeedApply is set back on the main thread once it finishes.
            Observable.Start(() =>
            {
                LDrawTool.DrawCircle(x, y, width, height, TransparentBytes, drawColor, false, null, radius);
            }).ObserveOnMainThread().Subscribe((_) =>
            {
                IsNeedApply = true;
            });
        }

        public void DrawCircleLine(Vector2 start, Vector2 end, int offset)
        {
            Observable.Start(() =>
            {
                // DrawCircleRadius is passed to LDrawTool.DrawLine as its stamping callback, so
                // line stamps also go through the background path.
                LDrawTool.DrawLine(start, end, offset, DrawCircleRadius);
            }).ObserveOnMainThread().Subscribe((_) =>
            {
                IsNeedApply = true;
            });
        }

        public void FloodFill(int x, int y)
        {
            LDrawTool.FloodFill(x, y, width, height, TransparentBytes, drawColor);
            IsNeedApply = true;
            Apply();
        }

        public void Apply()
        {
            // Apply never clears the flag. Once it is true, each Update call uploads again until
            // FindPath sets it to false.
            if (IsNeedApply)
            {
                Transparent.LoadRawTextureData(TransparentBytes);
                Transparent.Apply(false);
            }
        }

        private System.Collections.IEnumerator CaptureScreenshot(Rect rect, UnityAction<Texture> callBack)
        {
            // Waits for the end of the frame so rendering is complete before ReadPixels.
            yield return new WaitForEndOfFrame();
            // ReadPixels reads from the active render target. The previous target is saved and
            // restored so later rendering is unaffected.
            RenderTexture rt = RenderTexture.active;
            RenderTexture.active = RenderCamera.targetTexture;
            Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.ARGB32, false);
            screenShot.ReadPixels(rect, 0, 0);
            screenShot.Apply(false);
            RenderTexture.active = rt;

            if (callBack != null)
            {
                callBack(screenShot);
            }
        }

        void Update()
        {
            if (isRun)
            {
                // Only the topmost hit is checked, so painting happens only when the object named
                // "Draw" is in front.
                List<RaycastResult> list = RaycastOnUI(Input.mousePosition);
                if (list != null && list.Count > 0)
                {
                    if (list[0].gameObject.name == "Draw")
                    {
                        MousePaint();
                        Apply();
                    }
                }
            }
        }

        public List<RaycastResult> RaycastOnUI(Vector2 pos)
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = pos;
            List<RaycastResult> result = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, result);
            return result;
        }

        private void MousePaint()
        {
            // Multi-touch gestures are ignored so they do not paint.
            if (Input.touchCount > 1)
            {
                return;
            }

            #region Painting
            // A press starts a new stroke: it hides the save button, clears the stroke points and
            // resets all UV trackers to the press point.
            if (Input.GetMouseButtonDown(0))
            {
                manage.HideSaveButton();
                allPos.Clear();
                Vector2 pixelUV;
                GetTextureUV(Input.mousePosition, out pixelUV);
                startUV = preUV = newUV = pixelUV;
                allPos.Add(Input.mousePosition);
                DrawCircleRadius((int)newUV.x, (int)newUV.y);
            }
            if (Input.GetMouseButton(0))
            {
                Vector2 pixelUV;
                GetTextureUV(Input.mousePosition, out pixelUV);
                preUV = newUV;
                endUV = newUV = pixelUV;
                allPos.Add(Input.mousePosition);
                DrawCircleRadius((int)newUV.x, (int)newUV.y);
            }
            // A zero preUV means no stroke has started yet, so there is nothing to connect.
            if (preUV == Vector2.zero)
            {
                return;
            }

            // Fills gaps left by fast movement. With offset 5 and ScaleFactor 1, moving from
            // (10,10) to (20,10) gives 10 > 5, so a line is drawn.
            if (Vector2.Distance(preUV, newUV) / ConstValues.ScaleFactor > offset)
            {
                DrawCircleLine(preUV, newUV, (int)offset);
                preUV = newUV;
            }

            if (Input.GetMouseButtonUp(0))
            {
                // On release, the end is joined back to the start to close the loop if they are
                // far apart, and then the save button is shown.
                if (Vector2.Distance(startUV, endUV) / ConstValues.ScaleFactor > offset)
                {
                    DrawCircleLine(startUV, endUV, (int)offset);
                    startUV = endUV;
                }
                manage.ShowSaveButton();
            }
            #endregion
        }

        public override Texture2D Save()
        {
            //抠图
            return drawRawImage.texture as Texture2D;
        }

        public void SaveNosses()
        {
            // FindPath runs only when a stroke exists, but the save button is hidden either way.
            if (allPos != null && allPos.Count > 0)
            {
                FindPath(allPos);
            }
            manage.HideSaveButton();
        }

        public void Clear()
        {
            if (allPos != null && allPos.Count > 0)
            {
                allPos.Clear();
                //重置画布
                TransparentBytes = new byte[width * height * 4];
                isNeedApply = true;
                Apply();
                drawRawImage.material = NormalMaterial; //需在获得图像Bitmap后进行材质还原
            }
            manage.HideSaveButton();
        }
    }
}
