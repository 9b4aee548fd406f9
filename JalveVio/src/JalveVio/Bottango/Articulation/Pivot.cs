/*
 * Pivot positions: centre, six sides, or Custom.
 */
namespace JalveVio.Bottango.Articulation
{
    public enum Pivot
    {
        Center,
        Top,
        Bottom,
        Left,
        Right,
        Forward,
        Back,
        Custom
    }
}
