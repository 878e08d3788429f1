/*
 * The two page-flip directions: right to left or left to right.
 */
namespace BELREDOR.UI
{
    public enum FlipMode
    {
        RightToLeft,
        LeftToRight
    }
}
