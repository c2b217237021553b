/*
 * Holds the latest frame rate, center pixel color, edge processing result, saturation type and
 * pending white balance message as shared static state for the UI. CheckWhiteBalanceImage shows a
 * pending message once.
 */
using System.Windows;
using System.Drawing;
using nqCalibrationCode;

namespace TubeCalibration.UI
{
    static class DisplayData
    {
        public static double Fps { get; set; }
        public static Color CenterPixelColor { get; set; }
        public static bool CameraImageSizeChanged { get; set; }

        public static string WhiteBalanceMessage { get; set; }

        public static EdgeProcessingResult EdgeProcessingResult{ get; set; }

        public static SaturationTypes? SaturationType { get; set; }

        public static void CheckWhiteBalanceImage()
        {
            if (!string.IsNullOrEmpty(WhiteBalanceMessage))
            {
                MessageBox.Show(DisplayData.WhiteBalanceMessage, "Save white balance file", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Clearing after the dialog closes keeps the same message from being shown twice.
                DisplayData.WhiteBalanceMessage = null;
            }
        }
    }
}
