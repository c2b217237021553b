/*
 * Builds the inputs of a roll's PDF report on demand. The static PdfReport holds one shared
 * PdfReportSetup, whose Generate reads the current inspection, defect, colour, light, IO,
 * illumination and report settings from the settings registry and the reference image from the
 * service registry. It copies these into private Setup and InspectionInfo objects. A setting that
 * is null or not of the expected interface yields a null or zero value rather than an error. Each
 * call makes fresh objects, so a report reflects the settings at the moment Generate runs.
 */
using System;
using System.Drawing;
using System.Reflection;
using AuxiliaryFunctions.IO;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.PdfReport;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Where the program gets the inputs of a roll's PDF report.
    /// </summary>
    public static class PdfReport
    {
        /// <summary>
        /// One instance, created with the class, is shared by all callers; it has no fields, so
        /// calls do not affect each other.
        /// </summary>
        public static PdfReportSetup PdfReportSetup { get; } = new PdfReportSetup();
    }

    /// <summary>
    /// Gathers the report inputs from the current settings when a report is made.
    /// </summary>
    public class PdfReportSetup
    {
        /// <summary>
        /// rollNumber and isProductionRoll are copied into the result unchanged; every other value
        /// comes from the settings and services as they are during this call.
        /// </summary>
        public IPdfReportSetup Generate(int rollNumber, bool isProductionRoll)
        {
            var settings = ServiceExtensions.Settings;
            var inspection = settings[SettingsType.Inspection] as IInspectionSettings;
            // The HRDefectInspection setting is read twice under two interfaces: the
            // defects-in-radius count comes from one, the minimum width and height from the other.
            // Each cast succeeds or fails on its own, and a failed cast gives zero for just its
            // values.
            var defect = settings[SettingsType.HRDefectInspection] as IDefectInspectionSetting;
            var recipe = settings[SettingsType.HRDefectInspection] as IHRDefectInspectionRecipe;
            var color = settings[SettingsType.HRColorInspection] as IColorInspectionSetting;
            var light = settings[SettingsType.HRLightInspection] as ILightInspectionSetting;
            // With fine and coarse inspection both on, FineInspection is true; with only coarse
            // on, it is false. DefectSize is cast to int, dropping any fraction. The logo file
            // name is fixed, while LogoPath gives the configuration directory. TubeScanVersion is
            // null when there is no entry assembly.
            return new Setup
            {
                CompanyLogoFileName = "Logo.png",
                IIlluminationSettings = settings[SettingsType.StrobeIllumination] as IIlluminationSettings,
                InspectionInfo = new InspectionInfo
                {
                    // No inspection switched on: no inspection type (null).
                    FineInspection = inspection == null || !(inspection.UseFineInspection || inspection.UseCoarseInspection) ? (bool?)null : inspection.UseFineInspection,
                    // Each setting is named by the type it is registered under.
                    DefectInspectionSettingName = settings[SettingsType.HRDefectInspection]?.GetMainType().ToString(),
                    LightInspectionSettingName = settings[SettingsType.HRLightInspection]?.GetMainType().ToString(),
                    ColorInspectionSettingName = settings[SettingsType.HRColorInspection]?.GetMainType().ToString(),
                    DefectSize = (int)((settings[SettingsType.IOControl] as IIOControlSettings)?.InspectionDefectSize ?? 0),
                    DefectsInRadius = defect?.DefectsInRadius ?? 0,
                    DefectMinWidth = recipe?.MinWidth ?? 0,
                    DefectMinHeight = recipe?.MinHeight ?? 0,
                    ColorToleranceRed = color?.ColorToleranceRed ?? 0,
                    ColorToleranceGreen = color?.ColorToleranceGreen ?? 0,
                    ColorToleranceBlue = color?.ColorToleranceBlue ?? 0,
                    LightToleranceRed = light?.LightToleranceRed ?? 0,
                    LightToleranceGreen = light?.LightToleranceGreen ?? 0,
                    LightToleranceBlue = light?.LightToleranceBlue ?? 0,
                },
                LogoPath = Directories.PathConfig,
                MachineName = Environment.MachineName,
                Operator = (settings[SettingsType.PdfReport] as IPdfReportSettings)?.CurrentOperator,
                ReferenceImageWithExclusionRegions = ReferenceImageWithExclusionRegions(ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService),
                ReportsPath = Directories.PathReports,
                RollNumber = rollNumber,
                TubeScanVersion = Assembly.GetEntryAssembly()?.GetName().Version.ToString(),
                IsProductionRoll = isProductionRoll,
            };
        }

        /// <summary>
        /// The current reference repeat (without the extra lines around it) with the zone pixel map
        /// drawn over it, as the main window shows it; null while there is no reference.
        /// </summary>
        private static Bitmap ReferenceImageWithExclusionRegions(IReferenceImageService references)
        {
            // Returns null both when no reference image service of the expected type is registered
            // and when it holds no reference, so the report then gets no image.
            if (references == null || !references.ReferenceImagePresent)
            {
                return null;
            }
            // Only the rows between the rectangle's top and bottom are converted into the bitmap.
            var (buffer, roi) = references.GetReferenceImageWithRect();
            var image = new ImageProcessing.Image(buffer.ToBitmap(false, roi.Top, roi.Bottom), "Reference");
            // The mask is drawn on the image, using this reference's info, before its bitmap is
            // returned.
            tsProductionData.Instance.ZoneProcessing.DrawMask(image, references.ReferenceImageInfo);
            return image.Bitmap;
        }

        /// <summary>
        /// Data holder returned by Generate; all members are set there and none has logic.
        /// </summary>
        private class Setup : IPdfReportSetup
        {
            public string CompanyLogoFileName { get; set; }
            public IIlluminationSettings IIlluminationSettings { get; set; }
            public IPdfReportInspectionInfo InspectionInfo { get; set; }
            public string LogoPath { get; set; }
            public string MachineName { get; set; }
            public string Operator { get; set; }
            public Bitmap ReferenceImageWithExclusionRegions { get; set; }
            public string ReportsPath { get; set; }
            public int RollNumber { get; set; }
            public string TubeScanVersion { get; set; }
            public bool IsProductionRoll { get; set; }
        }

        /// <summary>
        /// Filled once in Generate, where absent settings leave the names null and the numbers
        /// zero.
        /// </summary>
        private class InspectionInfo : IPdfReportInspectionInfo
        {
            public string ColorInspectionSettingName { get; set; }
            public double ColorToleranceBlue { get; set; }
            public double ColorToleranceGreen { get; set; }
            public double ColorToleranceRed { get; set; }
            public string DefectInspectionSettingName { get; set; }
            public int DefectMinHeight { get; set; }
            public int DefectMinWidth { get; set; }
            public int DefectsInRadius { get; set; }
            public int DefectSize { get; set; }
            public bool? FineInspection { get; set; }
            public string LightInspectionSettingName { get; set; }
            public double LightToleranceBlue { get; set; }
            public double LightToleranceGreen { get; set; }
            public double LightToleranceRed { get; set; }
        }
    }
}
