/*
 * A read-only contract for horizontal distortion data: a calibration flag, a resolution, a
 * direction flag, three vector arrays, and the image widths before correction and after
 * distortion.
 */
using System.Windows;

namespace JalbeNix.PdfValidation.HorizontalDistortion
{
    public interface IDistortionSettings
    {
        bool Calibrated { get; }
        double Resolution { get; }
        bool LeftToRight { get; }
        Vector[] UndistortionVectors { get; }
        Vector[] DistortionVectors { get; }
        Vector[] PositionVectors { get; }

        // Width of image after distortion
        int DistortedWidth { get; }

        // Width before correction
        int UndistortedWidth { get; }
    }
}
