// Stand-in for UnityEngine.Texture, Texture2D and ImageConversion: real pixels (row 0 at the
// bottom, as in the engine), PNG and JPG through SixLabors.ImageSharp. No GPU: Apply only keeps
// the pixels.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        BGRA32 = 14
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Color32[] m_Pixels;
        private int m_Width;
        private int m_Height;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain is ignored and only one level of pixels is kept, so GetRawTextureData returns
        /// just the base level; in Unity a texture made with a mip chain also carries the data of
        /// every mip level.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }

        public override int width
        {
            get => m_Width;
            set => throw new UnityException("Texture2D width is read-only");
        }

        public override int height
        {
            get => m_Height;
            set => throw new UnityException("Texture2D height is read-only");
        }

        internal void Allocate(int w, int h)
        {
            m_Width = Math.Max(w, 0);
            m_Height = Math.Max(h, 0);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        public bool Resize(int w, int h)
        {
            Allocate(w, h);
            return true;
        }

        private int Index(int x, int y)
        {
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return y * m_Width + x;
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the nearest edge pixel here, while Unity
        /// clamps or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => m_Pixels.Length == 0 ? Color.clear : (Color)m_Pixels[Index(x, y)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
            {
                m_Pixels[y * m_Width + x] = color;
            }
        }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
                }
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_Pixels.Length)
            {
                throw new UnityException("SetPixels32 called with invalid number of pixels in the array");
            }
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>The pixels as bytes in the texture's format, bottom row first.</summary>
        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel(format);
            var data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                int o = i * bpp;
                switch (format)
                {
                    case TextureFormat.ARGB32: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
                    case TextureFormat.BGRA32: data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a; break;
                    case TextureFormat.RGB24: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; break;
                    case TextureFormat.Alpha8: data[o] = c.a; break;
                    default: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a; break;
                }
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel(format);
            if (data.Length < m_Pixels.Length * bpp)
            {
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * bpp;
                switch (format)
                {
                    case TextureFormat.ARGB32: m_Pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: m_Pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    case TextureFormat.RGB24: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.Alpha8: m_Pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    default: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
        }

        private static int BytesPerPixel(TextureFormat f) =>
            f == TextureFormat.RGB24 ? 3 : f == TextureFormat.Alpha8 ? 1 : 4;

        /// <summary>Copies pixels of the active RenderTexture into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // With no active RenderTexture, every copied pixel becomes clear here, whereas Unity
            // reads from the screen.
            Texture2D src = RenderTexture.active?.m_Texture;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    Color c = src != null && sx < src.width && sy < src.height ? src.GetPixel(sx, sy) : Color.clear;
                    SetPixel(destX + x, destY + y, c);
                }
            }
        }

        /// <summary>
        /// The texture's format is left unchanged, so GetRawTextureData keeps using the old layout
        /// after a load; Unity's LoadImage switches the texture to a format that matches the
        /// decoded image.
        /// </summary>
        internal void FromImage(Image<Rgba32> image)
        {
            Allocate(image.Width, image.Height);
            image.ProcessPixelRows(rows =>
            {
                for (int y = 0; y < rows.Height; y++)
                {
                    Span<Rgba32> row = rows.GetRowSpan(y);
                    int dy = m_Height - 1 - y;
                    for (int x = 0; x < row.Length; x++)
                    {
                        Rgba32 p = row[x];
                        m_Pixels[dy * m_Width + x] = new Color32(p.R, p.G, p.B, p.A);
                    }
                }
            });
        }

        internal Image<Rgba32> ToImage()
        {
            var image = new Image<Rgba32>(Math.Max(m_Width, 1), Math.Max(m_Height, 1));
            image.ProcessPixelRows(rows =>
            {
                for (int y = 0; y < m_Height; y++)
                {
                    Span<Rgba32> row = rows.GetRowSpan(y);
                    int sy = m_Height - 1 - y;
                    for (int x = 0; x < m_Width; x++)
                    {
                        Color32 c = m_Pixels[sy * m_Width + x];
                        row[x] = new Rgba32(c.r, c.g, c.b, c.a);
                    }
                }
            });
            return image;
        }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes PNG or JPG bytes into the texture; false, and the texture untouched, when they are no image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        /// <summary>
        /// markNonReadable is ignored, so the pixels stay readable; in Unity, passing true frees
        /// the CPU copy and later pixel reads fail.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            try
            {
                using (Image<Rgba32> image = Image.Load<Rgba32>(data))
                {
                    tex.FromImage(image);
                }
                return true;
            }
            catch (Exception e) when (e is UnknownImageFormatException || e is InvalidImageContentException || e is NotSupportedException)
            {
                return false;
            }
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            using (Image<Rgba32> image = tex.ToImage())
            using (var ms = new MemoryStream())
            {
                image.SaveAsPng(ms);
                return ms.ToArray();
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using (Image<Rgba32> image = tex.ToImage())
            using (var ms = new MemoryStream())
            {
                image.SaveAsJpeg(ms, new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder { Quality = quality });
                return ms.ToArray();
            }
        }
    }
}
