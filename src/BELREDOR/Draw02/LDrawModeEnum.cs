/*
 * Repeats the Draw modes as a separate type in the Draw02 namespace.
 */
namespace BELREDOR.Draw02
{
    public enum LDrawModeEnum
    {
        Brush,
        Pencil,
        FloodFill,
        Rubber
    }
}
