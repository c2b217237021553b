/*
 * Supplies what a PDF report draws on: logo and report paths, machine, operator, roll number and
 * version, illumination and inspection settings, and the reference image with exclusion regions as
 * a Bitmap.
 */
using System.Drawing;
using TubeContracts.Hardware;

namespace TubeContracts.PdfReport
{
    public interface IPdfReportSetup
    {
        string CompanyLogoFileName { get; }

        IIlluminationSettings IIlluminationSettings { get; }

        IPdfReportInspectionInfo InspectionInfo { get; }

        string  LogoPath { get; }

        string MachineName { get; }

        string Operator { get; }

        Bitmap ReferenceImageWithExclusionRegions { get; }

        string ReportsPath { get; }

        int RollNumber { get; }

        string TubeScanVersion { get; }

        bool IsProductionRoll { get; }
    }
}
