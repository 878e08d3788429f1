using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BELREDOR.Misc
{
    /// <summary>
    /// Pixel drawing on raw ARGB32 bytes (A, R, G, B per pixel, bottom row first, as an ARGB32
    /// texture loads them with LoadRawTextureData).
    /// </summary>
    public static class LDrawTool
    {
        /// <summary>
        /// The pixel of a width x height texture, shown stretched over the rect, that lies under a
        /// screen point.
        /// </summary>
        public static void GetTextureUV(Vector2 screenPos, out Vector2 pixelUV, Camera camera, int width, int height, RectTransform rectTransform)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPos, camera, out Vector2 local);
            Rect rect = rectTransform.rect;
            pixelUV = new Vector2((local.x - rect.x) / rect.width * width, (local.y - rect.y) / rect.height * height);
        }

        /// <summary>
        /// Paints a disc; pixels off the texture are skipped. blend moves each pixel towards the
        /// colour by its alpha instead of replacing it; a mask, when given, lets only the pixels
        /// whose mask byte is not 0 change.
        /// </summary>
        public static void DrawCircle(int x, int y, int width, int height, byte[] bytes, Color color, bool blend, byte[] mask, int radius)
        {
            byte[] argb = ToBytes(color);
            for (int py = Math.Max(y - radius, 0); py <= Math.Min(y + radius, height - 1); py++)
            {
                for (int px = Math.Max(x - radius, 0); px <= Math.Min(x + radius, width - 1); px++)
                {
                    int i = py * width + px;
                    if ((px - x) * (px - x) + (py - y) * (py - y) > radius * radius || (mask != null && mask[i] == 0))
                    {
                        continue;
                    }
                    for (int c = 0; c < 4; c++)
                    {
                        bytes[i * 4 + c] = blend ? (byte)Mathf.Lerp(bytes[i * 4 + c], argb[c], color.a) : argb[c];
                    }
                }
            }
        }

        /// <summary>Calls stamp at every step pixels along the line after start, and at its end.</summary>
        public static void DrawLine(Vector2 start, Vector2 end, int step, UnityAction<int, int> stamp)
        {
            float distance = Vector2.Distance(start, end);
            for (float d = Math.Max(step, 1); d < distance; d += Math.Max(step, 1))
            {
                Vector2 p = Vector2.Lerp(start, end, d / distance);
                stamp((int)p.x, (int)p.y);
            }
            stamp((int)end.x, (int)end.y);
        }

        /// <summary>Gives the colour to the pixel at (x, y) and to every pixel of its colour joined to it side by side.</summary>
        public static void FloodFill(int x, int y, int width, int height, byte[] bytes, Color color)
        {
            byte[] argb = ToBytes(color);
            int fill = BitConverter.ToInt32(argb, 0);
            int seed = BitConverter.ToInt32(bytes, (y * width + x) * 4);
            if (seed == fill)
            {
                return;
            }
            var stack = new Stack<int>();
            stack.Push(y * width + x);
            while (stack.Count > 0)
            {
                int i = stack.Pop();
                if (BitConverter.ToInt32(bytes, i * 4) != seed)
                {
                    continue;
                }
                Buffer.BlockCopy(argb, 0, bytes, i * 4, 4);
                if (i % width > 0) stack.Push(i - 1);
                if (i % width < width - 1) stack.Push(i + 1);
                if (i >= width) stack.Push(i - width);
                if (i < width * (height - 1)) stack.Push(i + width);
            }
        }

        private static byte[] ToBytes(Color color)
        {
            Color32 c = color;
            return new[] { c.a, c.r, c.g, c.b };
        }
    }
}
