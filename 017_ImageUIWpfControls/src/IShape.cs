using System.Windows;

namespace ImageUI.WpfControls
{
    /// <summary>
    /// A shape drawn on the canvas of an ImageControl. Zooming around a shape reads its bounding
    /// box, which is null while the shape has no position yet.
    /// </summary>
    public interface IShape
    {
        Rect? BoundingBox { get; }
    }
}
