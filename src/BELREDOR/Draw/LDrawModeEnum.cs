/*
 * Lists the four drawing modes: brush, pencil, flood fill and rubber.
 */
namespace BELREDOR.Draw
{
    public enum LDrawModeEnum
    {
        Brush,
        Pencil,
        FloodFill,
        Rubber
    }
}
