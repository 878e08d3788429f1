using UnityEngine;

namespace BELREDOR.Draw
{
    /// <summary>
    /// Drawing settings. The toolbar (LElementManage) and the graffiti board (LBaseDraw) write
    /// them; the camera brushes here and the pixel brushes of BELREDOR.Draw02 read them.
    /// </summary>
    public static class LDrawParameter
    {
        public static LDrawModeEnum DrawType = LDrawModeEnum.Brush;

        /// <summary>Distance in pixels between two stamps of a stroke.</summary>
        public static float Interval = 5f;

        public static Color LBrushColor = Color.black;
        public static Color LPeiclColor = Color.black;
        public static Color LFillColor = Color.black;

        public static int LBrushSize = 20;
        public static int LPeiclSize = 10;
        public static int LRubberSize = 30;

        /// <summary>Drawing is on: a page opened now starts drawing too.</summary>
        public static bool isDrawIng;
    }
}
