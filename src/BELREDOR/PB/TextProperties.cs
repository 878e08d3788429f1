/*
 * Holds a text box's serializable settings beyond the base Properties: its type, its text,
 * padding, and a fill that defaults to white.
 */
using BELREDOR.PictureBooks.UI;
using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// 文本框属性：sharp 为 "左|上|右|下" 的文字内边距，insideColor 为填充色
    /// </summary>
    [System.Serializable]
    public class TextProperties : Properties
    {
        public string sharp;
        public TextBoxType boxType;
        public string text;
        public Color insideColor = Color.white;
    }
}
