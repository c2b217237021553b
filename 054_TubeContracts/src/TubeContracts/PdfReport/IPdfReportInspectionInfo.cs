/*
 * Holds the inspection settings shown in a PDF report: the names of the color, defect and light
 * settings, per-channel red, green and blue tolerances, defect size limits, and a FineInspection
 * flag that is nullable so it can stay unset.
 */
namespace TubeContracts.PdfReport
{
    public interface IPdfReportInspectionInfo
    {
        string ColorInspectionSettingName { get; set; }

        double ColorToleranceBlue { get; set; }

        double ColorToleranceGreen { get; set; }

        double ColorToleranceRed { get; set; }

        string DefectInspectionSettingName { get; set; }

        int DefectMinHeight { get; set; }

        int DefectMinWidth { get; set; }

        int DefectsInRadius { get; set; }

        int DefectSize { get; set; }

        bool? FineInspection { get; set; }

        string LightInspectionSettingName { get; set; }

        double LightToleranceBlue { get; set; }

        double LightToleranceGreen { get; set; }

        double LightToleranceRed { get; set; }
    }
}
