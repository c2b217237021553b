/*
 * Holds one number-recognition reading: the recognized string, a flag-style error code, the
 * processing time, the inspected rectangle and the lane mask. DisplayData and CreateCsvString both
 * turn the error code into text through ResolveOcrError. ResolveOcrError splits the code into a
 * masked OCR part and a detection-logic part and joins their names.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using AuxiliaryFunctions;
using AuxiliaryFunctions.Extensions;
using JalbeNix.Lanes;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.Inspection.VariableData;
using TubeContracts.Resources;

namespace JalbeNix.NumberRecognition.Data
{
    public class NumberRecognitionResult : INumberRecognitionResult
    {
        /// <summary>
        /// Reused by every CreateCsvString call and cleared first, so each call returns only its
        /// own entry.
        /// </summary>
        private StringBuilder m_csvEntry = new StringBuilder();

        public string Data { get; set; }
        public NumberRecognitionErrorId DefectCode { get; set; }
        public double ProcessingTime_ms { get; set; }
        public Rectangle InspectedRect { get; set; }
        public LaneImageMask LaneMask { get; set; }
        /// <summary>
        /// Yields exactly one rectangle, the current InspectedRect.
        /// </summary>
        public IEnumerable<Rectangle> InspectedRects { get { yield return InspectedRect; } }

        /// <summary>
        /// Data is shown only when it is non-empty and there is no error; otherwise "#" is followed
        /// by the resolved error text.
        /// </summary>
        public string DisplayData => (!IsEmpty && !HasError) ? Data : "#" + ResolveOcrError(DefectCode);
        public bool HasError => DefectCode != NumberRecognitionErrorId.NoError;
        public bool IsEmpty => string.IsNullOrEmpty(Data);

        public void Assign(INumberRecognitionResult source)
        {
            // The copy runs in reverse: the source writes its values into this object.
            source.AssignFromOther(this);
        }   // Assign

        public static string ResolveOcrError(NumberRecognitionErrorId errorCode)
        {
            // Only the bits in this mask are reported as OCR errors; all other bits are dropped
            // from the text.
            var first = errorCode & (NumberRecognitionErrorId)0x0E000083;

            string str = "";
            if (first > NumberRecognitionErrorId.NoError)
                str = first.ToString();
            // The 0x300 bits of the same code are read as a DetectionLogicError.
            var second = (DetectionLogicError)((int)errorCode & 0x300);
            if (second > DetectionLogicError.Success)
            {
                // With only detection bits set, the result is just that name; with both groups, it
                // is "first, second"; with neither, it is an empty string.
                if (string.IsNullOrEmpty(str))
                    str = second.ToString();
                else
                    str = $"{str}, {second}";
            }
            return str;
        }   // ResolveOcrError

        protected void ClearData()
        {
            Data = "";
            DefectCode = 0;
        }   // ClearData

        public string CreateCsvString(int zoneId)
        {
            char sep = ';';

            m_csvEntry.Clear();
            var errorText = ResolveOcrError(DefectCode);

            // Produces a leading separator, for example zoneId 3, no error text and Data "0042"
            // give ";3;;0042".
            m_csvEntry.AppendFormat("{0}{1}{2}{3}{4}{5}", sep, zoneId, sep, errorText, sep, Data);
            return m_csvEntry.ToString();
        }   // CreateCsvString
    }   // NumberRecognitionResult
}   // namespace JalbeNix.NumberRecognition.Data
