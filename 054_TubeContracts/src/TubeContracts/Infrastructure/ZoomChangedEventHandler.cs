/*
 * Zoom change handler whose typed argument is a nullable Rect.
 */
using System.Windows;
using TubeContracts.Pattern;

namespace TubeContracts.Infrastructure
{
    public delegate void ZoomChangedEventHandler(object sender, TypedEventArgs<Rect?> zoomEventArgs);
}
