/*
 * Holds a fixed table of six text box styles and returns one by number, mapping any number outside
 * the table to the default entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// 文本框风格表，按序号取风格；序号 4 为默认风格
    /// </summary>
    public class LFontDataManage : SingletonNotMono<LFontDataManage>
    {
        /// <summary>
        /// Points at the fifth entry, so it must stay below the table's size or GetFontItem would
        /// throw.
        /// </summary>
        public const int DefaultIndex = 4;

        private readonly List<FontItem> items = new List<FontItem>
        {
            new FontItem(40, Color.white, Color.black),
            new FontItem(40, Color.black, Color.white),
            new FontItem(40, new Color32(255, 222, 89, 255), new Color32(79, 82, 92, 255)),
            new FontItem(40, new Color32(120, 190, 255, 255), Color.white),
            new FontItem(40, Color.white, new Color32(79, 82, 92, 255)),
            new FontItem(40, new Color32(255, 150, 170, 255), Color.white)
        };

        /// <summary>
        /// A saved style outside the table falls back to the default style.
        /// </summary>
        public int GetFontIndex(int text_style)
        {
            // Example: with six entries, 5 is kept, while 6 or -1 both become 4.
            return text_style >= 0 && text_style < items.Count ? text_style : DefaultIndex;
        }

        public FontItem GetFontItem(int index)
        {
            return items[GetFontIndex(index)];
        }
    }
}
