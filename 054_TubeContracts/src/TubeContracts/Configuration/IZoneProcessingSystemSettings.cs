/*
 * Zone display settings with change notification: colors, overlay transparency and pen sizes. All
 * are read-only apart from one blob-coloring flag. GetDefectViewBitmapPalette returns a WPF
 * BitmapPalette for drawing defect views.
 */
namespace TubeContracts.Configuration
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Media.Imaging;

    public interface IZoneProcessingSystemSettings : INotifyPropertyChanged
    {
        Color MaskColor { get; }

        Color MatrixColor { get; }

        Color SecondaryZoneColor { get; }

        int MinimumRectangleBasedShapeSizeInPixel { get; }

        byte PixelMapOverlayTransparency { get; }

        int MinimumPenSize { get; }
        int MaximumPenSize { get; }
        int PenSize { get; }

        bool ShowBlobsInZoneColorsAfterSelectionOfRollmapDefect { get; set; }
        BitmapPalette GetDefectViewBitmapPalette();
    }
}
