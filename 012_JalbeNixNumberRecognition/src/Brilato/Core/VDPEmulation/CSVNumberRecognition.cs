/*
 * Stands in for number recognition by handing out values from a text file instead of reading an
 * image. The constructor loads the file named by the NoMIL argument once. Each Process call
 * returns the next value and wraps to the first after the last, so "12;34" yields 12, 34, 12 and
 * so on. The value last returned is kept for DrawString. Image input and font or size settings do
 * not change the result.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AuxiliaryFunctions.CommandLineParser;
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.OCR;

namespace Brilato.Core.VDPEmulation
{
    /// <summary>
    /// Number recognition without MIL (started with /NoMIL:file): each Process call returns the next
    /// value of the given CSV file (values separated by ';' or line breaks), starting over at its end.
    /// </summary>
    public class CSVNumberRecognition : INumberRecognition
    {
        /// <summary>
        /// Non-empty entries of the file; an empty array when the argument or the file is missing.
        /// </summary>
        private readonly string[] m_values;
        private int m_next;
        /// <summary>
        /// Null until the first successful Process; DrawString draws nothing before then.
        /// </summary>
        private string m_last;

        public CSVNumberRecognition()
        {
            // The regex group takes everything after "NoMIL:"; with no such argument, file is null
            // and File.Exists returns false.
            var file = Arguments.Instance["NoMIL:(.+)"].Values.FirstOrDefault();
            // Splitting on ';', CR and LF with empty entries removed lets values sit on one line
            // or on many, and ignores blank lines and trailing separators.
            m_values = File.Exists(file)
                ? File.ReadAllText(file).Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                : new string[0];
        }

        public string Font { get; set; }
        public int FontSize { get; set; }
        public string FontCharacters { get; set; }
        public int ReadTimeout_ms { get; set; }
        public NumberRecognitionSpeed RecognitionSpeed { get; set; }
        public bool IsForegroundDarkOnBright { get; set; }
        public double RotationDegrees { get; set; }
        /// <summary>
        /// Fixed values, so every returned string counts as a perfect match.
        /// </summary>
        public double Score => 1.0;
        public double StringScale => 1.0;
        public double StringAspectRatio => 1.0;
        public double StringAspectRatioMinFactor { get; set; }
        public double StringAspectRatioMaxFactor { get; set; }
        public int StringSizeMin { get; set; }
        public int StringSizeMax { get; set; }

        public void SetDecodingImageInfo(int width, int height, int stride, IntPtr imgPtr, bool isLiveImageRotated)
        {
        }

        public void Process(ref INumberRecognitionResult result)
        {
            // With no values, every call reports NotFound and an empty string.
            if (m_values.Length == 0)
            {
                result.DefectCode = NumberRecognitionErrorId.NotFound;
                result.Data = string.Empty;
                return;
            }
            m_last = m_values[m_next];
            // The modulo wraps the index: with 3 values, m_next goes 0, 1, 2, 0.
            m_next = (m_next + 1) % m_values.Length;
            result.DefectCode = NumberRecognitionErrorId.NoError;
            result.Data = m_last;
        }

        public void ProcessAndInitilize(ref INumberRecognitionResult result, int defaultFontSz = 20, double minAcceptScore = 0.0)
        {
            Process(ref result);
        }

        /// <summary>
        /// Only the font size is set; the call still consumes one value like Process.
        /// </summary>
        public void FindSetBestFontSize(ref INumberRecognitionResult result, int defaultFontSz = 20, double minAcceptScore = 0.0)
        {
            FontSize = defaultFontSz;
            Process(ref result);
        }

        public void DrawString(IntPtr imgPtr, int width, int height, Color color)
        {
            if (string.IsNullOrEmpty(m_last))
                return;
            // Assumes a 32-bit ARGB buffer with a stride of exactly width*4 bytes, and paints
            // straight into the caller's memory at imgPtr.
            using (var bmp = new Bitmap(width, height, width * 4, PixelFormat.Format32bppArgb, imgPtr))
            using (var g = Graphics.FromImage(bmp))
            using (var brush = new SolidBrush(color))
            {
                g.DrawString(m_last, SystemFonts.DefaultFont, brush, 0, 0);
            }
        }

        public void Release()
        {
        }
    }
}
