using BELREDOR.Misc;
using UnityEngine;

namespace BELREDOR.Draw
{
    /// <summary>Flood fill of the draw camera's picture, in the toolbar's fill colour.</summary>
    public class LFill
    {
        /// <summary>Fills the area under a screen point: the camera's texture is screen sized, so screen points are its pixels.</summary>
        public void FloodFill(Vector2 screenPos)
        {
            RenderTexture render = Object.FindObjectOfType<DrawBrushCamera>().Render;
            Texture2D texture = new Texture2D(render.width, render.height, TextureFormat.ARGB32, false);
            RenderTexture active = RenderTexture.active;
            RenderTexture.active = render;
            texture.ReadPixels(new Rect(0, 0, render.width, render.height), 0, 0);
            RenderTexture.active = active;
            byte[] bytes = texture.GetRawTextureData();
            LDrawTool.FloodFill((int)screenPos.x, (int)screenPos.y, render.width, render.height, bytes, LDrawParameter.LFillColor);
            texture.LoadRawTextureData(bytes);
            texture.Apply();
            Graphics.Blit(texture, render);
            Object.Destroy(texture);
        }
    }
}
