namespace BELREDOR.Draw02
{
    /// <summary>A pixel brush: draws the newest samples of a stroke.</summary>
    public abstract class BrushBase
    {
        public abstract void Draw(BrushContext brushContext);
    }
}
