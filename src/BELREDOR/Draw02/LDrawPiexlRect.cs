using BELREDOR.Misc;
using UnityEngine;
using UnityEngine.UI;

namespace BELREDOR.Draw02
{
    /// <summary>
    /// The pixel canvas of the graffiti board: a texture of the rect's size, shown by the RawImage
    /// on this object. Brushes change its bytes; Apply shows them. Nothing undoes a stroke of the
    /// board, so AddHistory keeps no copy.
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class LDrawPiexlRect : MonoBehaviour
    {
        private byte[] pixels;

        public Texture2D Texture { get; private set; }

        private void Start()
        {
            Rect rect = ((RectTransform)transform).rect;
            Texture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.ARGB32, false);
            pixels = Texture.GetRawTextureData();
            GetComponent<RawImage>().texture = Texture;
        }

        /// <summary>A round dot of size pixels across.</summary>
        public void Draw(Point point, Color32 color, int size)
        {
            LDrawTool.DrawCircle((int)point.Position.x, (int)point.Position.y, Texture.width, Texture.height, pixels, color, false, null, size / 2);
        }

        public void Fill(Point point)
        {
            LDrawTool.FloodFill((int)point.Position.x, (int)point.Position.y, Texture.width, Texture.height, pixels, point.MColor);
        }

        public void Apply()
        {
            Texture.LoadRawTextureData(pixels);
            Texture.Apply(false);
        }

        public void AddHistory()
        {
        }
    }
}
