using System.Globalization;
using UnityEngine;

namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 颜色背景：上下两色，格式 "#RRGGBBAA"(或 "#RRGGBB")
    /// </summary>
    public class ColorModel : AssetModel
    {
        public string top_color_value;
        public string bottom_color_value;

        /// <summary>
        /// "#RRGGBBAA" in capitals, the form stored in the element models.
        /// </summary>
        public static string ColorToHexColor(Color color)
        {
            Color32 c = color;
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
        }

        /// <summary>
        /// Reads "#RRGGBB" or "#RRGGBBAA", with or without '#'; anything else gives white.
        /// </summary>
        public static Color HexColorToColor(string hex)
        {
            uint value;
            hex = hex == null ? string.Empty : hex.Trim().TrimStart('#');
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return Color.white;
            }
            if (hex.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }
            return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        /// <summary>
        /// Splits colours written one after another, e.g. top + bottom "#FFFFFFFF#000000FF".
        /// </summary>
        public static Color[] HexColorsToColors(string hexs)
        {
            string[] parts = (hexs ?? string.Empty).Split(new char[] { '#' }, System.StringSplitOptions.RemoveEmptyEntries);
            Color[] colors = new Color[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                colors[i] = HexColorToColor(parts[i]);
            }
            return colors;
        }
    }
}
