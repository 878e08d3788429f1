using BELREDOR.Misc;
using UnityEngine;

namespace BELREDOR.Draw02
{
    /// <summary>Strokes on the pixel canvas of an LDrawPiexlRect: points are its pixels.</summary>
    public class PixelLineConfige : LineConfige
    {
        private readonly LDrawPiexlRect drawRect;

        public PixelLineConfige(LDrawPiexlRect drawRect)
        {
            this.drawRect = drawRect;
            Piexl = true;
        }

        /// <summary>The canvas pixel under a screen point.</summary>
        public void GetUV(Vector2 screenPos, out Vector2 uv)
        {
            LDrawTool.GetTextureUV(screenPos, out uv, null, drawRect.Texture.width, drawRect.Texture.height, (RectTransform)drawRect.transform);
        }

        /// <summary>Keeps the stroke's first point, where a fill starts, on the canvas.</summary>
        public void LockAreaFill(Point point)
        {
            point.Position = new Vector2(Mathf.Clamp(point.Position.x, 0, drawRect.Texture.width - 1), Mathf.Clamp(point.Position.y, 0, drawRect.Texture.height - 1));
        }
    }
}
