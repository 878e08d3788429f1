/*
 * Singleton around a camera that renders into a RenderTexture, used to capture the page area as a
 * thumbnail. The camera and its target texture are looked up on first use and cached. MRect turns
 * the page's world corners into a screen-normalized rect. GetScreenPixe copies the page area from
 * the render texture into a new Texture2D. Refresh scales that texture to thumbnail size, passes
 * its PNG bytes to OssServices.PutObjectFromBytes, and stores the returned value in
 * CurrentPM.icon_url.
 */
using BELREDOR.Misc;
using UnityEngine;
namespace BELREDOR.PB
{
    public class RenderCanvas : Singleton<RenderCanvas>
    {

        [SerializeField]
        private Rect rect;
        bool isOnce = false;
        RenderTexture texture;
        Camera mCamera;

        public RenderTexture MRenderTexture
        {
            get
            {
                // Fetched only once, so a later change of the camera's target texture is not
                // picked up.
                if (texture == null)
                {
                    texture = MCamera.targetTexture;
                }
                return texture;
            }
        }

        public Camera MCamera
        {
            get
            {
                if (mCamera == null)
                {
                    mCamera = GetComponent<Camera>();
                }
                return mCamera;
            }
        }

        public Rect MRect
        {
            get
            {
                // The isOnce flag means the serialized rect is replaced on the first read and not
                // recomputed afterwards, even if the screen size changes.
                if (!isOnce)
                {
                    rect = CreatThrumUVRect();
                    isOnce = true;
                }
                return rect;
            }
        }

        /// <summary>
        /// 创建对应tex的UVRect
        /// </summary>
        /// <returns></returns>
        private Rect CreatThrumUVRect()
        {
            RectTransform rt = LpageCtrl.Instance.gameObject.transform as RectTransform;

            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);

            // GetWorldCorners orders the corners bottom-left, top-left, top-right, bottom-right,
            // so 0 to 3 is the width and 0 to 1 the height, rounded up and treated as pixels.
            int width = Mathf.CeilToInt(Vector3.Distance(corners[0], corners[3]));
            int height = Mathf.CeilToInt(Vector3.Distance(corners[0], corners[1]));

            // With the bottom-left corner at (100,50) and a width of 400 on an 800×600 screen, x
            // is 0.125, y is about 0.083, and the width is 0.5.
            return new Rect(corners[0].x / Screen.width,
                corners[0].y / Screen.height,
                width * 1.0f / Screen.width,
                height * 1.0f / Screen.height);
        }

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <returns></returns>
        public Texture2D GetScreenPixe()
        {
            int width, height;
            RectTransform rt = LpageCtrl.Instance.gameObject.transform as RectTransform;

            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);


            Vector3 canvaChildPoint;
            // On WebGL and in the Windows editor, the read starts from the top-left corner with y
            // flipped by Screen.height; on other platforms it starts from the bottom-left corner.
            if (Application.platform == RuntimePlatform.WebGLPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                canvaChildPoint = MCamera.WorldToScreenPoint(corners[1]);
            }
            else
            {
                canvaChildPoint = MCamera.WorldToScreenPoint(corners[0]);
            }
            width = Mathf.CeilToInt(Vector3.Distance(corners[0], corners[3]));
            height = Mathf.CeilToInt(Vector3.Distance(corners[0], corners[1]));

            Texture2D texturetem = new Texture2D(width, height, TextureFormat.ARGB32, false);

            // ReadPixels reads from the active render texture, so the camera's texture is made
            // active and the previous one is kept for restoring.
            RenderTexture currentRT = RenderTexture.active;
            RenderTexture.active = MRenderTexture;
            try
            {
                if (Application.platform == RuntimePlatform.WebGLPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    texturetem.ReadPixels(new Rect(canvaChildPoint.x, Screen.height - canvaChildPoint.y, width, height), 0,
                       0);
                }
                else
                {
                    texturetem.ReadPixels(new Rect(canvaChildPoint.x, canvaChildPoint.y, width, height), 0,
                        0);
                }

                RenderTexture.active = currentRT;

                // Uploads the copied pixels; false means mipmaps are not updated.
                texturetem.Apply(false);
                return texturetem;
            }
            catch
            {
                Debug.LogError("缩略图生产失败!");
                // On failure a blank 100×100 texture is returned, so Refresh still has something
                // to scale and upload.
                return new Texture2D(100, 100);
            }

        }
        /// <summary>
        /// 截图
        /// </summary>
        public void Refresh()
        {
            Texture2D texturetem = GetScreenPixe();
            // Resizes the captured texture in place to ConstValues.THUM_WIDTH by
            // ConstValues.THUM_HEIGHT.
            TextureScale.Bilinear(texturetem, ConstValues.THUM_WIDTH, ConstValues.THUM_HEIGHT);
            Courseware.CoursewareManager.CurrentPM.icon_url = Service.OssServices.PutObjectFromBytes(texturetem.EncodeToPNG(), ".png");
            texturetem = null;
            // Once the reference is dropped, UnloadUnusedAssets can free the capture texture.
            Resources.UnloadUnusedAssets();
        }
    }
}
