using System.ComponentModel;
using TubeContracts.Enums;

namespace TubeContracts.Configuration
{
    public interface IBarcodeSystemSettings: IInspectionFeatureSystemSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Timeout in milliseconds.
        /// </summary>
        int ReadTimeout_ms { get; set; }
        BarcodeDetectionSpeed DetectionSpeed { get; set; }
        int SearchAngleToleranceDegrees { get; set; }
        double MaximumAngleToAllowGrading { get; set; }

        

        bool ShowAngle { get; set; }


        /// <summary>
        /// index is the position of a grade within the 1D or 2D grading list.
        /// </summary>
        bool Get1DGradeIsEnabled(int index);

        bool Get2DGradeIsEnabled(int index);

        /// <summary>
        /// is2D selects the 2D list. Otherwise the 1D list is changed.
        /// </summary>
        void SetGradeIsEnabled(int index, bool isEnabled, bool is2D = false);


        /// <summary>
        /// Set to true when the machine has no direct access to the PLC defect-queue or when the PLC defect queue
        /// doesn't communicate the barcode-grades. Use 'Combined' meaning just 1 barcode per defect is reported
        /// while using the measurement WEBGRADING table. Use 'Full' meaning every 1D & 2D grade will be reported
        /// separately to the measurement DEFOCCURANCE and MEASUREMENT tables.
        /// </summary>
        BarcodeGradingResultsReportingMethod BarcodeGradingResultsReportingMethod { get; set; }

        /// <summary>
        ///  a 32 character bitstring, where 1 is enabling reporting to the measurement table &
        ///  0 disables the report, of the parameter with the corresponding index.
        /// </summary>
        string EnableIndividualGrade1D { get; set; }

        /// <summary>
        /// a 32 character bitstring, where 1 is enabling reporting to the measurement table &
        /// 0 disables the report, of the parameter with the corresponding index.
        /// </summary>
        string EnableIndividualGrade2D { get; set; }


        /// <summary>
        /// If enabled, compares the barcode position to the top center of the barcode specification
        /// (Works only with certain barcode decoders)
        /// </summary>
        bool EnableCheckPosition { get; set; }

        bool EnableImprovedRecognition { get; set; }

        bool CanChangeDetailSettings { get; set; }
        bool AutoDetectTiltedCodes { get; set; }
        bool AutoDetectBarcodeType { get; set; }
    }
}
