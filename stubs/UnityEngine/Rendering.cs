// Stand-in for UnityEngine.RenderTexture: a plain holder of a size and of the pixels that
// Graphics.Blit or a test put in it; nothing renders into it.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        Default = 7
    }

    public class RenderTexture : Texture
    {
        internal Texture2D m_Texture;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
            m_Texture = new Texture2D(width, height);
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }
    }
}
