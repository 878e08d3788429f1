/*
 * Collects app-wide constants: canvas size, scale limits, thumbnail size, font and colour
 * defaults, timings and limits. It also holds mutable statics that other code reads and writes,
 * such as zoom, scale factor, selected theme and category ids, and the painting flag. A few
 * helpers sit alongside them: a lazily loaded default texture and two random ID generators.
 * CanvasScaleWidth and CanvasScaleHeight compare the current canvas size with the fixed 2048×1152
 * baseline, so both read 1 until those fields are changed.
 */
using UnityEngine;
using System;

namespace BELREDOR.Misc
{
    public static class ConstValues
    {
        //画布宽高
        public static float CanvasWidth = 2048f;
        /// <summary>
        /// CanvasWidth and CanvasHeight are static fields, not const, so they can change at
        /// runtime. The scale properties divide by literal baselines rather than by these fields.
        /// </summary>
        public static float CanvasHeight = 1152f;
        public static string APP_Version = "0.0.1";

        /// <summary>
        /// EduGuideWidth multiplies 500 by this value; a ZoomRatio of 1.5 gives 750.
        /// </summary>
        public static float ZoomRatio = 1f;

        /// <summary>
        /// 最大支持的元素数量
        /// </summary>
        public static int ElementCount = 100;

        public const int THUM_WIDTH = 1280;

        public const int THUM_HEIGHT = 720;
        
        public const float MAX_SCALE = 10f;

        public const float MIN_SCALE = 0.1f;

        /// <summary>
        /// The default scale lies between MIN_SCALE (0.1) and MAX_SCALE (10).
        /// </summary>
        public const float DEFAULT_SCALE = 0.2f;

        public const int MAX_ALLOW_RATIO = 5;

        public static Vector4 SafeArea = Vector4.one;

        public const string DEFAULT_LOGO_URL ="http://courseware-assets.example/init/courseware_default_log.jpg";

        public const int DEADLINE = 10000;//10秒超时
        /// <summary>
        /// 组标签ID
        /// </summary>
        public const int DEFAULT_GROUP_ID = -1000;

        public const int RECOVER_COUNT = 10;
        public static bool IsPainting = false;

        public const string SIDE_COLOR = "#CFDFC3FF";
        public const string FILL_COLOR = "#CFDFC3FF";

        public static Color ImageFontColor = Color.black;//图片字体颜色

        public const string TEXT_COLOR = "#000000FF";
        public const string TEXT_NAME = "楷体 常规";
        public const int TEXT_SIZE = 30;

        public const int MINI_FONT_SIZE = 15;
        
        public const int MAX_FONE_SIZE = 300;

        public static int ImageFontSize = 200;//图片字体大小

        public static string ImageFontName = "楷体";//图片字体名称

        /// <summary>
        /// Both guide colours share one RGB and differ only in alpha: 255 when active and 128 when
        /// inactive.
        /// </summary>
        public static Color GuideActiveColor = new Color32(173, 153, 108, 255);
        public static Color GuideUnActiveColor = new Color32(173, 153, 108, 128);

        public const int TEXT_SPEED = 3;

        public const float ANIMATE_TIME = 0.2f;

        public const float DRAG_W_H_RATIO = 2.75f;

        public const float DOUBLE_INTERVAL = 0.5f;

        /// <summary>
        /// These angle values are in degrees, not radians: 180, 90 and 45.
        /// </summary>
        public const float PI = 180f;

        public const float HALF_PI = 90f;

        public const float HALF_HALF_PI = 45f;        

        public const int RecordMaxTime = 300;
        
        /// <summary>
        /// LNosse divides UV distances by this value before comparing them with its offset. A
        /// larger factor therefore needs longer strokes before gaps are filled.
        /// </summary>
        public static float ScaleFactor = 1.0f;

        /// <summary>
        /// Effect sounds play while the sound-effects setting is on.
        /// </summary>
        public static bool SoundEnable => Service.SystemServices.SoundIsOpen;

        public static int SelectedFirstThemeId
        {
            get;
            set;
        }

        public static int SelectedSecThemeId
        {
            get;
            set;
        }

        public static int SelectedThirdThemeId
        {
            get;
            set;
        }

        public static int SelectedFirstCategoryId
        {
            get;
            set;
        }

        public static int SelectedSecondCategoryId
        {
            get;
            set;
        }
        /// <summary>
        /// 是否是全面屏
        /// </summary>
        public static bool IsIphoneX
        {
            get
            {
                // Always false.
                return false;
            }
        }

        /// <summary>
        /// Fixed at 25 and computed on each read.
        /// </summary>
        public static int MaxPageCount { get { return 25; } }

        /// <summary>
        /// 画布缩放比例
        /// </summary>
        public static float CanvasScaleWidth
        {
            get
            {
                // With CanvasWidth set to 1024, this returns 0.5.
                return ConstValues.CanvasWidth / 2048;
            }
        }

        public static float CanvasScaleHeight
        {
            get
            {
                return ConstValues.CanvasHeight / 1152;
            }
        }       

        static Texture2D defTexture;

        public static Texture2D DefaultTexture{
            get{
                // If the asset is missing, Resources.Load returns null and the load is retried on
                // the next read.
                if (defTexture == null)
                {
                    defTexture = Resources.Load<Texture2D>("Default/default");
                }
                return defTexture;
            }
        }        

        public static string GenerateID()
        {
            // Returns the four-digit local year followed by the 32 hex digits of a new GUID
            // without dashes, 36 characters in all.
            return DateTime.Now.ToString("yyyy")+ Guid.NewGuid().ToString("N");
        }

        public static int GetID()
        {
            // Keeps only the first four bytes of a new GUID as an Int32, so the result can be any
            // int, including negatives and zero.
            byte[] buffer = Guid.NewGuid().ToByteArray();
            return BitConverter.ToInt32(buffer, 0);
        }

        public const int EduGuideFontSize = 26;

        public static float EduGuideWidth{
			get{
				return 500f* ZoomRatio;
			}
		}
		
		public static readonly Color DisableButtonColor = new Color(0.78f, 0.78f, 0.78f, 0.5f);

        /// <summary>
        /// These two colours differ only in alpha, 128 against 255.
        /// </summary>
        public static Color TextCerColor = new Color32(79, 82, 92, 128);
        public static Color TextUnCerColor = new Color32(79, 82, 92, 255);

        public const int UnReCount = 50;
        public const int UnReClearCount = 20;
    }
}
