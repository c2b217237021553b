/*
 * Runs number recognition on a raw image supplied through SetDecodingImageInfo as width, height,
 * stride and pointer. The Process variants fill a result passed by ref. Font, speed, timeout,
 * polarity, rotation and the string size and aspect limits are settable, while Score, StringScale
 * and StringAspectRatio are read-only.
 */
using System;

namespace TubeContracts.Inspection.Features.OCR
{
    public interface INumberRecognition
    {
        /// <summary>
        /// The font name
        /// </summary>
        string Font { get; set; }

        /// <summary>
        /// The font size
        /// </summary>
        int FontSize { get; set; }

        string FontCharacters { get; set; }

        int ReadTimeout_ms { get; set; }
        Enums.NumberRecognitionSpeed RecognitionSpeed { get; set; }

        bool IsForegroundDarkOnBright { get; set; }

        double RotationDegrees { get; set; }

        /// <summary>
        /// stride is the byte length of one image row, which can be larger than width times bytes
        /// per pixel.
        /// </summary>
        void SetDecodingImageInfo(int width, int height, int stride, IntPtr imgPtr, bool isLiveImageRotated);
        void Process(ref INumberRecognitionResult result);

        /// <summary>
        /// This method and FindSetBestFontSize use a starting font size of 20 and a minimum
        /// accepted score of 0.0 when these arguments are omitted.
        /// </summary>
        void ProcessAndInitilize(ref INumberRecognitionResult result, int defaultFontSz = 20, double minAcceptScore = 0.0);
        void DrawString(IntPtr imgPtr, int width, int height, System.Drawing.Color color);

        void Release();
        void FindSetBestFontSize(ref INumberRecognitionResult result, int defaultFontSz = 20, double minAcceptScore = 0.0);
        double Score {get;}

        double StringScale {get;}

        double StringAspectRatio {get;}

        double StringAspectRatioMinFactor { get; set; }

        double StringAspectRatioMaxFactor { get; set; }

        int StringSizeMin { get; set; }

        int StringSizeMax { get; set; }
    }
}
