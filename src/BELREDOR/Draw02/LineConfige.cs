namespace BELREDOR.Draw02
{
    /// <summary>How strokes are drawn: the brush, and whether points go to a pixel canvas.</summary>
    public class LineConfige
    {
        public BrushBase Brush;
        public bool Piexl;
    }
}
