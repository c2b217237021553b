/*
 * Holds four settable integer margins, one for each side of a rectangle.
 */
namespace TubeContracts.Configuration.EagleView
{
    public interface ISkipMargin
    {
        int Bottom { get; set; }
        int Left { get; set; }
        int Right { get; set; }
        int Top { get; set; }
    }
}
