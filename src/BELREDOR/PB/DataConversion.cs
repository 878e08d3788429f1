using System;
using System.Globalization;
using BELREDOR.Misc;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// Saved element transforms. A matrix string is the 2D affine matrix "a,b,c,d,tx,ty": (a,b)
    /// and (c,d) are the element's rotated and scaled x and y axes, (tx,ty) its local position.
    /// Element positions are stored in units of the 2048x1152 design canvas (divided by
    /// ConstValues.CanvasScaleWidth/Height), so a page opens in place on any canvas; captions
    /// (the Image forms) sit inside their element and are stored as they are. The rotation is the
    /// world one, so a group child keeps its on-page angle. Anything from a 'G' on (the group
    /// parts that LUtil.Maxter appends and ResoveGroup reads) is not part of the matrix.
    /// </summary>
    public class DataConversion
    {
        private static DataConversion instance;

        public static DataConversion GetInstance()
        {
            if (instance == null)
            {
                instance = new DataConversion();
            }
            return instance;
        }

        public void ToUnityTrans(RectTransform rect, string matrix)
        {
            Apply(rect, matrix, ConstValues.CanvasScaleWidth, ConstValues.CanvasScaleHeight);
        }

        public void ToUnityImageTrans(RectTransform rect, string matrix)
        {
            Apply(rect, matrix, 1f, 1f);
        }

        public string ToMatrixStr(Transform transform)
        {
            return ToMatrixStr(transform.localPosition, transform.eulerAngles, transform.localScale);
        }

        public string ToMatrixStr(Transform transform, Vector3 scale)
        {
            return ToMatrixStr(transform.localPosition, transform.eulerAngles, scale);
        }

        public string ToMatrixStr(Vector3 position, Vector3 eulerAngles, Vector3 scale)
        {
            return Format(position.x / ConstValues.CanvasScaleWidth, position.y / ConstValues.CanvasScaleHeight, eulerAngles.z, scale);
        }

        public string ToMatrixImage(Transform transform)
        {
            return Format(transform.localPosition.x, transform.localPosition.y, transform.eulerAngles.z, transform.localScale);
        }

        internal static string Num(float value)
        {
            double rounded = Math.Round(value, 6);
            return (rounded == 0 ? 0 : rounded).ToString("0.######", CultureInfo.InvariantCulture);
        }

        private static string Format(float x, float y, float angle, Vector3 scale)
        {
            float cos = Mathf.Cos(angle * Mathf.Deg2Rad);
            float sin = Mathf.Sin(angle * Mathf.Deg2Rad);
            return string.Join(",", Array.ConvertAll(new float[] { scale.x * cos, scale.x * sin, -scale.y * sin, scale.y * cos, x, y }, Num));
        }

        /// <summary>
        /// The angle and the y scale come from the y axis, so a mirrored element (negative x scale)
        /// comes back mirrored rather than turned half round.
        /// </summary>
        private static void Apply(RectTransform rect, string matrix, float scaleWidth, float scaleHeight)
        {
            if (string.IsNullOrEmpty(matrix))
            {
                return;
            }
            int group = matrix.IndexOf('G');
            float[] m = Array.ConvertAll((group < 0 ? matrix : matrix.Substring(0, group)).Split(','), s => float.Parse(s, CultureInfo.InvariantCulture));
            float scaleY = Mathf.Sqrt(m[2] * m[2] + m[3] * m[3]);
            rect.localPosition = new Vector3(m[4] * scaleWidth, m[5] * scaleHeight, 0f);
            rect.localEulerAngles = new Vector3(0f, 0f, Mathf.Atan2(-m[2], m[3]) * Mathf.Rad2Deg);
            rect.localScale = new Vector3((m[0] * m[3] - m[1] * m[2]) / scaleY, scaleY, 1f);
        }
    }
}
