/*
 * Barcode decoder contract. Reading options such as type, grading, quiet-zone check, timeout,
 * speed, polarity and rotation are set as properties, and the image is passed as a raw pointer
 * with its geometry. Results go into a result object passed by ref, which the call may replace.
 */
using TubeContracts.Enums;

namespace TubeContracts.Inspection.Features.Barcode
{
    public interface IBarcodeReader
    {
        string BarcodeType { get; set; }
        bool IsGradingEnabled { get; set; }
        bool CheckQuietZone { get; set; }
        int ReadTimeout_ms { get; set; }
        BarcodeDetectionSpeed DetectionSpeed { get; set; }
        bool IsForegroundDarkOnBright { get; set; }

        double RotationDegrees { get; set; }

        BarcodeGradingResultsReportingMethod GradingResultsReportingMethod { get; set; }

        void SetDecodingImageInfo(int width, int height, int stride, System.IntPtr imgPtr);

        bool DetectSetBarcodeInfo(ref IBarcodeInspectionResult result);

        void Process(ref IBarcodeInspectionResult result);
        void Release();
    }

}
