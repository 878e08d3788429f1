using UnityEngine;

namespace BELREDOR.PB
{
    /// <summary>
    /// Resizes textures in place.
    /// </summary>
    public static class TextureScale
    {
        /// <summary>
        /// Gives the texture the new size, each new pixel blended from the four old pixels around
        /// its position, so corners map to corners.
        /// </summary>
        public static void Bilinear(Texture2D texture, int width, int height)
        {
            Color32[] source = texture.GetPixels32();
            int sourceWidth = texture.width;
            int sourceHeight = texture.height;
            float ratioX = width > 1 ? (sourceWidth - 1f) / (width - 1) : 0f;
            float ratioY = height > 1 ? (sourceHeight - 1f) / (height - 1) : 0f;
            Color32[] pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                float fy = y * ratioY;
                int y0 = (int)fy;
                int y1 = Mathf.Min(y0 + 1, sourceHeight - 1);
                for (int x = 0; x < width; x++)
                {
                    float fx = x * ratioX;
                    int x0 = (int)fx;
                    int x1 = Mathf.Min(x0 + 1, sourceWidth - 1);
                    Color32 bottom = Color32.Lerp(source[y0 * sourceWidth + x0], source[y0 * sourceWidth + x1], fx - x0);
                    Color32 top = Color32.Lerp(source[y1 * sourceWidth + x0], source[y1 * sourceWidth + x1], fx - x0);
                    pixels[y * width + x] = Color32.Lerp(bottom, top, fy - y0);
                }
            }
            texture.Resize(width, height);
            texture.SetPixels32(pixels);
            texture.Apply();
        }
    }
}
