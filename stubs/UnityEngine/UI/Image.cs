// Stand-in for UnityEngine.UI.Image, RawImage and Text: they keep what they show (sprite,
// texture and uv rect, text and font settings) and size themselves natively; a Text's preferred
// size is the plain estimate of Font's glyph advances.
using System;

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                SetVerticesDirty();
            }
        }

        public override void SetNativeSize()
        {
            if (m_Sprite != null)
            {
                // Unity divides by the canvas's reference pixels per unit (100 by default), but
                // this stub always uses 100.
                float scale = 100f / m_Sprite.pixelsPerUnit;
                SetSize(m_Sprite.rect.width * scale, m_Sprite.rect.height * scale);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set
            {
                m_Texture = value;
                SetMaterialDirty();
            }
        }

        public override void SetNativeSize()
        {
            if (m_Texture != null)
            {
                SetSize(Mathf.Round(m_Texture.width * m_UVRect.width), Mathf.Round(m_Texture.height * m_UVRect.height));
            }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle;
        [SerializeField] private int m_MaxSize = 40;

        public virtual string text
        {
            get => m_Text;
            set
            {
                if (m_Text == (value ?? ""))
                {
                    return;
                }
                m_Text = value ?? "";
                SetVerticesDirty();
            }
        }

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }

        /// <summary>
        /// Unity's font, fontSize and fontStyle setters mark the text dirty; in this stub they only
        /// store the value.
        /// </summary>
        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }

        public FontStyle fontStyle
        {
            get => m_FontStyle;
            set => m_FontStyle = value;
        }

        public int resizeTextMaxSize
        {
            get => m_MaxSize;
            set => m_MaxSize = value;
        }

        /// <summary>The widest line, by the font's estimated glyph advances.</summary>
        public virtual float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (string line in m_Text.Split('\n'))
                {
                    float w = 0f;
                    foreach (char c in line)
                    {
                        w += Font.Advance(c, m_FontSize);
                    }
                    widest = Math.Max(widest, w);
                }
                return widest;
            }
        }
    }
}
