using BELREDOR.Misc;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// 文本框风格：字号(设计尺寸)、填充色与文字色
    /// </summary>
    public class FontItem
    {
        public int Size;
        public Color FillColor;
        public Color TextColor;

        public FontItem(int size, Color fillColor, Color textColor)
        {
            Size = size;
            FillColor = fillColor;
            TextColor = textColor;
        }

        /// <summary>
        /// The font size on the current canvas, as text sizes are saved in design units.
        /// </summary>
        public float GetSize
        {
            get { return Size * ConstValues.CanvasScaleWidth; }
        }
    }
}
