// Stand-in for UnityEngine.Sprite, Font, CharacterInfo, FontStyle and RectOffset.
// A sprite keeps its rect; a font measures glyphs with a plain estimate (a wide, CJK
// glyph is one em, any other half an em), which Text's preferred sizes use too.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Rect m_Rect;
        [SerializeField] private float m_PixelsPerUnit = 100f;

        public Rect rect => m_Rect;

        public float pixelsPerUnit => m_PixelsPerUnit;
    }

    public struct CharacterInfo
    {
        public int advance;
    }

    public sealed class Font : Object
    {
        public Font()
        {
        }

        internal static int Advance(char c, int size) => c >= '\u2E80' ? size : (size + 1) / 2;

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            info = new CharacterInfo { advance = Advance(ch, size) };
            return true;
        }
    }

    [System.Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
    }
}
