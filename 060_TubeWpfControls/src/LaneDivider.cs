// File: TubeWpfControls\LaneDivider.cs
namespace TubeWpfControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public sealed class LaneDivider : Border
    {
        public LaneDivider()
        {
            Background = Brushes.Turquoise;
            // Pins the divider to the top edge when it is placed in a Canvas.
            SetValue(Canvas.TopProperty, 0.0d);
        }
    }
}
