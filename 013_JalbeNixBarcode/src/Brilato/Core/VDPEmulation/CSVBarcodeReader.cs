using System;
using System.IO;
using AuxiliaryFunctions.CommandLineParser;
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.Barcode;

namespace Brilato.Core.VDPEmulation
{
    /// <summary>
    /// Barcode reader used instead of the MIL code reader when the program is started with
    /// /NoMIL:&lt;file&gt;. The file holds one result per line, "data;grading" (grading optional);
    /// each Process call hands out the next line, the first one going to the reference reading.
    /// Once the lines are used up, every further call reports NotFound.
    /// </summary>
    public class CSVBarcodeReader : IBarcodeReader
    {
        private readonly string[] m_lines;
        private int m_nextLine;

        public CSVBarcodeReader()
        {
            m_lines = File.ReadAllLines(Arguments.Instance[TubeScanArguments.NoMIL].Values[0]);
        }

        public string BarcodeType { get; set; }
        public bool IsGradingEnabled { get; set; }
        public bool CheckQuietZone { get; set; }
        public int ReadTimeout_ms { get; set; }
        public BarcodeDetectionSpeed DetectionSpeed { get; set; }
        public bool IsForegroundDarkOnBright { get; set; }
        public double RotationDegrees { get; set; }
        public BarcodeGradingResultsReportingMethod GradingResultsReportingMethod { get; set; }

        public void SetDecodingImageInfo(int width, int height, int stride, IntPtr imgPtr)
        {
        }

        /// <summary>
        /// The file names no code type, so the type set on the reader is kept.
        /// </summary>
        public bool DetectSetBarcodeInfo(ref IBarcodeInspectionResult result)
        {
            return true;
        }

        public void Process(ref IBarcodeInspectionResult result)
        {
            if (m_nextLine >= m_lines.Length)
            {
                result.Data = string.Empty;
                result.GradingResult = string.Empty;
                result.DefectCode = BarcodeDetectionErrorId.NotFound;
                return;
            }

            string[] fields = m_lines[m_nextLine++].Split(';');
            result.Data = fields[0];
            result.GradingResult = IsGradingEnabled && fields.Length > 1 ? fields[1] : string.Empty;
            result.DefectCode = BarcodeDetectionErrorId.NoError;
        }

        public void Release()
        {
        }
    }
}
