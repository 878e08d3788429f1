/*
 * Gives the name of a font for storing with an element, or an empty string when the font is null.
 */
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// 字体名称，存入元素模型的 text_name
    /// </summary>
    public class LFontNameManage : SingletonNotMono<LFontNameManage>
    {
        public string GetName(Font font)
        {
            return font != null ? font.name : string.Empty;
        }
    }
}
