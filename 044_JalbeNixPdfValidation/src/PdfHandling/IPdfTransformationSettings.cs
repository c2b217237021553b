using System.ComponentModel;

namespace JalbeNix.PdfValidation.PdfHandling
{
    /// <summary>
    /// This interface defines the transformation settings to render pdf pages from a file
    /// into a raster image.
    /// </summary>
    public interface IPdfTransformationSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Read-only render parameters; changes are reported through INotifyPropertyChanged.
        /// </summary>
        double DpiY { get; }
        double ResolutionY { get; }
        double DpiX { get; }

        // Correct reading when dots per inch are replaced by resolution
        double RotationCorrectedDpiX { get; }

        double RotationCorrectedDpiY { get; }
        double ResolutionX { get; }
        double VerticalStretch { get; }
        double HorizontalStretch { get; }

        int Rotation { get; }
        bool Flipped { get; }
        double ReferenceRotationPixels { get; }
    }
}
