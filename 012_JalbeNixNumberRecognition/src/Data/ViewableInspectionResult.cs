/*
 * Extends a number-recognition result with the fields a viewable variable-data inspection result
 * carries: id, repeat, roll ticket, defect matrix and database outcome. The same DefectCode backs
 * IsDefect, DefectDescription and the raw DefectType. Assign copies these fields plus Data and
 * DefectCode from another result of this family.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.VariableData;
using TubeContracts.QLink;

namespace JalbeNix.NumberRecognition.Data
{
    public class ViewableInspectionResult : NumberRecognitionResult, IViewableVariableDataInspectionResult
    {
        // IResult
        public int ID { get; set; }
        public string TypeName => @"NumberRecognition";
        public ZoneTypes ZoneType => ZoneTypes.OCR;
        public int Repeat { get; set; }
        public IRollTicketInfo RollTicket { get; set; }
        public ILaneImageDefectMatrix DefectMatrix { get; set; }
        /// <summary>
        /// A result counts as a defect for either reason: a recognition code above NoError, or a
        /// database add that did not succeed.
        /// </summary>
        public bool IsDefect => DefectCode > NumberRecognitionErrorId.NoError || DatabaseResult != VDPAddResult.Success;
        public VDPAddResult DatabaseResult { get; set; }

        // IVDPResult
        public InspectionDefectType InspectionDefectType => InspectionDefectType.OCRDefect;
        public string GradingResult => string.Empty;

        public string DefectDescription
        {
            get
            {
                // Only the 0x300 bits are cleared here; unlike ResolveOcrError, no further mask is
                // applied, so every other set bit appears in the text.
                var ocrErrors = DefectCode & ~(NumberRecognitionErrorId)0x300;
                var detectionLogicErrors = (DetectionLogicError)((int)DefectCode & 0x300);
                // Both groups set give "ocr|logic"; without logic bits only the OCR part is
                // printed, even when it is zero; otherwise only the logic part is printed.
                if (detectionLogicErrors != 0 && ocrErrors != 0)
                    return $"{ocrErrors}|{detectionLogicErrors}";
                if (detectionLogicErrors == 0)
                    return $"{ocrErrors}";
                return $"{detectionLogicErrors}";
            }
        }   // DefectDescription

        /// <summary>
        /// A raw numeric view of DefectCode that round-trips in both directions.
        /// </summary>
        public uint DefectType { get => (uint)DefectCode; set => DefectCode = (NumberRecognitionErrorId)value; }

        public void Assign(IViewableVariableDataInspectionResult source)
        {
            // A source that is not a NumberRecognitionResult is ignored, and nothing is copied;
            // ProcessingTime_ms, InspectedRect and LaneMask are never copied.
            if (!(source is NumberRecognitionResult result)) return;

            ID = source.ID;
            Repeat = source.Repeat;
            RollTicket = source.RollTicket;
            DefectMatrix = source.DefectMatrix;
            DatabaseResult = source.DatabaseResult;

            Data = result.Data;
            DefectCode = result.DefectCode;
        }   // Assign
    }
}
